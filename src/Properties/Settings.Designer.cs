namespace ScannerSoftwareUpdater
{
  namespace Properties {
      
      
      [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "16.1.0.0")]
      internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
          
          private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
          
          public Settings() {
          }
          
          private void SettingChangingEventHandler(object sender, global::System.Configuration.SettingChangingEventArgs e) {
          }
          
          private void SettingsSavingEventHandler(object sender, global::System.ComponentModel.CancelEventArgs e) {
          }
          
          public static Settings Default {
              get {
                  return defaultInstance;
              }
          }
          
          [global::System.Configuration.UserScopedSettingAttribute()]
          [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
          [global::System.Configuration.DefaultSettingValueAttribute("http://")]
          public string RemoteUrl {
              get {
                  return ((string)(this["RemoteUrl"]));
              }
              set {
                  this["RemoteUrl"] = value;
              }
          }
          
          [global::System.Configuration.UserScopedSettingAttribute()]
          [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
          [global::System.Configuration.DefaultSettingValueAttribute("c:\\")]
          public string LocalFolder {
              get {
                  return ((string)(this["LocalFolder"]));
              }
              set {
                  this["LocalFolder"] = value;
              }
          }
          
          [global::System.Configuration.UserScopedSettingAttribute()]
          [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
          [global::System.Configuration.DefaultSettingValueAttribute("")]
          public string CrcFile {
              get {
                  return ((string)(this["CrcFile"]));
              }
              set {
                  this["CrcFile"] = value;
              }
          }
      }
  }
}
