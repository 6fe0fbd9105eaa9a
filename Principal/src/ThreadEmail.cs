/*
 * Runs one background pass of outgoing mail. It first sends the messages already stored in the
 * e-mail table, then queues reminder and birthday mail, and, when the constructor flag is set, the
 * daily reports and the weekday alerts. Queuing means inserting an Email row with StatusEnv 0
 * through DBEmail.IncluirEmail. Sending happens only in EmailsDesktop, which passes each stored
 * row to enviar and writes the outcome back with atualizaStatusEnv. Most report methods load rows,
 * group consecutive rows by a key, build an HTML body whose text values go through Html, and queue
 * one row per recipient address.
 */
using Amazon;
using CamadaDados;
using CamadaMetadados;
using Principal.Alnevo;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Mail;
using System.Reflection;
using System.Threading;
using System.Web.Services;

namespace Principal
{
    /// <summary>
    /// The constructor launches the pass. Its outcome can be seen only through the database, the
    /// log and the static fields below, which ProcessaEmails resets and fills while the thread
    /// runs.
    /// </summary>
    public class ThreadEmail
    {
        /// <summary>
        /// When true, ProcessaEmails also runs the daily reports and the weekday alert block. When
        /// false, the pass only sends stored mail, queues reminders and catches up the birthday
        /// report.
        /// </summary>
        private bool viradaDia = false;
        /// <summary>
        /// Holds the credentials that enviar assigned for the most recent SMTP sender type; the
        /// routes through EnviadorAmazon leave it unchanged. The SMTP error log and the failure
        /// summary in ProcessaEmails read its UserName, so they show the last account assigned,
        /// which can belong to an earlier message.
        /// </summary>
        private NetworkCredential credenciais;
        /// <summary>
        /// Counts enviar results that came back "OK", from either SMTP or EnviadorAmazon. It is
        /// reset at the start of each pass and reported in the failure summary.
        /// </summary>
        public static int contadorEmailsExito;
        /// <summary>
        /// Counts only exceptions thrown by the SMTP send. Errors that enviar returns as text, such
        /// as a blank host or no recipients, do not raise it. Any value above zero at the end of
        /// ProcessaEmails triggers the summary. All four of these fields are static, so every
        /// instance reads and resets the same values.
        /// </summary>
        public static int contadorEmailsErros;
        /// <summary>
        /// Recipient lists of failed SMTP sends joined with " | ". It starts empty each pass and is
        /// emptied again after the summary is sent.
        /// </summary>
        public static string contaEmailsErros;
        /// <summary>
        /// Text of the most recent SMTP exception, prefixed with "(Local): ". A later failure
        /// overwrites it, so the summary carries only the last one.
        /// </summary>
        public static string ultimoErroEmail;
        public ThreadEmail(bool _viradaDia) //caso seja true, significa que é para enviar relatorios
        {
            // The flag is stored before the thread starts, so ProcessaEmails always sees the value
            // passed here.
            viradaDia = _viradaDia;
            // The thread uses default settings, so it is a foreground thread that keeps the
            // process alive until the pass ends. No reference to it is kept, so the caller cannot
            // join or stop it.
            Thread threadEmail = new Thread(new ThreadStart(ProcessaEmails));
            threadEmail.Start();
        }

        private void ProcessaEmails()
        {
            // Set before any work so other code can see that a pass is running. It is cleared as
            // the last statement of this method.
            Servidor.executandoEmail = true;
            // The counters are reset here and the error fields again after the summary, so each
            // summary covers only the sends of the current pass.
            contadorEmailsExito = 0;
            contadorEmailsErros = 0;
            contaEmailsErros = "";
            ultimoErroEmail = "";
            // Stored mail is sent first. The rows queued later in this same pass are inserted
            // after EmailsDesktop has loaded its list, so this call does not send them.
            EmailsDesktop();
            // Reminders are queued on every pass, whatever the flag, so they do not wait for the
            // daily block.
            EmailsLembretes(); 
            // Catch-up for the birthday report, driven by DataUEAniv, the last day the report was
            // handled. When that day is more than 365 days back, the date is only moved to today
            // and no report is produced for any missed day, today included.
            if (Servidor.parametro.DataUEAniv.Date.AddDays(365) < DateTime.Now)
            {
                // Only the date part is stored, so the comparison with DateTime.Now.Date in the
                // catch-up loop lines up on the next pass.
                DateTime hoje = DateTime.Now.Date;
                DBParametro dbParametro = new DBParametro();
                dbParametro.atualizarDataUEAniv(hoje);
                Servidor.parametro.DataUEAniv = hoje;
            }
            else
            {
                // One Aniversariantes call per day after DataUEAniv, up to and including today.
                // Example: DataUEAniv three days back gives calls for two days back, yesterday and
                // today; DataUEAniv equal to today gives none.
                DateTime contData = Servidor.parametro.DataUEAniv.Date;
                // A blank DestAniv stops the loop before any call, so DataUEAniv is not moved
                // forward and the days stay pending. Each call writes today, not contData, to
                // DataUEAniv, while the loop advances its local copy, so a day whose report fails
                // is logged and passed over, not retried.
                while (contData < DateTime.Now.Date && !Servidor.parametro.DestAniv.Equals(""))
                {
                    contData = contData.AddDays(1);
                    Aniversariantes(contData);
                }
            }
            // Daily block. Its order sets the order in which queued rows are inserted; none of
            // them is sent by this pass, because EmailsDesktop has already run.
            if (viradaDia)
            {
                ControleLog.GravaLog("Disparado Envio de Emails do dia " + DateTime.Now + ".", 1004);
                EmailsParcelasContratos();
                // EMailCompr selects the agenda mail: 1 queues the daily list every day, 2 queues
                // only the seven-day list and only on Saturdays, and 3 queues the daily list every
                // day plus the seven-day list on Saturdays. Any other value queues no agenda.
                // DayOfWeek.ToString returns the English enum name whatever the culture, so the
                // upper-case comparison does not vary.
                if (Servidor.parametro.EMailCompr == 1)
                    EmailsCompromissos(1);
                else if ((Servidor.parametro.EMailCompr == 2) && (DateTime.Now.DayOfWeek.ToString().ToUpper().Equals("SATURDAY")))
                    EmailsCompromissos(2);
                else if (Servidor.parametro.EMailCompr == 3)
                {
                    // On Saturdays in mode 3 the weekly list is queued before the daily one, and
                    // both use the same query method with different modo values.
                    if (DateTime.Now.DayOfWeek.ToString().ToUpper().Equals("SATURDAY"))
                        EmailsCompromissos(2);
                    EmailsCompromissos(1);
                }                
                EmailCompPossivelAudiencia();
                // The team mail of processes with new entries runs here only when HoraImport is
                // blank; with HoraImport set, this pass does not call it.
                if (Servidor.parametro.HoraImport.Trim().Equals(""))
                    ProcessosComAndamentos();
                // DiasEnvioAtraso is read as a day-of-week mask with Monday first, one character
                // per day, where "1" means send. For example, "1000100" sends on Monday and
                // Friday. Because of short-circuiting, only today's position is read. A string
                // shorter than 7 characters (empty when not set) is padded with blanks, so the
                // days it does not reach are not sent.
                if ((DateTime.Now.DayOfWeek.ToString().ToUpper().Equals("MONDAY") && Servidor.parametro.DiasEnvioAtraso.PadRight(7).Substring(0, 1).Equals("1")) || (DateTime.Now.DayOfWeek.ToString().ToUpper().Equals("TUESDAY") && Servidor.parametro.DiasEnvioAtraso.PadRight(7).Substring(1, 1).Equals("1")) || (DateTime.Now.DayOfWeek.ToString().ToUpper().Equals("WEDNESDAY") && Servidor.parametro.DiasEnvioAtraso.PadRight(7).Substring(2, 1).Equals("1")) || (DateTime.Now.DayOfWeek.ToString().ToUpper().Equals("THURSDAY") && Servidor.parametro.DiasEnvioAtraso.PadRight(7).Substring(3, 1).Equals("1")) || (DateTime.Now.DayOfWeek.ToString().ToUpper().Equals("FRIDAY") && Servidor.parametro.DiasEnvioAtraso.PadRight(7).Substring(4, 1).Equals("1")) || (DateTime.Now.DayOfWeek.ToString().ToUpper().Equals("SATURDAY") && Servidor.parametro.DiasEnvioAtraso.PadRight(7).Substring(5, 1).Equals("1")) || (DateTime.Now.DayOfWeek.ToString().ToUpper().Equals("SUNDAY") && Servidor.parametro.DiasEnvioAtraso.PadRight(7).Substring(6, 1).Equals("1")))
                { 
                    // Runs only on the weekdays picked by DiasEnvioAtraso above; each alert below
                    // then has its own gate.
                    ControleLog.GravaLog("Disparado Envio de Emails de Alertas, nos dias de semana definidos.", 1005);
                    // Both financial reports mail only the DestFluxoC lines, so with that field
                    // blank neither is built.
                    if (!Servidor.parametro.DestFluxoC.Equals(""))
                    {
                        FaturasPendentes();
                        CtaPagarPendentes();
                    }
                    // Not gated here, because each pending item also goes to the person it belongs
                    // to, besides the DestFluxoC lines.
                    DebitesPendentes();
                    // LembrImpTel must be exactly 1; any other value skips the pending
                    // classification mail.
                    if (Servidor.parametro.LembrImpTel == 1)
                        ClassificacaoPend();
                    // ServicoAtraso mails only the DestAtraso lines, so a blank value skips it.
                    if (!Servidor.parametro.DestAtraso.Equals(""))
                        ServicoAtraso();
                    // DiasAtrsAndam is both switch and threshold: zero or less turns the report
                    // off, and a positive value is the number of idle days passed to
                    // processosParados.
                    if (Servidor.parametro.DiasAtrsAndam > 0)
                        ProcessosParados();
                    // A blank DestEmprestimos skips the loan report, so in this flow the copy to
                    // DestEmprestimos inside EnviaEmailEmprestimos always has a target.
                    if (!Servidor.parametro.DestEmprestimos.Equals(""))
                        EmprestimoAtraso();
                }
            }

            // The summary runs only when at least one SMTP send threw during this pass; errors
            // returned as text do not trigger it.
            if (contadorEmailsErros > 0)
            {
                // A failed report is logged, so the pass still ends and clears executandoEmail.
                try
                {
                    //manda email avisando dos erros no envio de emails.
                    Principal.Alnevo.AlnevoWS ALNEVO = new Principal.Alnevo.AlnevoWS();
                    // A timeout of -1 removes the client-side time limit, so a slow service holds
                    // this thread, and with it executandoEmail, until it answers or the connection
                    // fails.
                    ALNEVO.Timeout = -1;
                    // The summary carries both counters, the failed recipient lists and the last
                    // exception text, plus the UserName of credenciais as left by the last enviar
                    // call that assigned it.
                    string msgFim = "\n Quantidade de emails com exito: " + contadorEmailsExito + ". \n Quantidade de emails com erro: " + contadorEmailsErros + "(" + contaEmailsErros + "). \n Último erro registrado: " + ultimoErroEmail + " | REMETENTE: " + credenciais.UserName;
                    // Arguments are the client code, the text prefixed with the running assembly's
                    // version, the current time as text, and two fixed codes.
                    ALNEVO.AlertasFenviZa(Servidor.parametro.CodCliente.ToString(), "FenviZa Vs. " + Assembly.GetExecutingAssembly().GetName().Version.ToString() + " - Problema no envio de e-mails (geral): " + msgFim, DateTime.Now.ToString(), "M", "ERRO");
                }
                catch (Exception e)
                {
                    ControleLog.GravaErro("Erro ao se comunicar com webservice para noticicações. Detalhes: " + e.ToString(), 45);
                }
                // Only the error fields are cleared here; contadorEmailsExito and ultimoErroEmail
                // keep their values until the next pass resets them.
                contadorEmailsErros = 0;
                contaEmailsErros = "";
            }

            // Reached even when the summary call failed, since that failure is caught and logged
            // above.
            Servidor.executandoEmail = false;
        }
        
        /// <summary>
        /// Converts any value to text and HTML-encodes it, so characters such as "&lt;", "&gt;" and
        /// "&amp;" show as text in the mail body. Example: "A &amp; B &lt;x&gt;" becomes "A
        /// &amp;amp; B &amp;lt;x&amp;gt;". Convert.ToString turns a null object into an empty
        /// string. Numbers, dates and configuration labels elsewhere in this class are concatenated
        /// without it.
        /// </summary>
        private static string Html(object valor)
        {
            return WebUtility.HtmlEncode(Convert.ToString(valor));
        }

