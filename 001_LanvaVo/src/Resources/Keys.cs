namespace LanvaVo.Resources
{
    /// <summary>
    /// Resource keys of the pages' storyboards and ribbon tab templates.
    /// </summary>
    public static class Keys
    {
        public const string StartPage = "StartPage";
        public const string AdvancedParametersTab = "AdvancedParametersTab";
        public const string AdvancedParametersContextual = "AdvancedParametersContextual";
        public const string ProgrammerTab = "ProgrammerTab";
        public const string UsersPermissionsTab = "UsersPermissionsTab";
    }
}
