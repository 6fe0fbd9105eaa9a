#pragma warning disable 1591

namespace Principal.AlnevoImp {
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
    [System.Web.Services.WebServiceBindingAttribute(Name="AlnevoImpSoap", Namespace="http://tempuri.org/AlnevoImp/")]
    public partial class AlnevoImp : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <remarks/>
        public AlnevoImp() {
            this.Url = global::Principal.Properties.Settings.Default.Principal_AlnevoImp_AlnevoImp;
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/AlnevoImp/BuscaSmartPendencia", RequestNamespace="http://tempuri.org/AlnevoImp/", ResponseNamespace="http://tempuri.org/AlnevoImp/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public int BuscaSmartPendencia(int codCliente) {
            object[] results = this.Invoke("BuscaSmartPendencia", new object[] {
                        codCliente});
            return ((int)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/AlnevoImp/BuscaSolucionareAndamento", RequestNamespace="http://tempuri.org/AlnevoImp/", ResponseNamespace="http://tempuri.org/AlnevoImp/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string BuscaSolucionareAndamento(int codCliente) {
            object[] results = this.Invoke("BuscaSolucionareAndamento", new object[] {
                        codCliente});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/AlnevoImp/BuscaSolucionareAndamentoConfirma", RequestNamespace="http://tempuri.org/AlnevoImp/", ResponseNamespace="http://tempuri.org/AlnevoImp/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void BuscaSolucionareAndamentoConfirma(int codCliente, int controle) {
            this.Invoke("BuscaSolucionareAndamentoConfirma", new object[] {
                        codCliente,
                        controle});
        }
    }
}

#pragma warning restore 1591