        /// <summary>
        /// Builds one daily mail listing contract installments and a day total, and queues it for
        /// each DestFluxoC line. ConsultaParcelas(false) supplies the rows and
        /// ConsultaParcelas(true) the total, read from the Valor of its first item. With no
        /// installment rows no mail is built, whatever the total query returns.
        /// </summary>
        private void EmailsParcelasContratos()
        {
            try
            {
                DBEventosCobr dbEvent = new DBEventosCobr();                
                List<EventosCobr> listaParcelas = dbEvent.ConsultaParcelas(false);
                List<EventosCobr> listaTotal = dbEvent.ConsultaParcelas(true);
                if (listaParcelas.Count > 0)
                {
                    string corpo = "<html><head></head><title>E-mail enviado pelo Alnevo</title><body>" +
                    "<hr size=1 width='100%' align='center' color='#1E528C'>" +
                    "<center><img src='https://www.alertas.example/imagens/cabecalho.jpg' border='0'></center>" +
                    "<hr size=1 width='100%' align='center' color='#1E528C'>" +
                    "<center><font size='5'>Vencimento de Parcelas em Contratos do dia "+CamadaDados.Conversores.MontaData(DateTime.Now)+".</font></center>" +
                    "<br><table width='100%' border='1' color='#1E528C' cellspacing='0' cellpadding='0'" +
                    "<tr>" +
                    "  <td align='center'>Id</td>" +                    
                    "  <td align='center'>Cliente</td>" +                    
                    "  <td align='center'>Parcela</td>" +
                    "  <td align='center'>Tipo Doc.</td>" +
                    "  <td align='center'>Banco</td>" +
                    "  <td align='center'>Valor</td>" +
                    "</tr>";
                    // Each row shows the installment as number over count, for example 2/10, and
                    // the value with two decimals in the current culture's format.
                    foreach (EventosCobr evento in listaParcelas)
                    {
                        corpo = corpo + "<tr>" +
                      "<td align='center'>" + evento.Id + "</td>" +                        
                      "<td align='center'>" + Html(evento.Nome) + "</td>" +                        
                      "<td align='center'>" + evento.NrParcela + "/" + evento.TotalParcela + "</td>";
                        // UsaCheque picks the document label: 1 and 2 each have their own label,
                        // and any other value, zero included, is shown as billing.
                        if (evento.UsaCheque == 1)
                            corpo = corpo + "<td align='center'>Cheque</td>";
                        else if (evento.UsaCheque == 2)
                            corpo = corpo + "<td align='center'>boleto</td>";
                        else
                            corpo = corpo + "<td align='center'>Faturamento</td>";
                        corpo = corpo + "<td align='center'>" + Html(evento.Banco) + "</td>" +
                      "<td align='center'>"+String.Format("{0:N2}", evento.Valor) + "</td>";
                    }

                    corpo = corpo + "</tr></table>"+
                       "<br><br><table width='40%' align='center' border='1' bgcolor='DCDCDC' color='#1E528C' cellspacing='0' cellpadding='0'" +
                       "<tr>" +
                       "  <td align='center'>Total do Dia</td>" +                       
                       "</tr>" +
                       "<tr>" +
                       "  <td align='center'>" + String.Format("{0:N2}", listaTotal[0].Valor) + "</td>" +
                       "</tr>" +
                       "</table>" +
                       "<br><hr size=1 width='100%' align='center' color='#1E528C'></body></html>";
                    // Splitting on the character array splits on CR and on LF separately, so two
                    // lines separated by CRLF give three entries, the middle one empty. Empty and
                    // whitespace entries are skipped without a log entry, and a nonblank entry
                    // without "@" is only logged.
                    string[] emailsGlobais = Servidor.parametro.DestFluxoC.Split("\r\n".ToCharArray());
                    for (int i = 0; i < emailsGlobais.Length; i++)
                    {
                        if (!emailsGlobais[i].Trim().Equals("") && emailsGlobais[i].Trim().Contains("@"))
                        {
                            // The same body goes to every recipient as its own queued row. TpTab
                            // "N" matches none of the sender branches in enviar, so these rows go
                            // through EnviadorAmazon when they are sent.
                            Email email = new Email();
                            email.IdUsuario = 0;
                            email.TpTab = "N";
                            email.IdTabela = 0;
                            email.Tipo = "S";
                            email.Titulo = "Alnevo - Vencimento de Parcelas em Contratos do dia";
                            email.Para = emailsGlobais[i];
                            email.DataHora = DateTime.Now;
                            email.Formato = "H";
                            email.Corpo = corpo;
                            email.StatusEnv = 0;
                            DBEmail dbEmail = new DBEmail();
                            dbEmail.IncluirEmail(email);
                        }
                        else
                            if (!emailsGlobais[i].Trim().Equals("") && !emailsGlobais[i].Trim().Contains("@"))
                            ControleLog.GravaLog("E-mail inválido! (" + emailsGlobais[i].Trim() + ").", 2015);
                    }
                }
            }
            catch (Exception erro)
            {
                ControleLog.GravaErro("Erro Thread Email: " + erro.ToString(), 12);
            }
        }

        /// <summary>
        /// Turns pending reminders into individual mails. VerificaLembretes gates the
        /// BuscaLembretes query, whose argument comes from Servidor.alertaCompr. A failure in
        /// either is logged and leaves the list empty, so the method ends without queuing or
        /// discarding anything.
        /// </summary>
        private void EmailsLembretes()
        {
            try
            {
                DBCalendario dbCalendario = new DBCalendario();               
                List<Calendario> list = new List<Calendario>();
                try 
                { 
                    if (dbCalendario.VerificaLembretes())
                        list = dbCalendario.BuscaLembretes(Servidor.alertaCompr);
                }
                catch(Exception e)
                {
                    ControleLog.GravaErro(e.ToString(), 16);
                }
                // Each reminder with a usable address is queued and then passed to descartar;
                // reminders with a blank or "@"-less address are never passed to descartar by this
                // loop.
                foreach (Calendario evento in list)
                {                    
                    if (!evento.Email.Trim().Equals("")  && evento.Email.Trim().Contains("@"))
                    {
                        // The size check uses the whole list, not a running count. With 1000 or
                        // more reminders none is queued, yet every reminder with a usable address
                        // is still discarded, and one warning is logged after the loop. Example:
                        // 1500 reminders produce no mail and a single warning.
                        if (list.Count < 1000)
                        {                    
                            // Optional rows follow: client only when Cliente is nonblank, parties
                            // when either side is nonblank, case when NrPasta is nonblank, and
                            // process only when both NrUnificado and NrProcesso are nonblank.
                            string corpo = "<html><head></head><title>E-mail enviado pelo Alnevo</title><body>" +
                            "<hr size=1 width='100%' align='center' color='#1E528C'>" +
                            "<center><img src='https://www.alertas.example/imagens/cabecalho.jpg' border='0'></center>" +
                            "<table width='100%' border='1' color='#1E528C' cellspacing='0' cellpadding='0'" +
                            "<tr>" + 
                            "  <td width='20%'>Empresa</td>" +
                            "  <td width='80%'>" + Html(evento.Empresa.Trim()) + "</td>" +
                            "</tr>" +
                            "<tr>" +
                            "  <td width='20%'>Assunto</td>" +
                            "  <td width='80%'>" + Html(evento.Assunto) + "</td>" +
                            "</tr>" +
                            "<tr>" +
                            "  <td>Criador por:</td>" +
                            "  <td>" + Html(evento.Criador) + "</td>" +
                            "</tr>";
                            if(!evento.Cliente.Trim().Equals(""))
                                corpo = corpo + "<tr>" +
                                "  <td>Cliente</td>" +
                                "  <td>" + Html(evento.Cliente) + "</td>" +
                                "</tr>";
                            if(!evento.Autor.Trim().Equals("") || !evento.Reu.Trim().Equals(""))
                                corpo = corpo + "<tr>" +
                                "  <td>Partes</td>" +
                                "  <td>Autor: " + Html(evento.Autor) + "<br> Réu: " + Html(evento.Reu) + "</td>" +
                                "</tr>";
                            // Data Limite comes from the reminder's own DataHora, formatted by
                            // MontaData.
                            corpo = corpo + "<tr>" +
                            "  <td>Data Limite</td>" +
                            "  <td>" + CamadaDados.Conversores.MontaData(evento.DataHora) + "</td>" +
                            "</tr>";
                            if(!evento.NrPasta.Trim().Equals(""))
                                corpo = corpo + "<tr>" +
                                "  <td>Caso</td>" +
                                "  <td>" + Html(evento.NrPasta) + " - " + Html(evento.Titulo) + "</td>" +
                                "</tr>";
                            if(!evento.NrUnificado.Trim().Equals("") && !evento.NrProcesso.Trim().Equals(""))
                                corpo = corpo + "<tr>" +
                                "  <td>Processo</td>" +
                                "  <td>" + Html(evento.NrUnificado) + " (" + Html(evento.NrProcesso) + ")</td>" +
                                "</tr>";
                            corpo = corpo + "<tr>" +
                            "  <td>Notas</td>" +
                            "  <td>" + Html(evento.Notas) + "</td>" +
                            "</tr>" +
                            "<tr>" +
                            "  <td>Atribuído</td>" +
                            "  <td>" + Html(evento.NomeAtribuido) + "</td>" +
                            "</tr></table></body></html>";
                        
                            Email email = new Email();
                            email.IdUsuario = evento.IdUsuario;
                            // TpTab "L" with IdTabela set to the reminder id. Like "N", it falls
                            // to the EnviadorAmazon branch of enviar.
                            email.TpTab = "L";
                            email.IdTabela = evento.Idaut;
                            email.Tipo = "S";
                            email.Titulo = evento.Assunto;
                            email.Para = evento.Email;
                            // Only alert type 4 adds the contact address as a copy, and only when
                            // that address is nonblank.
                            if ((evento.TipoAlerta == 4) && (!evento.EmailContato.Trim().Equals("")))
                                email.CCopia = evento.EmailContato;
                            // The queued row carries the reminder's own time, not the time it was
                            // queued.
                            email.DataHora = evento.DataHora;
                            email.Formato = "H";
                            email.Corpo = corpo;
                            email.StatusEnv = 0;
                            DBEmail dbEmail = new DBEmail();
                            dbEmail.IncluirEmail(email);
                        }
                        // Discarding is separate from queuing: if IncluirEmail throws, the whole
                        // method ends at the outer catch before descartar runs, while a descartar
                        // failure is logged and the loop moves to the next reminder.
                        try { dbCalendario.descartar(evento.Idaut); }
                        catch (Exception e)
                        {
                            ControleLog.GravaErro("ERRO rotina de lembretes: " + e.ToString(), 17);
                        }
                    }
                    else
                        if (!evento.Email.Trim().Equals("") && !evento.Email.Trim().Contains("@"))
                        ControleLog.GravaLog("E-mail inválido para o usuário " + evento.Destinatario.Trim() + "(" + evento.Email + ").", 2015);
                }
                // The warning is written once per pass whenever the list reached 1000, even though
                // the loop already discarded those reminders.
                if (list.Count >= 1000)
                    ControleLog.GravaAviso("Foram encontrados mais de 1000 avisos de lembretes e foram descartados.", 2012);
            }
            catch (Exception erro)
            {
                ControleLog.GravaErro("Erro Thread Email: " + erro.ToString(), 10);
            }
        }

