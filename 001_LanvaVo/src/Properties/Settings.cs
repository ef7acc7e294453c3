namespace LanvaVo.Properties {
    
    
    /// <summary>
    ///   User settings of the program (written as the settings designer would write them).
    /// </summary>
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        /// <summary>
        ///   UI language (culture name); read at start-up, changed from the main menu.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("pl-PL")]
        public string Language {
            get {
                return ((string)(this["Language"]));
            }
            set {
                this["Language"] = value;
            }
        }
        
        /// <summary>
        ///   Path of avrdude.exe chosen by the user; empty: looked up in the usual folders.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string AvrdudePath {
            get {
                return ((string)(this["AvrdudePath"]));
            }
            set {
                this["AvrdudePath"] = value;
            }
        }
        
        /// <summary>
        ///   Path of atprogram.exe chosen by the user; empty: looked up in the usual folders.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ATProgramPath {
            get {
                return ((string)(this["ATProgramPath"]));
            }
            set {
                this["ATProgramPath"] = value;
            }
        }
        
        /// <summary>
        ///   Path of ST-LINK_CLI.exe chosen by the user; empty: looked up in the usual folders.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ST_LINK_ProgramPath {
            get {
                return ((string)(this["ST_LINK_ProgramPath"]));
            }
            set {
                this["ST_LINK_ProgramPath"] = value;
            }
        }
        
        /// <summary>
        ///   Registry key (under HKEY_CURRENT_USER) holding the program's values.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Software\\Torlenia\\LanvaVo")]
        public string RegistryPath {
            get {
                return ((string)(this["RegistryPath"]));
            }
            set {
                this["RegistryPath"] = value;
            }
        }
    }
}
