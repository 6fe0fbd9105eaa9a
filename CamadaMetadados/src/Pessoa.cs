/*
 * Holds one person record with contact details, last-activity dates, birthday day and month, and
 * folder, title and volume fields. Tipo separates two kinds of person, and the constructor fills
 * every string with empty text and every date with 1 January 1900.
 */
using System;

namespace CamadaMetadados
{
    /* Campo Tipo = 1 (Pessoa Fisica)
     * Campo Tipo = 2 (Pessoa Juridica)
     */
    public class Pessoa
    {
        public int Idaut {get; set;}
        public DateTime DataCadastro {get; set;}
        public string Classe {get; set;}
        public int Tipo {get; set;}
        /// <summary>
        /// Id is a string key kept apart from the int Idaut.
        /// </summary>
        public string Id { get; set; }
        public string Nome { get; set; }
        public string Apelido { get; set; }
        public string Origem { get; set; }
        public string CNPJ_CPF { get; set; }
        public string Telefone { get; set; }
        public int Inadimplencia { get; set; }
        public DateTime UltimoServ { get; set; }
        public DateTime UltimaImp { get; set; }
        public DateTime UltimaAtv { get; set; }
        public string Email {get; set;}
        public string EmailP { get; set; }
        public string Celular { get; set; }
        /// <summary>
        /// DiaNasc and MesNasc are strings kept apart, with no year, so building a date from them
        /// needs parsing plus a year taken from elsewhere.
        /// </summary>
        public string DiaNasc { get; set; }
        public string MesNasc { get; set; }
        public DateTime UltimoEmpr { get; set; }
        public DateTime DataDev { get; set; }
        public string NrPasta { get; set; }
        public string Titulo { get; set; }
        public string NrVolume { get; set; }
        public int Status { get; set; }

        public Pessoa()
        {
            Idaut = 0;
            DataCadastro = new DateTime(1900, 1, 1);
            Classe = string.Empty;
            // Tipo starts at 0, which is neither 1 nor 2, so a new Pessoa has no type until one is
            // set.
            Tipo = 0;
            Id = string.Empty;
            Nome = string.Empty;
            Apelido = string.Empty;
            Origem = string.Empty;
            CNPJ_CPF = string.Empty;
            Telefone = string.Empty;
            Inadimplencia = 0;
            UltimoServ = new DateTime(1900, 1, 1);
            UltimaImp = new DateTime(1900, 1, 1);
            UltimaAtv = new DateTime(1900, 1, 1);
            Email = string.Empty;
            EmailP = string.Empty;
            Celular = string.Empty;
            DiaNasc = string.Empty;
            MesNasc = string.Empty;
            UltimoEmpr = new DateTime(1900, 1, 1);
            DataDev = new DateTime(1900, 1, 1);
            NrPasta = string.Empty;
            Titulo = string.Empty;
            NrVolume = string.Empty;
            Status = 0;
        }
    }
}
