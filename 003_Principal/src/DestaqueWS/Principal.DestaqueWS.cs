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
