#pragma warning disable 1591

namespace Principal.AdviseWS {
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
    [System.Web.Services.WebServiceBindingAttribute(Name="integracaoPublicacaoSoap", Namespace="http://tempuri.org/integracaoPublicacao/")]
    public partial class integracaoPublicacao : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <remarks/>
        public integracaoPublicacao() {
            this.Url = global::Principal.Properties.Settings.Default.Principal_AdviseWS_integracaoPublicacao;
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/integracaoPublicacao/getPublicacoes", RequestNamespace="http://tempuri.org/integracaoPublicacao/", ResponseNamespace="http://tempuri.org/integracaoPublicacao/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public publicacao[] getPublicacoes(string usuario, string senha, string dataInicial, string dataFinal, int codGrupo, int codPublicacao) {
            object[] results = this.Invoke("getPublicacoes", new object[] {
                        usuario,
                        senha,
                        dataInicial,
                        dataFinal,
                        codGrupo,
                        codPublicacao});
            return ((publicacao[])(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/integracaoPublicacao/setPublicacoes", RequestNamespace="http://tempuri.org/integracaoPublicacao/", ResponseNamespace="http://tempuri.org/integracaoPublicacao/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void setPublicacoes(string usuario, string senha, string publicacoes) {
            this.Invoke("setPublicacoes", new object[] {
                        usuario,
                        senha,
                        publicacoes});
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/integracaoPublicacao/")]
    public partial class publicacao {
        
        private int anoPublicacaoField;
        
        private long codPublicacaoField;
        
        private string descricaoDiarioField;
        
        private int paginaInicialField;
        
        private int paginaFinalField;
        
        private string dataPublicacaoField;
        
        private string numeroProcessoField;
        
        private string cidadePublicacaoField;
        
        private string orgaoDescricaoField;
        
        private string varaDescricaoField;
        
        private string despachoPublicacaoField;
        
        private string processoPublicacaoField;
        
        private string nomeVinculoField;
        
        private int oABNumeroField;
        
        private string oABEstadoField;
        
        /// <remarks/>
        public int anoPublicacao {
            get {
                return this.anoPublicacaoField;
            }
            set {
                this.anoPublicacaoField = value;
            }
        }
        
        /// <remarks/>
        public long codPublicacao {
            get {
                return this.codPublicacaoField;
            }
            set {
                this.codPublicacaoField = value;
            }
        }
        
        /// <remarks/>
        public string descricaoDiario {
            get {
                return this.descricaoDiarioField;
            }
            set {
                this.descricaoDiarioField = value;
            }
        }
        
        /// <remarks/>
        public int paginaInicial {
            get {
                return this.paginaInicialField;
            }
            set {
                this.paginaInicialField = value;
            }
        }
        
        /// <remarks/>
        public int paginaFinal {
            get {
                return this.paginaFinalField;
            }
            set {
                this.paginaFinalField = value;
            }
        }
        
        /// <remarks/>
        public string dataPublicacao {
            get {
                return this.dataPublicacaoField;
            }
            set {
                this.dataPublicacaoField = value;
            }
        }
        
        /// <remarks/>
        public string numeroProcesso {
            get {
                return this.numeroProcessoField;
            }
            set {
                this.numeroProcessoField = value;
            }
        }
        
        /// <remarks/>
        public string cidadePublicacao {
            get {
                return this.cidadePublicacaoField;
            }
            set {
                this.cidadePublicacaoField = value;
            }
        }
        
        /// <remarks/>
        public string orgaoDescricao {
            get {
                return this.orgaoDescricaoField;
            }
            set {
                this.orgaoDescricaoField = value;
            }
        }
        
        /// <remarks/>
        public string varaDescricao {
            get {
                return this.varaDescricaoField;
            }
            set {
                this.varaDescricaoField = value;
            }
        }
        
        /// <remarks/>
        public string despachoPublicacao {
            get {
                return this.despachoPublicacaoField;
            }
            set {
                this.despachoPublicacaoField = value;
            }
        }
        
        /// <remarks/>
        public string processoPublicacao {
            get {
                return this.processoPublicacaoField;
            }
            set {
                this.processoPublicacaoField = value;
            }
        }
        
        /// <remarks/>
        public string nomeVinculo {
            get {
                return this.nomeVinculoField;
            }
            set {
                this.nomeVinculoField = value;
            }
        }
        
        /// <remarks/>
        public int OABNumero {
            get {
                return this.oABNumeroField;
            }
            set {
                this.oABNumeroField = value;
            }
        }
        
        /// <remarks/>
        public string OABEstado {
            get {
                return this.oABEstadoField;
            }
            set {
                this.oABEstadoField = value;
            }
        }
    }
}

#pragma warning restore 1591
