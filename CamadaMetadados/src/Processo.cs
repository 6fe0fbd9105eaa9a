/*
 * Holds one process record: numbers, court and case details, parties and lawyers, the linked
 * person and team, folder and title, a closed flag, and its entries in Andamentos. Alerta and Erro
 * carry text messages back to callers. The constructor creates an empty list for Andamentos and
 * sets its dates from the clock instead of the 1900 default used elsewhere.
 */
using System;
using System.Collections.Generic;

namespace CamadaMetadados
{
    public class Processo
    {
        /* Usada na Importação de processos especial, retorna aqui os alertas
         */
        public string Alerta { get; set; }
        public string Erro { get; set; }
        public int Idaut { get; set; }
        public int IdProcesso { get; set; }
        public string NrProcesso { get; set; }
        public string NrUnificado { get; set; }
        public string Tribunal { get; set; }
        public string Vara { get; set; }
        public string Comarca { get; set; }
        public string OficioRegistro { get; set; }
        public string TipoAcao { get; set; }
        public string Assunto { get; set; }
        public string Classe { get; set; }
        public string Autor { get; set; }
        public string Reu { get; set; }
        public string Advogados { get; set; }
        public int Instancia { get; set; }
        /// <summary>
        /// Andamentos has a public setter, so a caller can replace the list, including with null,
        /// after construction.
        /// </summary>
        public List<Andamento> Andamentos { get; set;}
        public int UltControle {get; set;}
        public DateTime UltImportacao {get; set;}
        public int IdPessoa { get; set; }
        public string Cliente { get; set; }
        public DateTime UltAndam { get; set; }
        public int IdEquipe { get; set; }
        public string Equipe { get; set; }
        public string NrPasta { get; set; }
        public string Titulo { get; set; }
        public bool Encerrado { get; set; }

        public Processo()
        {
            Alerta = String.Empty;
            Erro = String.Empty;
            Idaut = 0;
            IdProcesso = 0;
            NrProcesso = String.Empty;
            NrUnificado = string.Empty;
            Tribunal = string.Empty;
            Vara = string.Empty;
            Comarca = string.Empty;
            OficioRegistro = string.Empty;
            TipoAcao = string.Empty;
            Assunto = string.Empty;
            Classe = string.Empty;
            Autor = string.Empty;
            Reu = string.Empty;
            Advogados = string.Empty;
            // Instancia starts at 1 rather than 0.
            Instancia = 1;
            // A fresh empty list lets callers Add entries right away without a null check.
            Andamentos = new List<Andamento>();
            UltControle = 0;
            // UltImportacao starts at the moment of construction, so a new object looks as if it
            // was just imported.
            UltImportacao = DateTime.Now;
            IdPessoa = 0;
            Cliente = string.Empty;
            // UltAndam starts 30 days before construction; for example, an object built on day 31
            // of a month starts with day 1 of that month.
            UltAndam = DateTime.Now.AddDays(-30);
            IdEquipe = 0;
            Equipe = string.Empty;
            NrPasta = string.Empty;
            Titulo = string.Empty;
            Encerrado = false;
        }
    }
}
