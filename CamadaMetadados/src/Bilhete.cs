/*
 * Carries one record with time, extension, number, duration and value. The constructor gives every
 * string an empty value, every number zero and DataHora the 1900 default.
 */
using System;

namespace CamadaMetadados
{
    public class Bilhete
    {
        public string Erro { get; set; }
        public int Idaut { get; set; }
        public int Tipo { get; set; }
        public DateTime DataHora { get; set; }
        public string Ramal { get; set; }
        public string Notas { get; set; }
        public string Numero { get; set; }
        public int Duracao { get; set; }
        /// <summary>
        /// Valor is a double here, but Cotacao.Valor is a decimal, so moving amounts between the
        /// two types needs an explicit cast.
        /// </summary>
        public double Valor { get; set; }
        public int IdPessoa { get; set; }
        public int IdProcesso { get; set; }
        public string Justificativa { get; set; }
        public int FlagTransf { get; set; }

        public Bilhete()
        {
            Erro = String.Empty;
            Idaut = 0;
            Tipo = 0;
            DataHora = new DateTime(1900, 1, 1);
            Ramal = String.Empty;
            Notas = String.Empty;
            Numero = String.Empty;
            Duracao = 0;
            Valor = 0.0;
            IdPessoa = 0;
            IdProcesso = 0;
            Justificativa = String.Empty;
            FlagTransf = 0;
        }
    }
}
