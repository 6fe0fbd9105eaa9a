#pragma warning disable 1591

namespace Principal.AlnevoS {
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
    [System.Web.Services.WebServiceBindingAttribute(Name="AlnevoServicosSoap", Namespace="http://tempuri.org/AlnevoServicos/")]
    public partial class AlnevoServicos : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <remarks/>
        public AlnevoServicos() {
            this.Url = global::Principal.Properties.Settings.Default.Principal_AlnevoS_AlnevoServicos;
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/AlnevoServicos/LoginWebJur", RequestNamespace="http://tempuri.org/AlnevoServicos/", ResponseNamespace="http://tempuri.org/AlnevoServicos/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string LoginWebJur(int codCliente, string chave) {
            object[] results = this.Invoke("LoginWebJur", new object[] {
                        codCliente,
                        chave});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/AlnevoServicos/LoginDestaque", RequestNamespace="http://tempuri.org/AlnevoServicos/", ResponseNamespace="http://tempuri.org/AlnevoServicos/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string LoginDestaque(int codCliente, string chave) {
            object[] results = this.Invoke("LoginDestaque", new object[] {
                        codCliente,
                        chave});
            return ((string)(results[0]));
        }
    }
}

#pragma warning restore 1591
