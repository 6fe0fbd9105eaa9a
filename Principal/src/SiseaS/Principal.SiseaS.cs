#pragma warning disable 1591

namespace Principal.SiseaS {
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
    [System.Web.Services.WebServiceBindingAttribute(Name="SiseaServicosSoap", Namespace="http://tempuri.org/SiseaServicos/")]
    public partial class SiseaServicos : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <remarks/>
        public SiseaServicos() {
            this.Url = global::Principal.Properties.Settings.Default.Principal_SiseaS_SiseaServicos;
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/SiseaServicos/LoginAdvise", RequestNamespace="http://tempuri.org/SiseaServicos/", ResponseNamespace="http://tempuri.org/SiseaServicos/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string LoginAdvise(int codCliente, string chave) {
            object[] results = this.Invoke("LoginAdvise", new object[] {
                        codCliente,
                        chave});
            return ((string)(results[0]));
        }
    }
}

#pragma warning restore 1591
