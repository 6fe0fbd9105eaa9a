/*
 * Holds one dated entry of the kind that Processo collects in its Andamentos list. The constructor
 * sets every string to String.Empty, every int to 0 and Data to 1 January 1900, so a new object
 * never holds null text or DateTime.MinValue.
 */
using System;

namespace CamadaMetadados
{
    public class Andamento
    {
        public int Idaut { get; set; }
        public int IdProcesso { get; set; }
        public int IdDesdProc { get; set; }
        public string NrProcesso { get; set; }
        public DateTime Data { get; set; }
        public string TipoAndamento { get; set; }
        public int IdTpAcomp { get; set; }
        public int Interno { get; set; }
        public string Historico { get; set; }
        public string Observacoes { get; set; }
        public int Controle { get; set; }
        public int CodPublicacao { get; set; }
        public string CodigoHash { get; set; }
        public int Origem { get; set; }
        public string Diario { get; set; }
        public int IdServico { get; set; }

        public Andamento()
        {
            Idaut = 0;
            IdProcesso = 0;
            IdDesdProc = 0;
            NrProcesso = String.Empty;
            // 1 January 1900 is the default date for most types in this namespace, so code that
            // needs to tell an unset date from a real one can compare against that value.
            Data = new DateTime(1900, 1, 1);
            TipoAndamento = String.Empty;
            IdTpAcomp = 0;
            Interno = 0;
            Historico = String.Empty;
            Observacoes = String.Empty;
            Controle = 0;
            CodPublicacao = 0;
            CodigoHash = String.Empty;
            Origem = 0;
            Diario = String.Empty;
            IdServico = 0;
        }
    }
}
