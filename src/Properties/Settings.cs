/*
 * Stores three user-scoped doubles, LiveLoad, SupportWeight and SafetyFactor, behind the single
 * Default instance of ApplicationSettingsBase. Each property reads and writes the settings store
 * under a key that matches its own name. HelperFunctions reads these values, and settings_vm
 * writes them and then calls Save to persist them.
 */
namespace CP_Load.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "17.9.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        /// <summary>
        /// Synchronized wraps the instance so that access to the settings store is thread-safe.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        /// <summary>
        /// Defaults to 30 until a user value is saved. HelperFunctions multiplies it by the arc
        /// length divided by 1000.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("30")]
        public double LiveLoad {
            get {
                // The stored object is unboxed to double, so the key must hold a double.
                return ((double)(this["LiveLoad"]));
            }
            set {
                this["LiveLoad"] = value;
            }
        }
        
        /// <summary>
        /// Defaults to 0. HelperFunctions treats negative values as 0.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double SupportWeight {
            get {
                return ((double)(this["SupportWeight"]));
            }
            set {
                this["SupportWeight"] = value;
            }
        }
        
        /// <summary>
        /// Defaults to 1. Both the window and HelperFunctions keep it at 1 or above.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public double SafetyFactor {
            get {
                return ((double)(this["SafetyFactor"]));
            }
            set {
                this["SafetyFactor"] = value;
            }
        }
    }
}
