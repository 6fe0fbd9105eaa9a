#pragma warning disable 1591

namespace Principal.Alnevo {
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
    [System.Web.Services.WebServiceBindingAttribute(Name="AlnevoWSSoap", Namespace="http://tempuri.org/AlnevoWS/")]
    public partial class AlnevoWS : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <remarks/>
        public AlnevoWS() {
            this.Url = global::Principal.Properties.Settings.Default.Principal_Alnevo_AlnevoWS;
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/AlnevoWS/Licenciamento", RequestNamespace="http://tempuri.org/AlnevoWS/", ResponseNamespace="http://tempuri.org/AlnevoWS/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string Licenciamento(int codCliente, string sistema, string ip, string versao) {
            object[] results = this.Invoke("Licenciamento", new object[] {
                        codCliente,
                        sistema,
                        ip,
                        versao});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/AlnevoWS/AlertaBackup", RequestNamespace="http://tempuri.org/AlnevoWS/", ResponseNamespace="http://tempuri.org/AlnevoWS/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void AlertaBackup(string codCliente, string mensagem, string dataHora, string tipo) {
            this.Invoke("AlertaBackup", new object[] {
                        codCliente,
                        mensagem,
                        dataHora,
                        tipo});
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/AlnevoWS/AlertasFenviZa", RequestNamespace="http://tempuri.org/AlnevoWS/", ResponseNamespace="http://tempuri.org/AlnevoWS/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void AlertasFenviZa(string codCliente, string mensagem, string dataHora, string origem, string nivel) {
            this.Invoke("AlertasFenviZa", new object[] {
                        codCliente,
                        mensagem,
                        dataHora,
                        origem,
                        nivel});
        }
    }
}

#pragma warning restore 1591
