namespace OSCPoint.Properties {
    
    internal sealed partial class Settings {
        
        public Settings() {
            // Mono's settings provider saves a setting that still holds its default value as an empty value, which
            // reads back as an empty string: each setting is given its own value before the settings are saved.
            this.SettingsSaving += this.SettingsSavingEventHandler;
        }
        
        private void SettingsSavingEventHandler(object sender, System.ComponentModel.CancelEventArgs e) {
            foreach (global::System.Configuration.SettingsProperty property in this.Properties) {
                this[property.Name] = this[property.Name];
            }
        }
    }
}
