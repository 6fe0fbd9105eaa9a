// Settings of the stand-ins in this library, read from FenviZa.exe.config (applicationSettings/Bibliotecas.Properties.Settings):
// the SMTP server the Amazon SES stand-in (AmazonSES.cs) delivers to.
namespace Bibliotecas.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "14.0.0.0")]
    public sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        /// <summary>Host of the SMTP server the Amazon SES stand-in delivers to.</summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("127.0.0.1")]
        public string HostSMTP {
            get {
                return ((string)(this["HostSMTP"]));
            }
        }
        
        /// <summary>Port of the SMTP server the Amazon SES stand-in delivers to.</summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("2525")]
        public int PortaSMTP {
            get {
                return ((int)(this["PortaSMTP"]));
            }
        }
    }
}
