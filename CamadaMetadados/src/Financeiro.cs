/*
 * Groups five financial record types: Cotacao for quoted values by date, CtaPagar for payables,
 * EventosCobr for charge instalments, Fatura for invoices and DebitePendente for pending amounts
 * per person. None of them calls another; each one only holds values and sets its own defaults.
 * Cotacao keeps its amount as decimal, while the other four use double, so moving amounts between
 * them needs a cast. Every DateTime field in these five types starts at 1 January 1900, and every
 * string starts empty.
 */
using System;

namespace CamadaMetadados
{
    // Tabela para armazenar os valores da tabela de cotação
    // dolar, euro, etc..
    public class Cotacao
    {
        /// <summary>
        /// Erro is a text slot for an error message; it starts empty, so a non-empty value means
        /// one was set after construction.
        /// </summary>
        public string Erro { get; set; }
        public int Idaut { get; set; }
        public DateTime Data { get; set; }
        public int Referencia { get; set; }
        public int NrValor { get; set; }
        /// <summary>
        /// Valor is decimal, so amounts read from Cotacao keep exact decimal digits; for example,
        /// 5.1 stays 5.1 rather than the nearest double.
        /// </summary>
        public decimal Valor { get; set; }

        public Cotacao()
        {
            Erro = String.Empty;
            Idaut = 0;
            Data = new DateTime(1900, 1, 1);
            Referencia = 0;
            NrValor = 0;
            Valor = 0;
        }
    }

    public class CtaPagar
    {
        public string Erro { get; set; }
        public int Idaut { get; set; }
        public string Nome { get; set; } // Nome do Fornecedor
        public string TipoDespesa { get; set; }
        public string Historico { get; set; }
        public DateTime Vencimento { get; set; }
        /// <summary>
        /// NrParcela starts at 0, and instalment numbers set later replace it.
        /// </summary>
        public int NrParcela { get; set; }
        public string Moeda { get; set; }
        public double Valor { get; set; }
        public double ValPag { get; set; }
        /// <summary>
        /// Quitado is a string, not a bool, so checks against it compare text and an empty string
        /// is the starting value.
        /// </summary>
        public string Quitado { get; set; }

        public CtaPagar()
        {
            Erro = String.Empty;
            Idaut = 0;
            Nome = String.Empty;
            TipoDespesa = String.Empty;
            Historico = String.Empty;
            Vencimento = new DateTime(1900, 1, 1);
            NrParcela = 0;
            Moeda = String.Empty;
            Valor = 0;
            ValPag = 0;
            Quitado = String.Empty;
        }
    }

    public class EventosCobr
    {
        public int Idaut { get; set; }
        /// <summary>
        /// Id is a string while Idaut is an int, so the two cannot be compared without a
        /// conversion.
        /// </summary>
        public string Id { get; set; }
        public string Nome { get; set; }
        public DateTime Vencimento { get; set; }
        public int NrParcela { get; set; }
        /// <summary>
        /// TotalParcela and NrParcela both start at 0; a record with a real instalment count, such
        /// as instalment 2 of 3, must set both.
        /// </summary>
        public int TotalParcela { get; set; }
        /// <summary>
        /// UsaCheque is an int flag, not a bool, and starts at 0; NrCheque and Banco hold the
        /// cheque details beside it.
        /// </summary>
        public int UsaCheque { get; set; }
        public int NrCheque { get; set; }
        public string Banco { get; set; }
        public double Valor { get; set; }

        public EventosCobr()
        {
            Idaut = 0;
            Id = String.Empty;
            Nome = String.Empty;
            Vencimento = new DateTime(1900, 1, 1);
            NrParcela = 0;
            TotalParcela = 0;
            UsaCheque = 0;
            NrCheque = 0;
            Banco = String.Empty;
            Valor = 0;
        }
    }

    public class Fatura
    {
        public string Erro { get; set; }
        public int Idaut { get; set; }
        public string TipoFatura { get; set; }
        public string NrFatura { get; set; }
        /// <summary>
        /// NrFatura and NrNFSe are separate strings, so an invoice may have one without the other;
        /// both start empty.
        /// </summary>
        public string NrNFSe { get; set; }
        public DateTime Emissao { get; set; }
        public double Valor { get; set; }
        public DateTime Vencimento { get; set; }
        /// <summary>
        /// Emissao, Vencimento and PrevPag all start at 1 January 1900, so an unset date cannot be
        /// told from a set one except by comparing against that value.
        /// </summary>
        public DateTime PrevPag { get; set; }
        public string Status { get; set; }
        public string Quitado { get; set; }
        public string MoedaFat { get; set; }
        /// <summary>
        /// IdCliente is a string here, unlike the int IdPessoa in DebitePendente.
        /// </summary>
        public string IdCliente { get; set; }
        public string CNPJ_CPF { get; set; }
        /// <summary>
        /// ValPag sits beside Valor; both start at 0, and an outstanding balance comes from
        /// subtracting one from the other.
        /// </summary>
        public double ValPag { get; set; }
        public string Cliente { get; set; }
        public string Telefone { get; set; }
        public string Email { get; set; }

        public Fatura()
        {
            Erro = String.Empty;
            Idaut = 0;
            TipoFatura = String.Empty;
            NrFatura = String.Empty;
            NrNFSe = String.Empty;
            Emissao = new DateTime(1900, 1, 1);
            Valor = 0;
            Vencimento = new DateTime(1900, 1, 1);
            PrevPag = new DateTime(1900, 1, 1);
            Status = String.Empty;
            Quitado = String.Empty;
            MoedaFat = String.Empty;
            IdCliente = String.Empty;
            CNPJ_CPF = String.Empty;
            ValPag = 0;
            Cliente = String.Empty;
            Telefone = String.Empty;
            Email = String.Empty;
        }
    }

    public class DebitePendente
    {
        public string Erro { get; set; }
        public int IdPessoa { get; set; }
        /// <summary>
        /// Id, IdPessoa and IdDebite are three separate int keys, and all start at 0.
        /// </summary>
        public int Id { get; set; }
        public string Nome { get; set; }
        public string Email { get; set; }
        public int IdDebite { get; set; }
        public string NrPasta { get; set; }
        public DateTime DataSol { get; set; }
        /// <summary>
        /// DataSol and DataPag both start at the 1900 default.
        /// </summary>
        public DateTime DataPag { get; set; }
        public string Moeda { get; set; }
        public double Valor { get; set; }

        public DebitePendente()
        {
            Erro = String.Empty;
            IdPessoa = 0;
            Id = 0;
            Nome = String.Empty;
            Email = String.Empty;
            IdDebite = 0;
            NrPasta = String.Empty;
            DataSol = new DateTime(1900, 1, 1);
            DataPag = new DateTime(1900, 1, 1);
            Moeda = String.Empty;
            Valor = 0;
        }
    }
}
