namespace Principal.WebJurWS {
    using System;
    using System.Web.Services;
    using System.ComponentModel;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.6.1586.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="wsPublicacaoSoap", Namespace="http://tempuri.org/")]
    public partial class wsPublicacao : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <remarks/>
        public wsPublicacao() {
            this.Url = global::Principal.Properties.Settings.Default.Principal_WebJurWS_wsPublicacao;
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/getPublicacoesNaoExportadas", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public publicacao[] getPublicacoesNaoExportadas(string usuario, string senha, int codGrupo) {
            object[] results = this.Invoke("getPublicacoesNaoExportadas", new object[] {
                        usuario,
                        senha,
                        codGrupo});
            return ((publicacao[])(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/setPublicacoes", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void setPublicacoes(string usuario, string senha, string publicacoes) {
            this.Invoke("setPublicacoes", new object[] {
                        usuario,
                        senha,
                        publicacoes});
        }
    }
    
    /// <remarks/>
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public class publicacao {
        
        private int anoPublicacaoField;
        
        private long codPublicacaoField;
        
        private int edicaoDiarioField;
        
        private string descricaoDiarioField;
        
        private int paginaInicialField;
        
        private int paginaFinalField;
        
        private string dataPublicacaoField;
        
        private string dataDivulgacaoField;
        
        private string dataCadastroField;
        
        private string numeroProcessoField;
        
        private string ufPublicacaoField;
        
        private string cidadePublicacaoField;
        
        private string orgaoDescricaoField;
        
        private string varaDescricaoField;
        
        private string despachoPublicacaoField;
        
        private string processoPublicacaoField;
        
        private int publicacaoCorrigidaField;
        
        private int codVinculoField;

        private string nomeVinculoField;

        private int oABNumeroField;

        private string oABEstadoField;

        private string codIntegracaoField;

        private int publicacaoExportadaField;

        private int codGrupoField;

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
        public int edicaoDiario {
            get {
                return this.edicaoDiarioField;
            }
            set {
                this.edicaoDiarioField = value;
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
        public string dataDivulgacao {
            get {
                return this.dataDivulgacaoField;
            }
            set {
                this.dataDivulgacaoField = value;
            }
        }
        
        /// <remarks/>
        public string dataCadastro {
            get {
                return this.dataCadastroField;
            }
            set {
                this.dataCadastroField = value;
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
        public string ufPublicacao {
            get {
                return this.ufPublicacaoField;
            }
            set {
                this.ufPublicacaoField = value;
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
        public int publicacaoCorrigida {
            get {
                return this.publicacaoCorrigidaField;
            }
            set {
                this.publicacaoCorrigidaField = value;
            }
        }
        
        /// <remarks/>
        public int codVinculo {
            get {
                return this.codVinculoField;
            }
            set {
                this.codVinculoField = value;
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

        /// <remarks/>
        public string codIntegracao {
            get {
                return this.codIntegracaoField;
            }
            set {
                this.codIntegracaoField = value;
            }
        }
        
        /// <remarks/>
        public int publicacaoExportada {
            get {
                return this.publicacaoExportadaField;
            }
            set {
                this.publicacaoExportadaField = value;
            }
        }

        /// <remarks/>
        public int codGrupo {
            get {
                return this.codGrupoField;
            }
            set {
                this.codGrupoField = value;
            }
        }
    }
}
