namespace LanvaVo.Services.UIAccess
{
    /// <summary>
    /// Holds a brand's UI settings, one object per settings type.
    /// </summary>
    public interface IUIAccessManager
    {
        T GetSettings<T>(bool defaultIfNotExists = true) where T : UISettings, new();
        void SetSettings<T>(T settings) where T : UISettings, new();
    }
}