        /// <summary>
        /// Queues one agenda mail per user. modo is passed to BuscaCompromissos and also picks the
        /// title: 2 gives the seven-day title, any other value the single-day one. Rows of a user
        /// form one mail only while they are consecutive in the list; a user whose rows are split
        /// by another user's rows gets several mails.
        /// </summary>
        private void EmailsCompromissos(int modo)
        {
            try
            {
                DBCalendario dbCalendario = new DBCalendario();
                List<Calendario> list = dbCalendario.BuscaCompromissos(modo);
                List<Calendario> listTemp = new List<Calendario>();
                if (list.Count > 0)
                {
                    // Trace for users 5, 5, 7: indexes 0 and 1 add user 5; at index 2 user 7
                    // differs, so the two rows for 5 are sent, i drops to 1, the current user
                    // becomes 7 and the list is cleared; the loop then brings i back to 2, adds
                    // user 7 and sends it as the last row.
                    int nUsuarioAtual = list[0].IdUsuario;
                    for (int i = 0; i < list.Count; i++)
                    {
                        Calendario compromisso = list[i];
                        //toda a lista de calendarios do usuario atual é adicionada e, quando os usuarios são diferentes, esses calendarios são removidos.
                        if (compromisso.IdUsuario == nUsuarioAtual)
                            listTemp.Add(compromisso);
                        // A group is flushed either when the user changes or at the last row. On a
                        // change, the current row is not added at the check above; it is read again
                        // after the flush, as the first row of the next group.
                        if ((compromisso.IdUsuario != nUsuarioAtual) || (i == list.Count - 1))
                        {
                            try
                            {
                                // Greeting and address come from the first row of the group; the
                                // other rows only add table lines.
                                string nome = listTemp[0].Destinatario;
                                string corpo = "<html><head></head><title>E-mail enviado pelo Alnevo</title><body>" +
                                "<hr size=1 width='100%' align='center' color='#1E528C'>" +
                                "<center><img src='https://www.alertas.example/imagens/cabecalho.jpg' border='0'></center>" +
                                "<hr size=1 width='100%' align='center' color='#1E528C'>" +
                                "<center>Prezado(a) " + Html(nome) + ", segue abaixo a relação de compromissos agendados para o dia " + CamadaDados.Conversores.MontaData(DateTime.Now) + ".</center>" +
                                "<br><table width='100%' border='1' color='#1E528C' cellspacing='0' cellpadding='0'" +
                                "<tr>" +
                                "  <td width='4%' align='center'>Hora</td>" +
                                "  <td width='8%' align='center'>Modo</td>" +
                                "  <td width='8%' align='center'>Tipo</td>" +
                                "  <td width='15%' align='center'>Cliente</td>" +
                                "  <td width='5%' align='center'>NrPasta</td>" +
                                "  <td width='5%' align='center'>" + Servidor.parametro.NM_Pasta + "</td>" +
                                "  <td width='7%' align='center'>NrProcesso</td>" +
                                "  <td width='15%' align='center'>Partes</td>" +
                                "  <td width='10%' align='center'>Assunto</td>" +
                                "  <td width='23%' align='center'>Notas</td>" +
                                "</tr>";
                                foreach (Calendario info in listTemp)
                                {
                                    // The process column prefers the unified number and falls back
                                    // to NrProcesso when the unified one is blank.
                                    string NrPastaProcesso = "";
                                    if (!info.NrUnificado.Trim().Equals(""))
                                        NrPastaProcesso = info.NrUnificado.Trim();
                                    else
                                        NrPastaProcesso = info.NrProcesso.Trim();

                                    corpo = corpo + "<tr>" +
                                    "  <td>" + Html(info.Hora) + "</td>" +
                                    "  <td>" + Html(info.Modo) + "</td>" +
                                    "  <td>" + Html(info.Tipo) + "</td>" +
                                    "  <td>" + Html(info.Cliente) + "</td>" +
                                    "  <td>" + Html(info.NrPasta) + "</td>" +
                                    "  <td>" + Html(info.Titulo) + "</td>" +
                                    "  <td>" + Html(NrPastaProcesso) + "</td>" +
                                    "  <td>Autor: " + Html(info.Autor) + "<br> Réu: " + Html(info.Reu) + "</td>" +
                                    "  <td>" + Html(info.Assunto) + "</td>" +
                                    "  <td>" + Html(info.Notas) + "</td>" +
                                    "</tr>";
                                }
                                corpo = corpo + "</table><hr size=1 width='100%' align='center' color='#1E528C'></body></html>";
                                string titleEmail = "Alnevo - Relação de compromissos agendados ";
                                // The weekly title spans today to six days ahead, seven days in
                                // all, while the daily title names only today.
                                if (modo == 2)
                                    titleEmail = titleEmail + "para semana - Período: " + CamadaDados.Conversores.MontaData(System.DateTime.Now) + " a " + CamadaDados.Conversores.MontaData(System.DateTime.Now.AddDays(6));
                                else
                                    titleEmail = titleEmail + "para o dia " + CamadaDados.Conversores.MontaData(System.DateTime.Now);
                                List<MailAddress> mails = new List<MailAddress>();
                                // IndexOf("@") > 0 also rejects addresses that begin with "@". An
                                // address MailAddress rejects throws into the per-user catch below.
                                if (listTemp[0].Email.IndexOf("@") > 0)
                                    mails.Add(new MailAddress(listTemp[0].Email, listTemp[0].Destinatario));
                                else
                                    ControleLog.GravaLog("E-mail inválido para o usuário " + listTemp[0].Destinatario.Trim() + "(" + listTemp[0].Email.Trim() + ").", 2015);
                                // Only the user's own address is added above, so Para ends up as
                                // that single address; the loop below would join several with ";"
                                // if the list held more.
                                if (mails.Count > 0)
                                {
                                    Email email = new Email();
                                    // IdUsuario is the user's id here, unlike the report rows
                                    // elsewhere that use 0, and IdTabela is left as the Email
                                    // constructor sets it.
                                    email.IdUsuario = nUsuarioAtual;
                                    email.TpTab = "S";
                                    email.Tipo = "S";
                                    email.Titulo = titleEmail;
                                    if (mails.Count > 0)
                                    {
                                        foreach (MailAddress m in mails)
                                        {
                                            if (email.Para.Trim().Equals(""))
                                                email.Para = m.Address;
                                            else
                                                email.Para = email.Para + ";" + m.Address;
                                        }
                                    }
                                    // The row is dated with the first appointment's DataHora, not
                                    // with the current time.
                                    email.DataHora = listTemp[0].DataHora;
                                    email.Formato = "H";
                                    email.Corpo = corpo;
                                    email.StatusEnv = 0;
                                    DBEmail dbEmail = new DBEmail();
                                    dbEmail.IncluirEmail(email);
                                }
                            }
                            catch (Exception erroEnvio)
                            {
                                // A failure for one user is logged and the bookkeeping below still
                                // runs, so the next user's group is still processed.
                                ControleLog.GravaErro("Erro Thread Email - Relação dos Compromissos por Usuário - Envio Unitário: " + erroEnvio.ToString(), 39);
                            }
                            // Decrementing offsets the loop's i++, so the changing row comes up
                            // again as the first row of the next group. At the last row with the
                            // same user there is no decrement and the loop ends.
                            if (compromisso.IdUsuario != nUsuarioAtual)
                                i--;
                            nUsuarioAtual = compromisso.IdUsuario;
                            listTemp.Clear();
                        }
                    }
                }
            }
            catch (Exception erro)
            {
                ControleLog.GravaErro("Erro Thread Email - Relação dos Compromissos: " + erro.ToString(), 40);
            }
        }

        private void EmailCompPossivelAudiencia()
        {
            DBCalendario dbCalendario = new DBCalendario();
            List<Calendario> list = dbCalendario.CompPossivelAudiencia("Possível audência processo:%");
            if (list.Count > 0)
            {
            }
        }

        /// <summary>
        /// Queues one mail per team listing its processes with new entries, through
        /// EnviaEmailEquipe. Each team's processes must arrive consecutively; the method keeps the
        /// previous team's processes and recipients until the team id changes.
        /// </summary>
        public void ProcessosComAndamentos()
        {
            try
            {
                DBProcesso dbProc = new DBProcesso();
                List<Processo> proOrdenado = dbProc.processosComAndamentos();
                List<Processo> processosEquipe = new List<Processo>();
                if (proOrdenado.Count > 0)
                {
                    List<MailAddress> destinatarios = new List<MailAddress>();
                    // -1 marks that no team is loaded yet, so the first row never triggers a send.
                    // Trace for teams 2, 2, 4: team 2 is loaded at the first row, both rows join
                    // it, the third row sends team 2 and loads team 4, and the call after the loop
                    // sends team 4.
                    int equipe = -1;                    
                    foreach (Processo p in proOrdenado)
                    {
                        if (p.IdEquipe != equipe)
                        {
                            if (equipe >= 0)
                            {
                                // The send must run before the Clear calls below, because
                                // EnviaEmailEquipe reads both lists of the team that just ended.
                                EnviaEmailEquipe(processosEquipe, destinatarios, "processosComAndamentos");
                            }
                            DBPessoa dbPessoa = new DBPessoa();
                            // Recipients are the team's people with a nonblank address containing
                            // "@"; a blank address is skipped silently and one without "@" is
                            // logged.
                            List<Pessoa> listDestinos = dbPessoa.BuscaEquipe(p.IdEquipe);
                            destinatarios.Clear();
                            processosEquipe.Clear();
                            foreach (Pessoa pes in listDestinos)
                            {
                                try
                                {
                                    // MailAddress throws a FormatException for text it cannot
                                    // parse; the surrounding try logs that person and keeps the
                                    // other members.
                                    if (!pes.Email.Trim().Equals("") && pes.Email.Trim().Contains("@"))
                                    {
                                        MailAddress mailAdd = new MailAddress(pes.Email, pes.Nome);
                                        destinatarios.Add(mailAdd);
                                    }
                                    else
                                        if (!pes.Email.Trim().Equals("") && !pes.Email.Trim().Contains("@"))
                                        ControleLog.GravaLog("E-mail inválido para o usuário " + pes.Nome.Trim() + "(" + pes.Email.Trim() + ").", 2015);
                                }                                
                                catch (Exception e)
                                {
                                    ControleLog.GravaErro("Erro ao processar o e-mail '" + pes.Email.Trim() + "'. Detalhes: " + e.ToString(), 15);
                                }
                            }
                            equipe = p.IdEquipe;
                        }
                        processosEquipe.Add(p);
                    }
                    // Sends the last team. A nonempty proOrdenado guarantees processosEquipe has
                    // at least one item, which EnviaEmailEquipe needs for its first element.
                    EnviaEmailEquipe(processosEquipe, destinatarios, "processosComAndamentos");
                }
            }
            catch (Exception erro)
            {
                ControleLog.GravaErro("Erro Thread Email: " + erro.ToString(), 15);
            }
        }

        private void ProcessosParados()
        {
            try
            {
                DBProcesso dbProc = new DBProcesso();
                // Same grouping as ProcessosComAndamentos, over the processes processosParados
                // returns for the DiasAtrsAndam threshold, with "processosParados" selecting the
                // table layout in EnviaEmailEquipe.
                List<Processo> proOrdenado = dbProc.processosParados(Servidor.parametro.DiasAtrsAndam);
                List<Processo> processosEquipe = new List<Processo>();
                if (proOrdenado.Count > 0)
                {
                    List<MailAddress> destinatarios = new List<MailAddress>();
                    int equipe = -1;
                    foreach (Processo p in proOrdenado)
                    {
                        if (p.IdEquipe != equipe)
                        {
                            if (equipe >= 0)
                            {
                                EnviaEmailEquipe(processosEquipe, destinatarios, "processosParados");
                            }
                            DBPessoa dbPessoa = new DBPessoa();
                            List<Pessoa> listDestinos = dbPessoa.BuscaEquipe(p.IdEquipe);
                            destinatarios.Clear();
                            processosEquipe.Clear();                                
                            foreach (Pessoa pes in listDestinos)
                            {
                                // The per-person try keeps one malformed address from dropping the
                                // rest of the team and the other teams.
                                try
                                {
                                    if (!pes.Email.Trim().Equals("") && pes.Email.Trim().Contains("@"))
                                    {
                                        MailAddress mailAdd = new MailAddress(pes.Email, pes.Nome);
                                        destinatarios.Add(mailAdd);
                                    }
                                    else
                                        if (!pes.Email.Trim().Equals("") && !pes.Email.Trim().Contains("@"))
                                        ControleLog.GravaLog("E-mail inválido para o usuário " + pes.Nome.Trim() + "(" + pes.Email.Trim() + ").", 2015);
                                }
                                catch (Exception e)
                                {
                                    ControleLog.GravaErro("Erro ao processar o e-mail '" + pes.Email.Trim() + "'. Detalhes: " + e.ToString(), 15);
                                }
                            }
                            equipe = p.IdEquipe;
                        }                            
                        processosEquipe.Add(p);
                    }
                    // Sends the last team after the loop, as every earlier team was sent at the
                    // next team change.
                    EnviaEmailEquipe(processosEquipe, destinatarios, "processosParados");
                }
            }
            catch (Exception erro)
            {
                ControleLog.GravaErro("Erro Thread Email: " + erro.ToString(), 15);
            }
        }

