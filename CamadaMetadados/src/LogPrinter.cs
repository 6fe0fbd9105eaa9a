/*
 * Holds one printed-document log record: printer, user, machine and document, when it printed,
 * copies and pages, and links to a user, a process and a print server number.
 */
using System;

namespace CamadaMetadados
{
    public class LogPrinter
    {
        public int Idaut { get; set; }
        public int Id { get; set; }
        public string Impressora { get; set; }
        public string Usuario { get; set; }
        public string Maquina { get; set; }
        public string Documento { get; set; }
        public DateTime DataHoraT { get; set; }
        /// <summary>
        /// NrVias and PaginasImpr are separate counts that both start at 0; a record for 3 copies
        /// of a 4-page document needs both set, since neither is derived from the other.
        /// </summary>
        public int NrVias { get; set; }
        public int IdUsuario { get; set; }
        public int IdProcesso { get; set; }
        public string Justificativa { get; set; }
        public int FlagTransf { get; set; }
        public int PaginasImpr { get; set; }
        public int ServidorImpNr { get; set; }

        public LogPrinter()
        {
            Idaut = 0;
            Id = 0;
            Impressora = String.Empty;
            Usuario = String.Empty;
            Maquina = String.Empty;
            Documento = String.Empty;
            // DataHoraT starts at 1 January 1900, the usual unset-date default here.
            DataHoraT = new DateTime(1900, 1, 1);
            NrVias = 0;
            IdUsuario = 0;
            IdProcesso = 0;
            Justificativa = string.Empty;
            FlagTransf = 0;
            PaginasImpr = 0;
            ServidorImpNr = 0;
        }
    }
}
