using System;
using Microsoft.Win32;

namespace LanvaVo.Services
{
    /// <summary>
    /// Reads and writes user settings as values under a key in HKEY_CURRENT_USER.
    /// </summary>
    public class RegistryPropertyService : IRegistryPropertyService
    {
        public T GetValue<T>(string name, T defaultValue)
        {
            RegistryKey settings = OpenSettingsKey();
            object keyValue = settings.GetValue(name);
            if (keyValue == null)
            {
                // A missing value is written back with the default, so the first read persists it;
                // a stored value of another type is converted to the requested type.
                settings.SetValue(name, defaultValue);
                keyValue = defaultValue;
            }
            if (!(keyValue is T))
            {
                keyValue = Convert.ChangeType(keyValue, typeof(T));
            }
            return (T)keyValue;

        }
        public void SetValue(string name, object value)
        {
            RegistryKey settings = OpenSettingsKey();
            settings.SetValue(name, value);
        }

        /// <summary>
        /// Opens the configured path for writing, or creates the fixed fallback path when the
        /// configured key does not exist.
        /// </summary>
        private RegistryKey OpenSettingsKey()
        {
            RegistryKey key = Registry.CurrentUser.OpenSubKey(Properties.Settings.Default.RegistryPath, true);
            if (key == null)
            {
                key = Registry.CurrentUser.CreateSubKey(@"Software\Torlenia\LanvaVo");
            }
            return key;
        }
    }
}