        /// <summary>
        /// Builds and queues the mail for one team. tipo selects one of two layouts by exact
        /// string; any other value queues nothing. Both layouts read processosEquipe[0].Equipe for
        /// the title, so the list must not be empty. Each team address gets its own row, and the
        /// DestImport lines get copies when the team has no addresses or CcDestImport is positive.
        /// </summary>
        private void EnviaEmailEquipe(List<Processo> processosEquipe, List<MailAddress> destinatarios, string tipo)
        {            
            if (tipo.Equals("processosComAndamentos"))
            {
                string corpo = "<html><head></head><title>E-mail enviado pelo Alnevo</title><body>" +
                    "<hr size=1 width='100%' align='center' color='#1E528C'>" +
                    "<center><img src='https://www.alertas.example/imagens/cabecalho.jpg' border='0'></center>" +
                    "<BR><center><font size='5'>Andamentos Novos</font></center><br>";
                string equipeAtu = processosEquipe[0].Equipe;
                foreach(Processo p in processosEquipe)
                {                    
                    // Process label: with NrUnificado "U" and NrProcesso "P" it is "U (P)"; with
                    // only NrProcesso it is "P"; with only NrUnificado it is "U"; with both blank
                    // it stays empty.
                    string processoCNJ = "";
                    if (!p.NrProcesso.Trim().Equals(""))
                        processoCNJ = " (" + p.NrProcesso + ")";
                    if (!p.NrUnificado.Trim().Equals(""))
                        processoCNJ = p.NrUnificado + processoCNJ;
                    else
                        processoCNJ = p.NrProcesso;
                    string numPasta = p.NrPasta;
                    corpo = corpo + "<hr size=1 width='100%' align='center' color='#1E528C'>"
                        + "<table width='100%' border='0' cellspacing='0' cellpadding='0'>"
                        +"<tr><td align='left' bgcolor='#EDEDED'>";
                    // A process counts as registered when it has a number or a positive
                    // IdProcesso. Such a process gets one shaded header with client, folder and
                    // title, then one block per entry.
                    if (!processoCNJ.Trim().Equals("") || (p.IdProcesso > 0))
                    {
                        //o processo existe
                        corpo = corpo + "Cliente: " + Html(p.Cliente) + "<BR>" + Servidor.parametro.NM_Pasta + ": " + Html(p.NrPasta) + "<BR>Titulo: " + Html(p.Titulo);
                        if (!processoCNJ.Trim().Equals(""))
                        {
                            corpo = corpo + "<BR>Processo: " + Html(processoCNJ);
                        }
                        corpo = corpo+"</td></tr>";
                        if (p.Andamentos.Count > 0)
                        {
                            foreach (Andamento o in p.Andamentos)
                            {                                
                                corpo = corpo + "<tr><td align='left'><BR>" +
                                    "Data: " + Html(o.Data) + "<br>";
                                if (!o.TipoAndamento.Trim().Equals(""))
                                    corpo = corpo + "Tipo: " + Html(o.TipoAndamento) + "<BR>";
                                corpo = corpo + "Histórico: " + Html(o.Historico) + "<BR>";
                                string strTmpOrigem = "";
                                // Origem picks the source label: -1, 1, 2, 3 and 9 each have a
                                // fixed label, and every other value, zero included, is shown as
                                // entered by a user.
                                if (o.Origem == -1)
                                    strTmpOrigem = "WebService ";
                                else if (o.Origem == 1)
                                    strTmpOrigem = "Advise do Brasil ";
                                else if (o.Origem == 2)
                                    strTmpOrigem = "Destaque ";
                                else if (o.Origem == 3)
                                    strTmpOrigem = "Orbe Forense ";
                                else if (o.Origem == 9)
                                    strTmpOrigem = "Diário Oficial ";
                                else
                                    strTmpOrigem = "Usuário ";
                                corpo = corpo + "Origem: " + strTmpOrigem + "<BR>";
                            }
                        }
                        corpo = corpo + "</td></tr></table>";
                    }
                    else
                    {
                        //o processo não existe
                        string nrProcessoAnt = "*";
                        // For an unregistered process, entries are grouped by their own
                        // NrProcesso. The starting value "*" makes the first entry open a header
                        // unless its NrProcesso is itself "*", and each later change of NrProcesso
                        // opens a new header.
                        if (p.Andamentos.Count > 0)
                        {
                            foreach (Andamento o in p.Andamentos)
                            {
                                if (o.NrProcesso != nrProcessoAnt)
                                {
                                    if (!nrProcessoAnt.Trim().Equals("")) //somente se tiver a coluna anterior
                                    {
                                        corpo = corpo + "<hr size=1 width='100%' align='center' color='#1E528C'></td></tr>";
                                    }
                                    corpo = corpo + "<tr><td align='left' bgcolor='#EDEDED'>" + Servidor.parametro.NM_Pasta + ": " + Html(p.NrPasta) + " - " + Html(p.Titulo) + "<BR>";
                                    if (!o.NrProcesso.Trim().Equals(""))
                                        corpo = corpo + "Processo: " + Html(o.NrProcesso) + "<BR>";
                                    corpo = corpo + "<b>Alerta:</b> Processo sem vinculo no Alnevo</td></tr>";
                                    corpo = corpo + "<tr><td align='left'><BR>";
                                }
                                corpo = corpo + "Data: " + Html(o.Data) + "<br>";
                                if (!o.TipoAndamento.Trim().Equals(""))
                                    corpo = corpo + "Tipo: " + Html(o.TipoAndamento) + "<BR>";
                                // Each entry repeats its own number as not found before the
                                // history text, so the reader sees which number failed to match.
                                corpo = corpo + "Histórico: (Não encontrado: " + Html(o.NrProcesso) + ")" + Html(o.Historico) + "<BR><BR>";
                                nrProcessoAnt = o.NrProcesso;
                            }
                            corpo = corpo + "</table>";
                        }
                    }
                }
                corpo = corpo + "<hr size=1 width='100%' align='center' color='#1E528C'></body></html>";
                // Every team address receives its own queued row, all with the same body and the
                // team name in the title.
                if (destinatarios.Count > 0)
                {
                    foreach (MailAddress m in destinatarios)
                    {
                        Email email = new Email();
                        email.IdUsuario = 0;
                        email.TpTab = "N";
                        email.IdTabela = 0;
                        email.Tipo = "S";
                        email.Titulo = "Alnevo - Processos com andamentos novos (" + equipeAtu + ")";
                        email.Para = m.Address;
                        email.DataHora = DateTime.Now; 
                        email.Formato = "H";
                        email.Corpo = corpo;
                        email.StatusEnv = 0;
                        DBEmail dbEmail = new DBEmail();
                        dbEmail.IncluirEmail(email);
                    }
                }
                //envia uma cópia para o Global
                if ((!Servidor.parametro.DestImport.Trim().Equals("")) && ((destinatarios.Count == 0) || (Servidor.parametro.CcDestImport > 0)))
                {                    
                    List<MailAddress> destinos = new List<MailAddress>();
                    string[] emailsGlobais = Servidor.parametro.DestImport.Split("\r\n".ToCharArray());
                    for (int i = 0; i < emailsGlobais.Length; i++)
                    {
                        if (!emailsGlobais[i].Trim().Equals("") && emailsGlobais[i].Trim().Contains("@"))
                        {
                            // Blank lines and lines without "@" are skipped. A line MailAddress
                            // still rejects throws out of this method and into the caller's catch.
                            MailAddress mailG = new MailAddress(emailsGlobais[i].Trim(), "");
                            destinos.Add(mailG);
                        }
                    }
                    string tituloEmail = "";
                    // The title depends only on whether team recipients exist; with CcDestImport
                    // positive and team addresses present, the copy keeps the team name.
                    if (destinatarios.Count == 0)
                        tituloEmail = "Alnevo - Processos com andamentos novos (sem equipe definida e/ou processo não cadastrado)";
                    else
                        tituloEmail = "Alnevo - Processos com andamentos novos (" + equipeAtu + ")";
                    foreach (MailAddress m in destinos)
                    {
                        Email email = new Email();
                        email.IdUsuario = 0;
                        email.TpTab = "N";
                        email.IdTabela = 0;
                        email.Tipo = "S";
                        email.Titulo = tituloEmail;
                        email.Para = m.Address;
                        email.DataHora = DateTime.Now;
                        email.Formato = "H";
                        email.Corpo = corpo;
                        email.StatusEnv = 0;
                        DBEmail dbEmail = new DBEmail();
                        dbEmail.IncluirEmail(email);
                    }
                }
            }
            // A separate if, not an else, so exactly one layout runs for the two known tipo
            // values.
            if (tipo.Equals("processosParados"))
            {
                string corpo = "<html><head></head><title>E-mail enviado pelo Alnevo</title><body>" +
                    "<hr size=1 width='100%' align='center' color='#1E528C'>" +
                    "<center><img src='https://www.alertas.example/imagens/cabecalho.jpg' border='0'></center>" +
                    "<hr size=1 width='100%' align='center' color='#1E528C'>" +
                    "<center>Lista de processos sem andamentos há mais de " + Servidor.parametro.DiasAtrsAndam + " dias.</center>" +
                    "<br><table width='100%' border='1' color='#1E528C' cellspacing='0' cellpadding='0'" +
                    "<tr>" +
                    "  <td width='10%' align='center'>NrPasta</td>" +
                    "  <td width='40%' align='center'>" + Servidor.parametro.NM_Pasta + "</td>" +
                    "  <td width='30%' align='center'>Número do Processo</td>" +
                    "  <td width='30%' align='center'>Último Andamento</td>" +
                    "</tr>";
                // Same process label rule as the other layout, shown in one table row per process
                // with its last entry date in the fourth column.
                string equipeAtu = processosEquipe[0].Equipe;
                foreach (Processo p in processosEquipe)
                {
                    string processoCNJ = "";
                    if (!p.NrProcesso.Trim().Equals(""))
                        processoCNJ = " (" + p.NrProcesso + ")";
                    if (!p.NrUnificado.Trim().Equals(""))
                        processoCNJ = p.NrUnificado + processoCNJ;
                    else
                        processoCNJ = p.NrProcesso;
                    
                    corpo = corpo + "<tr>" +
                    "  <td>" + Html(p.NrPasta) + "</td>" +
                    "  <td>" + Html(p.Titulo) + "</td>" +
                    "  <td>" + Html(processoCNJ) + "</td>" +
                    "  <td>" + Html(p.UltAndam) + "</td>" +
                    "</tr>";
                }
                corpo = corpo + "</table><hr size=1 width='100%' align='center' color='#1E528C'></body></html>";

                if (destinatarios.Count > 0)
                {
                    foreach (MailAddress m in destinatarios)
                    {
                        Email email = new Email();
                        email.IdUsuario = 0;
                        email.TpTab = "N";
                        email.IdTabela = 0;
                        email.Tipo = "S";
                        email.Titulo = "Alnevo - Processos parados (" + equipeAtu + ")";
                        email.Para = m.Address;
                        email.DataHora = DateTime.Now;
                        email.Formato = "H";
                        email.Corpo = corpo;
                        email.StatusEnv = 0;
                        DBEmail dbEmail = new DBEmail();
                        dbEmail.IncluirEmail(email);
                    }
                }
                //envia uma cópia para o Global
                if ((!Servidor.parametro.DestImport.Trim().Equals("")) && ((destinatarios.Count == 0) || (Servidor.parametro.CcDestImport > 0)))
                {                    
                    // The DestImport copy follows the same rule as the other layout, with its own
                    // title for teams without addresses.
                    List<MailAddress> destinos = new List<MailAddress>();
                    string[] emailsGlobais;
                    int cont;
                    emailsGlobais = Servidor.parametro.DestImport.Split("\r\n".ToCharArray());
                    try
                    {
                        cont = emailsGlobais.Length;
                    }
                    catch (System.Exception)
                    {
                        cont = 0;
                    }
                    for (int i = 0; i < cont; i++)
                    {
                        if (!emailsGlobais[i].Trim().Equals("") && emailsGlobais[i].Trim().Contains("@"))
                        {
                            MailAddress mailG = new MailAddress(emailsGlobais[i].Trim(), "");
                            destinos.Add(mailG);
                        }
                    }
                    string tituloEmail = "";
                    if (destinatarios.Count == 0)
                        tituloEmail = "Alnevo - Processos parados (sem equipe definida e/ou processo não cadastrado)";
                    else
                        tituloEmail = "Alnevo - Processos parados (" + equipeAtu + ")";
                    foreach (MailAddress m in destinos)
                    {
                        Email email = new Email();
                        email.IdUsuario = 0;
                        email.TpTab = "N";
                        email.IdTabela = 0;
                        email.Tipo = "S";
                        email.Titulo = tituloEmail;
                        email.Para = m.Address;
                        email.DataHora = DateTime.Now;
                        email.Formato = "H";
                        email.Corpo = corpo;
                        email.StatusEnv = 0;
                        DBEmail dbEmail = new DBEmail();
                        dbEmail.IncluirEmail(email);
                    }
                }
            }
        }

        /// <summary>
        /// Builds one borrower's overdue loan list and queues it for each of the borrower's
        /// addresses, then for each DestEmprestimos line. emprestimosPessoa[0] supplies the name in
        /// the heading, so the list must not be empty. Unlike the team reports, the copy here does
        /// not depend on whether the borrower has addresses.
        /// </summary>
        private void EnviaEmailEmprestimos(List<Emprestimo> emprestimosPessoa, List<MailAddress> destinatarios)
        {
            string corpo = "<html><head></head><title>E-mail enviado pelo Alnevo</title><body>" +
                "<hr size=1 width='100%' align='center' color='#1E528C'>" +
                "<center><img src='https://www.alertas.example/imagens/cabecalho.jpg' border='0'></center>" +
                "<hr size=1 width='100%' align='center' color='#1E528C'>" +
                "<center>Empréstimos pendentes há mais de " + Servidor.parametro.DiasAtrsEmpr + " dias para <u>" + Html(emprestimosPessoa[0].NomePessoa) + ".</u></center>" +
                "<br><table width='100%' border='1' color='#1E528C' cellspacing='0' cellpadding='0'" +
                "<tr>" +
                "  <td width='20%' align='center'>NrPasta</td>" +
                "  <td width='40%' align='center'>" + Servidor.parametro.NM_Pasta +"</td>"+
                "  <td width='10%' align='center'>Volume</td>" +
                "  <td width='30%' align='center'>Data Empréstimo</td>" +
                "</tr>";
            foreach(Emprestimo o in emprestimosPessoa)
            {
                corpo = corpo + "<tr>" +
                "  <td>" + Html(o.NrPasta) + "</td>" +
                "  <td>" + Html(o.Titulo) + "</td>" +
                "  <td>" + Html(o.NrVolume) + "</td>" +
                "  <td>" + o.DataEmpr + "</td>" +
                "</tr>";
            }
            corpo = corpo + "</table><hr size=1 width='100%' align='center' color='#1E528C'></body></html>";
            
            if (destinatarios.Count > 0)
            {
                foreach (MailAddress m in destinatarios){                    
                    Email email = new Email();
                    email.IdUsuario = 0;
                    email.TpTab = "N";
                    email.IdTabela = 0;
                    email.Tipo = "S";
                    email.Titulo = "Alnevo - Empréstimos em Atraso";
                    email.Para = m.Address;
                    email.DataHora = DateTime.Now;
                    email.Formato = "H";
                    email.Corpo = corpo;
                    email.StatusEnv = 0;
                    DBEmail dbEmail = new DBEmail();
                    dbEmail.IncluirEmail(email);
                }
            }
            //envia uma cópia sempre para o Global
            if (!Servidor.parametro.DestEmprestimos.Trim().Equals(""))
            {
                // Every DestEmprestimos line receives one copy per borrower, so a run with three
                // borrowers sends each of those lines three mails.
                List<MailAddress> destinos = new List<MailAddress>();
                string[] emailsGlobais;
                int cont;
                emailsGlobais = Servidor.parametro.DestEmprestimos.Split("\r\n".ToCharArray());
                try
                {
                    cont = emailsGlobais.Length;
                }
                catch (System.Exception)
                {
                    cont = 0;
                }
                for (int i = 0; i < cont; i++)
                {
                    if (!emailsGlobais[i].Trim().Equals("") && emailsGlobais[i].Trim().Contains("@"))
                    {
                        MailAddress mailG = new MailAddress(emailsGlobais[i].Trim(), "");
                        destinos.Add(mailG);
                    }
                }
                string tituloEmail = "Alnevo - Empréstimos em Atraso";

                foreach (MailAddress m in destinos)
                {
                    Email email = new Email();
                    email.IdUsuario = 0;
                    email.TpTab = "N";
                    email.IdTabela = 0;
                    email.Tipo = "S";
                    email.Titulo = tituloEmail;
                    email.Para = m.Address;
                    email.DataHora = DateTime.Now;
                    email.Formato = "H";
                    email.Corpo = corpo;
                    email.StatusEnv = 0;
                    DBEmail dbEmail = new DBEmail();
                    dbEmail.IncluirEmail(email);
                }
            }
        }

