/*
 * Holds one print job as reported by a printer: job id, time, printer, computer, user, document,
 * page count, status and a link to a log record.
 */
using System;

namespace CamadaMetadados
{
    public class Impressao
    {
        public int JobId { get; set; }
        public DateTime dataHora { get; set; }
        public string Impressora { get; set; }
        public string Computador { get; set; }
        public string Usuario { get; set; }
        public string Documento { get; set; }
        public int TotalPaginas { get; set; }
        public string Status { get; set; }
        public int IdLogPrinter { get; set; }

        public Impressao()
        {
            JobId = 0;
            // Unlike most types here, the default time is 30 days before the moment of
            // construction rather than a fixed 1900 date, so two objects built on different days
            // start with different values.
            dataHora = DateTime.Now.AddDays(-30);
            Impressora = String.Empty;
            Computador = String.Empty;
            Usuario = String.Empty;
            Documento = String.Empty;
            TotalPaginas = 0;
            Status = String.Empty;
            IdLogPrinter = 0;
        }
    }
}
