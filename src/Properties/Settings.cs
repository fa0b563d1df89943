namespace KKT.Properties {
    
    
    internal sealed partial class Settings {
        
        public override void Save() {
            // Mono writes a setting not assigned in this run as empty: assign each its own value first.
            foreach (global::System.Configuration.SettingsProperty property in this.Properties) {
                this[property.Name] = this[property.Name];
            }
            base.Save();
        }
    }
}