        /// <summary>
        /// Queues pending debit notices per person, for items older than 7 days (the argument to
        /// debitesPendentes and the number in the text). Grouping by IdPessoa uses the same re-read
        /// of the changing row as EmailsCompromissos, so each person's items must be consecutive.
        /// </summary>
        private void DebitesPendentes()
        {
            try
            {
                DBDebitePendente dbDebPend = new DBDebitePendente();
                List<DebitePendente> listDebPend = dbDebPend.debitesPendentes(7);
                List<DebitePendente> listTemp = new List<DebitePendente>();
                if (listDebPend.Count > 0)
                {                    
                    int nPessoaAtual = listDebPend[0].IdPessoa;
                    for (int i = 0; i < listDebPend.Count; i++)
                    {
                        DebitePendente debite = listDebPend[i];
                        //toda a lista de debites da pessoa atual é adicionada e, quando as pessoas são diferentes, esses debites são removidos.
                        if (debite.IdPessoa == nPessoaAtual)
                            listTemp.Add(debite);
                        if ((debite.IdPessoa != nPessoaAtual) || (i == listDebPend.Count-1))
                        {
                            try
                            {
                                // The greeting uses the first item's name; the person's address is
                                // also taken from the first item below.
                                string nome = listTemp[0].Nome;
                                string corpo = "<html><head></head><title>E-mail enviado pelo Alnevo</title><body>" +
                                "<hr size=1 width='100%' align='center' color='#1E528C'>" +
                                "<center><img src='https://www.alertas.example/imagens/cabecalho.jpg' border='0'></center>" +
                                "<hr size=1 width='100%' align='center' color='#1E528C'>" +
                                "<center>Prezado(a) " + Html(nome) + ", os seguintes debites encontram-se pendentes há mais de 7 dias.</center>" +
                                "<br><table width='100%' border='1' color='#1E528C' cellspacing='0' cellpadding='0'" +
                                "<tr>" +
                                "  <td width='10%' align='center'>Id Debite</td>" +
                                "  <td width='25%' align='center'>Data Solicitação</td>" +
                                "  <td width='25%' align='center'>Data Pagamento</td>" +
                                "  <td width='20%' align='center'>"+Servidor.parametro.NM_Pasta+"</td>" +
                                "  <td width='20%' align='center'>Valor</td>" +                                
                                "</tr>";
                                foreach (DebitePendente info in listTemp)
                                {
                                    // The dates and the value are concatenated in their default
                                    // text form; only the folder and the currency pass through
                                    // Html.
                                    corpo = corpo + "<tr>" +
                                    "  <td>"+info.IdDebite+"</td>"+
                                    "  <td>"+info.DataSol+"</td>"+
                                    "  <td>"+info.DataPag+"</td>"+
                                    "  <td>"+Html(info.NrPasta)+"</td>"+
                                    "  <td align='right'>"+Html(info.Moeda)+" "+info.Valor+"</td>"+
                                    "</tr>";
                                }
                                corpo = corpo + "</table><hr size=1 width='100%' align='center' color='#1E528C'></body></html>";                                
                                List<MailAddress> mails = new List<MailAddress>();
                                // A person without an address still has the DestFluxoC copies below.
                                if (listTemp[0].Email.IndexOf("@")>0)
                                    mails.Add(new MailAddress(listTemp[0].Email, listTemp[0].Nome));
                                // DestFluxoC lines are added to each person's recipient list, so
                                // each line gets one mail per person. Lines are not trimmed;
                                // IndexOf("@") > 0 drops the empty pieces left by the CR/LF split
                                // and text starting with "@".
                                if (!Servidor.parametro.DestFluxoC.Trim().Equals(""))
                                {
                                    string[] emailsGlobais = Servidor.parametro.DestFluxoC.Split("\r\n".ToCharArray());
                                    for (int y = 0; y < emailsGlobais.Length; y++)
                                    {
                                        if (emailsGlobais[y].IndexOf("@")>0)
                                        {
                                            MailAddress m = new MailAddress(emailsGlobais[y], "");                            
                                            mails.Add(m);
                                        }
                                    }
                                }
                                // Each address gets its own queued row with the same body; a
                                // MailAddress failure above skips this person through the
                                // per-person catch.
                                foreach (MailAddress m in mails)
                                {
                                    Email email = new Email();
                                    email.IdUsuario = 0;
                                    email.TpTab = "N";
                                    email.IdTabela = 0;
                                    email.Tipo = "S";
                                    email.Titulo = "Alnevo - Debites Pendentes";
                                    email.Para = m.Address;
                                    email.DataHora = DateTime.Now;
                                    email.Formato = "H";
                                    email.Corpo = corpo;
                                    email.StatusEnv = 0;
                                    DBEmail dbEmail = new DBEmail();
                                    dbEmail.IncluirEmail(email);
                                }
                            }
                            catch (Exception erroEnvio)
                            {
                                ControleLog.GravaErro("Erro Thread Email - Debites Pendentes - Envio Unitário: " + erroEnvio.ToString(), 33);
                            }
                            // Same decrement as in EmailsCompromissos: the changing row is read
                            // again as the first item of the next person.
                            if (debite.IdPessoa != nPessoaAtual)
                                i--;
                            nPessoaAtual = debite.IdPessoa;
                            listTemp.Clear();
                        }
                    }
                }
            }
            catch (Exception erro)
            {
                ControleLog.GravaErro("Erro Thread Email - Debites Pendentes: " + erro.ToString(), 32);
            }
        }

        /// <summary>
        /// Queues pending print and call classifications, one mail per run of consecutive rows
        /// sharing both IdUsuario and Tipo. Trace: rows (1, "I"), (1, "I"), (1, other), (2, other)
        /// give three mails: two print rows for user 1, one call row for user 1, and one call row
        /// for user 2.
        /// </summary>
        private void ClassificacaoPend()
        {
            try
            {
                DBClassificacaoPend dbClassPend = new DBClassificacaoPend();
                List<ClassificacaoPend> listClassPend = dbClassPend.classificacoesPend();                
                if (listClassPend.Count > 0)
                {                    
                    // The recipient for a run is built when the run starts. MailAddress throws on
                    // an address it cannot parse, which ends the whole method at the outer catch,
                    // unlike failures inside EnviaClassPend, which are caught per run.
                    MailAddress destinatario = new MailAddress(listClassPend[0].Email, listClassPend[0].Nome);
                    int idUsuarioAtu = listClassPend[0].IdUsuario;
                    string tipoAtu = listClassPend[0].Tipo;
                    List<ClassificacaoPend> classUsu = new List<ClassificacaoPend>();
                    foreach (ClassificacaoPend pend in listClassPend)
                    {                        
                        if ((pend.IdUsuario != idUsuarioAtu) || (pend.Tipo != tipoAtu))
                        {                            
                            EnviaClassPend(tipoAtu, destinatario, classUsu);
                            classUsu.Clear();
                            destinatario = new MailAddress(pend.Email, pend.Nome);
                            tipoAtu = pend.Tipo;
                            idUsuarioAtu = pend.IdUsuario;
                        }                        
                        classUsu.Add(pend);
                    }
                    // Sends the final run; classUsu is nonempty because listClassPend had rows.
                    EnviaClassPend(tipoAtu,destinatario,classUsu);
                }                
            }
            catch (Exception erro)
            {
                ControleLog.GravaErro("Erro Thread Email Classificação: " + erro.ToString(), 34);
            }
        }

        /// <summary>
        /// Builds one mail for a user's run. tipoAnt "I" selects the print table and any other
        /// value the call table, for header and cells alike. Recipients are the user, when the
        /// address has "@" after its first character, and each DestImpressao line; with none of
        /// them nothing is queued. Its own catch keeps one failing run from stopping the others.
        /// </summary>
        private void EnviaClassPend(string tipoAnt, MailAddress destinatario, List<ClassificacaoPend> classificacoesUsu)
        {
            try
            {
                // DisplayName holds the Nome given when ClassificacaoPend built the address, so
                // the greeting uses the user's name.
                string nome = destinatario.DisplayName;
                string corpo = "<html><head></head><title>E-mail enviado pelo Alnevo</title><body>" +
                "<hr size=1 width='100%' align='center' color='#1E528C'>" +
                "<center><img src='https://www.alertas.example/imagens/cabecalho.jpg' border='0'></center>" +
                "<hr size=1 width='100%' align='center' color='#1E528C'>" +
                "<center>Prezado(a) " + Html(nome) + ", as seguintes classificações encontram-se pendentes.</center>" +
                "<br><table width='100%' align='center' border='1' color='#1E528C' cellspacing='0' cellpadding='0'";
                if (tipoAnt.Equals("I"))
                {
                    corpo = corpo + "<tr>" +
                    "  <td width='15%' align='center'>Data/Hora</td>" +
                    "  <td width='40%' align='center'>Impressora</td>" +
                    "  <td width='40%' align='center'>Documento</td>" +
                    "  <td width='5%' align='center'>Páginas</td>" +
                    "</tr>";
                }
                else
                {
                    corpo = corpo + "<tr>" +
                    "  <td width='30%' align='center'>Data/Hora</td>" +
                    "  <td width='10%' align='center'>Ramal</td>" +
                    "  <td width='30%' align='center'>Número</td>" +
                    "  <td width='10%' align='center'>Duração</td>" +
                    "  <td width='20%' align='center'>Valor</td>" +
                    "</tr>";
                }
                foreach (ClassificacaoPend info in classificacoesUsu)
                {
                    // DataHora, Paginas, Duracao and Valor are written in their default text
                    // forms; Valor gets a fixed currency prefix and no decimal formatting.
                    corpo = corpo + "<tr>" +
                    "  <td>" + info.DataHora + "</td>";
                    if (tipoAnt.Equals("I"))
                    {
                        corpo = corpo + "  <td>" + Html(info.Impressora) + "</td>" +
                        "  <td>" + Html(info.Documento) + "</td>" +
                        "  <td>" + info.Paginas + "</td>" +
                        "</tr>";
                    }
                    else
                    {
                        corpo = corpo + "  <td align='center'>" + Html(info.Ramal) + "</td>" +
                        "  <td align='center'>" + Html(info.Numero) + "</td>" +
                        "  <td align='center'>" + info.Duracao + "</td>" +
                        "  <td align='right'>R$ " + info.Valor + "</td>" +
                        "</tr>";
                    }
                }
                corpo = corpo + "</table><hr size=1 width='100%' align='center' color='#1E528C'></body></html>";                
                List<MailAddress> mails = new List<MailAddress>();
                if (destinatario.Address.IndexOf("@") > 0)
                    mails.Add(destinatario);
                if (!Servidor.parametro.DestImpressao.Trim().Equals(""))
                {
                    string[] emailsGlobais = Servidor.parametro.DestImpressao.Split("\r\n".ToCharArray());
                    for (int i = 0; i < emailsGlobais.Length; i++)
                    {
                        if (emailsGlobais[i].IndexOf("@") > 0)
                        {
                            MailAddress m = new MailAddress(emailsGlobais[i], "");                            
                            mails.Add(m);
                        }
                    }
                }
                if (mails.Count > 0)
                {
                    string titleEMail = "";
                    if (tipoAnt.Equals("I"))
                        titleEMail = "Alnevo - Impressões pendentes de classificação";
                    else
                        titleEMail = "Alnevo - Telefonemas pendentes de classificação";
                    foreach (MailAddress m in mails)
                    {
                        Email email = new Email();
                        email.IdUsuario = 0;
                        email.TpTab = "N";
                        email.IdTabela = 0;
                        email.Tipo = "S";
                        email.Titulo = titleEMail;
                        email.Para = m.Address;
                        email.DataHora = DateTime.Now;
                        email.Formato = "H";
                        email.Corpo = corpo;
                        email.StatusEnv = 0;
                        DBEmail dbEmail = new DBEmail();
                        dbEmail.IncluirEmail(email);
                    }
                }
            }
            catch (Exception erro)
            {
                ControleLog.GravaErro("Erro Thread Email - Classificação - Envio Unitário: " + erro.ToString(), 35);
            }
        }

