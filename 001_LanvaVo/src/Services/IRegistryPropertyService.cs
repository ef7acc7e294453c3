namespace LanvaVo.Services
{
    /// <summary>
    /// Persistent user settings stored by name.
    /// </summary>
    public interface IRegistryPropertyService
    {
        T GetValue<T>(string name, T defaultValue);

        void SetValue(string name, object value);
    }
}
