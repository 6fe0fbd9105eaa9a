/*
 * Holds one outgoing email: sender, reply-to, recipients, copies, subject, body and format, plus
 * the table and row it belongs to, its send status and an optional single attachment. The
 * constructor sets every string to empty, both dates to 1 January 1900 and Prioridade to 2. Anexo
 * is the one member left null.
 */
using System;

namespace CamadaMetadados
{
    public class Email
    {
        public int Idaut { get; set; }
        public int IdUsuario { get; set; }
        public string TpTab { get; set; }
        public int IdTabela { get; set; }
        public string Tipo { get; set; }
        public string Titulo { get; set; }
        public string DeNome { get; set; }
        public string DeEmail { get; set; }
        public string RespPara { get; set; }
        public string Para { get; set; }
        public string CCopia { get; set; }
        public string CCO { get; set; }
        /// <summary>
        /// Prioridade starts at 2, the only int field here with a non-zero default.
        /// </summary>
        public int Prioridade { get; set; }
        public DateTime DataHora { get; set; }
        public string Formato { get; set; }
        public string Corpo { get; set; }
        public int StatusEnv { get; set; }
        public DateTime DataHoraEnv { get; set; }
        public string MensErro { get; set; }
        public string NomeAnexo { get; set; }
        /// <summary>
        /// Anexo is a public field rather than a property, so code that reflects only over
        /// properties will not see it.
        /// </summary>
        public byte[] Anexo;

        public Email()
        {
            Idaut = 0;
            IdUsuario = 0;
            TpTab = String.Empty;
            IdTabela = 0;
            Tipo = String.Empty;
            Titulo = String.Empty;
            DeNome = String.Empty;
            DeEmail = String.Empty;
            RespPara = String.Empty;
            Para = String.Empty;
            CCopia = String.Empty;
            CCO = String.Empty;
            Prioridade = 2;
            DataHora = new DateTime(1900, 1, 1);
            Formato = String.Empty;
            Corpo = String.Empty;
            StatusEnv = 0;
            DataHoraEnv = new DateTime(1900, 1, 1);
            MensErro = String.Empty;
            NomeAnexo = String.Empty;
            // A null Anexo together with an empty NomeAnexo is the starting state, so callers must
            // check Anexo for null before reading its bytes or Length.
            Anexo = null;
        }
    }
}
