#pragma warning disable 1591

namespace Principal.DestaqueWS {
    using System.Diagnostics;
    using System.Xml.Serialization;
    using System;
    using System.ComponentModel;
    using System.Xml.Serialization;
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Web.Services.Description;

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.6.1586.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="PublicacaoSoap", Namespace="http://www1.destaque.adv.br/wspublicacao/")]
    public partial class Publicacao : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <remarks/>
        public Publicacao() {
            this.Url = global::Principal.Properties.Settings.Default.Principal_DestaqueWS_Publicacao;
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www1.destaque.adv.br/wspublicacao/GetPublicacao", RequestNamespace="http://www1.destaque.adv.br/wspublicacao/", ResponseNamespace="http://www1.destaque.adv.br/wspublicacao/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public PublicacaoInfo[] GetPublicacao(string login, string senha) {
            object[] results = this.Invoke("GetPublicacao", new object[] {
                        login,
                        senha});
            return ((PublicacaoInfo[])(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www1.destaque.adv.br/wspublicacao/CommitDownload", RequestNamespace="http://www1.destaque.adv.br/wspublicacao/", ResponseNamespace="http://www1.destaque.adv.br/wspublicacao/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void CommitDownload(string login, string senha) {
            this.Invoke("CommitDownload", new object[] {
                        login,
                        senha});
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www1.destaque.adv.br/wspublicacao/")]
    public class PublicacaoInfo {
        
        private int codigoField;
        
        private System.DateTime dataField;
        
        private string grupoPesquisaField;
        
        private string codigoRelacionalField;
        
        private string nomeField;
        
        private string processoField;
        
        private string paginaField;
        
        private string diarioField;
        
        private string obsField;
        
        private string textoField;

        public int Codigo {
            get {
                return this.codigoField;
            }
            set {
                this.codigoField = value;
            }
        }

        public System.DateTime Data {
            get {
                return this.dataField;
            }
            set {
                this.dataField = value;
            }
        }
        
        public string GrupoPesquisa {
            get {
                return this.grupoPesquisaField;
            }
            set {
                this.grupoPesquisaField = value;
            }
        }
        
        public string CodigoRelacional {
            get {
                return this.codigoRelacionalField;
            }
            set {
                this.codigoRelacionalField = value;
            }
        }
        
        public string Nome {
            get {
                return this.nomeField;
            }
            set {
                this.nomeField = value;
            }
        }
        
        public string Processo {
            get {
                return this.processoField;
            }
            set {
                this.processoField = value;
            }
        }
        
        public string Pagina {
            get {
                return this.paginaField;
            }
            set {
                this.paginaField = value;
            }
        }
        
        public string Diario {
            get {
                return this.diarioField;
            }
            set {
                this.diarioField = value;
            }
        }
        
        public string Obs {
            get {
                return this.obsField;
            }
            set {
                this.obsField = value;
            }
        }
        
        public string Texto {
            get {
                return this.textoField;
            }
            set {
                this.textoField = value;
            }
        }
    }
}

#pragma warning restore 1591
