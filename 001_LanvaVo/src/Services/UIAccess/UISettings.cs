namespace LanvaVo.Services.UIAccess
{
    //can be added to UIAccessManager via SetSettings
    public abstract class UISettings
    {
        /// <summary>
        /// Base for settings kept in UIAccessManager, one instance per concrete type.
        /// </summary>
        protected UISettings() { }
    }
}