        /// <summary>
        /// Lists people with more than DiasAtraso days without a time entry, as returned by
        /// BuscaAtrasos, in one mail queued for each DestAtraso line.
        /// </summary>
        private void ServicoAtraso()
        {
            try
            {
                DBPessoa dbPessoa = new DBPessoa();
                List<Pessoa> listAtrasos = dbPessoa.BuscaAtrasos(Servidor.parametro.DiasAtraso);
                if (listAtrasos.Count > 0)
                {
                    string corpo = "<html><head></head><title>E-mail enviado pelo Alnevo</title><body>" +
                    "<hr size=1 width='100%' align='center' color='#1E528C'>" +
                    "<center><img src='https://www.alertas.example/imagens/cabecalho.jpg' border='0'></center>" +
                    "<hr size=1 width='100%' align='center' color='#1E528C'>";
                    corpo = corpo + "<center>Relação de Pessoas com mais de "+Servidor.parametro.DiasAtraso+" dias sem lançar ficha de tempo.</center>" +
                    "<br><table width='100%' border='1' color='#1E528C' cellspacing='0' cellpadding='0'" +
                    "<tr>" +
                    "  <td width='60%' align='center'>Nome</td>" +
                    "  <td width='10%' align='center'>Dias</td>" +
                    "  <td width='30%' align='center'>Última Inclusão</td>" +
                    "</tr>";                    
                    foreach (Pessoa pes in listAtrasos)
                    {
                        // The day count subtracts date parts only, so a last entry at any hour ten
                        // calendar days ago shows 10; the last-entry column uses the default
                        // DateTime text.
                        corpo = corpo + "<tr>" +
                        "  <td>" + Html(pes.Nome) + "</td>" +
                        "  <td align='center'>" + (System.DateTime.Now.Date.Subtract(pes.UltimoServ.Date).Days) + "</td>" +                        
                        "  <td align='center'>" + pes.UltimoServ + "</td>" +
                        "</tr>";
                    }
                    corpo = corpo + "</table><hr size=1 width='100%' align='center' color='#1E528C'></body></html>";
                    
                    // A DestAtraso line MailAddress cannot parse throws to the outer catch, and no
                    // row is queued for any line after it.
                    List<MailAddress> mails = new List<MailAddress>();
                    string[] emailsGlobais = Servidor.parametro.DestAtraso.Split("\r\n".ToCharArray());
                    for (int i = 0; i < emailsGlobais.Length; i++)
                    {
                        if (!emailsGlobais[i].Trim().Equals("") && emailsGlobais[i].Trim().Contains("@"))
                        {
                            MailAddress m = new MailAddress(emailsGlobais[i].Trim(), "");
                            mails.Add(m);
                        }
                    }
                    foreach (MailAddress m in mails)
                    {
                        Email email = new Email();
                        email.IdUsuario = 0;
                        email.TpTab = "N";
                        email.IdTabela = 0;
                        email.Tipo = "S";
                        email.Titulo = "Alnevo - Ficha de tempo em atraso";
                        email.Para = m.Address;
                        email.DataHora = DateTime.Now;
                        email.Formato = "H";
                        email.Corpo = corpo;
                        email.StatusEnv = 0;
                        DBEmail dbEmail = new DBEmail();
                        dbEmail.IncluirEmail(email);
                    }
                }
            }
            catch (Exception erro)
            {
                ControleLog.GravaErro("Erro Thread Email: " + erro.ToString(), 13);
            }
        }

        /// <summary>
        /// Groups overdue loans by IdPessoa with the same -1 start marker as the team reports.
        /// BuscaPessoa supplies the borrower's addresses, and EnviaEmailEmprestimos runs once per
        /// borrower, the last one after the loop.
        /// </summary>
        private void EmprestimoAtraso()
        {
            try
            {
                DBEmprestimo dbEmpr = new DBEmprestimo();
                List<Emprestimo> emprestimosOrdenado = dbEmpr.Atrasados(Servidor.parametro.DiasAtrsEmpr);
                List<Emprestimo> emprestimosPessoa = new List<Emprestimo>();
                if (emprestimosOrdenado.Count > 0)
                {
                    List<MailAddress> destinatarios = new List<MailAddress>();
                    int idPessoa = -1;
                    foreach (Emprestimo emp in emprestimosOrdenado)
                    {
                        if (emp.IdPessoa != idPessoa)
                        {
                            if (idPessoa >= 0){
                                // The previous borrower is sent before the lists are cleared,
                                // because EnviaEmailEmprestimos reads both.
                                EnviaEmailEmprestimos(emprestimosPessoa, destinatarios);
                            }
                            DBPessoa dbPessoa = new DBPessoa();                                
                            List<Pessoa> listDestinos = dbPessoa.BuscaPessoa(emp.IdPessoa);
                            destinatarios.Clear();
                            emprestimosPessoa.Clear();                            
                            foreach (Pessoa pes in listDestinos)
                            {
                                // The per-address try keeps one malformed address from dropping the
                                // other addresses and the other borrowers.
                                try
                                {
                                    if (!pes.Email.Trim().Equals("") && pes.Email.Trim().Contains("@"))
                                    {
                                        MailAddress mailAdd = new MailAddress(pes.Email, pes.Nome);
                                        destinatarios.Add(mailAdd);
                                    }
                                    else
                                        if (!pes.Email.Trim().Equals("") && !pes.Email.Trim().Contains("@"))
                                        ControleLog.GravaLog("E-mail inválido para o usuário " + pes.Nome.Trim() + "(" + pes.Email.Trim() + ").", 2015);
                                }
                                catch (Exception e)
                                {
                                    ControleLog.GravaErro("Erro ao processar o e-mail '" + pes.Email.Trim() + "'. Detalhes: " + e.ToString(), 15);
                                }
                            }
                            idPessoa = emp.IdPessoa;
                        }
                        emprestimosPessoa.Add(emp);
                    }
                    // The final borrower is sent here; the list is nonempty because
                    // emprestimosOrdenado had rows.
                    EnviaEmailEmprestimos(emprestimosPessoa, destinatarios);
                }
            }
            catch (Exception erro)
            {
                ControleLog.GravaErro("Erro Thread Email: " + erro.ToString(), 15);
            }
        }

        /// <summary>
        /// Lists invoices overdue by more than 3 days, the argument to both queries, plus
        /// per-currency totals, and queues the mail for each DestFluxoC line.
        /// </summary>
        private void FaturasPendentes()
        {
            try
            {
                DBFatura dbFatura = new DBFatura();
                List<Fatura> listPendFatura = dbFatura.BuscaFatPendentes(3);                
                List<Fatura> totalFaturas = dbFatura.TotalFatPendentes(3);
                if (listPendFatura.Count > 0)
                {
                    string corpo = "<html><head></head><title>E-mail enviado pelo Alnevo</title><body>" +
                    "<hr size=1 width='100%' align='center' color='#1E528C'>" +
                    "<center><img src='https://www.alertas.example/imagens/cabecalho.jpg' border='0'></center>" +
                    "<hr size=1 width='100%' align='center' color='#1E528C'>";
                    corpo = corpo + "<center><font size='5'>Relação de Clientes com faturas vencidas há mais de 3 dias.</font></center>" +
                    "<br><table width='100%' border='1' color='#1E528C' cellspacing='0' cellpadding='0'" +
                    "<tr>" +
                    "  <td align='center'>Vencimento</td>"+
                    "  <td align='center'>Previsão Pagamento</td>"+
                    "  <td align='center'>Emissão</td>" +
                    "  <td align='center'>Fatura</td>" +
                    "  <td align='center'>NrNFSe</td>" +                    
                    "  <td align='center'>ID</td>" +
                    "  <td align='center'>Nome</td>" +
                    "  <td align='center'>Telefone</td>" +
                    "  <td align='center'>E-mail</td>" +                
                    "  <td align='center'>Valor Devido</td>" +
                    "  <td align='center'>Valor Recebido</td>" +
                    "</tr>";
                    foreach (Fatura info in listPendFatura)
                    {
                        corpo = corpo + "<tr>"+
                        "  <td align='center'>" + CamadaDados.Conversores.MontaData(info.Vencimento) + "</td>" +
                        "  <td align='center'>" + CamadaDados.Conversores.MontaData(info.PrevPag) + "</td>" +
                        "  <td align='center'>" + CamadaDados.Conversores.MontaData(info.Emissao) + "</td>" +
                        "  <td>" + Html(info.TipoFatura.TrimEnd()) + Html(info.NrFatura) + "</td>" +
                        "  <td>" + info.NrNFSe + "</td>" +                            
                        "  <td>" + info.IdCliente + "</td>" +
                        "  <td>" + Html(info.Cliente) + "</td>" +
                        "  <td>" + Html(info.Telefone) + "</td>" +
                        "  <td>" + Html(info.Email) + "</td>";
                        // Quitado "P" shows the balance, Valor minus ValPag; any other value shows
                        // the full Valor. Example: Valor 1000 and ValPag 250 with "P" gives
                        // 750.00, formatted with the current culture's separators. The next column
                        // always shows ValPag.
                        if (info.Quitado.Trim().Equals("P"))
                        {
                            double tmpVal = info.Valor - info.ValPag;
                            corpo = corpo + "  <td align='right'>" + info.MoedaFat + " " + String.Format("{0:N2}", tmpVal) + "</td>";
                        }
                        else
                        {
                            corpo = corpo + "  <td align='right'>" + info.MoedaFat + " " + String.Format("{0:N2}", info.Valor) + "</td>";
                        }
                        corpo = corpo + "  <td align='right'>" + info.MoedaFat + " " + String.Format("{0:N2}", info.ValPag) + "</td>" +
                        "</tr>";
                    }
                    corpo = corpo + "</table>"+
                       "<br><br><table width='40%' align='center' border='1' bgcolor='DCDCDC' color='#1E528C' cellspacing='0' cellpadding='0'"+
                       "<tr>"+
                       "  <td align='center' colspan='3'>TOTAIS</td>"+
                       "</tr>"+
                       "<tr>"+
                       "  <td align='center'>Moeda</td>"+
                       "  <td align='center'>Valor Total Devido</td>";
                    corpo = corpo + "  <td align='center'>Total Recebimentos Parciais</td>";
                    corpo = corpo + "</tr>";
                    // One totals row per item of TotalFatPendentes, each with its MoedaFat, the
                    // owed total and the partial receipts.
                    foreach (Fatura total in totalFaturas) {
                        corpo = corpo + "<tr>"+
                           "  <td align='center'>"+total.MoedaFat+"</td>"+                           
                           "  <td align='right'>"+String.Format("{0:N2}",total.Valor)+"</td>";
                        corpo = corpo + "  <td align='right'>"+String.Format("{0:N2}",total.ValPag)+"</td>";
                        corpo = corpo + "</tr>";
                    }
                    corpo = corpo + "</table><hr size=1 width='100%' align='center' color='#1E528C'></body></html>";
                    
                    List<MailAddress> mails = new List<MailAddress>();
                    string[] emailsGlobais = Servidor.parametro.DestFluxoC.Split("\r\n".ToCharArray());
                    for (int i = 0; i < emailsGlobais.Length; i++)
                    {
                        if (!emailsGlobais[i].Trim().Equals("") && emailsGlobais[i].Trim().Contains("@"))
                        {
                            MailAddress m = new MailAddress(emailsGlobais[i].Trim(), "");
                            mails.Add(m);
                        }
                    }
                    foreach (MailAddress m in mails)
                    {
                        Email email = new Email();
                        email.IdUsuario = 0;
                        email.TpTab = "N";
                        email.IdTabela = 0;
                        email.Tipo = "S";
                        email.Titulo = "Alnevo - Faturas vencidas há mais de 3 dias";
                        email.Para = m.Address;
                        email.DataHora = DateTime.Now;
                        email.Formato = "H";
                        email.Corpo = corpo;
                        email.StatusEnv = 0;
                        DBEmail dbEmail = new DBEmail();
                        dbEmail.IncluirEmail(email);
                    }
                }
            }
            catch (Exception erro)
            {
                ControleLog.GravaErro("Erro Thread Email: " + erro.ToString(), 12);
            }
        }

