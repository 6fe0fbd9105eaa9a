#pragma warning disable 1591

namespace Principal.SiseaImp {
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
    [System.Web.Services.WebServiceBindingAttribute(Name="SiseaImpSoap", Namespace="http://tempuri.org/SiseaImp/")]
    public partial class SiseaImp : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <remarks/>
        public SiseaImp() {
            this.Url = global::Principal.Properties.Settings.Default.Principal_SiseaImp_SiseaImp;
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/SiseaImp/BuscarSequencial", RequestNamespace="http://tempuri.org/SiseaImp/", ResponseNamespace="http://tempuri.org/SiseaImp/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string BuscarSequencial(bool sequencial, string codCliente, string nrProcesso, string complemento) {
            object[] results = this.Invoke("BuscarSequencial", new object[] {
                        sequencial,
                        codCliente,
                        nrProcesso,
                        complemento});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/SiseaImp/ConfirmaReqAndamento", RequestNamespace="http://tempuri.org/SiseaImp/", ResponseNamespace="http://tempuri.org/SiseaImp/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void ConfirmaReqAndamento(string idaut) {
            this.Invoke("ConfirmaReqAndamento", new object[] {
                        idaut});
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/SiseaImp/BuscarIndFinanceiro", RequestNamespace="http://tempuri.org/SiseaImp/", ResponseNamespace="http://tempuri.org/SiseaImp/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string BuscarIndFinanceiro(string codCliente, string data) {
            object[] results = this.Invoke("BuscarIndFinanceiro", new object[] {
                        codCliente,
                        data});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/SiseaImp/BuscaSolucionare", RequestNamespace="http://tempuri.org/SiseaImp/", ResponseNamespace="http://tempuri.org/SiseaImp/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string BuscaSolucionare(int codCliente, System.DateTime dataInicial, System.DateTime dataFinal) {
            object[] results = this.Invoke("BuscaSolucionare", new object[] {
                        codCliente,
                        dataInicial,
                        dataFinal});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/SiseaImp/BuscaSolucionareConfirma", RequestNamespace="http://tempuri.org/SiseaImp/", ResponseNamespace="http://tempuri.org/SiseaImp/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void BuscaSolucionareConfirma(int codCliente, int codPublicacao) {
            this.Invoke("BuscaSolucionareConfirma", new object[] {
                        codCliente,
                        codPublicacao});
        }
    }
}

#pragma warning restore 1591
