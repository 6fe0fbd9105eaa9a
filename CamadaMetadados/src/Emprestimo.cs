/*
 * Holds one loan record: who has the item, the loan and return dates, and the folder, title and
 * volume involved. Every string starts empty and both dates start at 1 January 1900.
 */
using System;

namespace CamadaMetadados
{
    public class Emprestimo
    {
        public string Erro { get; set; }
        public int Idaut { get; set; }
        public int IdPessoa { get; set; }
        public string NomePessoa { get; set; }
        public DateTime DataEmpr { get; set; }
        public DateTime DataDev { get; set; }
        public string NrPasta { get; set; }
        public string Titulo { get; set; }
        public string NrVolume { get; set; }
        public string Observ { get; set; }

        public Emprestimo()
        {
            Erro = String.Empty;
            Idaut = 0;
            IdPessoa = 0;
            NomePessoa = String.Empty;
            DataEmpr = new DateTime(1900, 1, 1);
            // DataDev shares the 1900 default with DataEmpr, so a loan with no return recorded yet
            // still has a date value in DataDev; compare against the default to tell the two
            // apart.
            DataDev = new DateTime(1900, 1, 1);
            NrPasta = String.Empty;
            Titulo = String.Empty;
            NrVolume = String.Empty;
            Observ = String.Empty;
        }
    }
}