        /// <summary>
        /// Lists payables from BuscaCtaPagarPendentes and queues the mail for each DestFluxoC line.
        /// The period in the heading and title is fixed text; the selection itself comes from the
        /// query.
        /// </summary>
        private void CtaPagarPendentes()
        {
            try
            {
                DBCtaPagar dbCtaPagar = new DBCtaPagar();
                List<CtaPagar> listCtaPagPend = dbCtaPagar.BuscaCtaPagarPendentes();
                if (listCtaPagPend.Count > 0)
                {
                    string corpo = "<html><head></head><title>E-mail enviado pelo Alnevo</title><body>" +
                    "<hr size=1 width='100%' align='center' color='#1E528C'>" +
                    "<center><img src='https://www.alertas.example/imagens/cabecalho.jpg' border='0'></center>" +
                    "<hr size=1 width='100%' align='center' color='#1E528C'>";
                    corpo = corpo + "<center><font size='5'>Relação de Contas a Pagar vencidas e/ou a vencer nos próximos 10 dias.</font></center>" +
                    "<br><table width='100%' border='1' color='#1E528C' cellspacing='0' cellpadding='0'" +
                    "<tr>" +                    
                    "  <td align='center'>Vencimento</td>" +                    
                    "  <td align='center'>Nome</td>" +
                    "  <td align='center'>Tipo de Despesa</td>" +
                    "  <td align='center'>Histórico</td>" +                    
                    "  <td align='center'>Parcela</td>" +
                    "  <td align='center'>Controle</td>" +
                    "  <td align='center'>Valor à Pagar</td>" +
                    "  <td align='center'>Valor Pago</td>" +
                    "</tr>";

                    foreach (CtaPagar info in listCtaPagPend)
                    {
                        corpo = corpo + "<tr>"+                        
                        "  <td align='center'>" + CamadaDados.Conversores.MontaData(info.Vencimento) + "</td>"+
                        "  <td>" + Html(info.Nome) + "</td>"+
                        "  <td>" + Html(info.TipoDespesa) + "</td>"+
                        "  <td>" + Html(info.Historico) + "</td>"+
                        "  <td align='center'>" + info.NrParcela + "</td>"+
                        "  <td align='center'>" + info.Idaut + "</td>";
                        // Same rule as the invoices: "P" shows Valor minus ValPag, any other value
                        // the full Valor, each prefixed with the row's currency.
                        if (info.Quitado.Trim().Equals("P"))
                        {
                            double tmpVal = info.Valor - info.ValPag;
                            corpo = corpo +"  <td align='right'>" + info.Moeda + " " + String.Format("{0:N2}", tmpVal) + "</td>";
                        }
                        else
                        {
                            corpo = corpo +"  <td align='right'>" + info.Moeda + " " + String.Format("{0:N2}", info.Valor) + "</td>";
                        }
                        corpo = corpo +"  <td align='right'>" + info.Moeda +" "+ String.Format("{0:N2}", info.ValPag) + "</td>";
                        corpo = corpo + "</tr>";
                    }
                    corpo = corpo + "</table>" +
                       "<br><hr size=1 width='100%' align='center' color='#1E528C'></body></html>";
                    
                    List<MailAddress> mails = new List<MailAddress>();
                    string[] emailsGlobais = Servidor.parametro.DestFluxoC.Split("\r\n".ToCharArray());
                    for (int i = 0; i < emailsGlobais.Length; i++)
                    {
                        if (!emailsGlobais[i].Trim().Equals("") && emailsGlobais[i].Trim().Contains("@"))
                        {
                            MailAddress m = new MailAddress(emailsGlobais[i].Trim(), "");
                            mails.Add(m);
                        }
                    }
                    foreach (MailAddress m in mails)
                    {
                        Email email = new Email();
                        email.IdUsuario = 0;
                        email.TpTab = "N";
                        email.IdTabela = 0;
                        email.Tipo = "S";
                        email.Titulo = "Alnevo - Contas a Pagar vencidas e/ou a vencer nos próximos 10 dias";
                        email.Para = m.Address;
                        email.DataHora = DateTime.Now;
                        email.Formato = "H";
                        email.Corpo = corpo;
                        email.StatusEnv = 0;
                        DBEmail dbEmail = new DBEmail();
                        dbEmail.IncluirEmail(email);
                    }
                }
            }
            catch (Exception erro)
            {
                ControleLog.GravaErro("Erro Thread Email: " + erro.ToString(), 12);
            }
        }

        /// <summary>
        /// Builds the birthday report for one day. dia and mes come from contData, not from today,
        /// so catch-up calls list each missed day's birthdays. The upcoming list is queried only
        /// when the day has birthdays. With no birthdays no mail is queued, yet DataUEAniv is still
        /// moved to today.
        /// </summary>
        private void Aniversariantes(DateTime contData)
        {
            try
            {
                int dia = contData.Day;
                int mes = contData.Month;
                DBPessoa dbPessoa = new DBPessoa();
                string corpo = "";
                List<Pessoa> listaAniv = dbPessoa.BuscaAniversariantes(dia, mes, false);

                if (listaAniv.Count > 0)
                {
                    corpo = "<html><head></head><title>E-mail enviado pelo Alnevo</title><body>" +
                    "<hr size=1 width='100%' align='center' color='#1E528C'>" +
                    "<center><img src='https://www.alertas.example/imagens/cabecalho.jpg' border='0'></center>" +
                    "<hr size=1 width='100%' align='center' color='#1E528C'>" +
                    "<center>Aniversariantes de Hoje</center>" +
                    "<br><hr size=1 width='100%' align='center' color='#1E528C'>" +
                    "<table width='100%' border='1' color='#1E528C' cellspacing='0' cellpadding='0'" +
                    "<tr>" +
                    "  <td width='25%' align='center'>Nome</td>" +
                    "  <td width='10%' align='center'>Id</td>" +
                    "  <td width='25%' align='center'>Origem do Contato</td>" +                    
                    "  <td width='20%' align='center'>Contato</td>" +
                    "</tr>";
                    foreach (Pessoa dest in listaAniv)
                    {
                        corpo = corpo + "<tr>"+
                        "  <td>" + Html(dest.Nome) + "</td>" +
                        "  <td>" + dest.Id + "</td>" +
                        "  <td>" + Html(dest.Origem) + "</td>" +                        
                        "  <td align='center'>";
                        // The contact cell lists each nonblank address and phone on its own line,
                        // and shows "-" when all four are blank.
                        if (!dest.Email.Trim().Equals(""))
                            corpo = corpo + Html(dest.Email) + "<br>";
                        if (!dest.EmailP.Trim().Equals(""))
                            corpo = corpo + Html(dest.EmailP) + "<br>";
                        if (!dest.Telefone.Trim().Equals(""))
                            corpo = corpo + Html(dest.Telefone) + "<br>";
                        if (!dest.Celular.Trim().Equals(""))
                            corpo = corpo + Html(dest.Celular);
                        if (dest.Email.Trim().Equals("") && dest.EmailP.Trim().Equals("") && dest.Telefone.Trim().Equals("") && dest.Celular.Trim().Equals(""))
                                corpo = corpo + "-";
                        corpo = corpo + "</td></tr>";
                    }                    
                    corpo = corpo + "</table>";

                    // The true argument selects the upcoming birthdays, shown in a second table
                    // with their day and month.
                    List<Pessoa> listaProxi = dbPessoa.BuscaAniversariantes(dia, mes, true);
                    if (listaProxi.Count > 0)
                    {
                        corpo = corpo + "<hr size=1 width='100%' align='center' color='#1E528C'>" +
                            "<center>Aniversariantes Próximos</center>" +
                            "<br><hr size=1 width='100%' align='center' color='#1E528C'>" +
                            "<table width='100%' border='1' color='#1E528C' cellspacing='0' cellpadding='0'" +
                            "<tr>" +
                            "  <td width='10%' align='center'>Data</td>" +
                            "  <td width='25%' align='center'>Nome</td>" +
                            "  <td width='10%' align='center'>Id</td>" +
                            "  <td width='25%' align='center'>Origem do Contato</td>" +
                            "  <td width='20%' align='center'>Contato</td>" +
                            "</tr>";
                        foreach (Pessoa dest in listaProxi)
                        {
                            corpo = corpo + "<tr>" +
                            "  <td>" + dest.DiaNasc + "/" + dest.MesNasc + "</td>" +
                            "  <td>" + Html(dest.Nome) + "</td>" +
                            "  <td>" + dest.Id + "</td>" +
                            "  <td>" + Html(dest.Origem) + "</td>" +
                            "  <td align='center'>";
                            if (!dest.Email.Trim().Equals(""))
                                corpo = corpo + Html(dest.Email) + "<br>";
                            if (!dest.EmailP.Trim().Equals(""))
                                corpo = corpo + Html(dest.EmailP) + "<br>";
                            if (!dest.Telefone.Trim().Equals(""))
                                corpo = corpo + Html(dest.Telefone) + "<br>";
                            if (!dest.Celular.Trim().Equals(""))
                                corpo = corpo + Html(dest.Celular);
                            if (dest.Email.Trim().Equals("") && dest.EmailP.Trim().Equals("") && dest.Telefone.Trim().Equals("") && dest.Celular.Trim().Equals(""))
                                corpo = corpo + "-";
                            corpo = corpo + "</td></tr>";
                        }
                        corpo = corpo + "</table>";       
                    }
                    corpo = corpo + "<hr size=1 width='100%' align='center' color='#1E528C'></body></html>";

                    List<MailAddress> mails = new List<MailAddress>();
                    string[] emailsGlobais = Servidor.parametro.DestAniv.Split("\r\n".ToCharArray());
                    for (int i = 0; i < emailsGlobais.Length; i++)
                    {
                        if (!emailsGlobais[i].Trim().Equals("") && emailsGlobais[i].Trim().Contains("@"))
                        {
                            MailAddress m = new MailAddress(emailsGlobais[i].Trim(), "");
                            mails.Add(m);
                        }
                    }
                    foreach (MailAddress m in mails)
                    {
                        Email email = new Email();
                        email.IdUsuario = 0;
                        email.TpTab = "N";
                        email.IdTabela = 0;
                        email.Tipo = "S";
                        // Day and month are concatenated as plain integers, so they appear without
                        // zero padding.
                        email.Titulo = "Alnevo - Aniversariantes do dia - " + dia + "/" + mes;
                        email.Para = m.Address;
                        email.DataHora = DateTime.Now;
                        email.Formato = "H";
                        email.Corpo = corpo;
                        email.StatusEnv = 0;
                        DBEmail dbEmail = new DBEmail();
                        dbEmail.IncluirEmail(email);
                    }
                }
                // Writes today, not contData, to the database and to the in-memory parameters; the
                // loop in ProcessaEmails advances its own copy, so it continues to the next day
                // either way.
                DateTime hoje = DateTime.Now.Date;
                DBParametro dbParametro = new DBParametro();
                dbParametro.atualizarDataUEAniv(hoje);
                Servidor.parametro.DataUEAniv = hoje;
            }
            catch (Exception erro)
            {
                ControleLog.GravaErro("Erro Thread Email: " + erro.ToString(), 11);
            }
        }

