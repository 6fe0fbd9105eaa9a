/*
 * Holds one calendar or activity entry: who created it and who it is assigned to, the linked
 * person and process, reminder settings and display colours and font. The constructor leaves no
 * string null and sets every DateTime field to 1 January 1900, so the object can be written out or
 * shown before any field is filled. Most numbers start at 0, with two exceptions: FontSize starts
 * at 8 and Atribuido at 1. Several values that look numeric or time-based are kept as strings
 * (colours, reminder flags, start and end times), so readers must parse them before doing
 * arithmetic.
 */
using System;

namespace CamadaMetadados
{
    public class Calendario
    {
        public int Idaut { get; set; }
        public int IdAtividade { get; set; }
        public DateTime ProximoAviso { get; set; }
        public DateTime DataHora { get; set; }
        public DateTime CreatedOn { get; set; }
        public int CreatedBy { get; set; }
        public string NomeAtribuido { get; set; }
        public string Assunto { get; set; }
        public string Notas { get; set; }
        public string Cliente { get; set; }
        public string Empresa { get; set; }
        public string NrPasta { get; set; }
        public string Titulo { get; set; }
        public string NrUnificado { get; set; }
        public string NrProcesso { get; set; }
        public string Autor { get; set; }
        public string Reu { get; set; }
        public string Criador { get; set; }
        public string Destinatario { get; set; }
        public string Email { get; set; }
        public int IdUsuario { get; set; }
        /// <summary>
        /// Hora is free text kept apart from DataHora; nothing in this class keeps the two in step,
        /// so code that changes one must update the other itself.
        /// </summary>
        public string Hora { get; set; }
        public string Modo { get; set; }
        public string Tipo { get; set; }
        public string Contact { get; set; }
        public string ContactId { get; set; }
        public string BackColor { get; set; }
        public string FontColor { get; set; }
        public string FontStyle { get; set; }
        public int FontSize { get; set; }
        public string Priority { get; set; }
        public string Reminder { get; set; }
        public string ReminderTime { get; set; }
        public DateTime ReminderDate { get; set; }
        public int Status { get; set; }
        public int IdDesdProc { get; set; }
        public int IdPessoa { get; set; }
        public int IdProcesso { get; set; }
        public int IdTipoCompr { get; set; }
        public int EntryId { get; set; }
        public int FlagTransf { get; set; }
        /// <summary>
        /// StartDate and EndDate are DateTime values, while StartTime and EndTime below are
        /// separate strings; a full start or end moment comes from combining each pair.
        /// </summary>
        public DateTime StartDate { get; set; }
        public string ShowTimeAs { get; set; }
        public DateTime EndDate { get; set; }
        public string Location { get; set; }
        public int AlarmLeadIndex { get; set; }
        public string AllDay { get; set; }
        public string StartTime { get; set; }
        public string EndTime { get; set; }
        public string TpOrigem { get; set; }
        public int IdOrigem { get; set; }
        public string TipoEvento { get; set; }
        public int IdEvento { get; set; }
        public int Atribuido { get; set; }
        public string Lembrete { get; set; }
        public int DireitosUsu { get; set; }
        public int Concluido { get; set; }
        public string EmailContato { get; set; }
        public int TipoAlerta { get; set; }
        public int IdEquipe { get; set; }

        public Calendario()
        {
            Idaut = 0;
            IdAtividade = 0;
            ProximoAviso = new DateTime(1900, 1, 1);
            DataHora = new DateTime(1900, 1, 1);
            CreatedOn = new DateTime(1900, 1, 1);
            CreatedBy = 0;
            NomeAtribuido = String.Empty;
            Assunto = String.Empty;
            Notas = String.Empty;
            Empresa = String.Empty;
            Cliente = String.Empty;
            NrPasta = String.Empty;
            Titulo = String.Empty;
            NrUnificado = String.Empty;
            NrProcesso = String.Empty;
            Autor = String.Empty;
            Reu = String.Empty;
            Criador = String.Empty;
            Destinatario = String.Empty;
            Email = String.Empty;
            IdUsuario = 0;
            Hora = String.Empty;
            Modo = String.Empty;
            Tipo = String.Empty;
            Contact = String.Empty;
            ContactId = String.Empty;
            // 16777215 equals 0xFFFFFF written in decimal; the value is kept as text, so it must
            // be parsed as an integer before use as a colour.
            BackColor = "16777215"; // White
            // Also stored as text; the value is negative, so any parsing must accept a leading
            // minus sign.
            FontColor = "-16777208";
            FontStyle = String.Empty;
            // 8 is the default font size, one of only two int fields here that do not start at 0.
            FontSize = 8;
            Priority = String.Empty;
            // Reminder and Lembrete both start as the string "0" rather than as an int, so a test
            // for them must compare text, not numbers.
            Reminder = "0";
            // Kept as "HH:mm" text; "00:00" is the starting value, and ReminderDate holds the
            // matching date part separately.
            ReminderTime = "00:00";
            ReminderDate = new DateTime(1900, 1, 1);
            Status = 0;
            IdDesdProc = 0;
            IdPessoa = 0;
            IdProcesso = 0;
            IdTipoCompr = 0;
            EntryId = 0;
            FlagTransf = 0;
            StartDate = new DateTime(1900, 1, 1);
            ShowTimeAs = String.Empty;
            EndDate = new DateTime(1900, 1, 1);
            Location = String.Empty;
            AlarmLeadIndex = 0;
            AllDay = String.Empty;
            StartTime = String.Empty;
            EndTime = String.Empty;
            TpOrigem = String.Empty;
            IdOrigem = 0;
            TipoEvento = String.Empty;
            IdEvento = 0;
            // Atribuido starts at 1 rather than 0, so a new entry does not look like one with the
            // flag cleared.
            Atribuido = 1;
            Lembrete = "0";
            DireitosUsu = 0;
            Concluido = 0;
            EmailContato = String.Empty;
            TipoAlerta = 0;
            IdEquipe = 0;
        }
    }
}
