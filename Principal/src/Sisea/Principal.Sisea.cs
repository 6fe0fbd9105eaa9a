#pragma warning disable 1591

namespace Principal.Sisea {
    using System;
    using System.Web.Services;
    using System.Diagnostics;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    using System.ComponentModel;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.6.1586.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="SiseaWSSoap", Namespace="http://tempuri.org/SiseaWS/")]
    public partial class SiseaWS : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <remarks/>
        public SiseaWS() {
            this.Url = global::Principal.Properties.Settings.Default.Principal_Sisea_SiseaWS;
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/SiseaWS/AlertaBackup", RequestNamespace="http://tempuri.org/SiseaWS/", ResponseNamespace="http://tempuri.org/SiseaWS/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void AlertaBackup(string codCliente, string mensagem, string dataHora, string tipo) {
            this.Invoke("AlertaBackup", new object[] {
                        codCliente,
                        mensagem,
                        dataHora,
                        tipo});
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/SiseaWS/RotinasDiaria", RequestNamespace="http://tempuri.org/SiseaWS/", ResponseNamespace="http://tempuri.org/SiseaWS/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void RotinasDiaria() {
            this.Invoke("RotinasDiaria", new object[0]);
        }
    }
}

#pragma warning restore 1591