        /// <summary>
        /// Sends the mail returned by DBEmail.BuscaEmails and records each outcome with
        /// atualizaStatusEnv: status 1 for an "OK" result, 2 otherwise, with the returned text. A
        /// failure to load the list is logged and leaves it empty.
        /// </summary>
        private void EmailsDesktop()
        {
            string resultadoEnvio = "";
            try
            {
                DBEmail dbEmail = new DBEmail();
                List<Email> list = new List<Email>();
                try { list = dbEmail.BuscaEmails(); }
                catch (Exception e)
                {
                    ControleLog.GravaErro(e.ToString(), 52);
                }
                // Each destination row of a campaign gets its own body and its own status;
                // afterwards the parent row is marked 1 with empty text whatever the destination
                // results.
                foreach (Email email in list)
                {
                    if(email.TpTab.Trim().Equals("C") && email.Idaut > 0)
                    {
                        //é campanha de marketing, que possui 1 email tela emails e, muitos na tab DestEmailM.
                        //busca os emails do DestEmailM
                        List<DestEmailM> destinos = dbEmail.BuscaDestEmailM(email.Idaut);
                        foreach(DestEmailM dest in destinos){
                            try{
                                List<MailAddress> p_destinatarios = new List<MailAddress>();
                                p_destinatarios.Add(new MailAddress(dest.Destinat, dest.Nome));
                                // The contact id goes in the user id position and the parent's
                                // Idaut in the mail id position, so every destination of a
                                // campaign reads the same attachment folder in enviar.
                                resultadoEnvio = enviar(true, email.Titulo, p_destinatarios, null, null, dest.Corpo, dest.IdContato, email.TpTab, email.Idaut, email.Anexo, email.NomeAnexo);
                                if (resultadoEnvio.Trim().Equals("OK"))                            
                                    dbEmail.atualizaStatusEnv(dest.Idaut, 1, DateTime.Now, resultadoEnvio, email.TpTab);                                
                                else                            
                                    dbEmail.atualizaStatusEnv(dest.Idaut, 2, DateTime.Now, resultadoEnvio, email.TpTab);                                
                                // Cleared so the catch of the next destination does not record
                                // this result text.
                                resultadoEnvio = "";
                            }
                            catch (Exception erroE)
                            {                            
                                // When enviar or the status update throws, status 2 is written
                                // with whatever resultadoEnvio holds, which is usually empty.
                                dbEmail.atualizaStatusEnv(dest.Idaut, 2, DateTime.Now, resultadoEnvio, email.TpTab);
                                ControleLog.GravaErro("ERRO na rotina de envio do desktop 1: " + erroE.ToString() + " Mais detalhes: Para: " + email.Para, 17);
                            }
                        }
                        dbEmail.atualizaStatusEnv(email.Idaut, 1, DateTime.Now, "", "");
                    }
                    else
                    {
                        // Para must be nonblank and contain "@"; otherwise the row is logged and
                        // marked 2 without any send attempt.
                        if (!email.Para.Trim().Equals("") && email.Para.Trim().Contains("@"))
                        {
                            try
                            {
                                List<MailAddress> mails = new List<MailAddress>();
                                // Commas and spaces both become ";", so any mix of separators
                                // splits into single addresses, and pieces without "@" are
                                // dropped. Example: two addresses separated by ", " give three
                                // pieces, the middle one empty, and two recipients.
                                email.Para = email.Para.Replace(",", ";");
                                email.Para = email.Para.Replace(" ", ";");
                                string[] para = email.Para.Split(";".ToCharArray());
                                for (int i = 0; i < para.Length; i++)
                                {
                                    if (para[i].Contains("@"))
                                    {
                                        MailAddress m = new MailAddress(para[i], "");
                                        mails.Add(m);
                                    }
                                }
                                List<MailAddress> ccopias = new List<MailAddress>();
                                // CCopia and CCO are split only on ";", trimmed and kept when
                                // nonblank, with no "@" check; a piece MailAddress cannot parse
                                // throws to the catch below and the row is marked 2.
                                string[] ccopia = email.CCopia.Split(";".ToCharArray());
                                for (int i = 0; i < ccopia.Length; i++)
                                {
                                    if (!ccopia[i].Trim().Equals(""))
                                    {
                                        MailAddress m = new MailAddress(ccopia[i].Trim(), "");
                                        ccopias.Add(m);
                                    }
                                }
                                List<MailAddress> ccos = new List<MailAddress>();
                                string[] cco = email.CCO.Split(";".ToCharArray());
                                for (int i = 0; i < cco.Length; i++)
                                {
                                    if (!cco[i].Trim().Equals(""))
                                    {
                                        MailAddress m = new MailAddress(cco[i].Trim(), "");
                                        ccos.Add(m);
                                    }
                                }
                                // IdUsuario and TpTab of the stored row choose the sender route in
                                // enviar.
                                resultadoEnvio = enviar(true, email.Titulo, mails, ccopias, ccos, email.Corpo, email.IdUsuario, email.TpTab, email.Idaut, email.Anexo, email.NomeAnexo);
                                if (resultadoEnvio.Trim().Equals("OK"))
                                    dbEmail.atualizaStatusEnv(email.Idaut, 1, DateTime.Now, resultadoEnvio, email.TpTab);
                                else
                                    dbEmail.atualizaStatusEnv(email.Idaut, 2, DateTime.Now, resultadoEnvio, email.TpTab);
                                resultadoEnvio = "";
                            }
                            catch (Exception erroE)
                            {
                                dbEmail.atualizaStatusEnv(email.Idaut, 2, DateTime.Now, resultadoEnvio, email.TpTab);
                                ControleLog.GravaErro("ERRO na rotina de envio do desktop 2: " + erroE.ToString() + " Mais detalhes: Para: " + email.Para + " CCopia: " + email.CCopia + " CCO: " + email.CCO, 17);
                            }
                        }
                        else
                        {
                            // The log text puts Para in both places, since the row has no separate
                            // name to show.
                            string strLogErro = "E-mail inválido para o usuário " + email.Para.Trim() + "(" + email.Para + ").";
                            ControleLog.GravaLog(strLogErro, 2015);
                            dbEmail.atualizaStatusEnv(email.Idaut, 2, DateTime.Now, strLogErro, email.TpTab);
                        }
                    }
                }
            }
            catch (Exception erro)
            {
                ControleLog.GravaErro("Erro Thread Email: " + erro.ToString(), 10);
            }
        }

        /// <summary>
        /// Sends one message and returns "OK" or an error text; only SMTP exceptions update the
        /// error counters. tipoEnvio, compared in upper case, picks the route: "P" or "T" with a
        /// positive idUsuario use the user's account, "F" or "R" the EmailContaRem account with
        /// SenhaCobr, "C" the EMkt account, and every other case goes through EnviadorAmazon.
        /// </summary>
        private string enviar(bool BodyHtml, string assunto, List<MailAddress> p_destinatarios, List<MailAddress> CCopias, List<MailAddress> CCOs, string texto, int idUsuario, string tipoEnvio, int idEmail, byte[] anexo, string nomeAnexo)
        {
            MailAddress de;
            List<MailAddress> destinatarios = p_destinatarios;

            MailMessage mail = new MailMessage();
            SmtpClientEx SmtpServer;
            //adiciona o anexo gravado no email ou, se não houver, os arquivos anexados manualmente na pasta do email.
            if (anexo != null && !nomeAnexo.Equals(""))
            {
                // Stored bytes take precedence over the folder. The stream is rewound to position
                // 0 after the write so the attachment is read from the start.
                MemoryStream stream = new MemoryStream();
                stream.Write(anexo, 0, anexo.Length);
                stream.Seek(0, System.IO.SeekOrigin.Begin);
                Attachment arq = new Attachment(stream, nomeAnexo);
                mail.Attachments.Add(arq);
            }
            else
            {
                // Folder attachments are looked up by idEmail under DirDocumentos\EMAILS; every
                // file is attached except any whose path contains THUMBS.DB in any case.
                string strArquivosEmail = Servidor.parametro.DirDocumentos + "\\EMAILS\\" + idEmail;
                if (Directory.Exists(strArquivosEmail))
                {
                    string[] arquivosEmail = Directory.GetFiles(strArquivosEmail);                    
                    foreach (string strArqEmail in arquivosEmail)                        
                    {
                        if (!strArqEmail.ToUpper().Contains("THUMBS.DB"))
                            mail.Attachments.Add(new Attachment(strArqEmail));
                    }
                }            
            }

            // A user id of 0 or less sends "P" and "T" rows to the final else, the EnviadorAmazon
            // route without a copy.
            if ((tipoEnvio.ToUpper().Equals("P") || tipoEnvio.ToUpper().Equals("T")) && idUsuario > 0)
            {
                DBUsuario dbUsuario = new DBUsuario();
                Usuario usuario = dbUsuario.buscarPorIdUsuario(idUsuario);
                // copia1 holds the user's own address and is passed as the copy list when this
                // branch goes through EnviadorAmazon.
                List<MailAddress> copia1 = new List<MailAddress>();
                copia1.Add(new MailAddress(usuario.Email, usuario.Nome));
                // EmailsSMTPUserTxt "S" makes the user's own address the sender and the user's
                // SMTP account the login; any other value sends through EnviadorAmazon.
                if (Servidor.EmailsSMTPUserTxt.Trim().Equals("S"))
                {
                    de = new MailAddress(usuario.Email, usuario.Nome);
                    credenciais = new NetworkCredential(usuario.ContaSMTP, usuario.SenhaSMTP);
                }
                else
                {                    
                    // EnviadorAmazon receives only subject, body, recipients and the copy list, so
                    // the attachments, CC and BCC lists and the BodyHtml flag are not passed;
                    // disposing the message releases the attachments gathered above.
                    mail.Dispose();
                    EnviadorAmazon ea = new EnviadorAmazon();
                    string retorno = ea.Enviar(assunto, texto, destinatarios, copia1);
                    if (retorno.Equals("OK"))
                    {
                        contadorEmailsExito++;
                        return retorno;
                    }                                            
                    else
                        return retorno;
                }
            }
            else if (tipoEnvio.ToUpper().Equals("F") || tipoEnvio.ToUpper().Equals("R"))
            {
                // Replies go to EmailContaResp, a different address from the sending account.
                de = new MailAddress(Servidor.parametro.EmailContaRem, Servidor.parametro.EmailNomeRem);
                credenciais = new NetworkCredential(Servidor.parametro.EmailContaRem, Servidor.parametro.SenhaCobr);
                mail.ReplyTo = new MailAddress(Servidor.parametro.EmailContaResp);
            }
            else if (tipoEnvio.ToUpper().Equals("C"))
            {
                // Campaign rows use the EMkt account as sender and login, with replies sent to
                // EmailContaRespEMkt.
                de = new MailAddress(Servidor.parametro.EmailContaEMkt, Servidor.parametro.EmailNomeEMkt);
                credenciais = new NetworkCredential(Servidor.parametro.EmailContaEMkt, Servidor.parametro.SenhaEMkt);
                mail.ReplyTo = new MailAddress(Servidor.parametro.EmailContaRespEMkt);
            }
            else
            {
                // The default route covers every other type, including the "N", "L" and "S" rows
                // this class queues and "P" or "T" rows with no user id.
                mail.Dispose();
                EnviadorAmazon ea = new EnviadorAmazon();
                string retorno = ea.Enviar(assunto, texto, destinatarios, null);
                if (retorno.Equals("OK"))
                {
                    contadorEmailsExito++;
                    return retorno;
                }                                    
                else
                    return retorno;
            }

            // A blank host, or one equal to a single fixed name, returns an error without sending.
            // These text errors are stored by the caller as status 2 but do not raise
            // contadorEmailsErros.
            if (Servidor.parametro.EmailHost.Trim().ToUpper().Equals("SERVIDOR.SMTP.COM.BR") || Servidor.parametro.EmailHost.Trim().ToUpper().Equals(""))
                return "ERRO: Servidor SMTP não configurado no Alnevo.";

            else if (de.Address.Equals(""))
                return "ERRO: O endereço (adrress) do remetente está vazio.";
            else
            {
                mail.IsBodyHtml = BodyHtml;
                mail.From = de;
                // To is rebuilt from destinatarios, skipping blank addresses; if none remains, the
                // error text below is returned instead of sending.
                mail.To.Clear();
                foreach (MailAddress d in destinatarios)
                {
                    if (!d.Address.Trim().Equals(""))
                        mail.To.Add(d);
                }
                if (mail.To.Count == 0)
                    return "ERRO: Sem destinatário.";
                else
                {
                    // CC and BCC lists are optional; campaign sends pass null for both.
                    if ((CCopias != null) && (CCopias.Count > 0))
                    {
                        foreach (MailAddress cc in CCopias)
                        {
                            if (!cc.Address.Trim().Equals(""))
                                mail.CC.Add(cc);
                        }
                    }
                    if ((CCOs != null) && (CCOs.Count > 0))
                    {
                        foreach (MailAddress cco in CCOs)
                        {
                            if(!cco.Address.Trim().Equals(""))
                                mail.Bcc.Add(cco);
                        }
                    }
                    mail.Subject = assunto;
                    mail.Body = texto;
                    
                    // The client is built per message with the configured host and port and a
                    // fixed third argument.
                    SmtpServer = new SmtpClientEx(Servidor.parametro.EmailHost, Servidor.parametro.EmailPorta, "Alnevo");
                    // EmailAutenticacao above 1 turns SSL on; 0 and 1 leave it off.
                    SmtpServer.EnableSsl = Servidor.parametro.EmailAutenticacao > 1 ? true : false;
                    SmtpServer.Credentials = credenciais;
                    // Delivery status notifications are requested for both failure and delay.
                    mail.DeliveryNotificationOptions = DeliveryNotificationOptions.OnFailure;
                    mail.DeliveryNotificationOptions |= DeliveryNotificationOptions.Delay;
                    try
                    {
                        // The success counter rises only after Send returns; an exception skips it
                        // and goes to the catch.
                        SmtpServer.Send(mail);
                        contadorEmailsExito++;
                        return "OK";
                    }
                    catch (Exception er)
                    {
                        // The log line records host, port, sender, login name and the
                        // authentication setting next to the exception.
                        ControleLog.GravaErro(@"Problema no envio de e-mails (Local):" + er.ToString() + " Mais detalhes: SMTPHost(" + SmtpServer.Host + ") - SMTPPorta(" + SmtpServer.Port + ") - Remetente(" + de.Address + ") - NomeUsuario(" + credenciais.UserName + ") - TipoAutenticação(" + Servidor.parametro.EmailAutenticacao + ")", 19);
                        // The failed To list is appended with " | " after the first entry, and the
                        // counter and last error text are updated for the summary in
                        // ProcessaEmails.
                        if (contaEmailsErros.Trim().Equals(""))
                            contaEmailsErros = mail.To.ToString();                        
                        else
                            contaEmailsErros = contaEmailsErros + " | " + mail.To.ToString();
                        contadorEmailsErros++;
                        ultimoErroEmail = "(Local): " + er.ToString();            
                        return "ERRO: "+er.ToString();
                    }
                    finally
                    {
                        // Releases the attachments, so their files are no longer held open.
                        mail.Dispose();
                    }
                }
            }
        }
    }
}
