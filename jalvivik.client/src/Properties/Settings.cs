using System.Configuration;

namespace jalvivik.client.Properties {
    
    internal sealed partial class Settings {
        
        public Settings() {
            // Mono's Save writes every setting that was not assigned in this run into user.config as an empty value,
            // which the next start reads back (RotateAngle ""). Each setting is assigned its value before saving.
            this.SettingsSaving += delegate {
                foreach (SettingsProperty property in this.Properties) {
                    this[property.Name] = this[property.Name];
                }
            };
        }
    }
}
