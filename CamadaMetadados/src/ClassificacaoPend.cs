/*
 * Holds one pending item to be classified, with fields for both a print job (printer, document,
 * pages) and a call (extension, number, duration, value). Tipo tells which set applies, and the
 * constructor fills all fields with empty or zero defaults.
 */
using System;

namespace CamadaMetadados
{
    public class ClassificacaoPend
    {
        public string Erro { get; set; }
        public string Tipo { get; set; } // BILHETE, COD_USUARIO, IMPRESSAO, nao classificado
        public int IdUsuario { get; set; }
        public string Nome { get; set; }
        public string Email { get; set; }
        public DateTime DataHora { get; set; }
        public string Impressora { get; set; }
        public string Documento { get; set; }
        public int Paginas { get; set; }
        public string Ramal { get; set; }
        public string Numero { get; set; }
        /// <summary>
        /// Duracao is a string here but an int in Bilhete, so copying a duration between the two
        /// types needs a conversion.
        /// </summary>
        public string Duracao { get; set; }
        public double Valor { get; set; }

        public ClassificacaoPend()
        {
            Erro = String.Empty;
            Tipo = String.Empty;
            IdUsuario = 0;
            Nome = String.Empty;
            Email = String.Empty;
            DataHora = new DateTime(1900, 1, 1);
            Impressora = String.Empty;
            Documento = String.Empty;
            Paginas = 0;
            Ramal = String.Empty;
            Numero = String.Empty;
            Duracao = String.Empty;
            Valor = 0.0; 
        }
    }
}
