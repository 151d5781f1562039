// The TWAIN client's user settings that PTwain, NotesForm and TwainConfiguration read and write,
// in the form that Visual Studio's SettingsSingleFileGenerator writes. Saved per user.
namespace Melravia.TwainClient.Properties {

    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {

        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default {
            get {
                return defaultInstance;
            }
        }

        /// <summary>
        /// Mono writes the settings still at their defaults as empty values; storing each value
        /// again has it write them as they are.
        /// </summary>
        public override void Save() {
            foreach (global::System.Configuration.SettingsProperty property in Properties) {
                this[property.Name] = this[property.Name];
            }
            base.Save();
        }

        /// <summary>Milliseconds an acquisition waits for its image.</summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("30000")]
        public int AcqTimeout {
            get { return ((int)(this["AcqTimeout"])); }
            set { this["AcqTimeout"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LastSelecetedDevice {
            get { return ((string)(this["LastSelecetedDevice"])); }
            set { this["LastSelecetedDevice"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool MultiImageTransfer {
            get { return ((bool)(this["MultiImageTransfer"])); }
            set { this["MultiImageTransfer"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool TopMost {
            get { return ((bool)(this["TopMost"])); }
            set { this["TopMost"] = value; }
        }

        /// <summary>
        /// Folder of the images not yet handed to the host, appended to the common application
        /// data folder, so it starts with a separator.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("/Melravia/Twain/Unprocessed")]
        public string UnprocessedStorageLocation {
            get { return ((string)(this["UnprocessedStorageLocation"])); }
            set { this["UnprocessedStorageLocation"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string PatientName {
            get { return ((string)(this["PatientName"])); }
            set { this["PatientName"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string PracticeName {
            get { return ((string)(this["PracticeName"])); }
            set { this["PracticeName"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string kV {
            get { return ((string)(this["kV"])); }
            set { this["kV"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string mA {
            get { return ((string)(this["mA"])); }
            set { this["mA"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string mS {
            get { return ((string)(this["mS"])); }
            set { this["mS"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Projection {
            get { return ((string)(this["Projection"])); }
            set { this["Projection"] = value; }
        }
    }
}
