/*
 * Holds one settings object per concrete UISettings type, where the first registration wins, and
 * hands it out by type. GetSettings falls back to a new default-constructed instance when none was
 * registered, unless the caller passes false, in which case it returns null.
 */
using System.Collections.Generic;
using System.Windows;

namespace LanvaVo.Services.UIAccess
{
    public class UIAccessManager : IUIAccessManager
    {
        private HashSet<UISettings> _settings = new HashSet<UISettings>();

        public UIAccessManager()
        {

        }

        public T GetSettings<T>(bool defaultIfNotExists = true) where T : UISettings, new()
        {
            T settings = GetSettingsOrNull<T>();

            if (settings == null && defaultIfNotExists)
            {
                // The new instance is not stored, so each call without registered settings gets a
                // separate object and changes to it are not kept.
                return new T();
            }

            return settings;
        }

        /// <summary>
        /// Adds settings only if that settings were not provided for this UIAccessManager
        /// </summary>
        public void SetSettings<T>(T settings) where T : UISettings, new()
        {
            if(GetSettingsOrNull<T>() == null)
            {
                _settings.Add(settings);
            }
        }

        private T GetSettingsOrNull<T>() where T : UISettings, new()
        {
            foreach(var setting in _settings)
            {
                // The match is on the exact type, so a registered subclass of T is not returned
                // when asking for T.
                if(setting.GetType() == typeof(T))
                {
                    return (T) setting;
                }
            }

            return default;
        }
    }
}
