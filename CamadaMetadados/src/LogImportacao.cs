/*
 * Holds the summary of one import run: who ran it, the data source, when it ran, its duration,
 * counts of processes and entries imported or flagged, and a note.
 */
using System;

namespace CamadaMetadados
{
    public class LogImportacao
    {
        public string Executor { get; set; }
        public string Fonte_Dados { get; set; }
        public DateTime Data { get; set; }
        /// <summary>
        /// Duracao is a plain int count with no unit stated in this class, so it must be read in
        /// whatever unit the code that fills it uses.
        /// </summary>
        public int Duracao { get; set; }
        public int TProc_Erros { get; set; }
        public int TProc_Importados { get; set; }
        public int TProc_Alertas { get; set; }
        public int TAnd_Importados { get; set; }
        public int TAnd_Alertas { get; set; }
        public string Observacao { get; set; }

        public LogImportacao()
        {
            Executor = String.Empty;
            Fonte_Dados = String.Empty;
            // Data starts at 1 January 1900, like most other types here, and stays there until a
            // run sets it.
            Data = new DateTime(1900, 1, 1);
            Duracao = 0;
            TProc_Erros = 0;
            TProc_Importados = 0;
            TProc_Alertas = 0;
            TAnd_Importados = 0;
            TAnd_Alertas = 0;
            Observacao = String.Empty;
        }
    }
}
