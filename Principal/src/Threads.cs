/*
 * Runs long server jobs on background threads. Each class starts its worker method on a new thread
 * from its constructor, so creating an instance starts the work. ThreadWebJur logs in through
 * AlnevoServicos and fetches unexported publications from wsPublicacao. It stores each one as an
 * Andamento linked to a matching Processo, may add a hearing to the calendar, queues one HTML
 * summary e-mail per configured recipient, and then marks the stored publications as exported.
 * ThreadImpressaoModo reads a dated CSV print log through a temporary copy, skipping lines already
 * stored, and saves each new line as a LogPrinter, notifying the printing user. ThreadReprocImp
 * either reruns that read for a chosen date, waiting for it to finish, or reads the System event
 * log, depending on the monitoring mode. The three jobs raise a Servidor flag while they run and
 * clear it at the end, and they report back over the requester's socket when one was given.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Web;
using System.Data;
using System.Data.SqlClient;
using System.Threading;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Net.Mail;
using System.Xml;

using CamadaDados;
using CamadaMetadados;

using Principal.AlnevoS;
using Principal.WebJurWS;

// Threads 

namespace Principal
{
    //**************************************************************************************************************************************************************************
    // Thread Import WebJur
    public class ThreadWebJur
    {
        /// <summary>
        /// May be null; when it is, the start and end messages are not sent (checked before each
        /// unicast).
        /// </summary>
        private TcpClient clientSocket;
        private String remetente;
        private DateTime dataInicial = DateTime.Now;
        /// <summary>
        /// Taken when the object is built, so the final message reports the time of the request,
        /// not the time of completion.
        /// </summary>
        private DateTime inicioImportacao = DateTime.Now;
        /// <summary>
        /// User id written as creator and owner of every calendar entry made by InserirCompromisso.
        /// </summary>
        private static int idAdmin = 1;

        /// <summary>
        /// The fields are assigned before the thread starts, so ImportaWebJur sees them; the thread
        /// itself is not kept, so completion is only visible through Servidor.executandoWebJur and
        /// the final socket message.
        /// </summary>
        public ThreadWebJur(TcpClient _clientSocket, String _remetente, DateTime _dataInicial)
        {
            clientSocket = _clientSocket;
            remetente = _remetente;
            dataInicial = _dataInicial;

            Thread oThread = new Thread(new ThreadStart(ImportaWebJur));
            oThread.Start();
        }

        private void ImportaWebJur()
        {
            // Raised for the whole run and cleared as the last step of this method.
            Servidor.executandoWebJur = true;

            // Default text; at the end, a message that still starts with "Ocorreu algum problema"
            // tells the code that no login error or exception text replaced it.
            String msgRetorno = "Ocorreu algum problema na sua solicitação de comunicação. ";
            AlnevoServicos alnevoServicos = new AlnevoServicos();
            wsPublicacao wsPubWebJur = new wsPublicacao();
            // A Timeout of -1 makes both SOAP proxies wait without limit for each call.
            alnevoServicos.Timeout = -1;
            wsPubWebJur.Timeout = -1;
            XmlDocument xmlWebJur = new XmlDocument();
            DBProcesso dbProc = new DBProcesso();
            // Conf counts publications that reached the Andamento insert, Export those the insert
            // accepted, and numNovoProc those with no matching process.
            int Conf = 0;
            int Export = 0;
            int numNovoProc = 0;

            if (clientSocket != null)
            {
                RotinasMsn.unicast("41ADMIN@#MENSAGEM*O processo de importação da WebJur foi iniciado pelo servidor. Você será notificado ao concluir.", clientSocket);
            }

            try
            {
                // Efetua Login                
                String login = alnevoServicos.LoginWebJur(Servidor.parametro.CodCliente, "");
                // The login reply is XML with Erro, UsuarioWebJur and SenhaWebJur elements; if an
                // element is missing, Item(0) is null, the access throws, and the outer catch
                // takes over.
                xmlWebJur.LoadXml(login);
                String WmsgRetorno = xmlWebJur.GetElementsByTagName("Erro").Item(0).InnerText;

                // A non-blank Erro text becomes the reply, and nothing is fetched.
                if (!WmsgRetorno.Trim().Equals(""))
                    msgRetorno = WmsgRetorno;
                else
                {
                    String WusuarioWebJur = xmlWebJur.GetElementsByTagName("UsuarioWebJur").Item(0).InnerText;
                    String WsenhaWebJur = xmlWebJur.GetElementsByTagName("SenhaWebJur").Item(0).InnerText;

                    // Consulta publicacoes ainda nao exportadas
                    publicacao[] publicacoes = wsPubWebJur.getPublicacoesNaoExportadas(WusuarioWebJur, WsenhaWebJur, 0);
                    // Collects "codPublicacao,anoPublicacao" pairs joined by "|", e.g.
                    // publications 10 and 11 of year Y give "10,Y|11,Y"; this string is what
                    // setPublicacoes receives.
                    String listPubExp = "";

                    foreach (publicacao andWebJur in publicacoes)
                    {
                        // Set once Export has counted this publication, so the catch below can
                        // undo that count if a later step fails.
                        bool contado = false;
                        try
                        {
                            Andamento andam = new Andamento();
                            Processo proc = new Processo();
                            andam.NrProcesso = andWebJur.numeroProcesso;
                            proc.NrProcesso = andam.NrProcesso;

                            // A formatted CNJ number with its separators has 25 characters;
                            // anything shorter is passed through Conversores.NrCNJ, anything
                            // longer or equal is used as it is.
                            if (andam.NrProcesso.Trim().Length < 25)
                                proc.NrUnificado = Conversores.NrCNJ(andam.NrProcesso);
                            else
                                proc.NrUnificado = andam.NrProcesso;

                            // complementaDados fills proc from the database; an Idaut of 0
                            // afterwards means no process matched.
                            dbProc.complementaDados(proc, 0);

                            // With no match, both ids are forced to 0, so the Andamento is stored
                            // without a linked process and numNovoProc counts it.
                            if (proc.Idaut == 0)
                            {
                                proc.IdProcesso = 0;
                                proc.Idaut = 0;
                                numNovoProc = numNovoProc + 1;
                            }

                            andam.IdProcesso = proc.IdProcesso;
                            andam.IdDesdProc = proc.Idaut;
                            andam.TipoAndamento = andWebJur.nomeVinculo;
                            int idTpAnd = 0;

                            // The Andamento type is looked up by its description; when the lookup
                            // returns Idaut 0, a new "AC" entry with that description is created
                            // and its returned id is used.
                            if (andam.TipoAndamento != null)
                            {
                                DBTabelasC dbTb = new DBTabelasC();
                                TabelasC tb = dbTb.buscarPorDescricao(andam.TipoAndamento);
                                if (tb.Idaut == 0)
                                {
                                    tb = new TabelasC();
                                    tb.Tipo = "AC";
                                    tb.Descricao = andam.TipoAndamento;
                                    idTpAnd = dbTb.incluir(tb);
                                }
                                else
                                {
                                    idTpAnd = tb.Idaut;
                                }
                            }

                            // idTpAnd stays 0 when the publication has no nomeVinculo.
                            andam.IdTpAcomp = idTpAnd;     
                            andam.Historico = andWebJur.processoPublicacao;

                            try
                            {
                                //Caso processo encontrado não possui nº CNJ e houver na publicação, atualiza.
                                if (proc.NrUnificado.Trim().Length < 25)
                                {
                                    // For text like "... (CNJ: NNNNNNN-DD.AAAA.J.TR.OOOO) ...", x
                                    // points just after "CNJ" and y is the distance to the next
                                    // ")", so the trimmed slice without ":" is 25 characters; if
                                    // "CNJ" is absent, x becomes 2 and the length check or a
                                    // Substring exception discards it.
                                    int x = andam.Historico.ToUpper().IndexOf("CNJ") + 3;
                                    int y = andam.Historico.ToUpper().IndexOf(")", x) - x;
                                    String numCNJ = andam.Historico.Substring(x, y).Trim().Replace(":", "");

                                    if (numCNJ.Length == 25)
                                    {
                                        proc.NrUnificado = numCNJ;
                                    }
                                }
                            }
                            catch (Exception) 
                            {
                                //Se ocorreu algum problema, ignora a atualização do número CNJ
                            }

                            // The unified number, original or taken from the text, is preferred as
                            // the stored number when it is not empty.
                            if (!proc.NrUnificado.Equals(""))
                                andam.NrProcesso = proc.NrUnificado;
                            else
                                andam.NrProcesso = proc.NrProcesso;

                            // The service's date string is converted by Conversores.DataBr before
                            // storing.
                            andam.Data = Conversores.DataBr(andWebJur.dataPublicacao);
                            andam.Interno = 0;
                            andam.Observacoes = andWebJur.despachoPublicacao;
                            andam.Origem = 3;

                            // Only a publication matched to a process, with ConsAndAutom set to 1,
                            // gets IdServico 0.
                            if ((Servidor.parametro.ConsAndAutom == 1) && (proc.Idaut > 0))
                                andam.IdServico = 0; // Nota de expediente
                            else
                                andam.IdServico = -1; // Andamento não relacionado

                            // Counted before the insert, so a publication the insert rejects still
                            // adds to Conf but not to Export.
                            Conf = Conf + 1;
                            DBAndamento dbAnd = new DBAndamento();

                            // A non-zero return is taken as success; only these publications enter
                            // listPubExp and are marked as exported, and the rest are not sent to
                            // setPublicacoes.
                            if (dbAnd.incluir(andam) != 0)
                            {
                                if (listPubExp.Trim().Equals(""))
                                    listPubExp = andWebJur.codPublicacao + "," + andWebJur.anoPublicacao;
                                else
                                    listPubExp = listPubExp + "|" + andWebJur.codPublicacao + "," + andWebJur.anoPublicacao;

                                Export = Export + 1;
                                contado = true;

                                // Nova funcionalidade: Inclusão no calendário da data do compromisso
                                if (Servidor.parametro.GeraAudiencia > 0)
                                {
                                    // DataHoraAudiencia returns 1 Jan 1900 when no date can be
                                    // read, which the Year > 1900 test filters out.
                                    DateTime dataHoraAudiencia = DataHoraAudiencia(andam.Historico);

                                    // GeraAudiencia 2 schedules any found date, GeraAudiencia 1
                                    // only today or later (a hearing dated yesterday is skipped),
                                    // and other positive values schedule nothing.
                                    if ((dataHoraAudiencia.Year > 1900)
                                    && ((Servidor.parametro.GeraAudiencia == 2) || ((Servidor.parametro.GeraAudiencia == 1) && (dataHoraAudiencia.Date >= DateTime.Now.Date))))
                                        InserirCompromisso(dataHoraAudiencia, proc.NrUnificado, proc.Idaut, andam.Historico);
                                }
                            }
                        }
                        catch (Exception) 
                        {
                            // Export is decremented only for a publication already counted in it.
                            if (contado)
                                Export = Export - 1;
                        }
                    }

                    // Email
                    List<MailAddress> addTo = new List<MailAddress>();
                    // Splitting on both '\r' and '\n' leaves an empty entry between each CRLF
                    // pair, which is why blank entries are skipped below.
                    string[] emails = Servidor.parametro.DestImport.Split("\r\n".ToCharArray());

                    for (int i = 0; i < emails.Length; i++)
                    {
                        // Blank entries and entries without "@" are skipped, as in the queueing
                        // loop below, which logs the latter.
                        if ((!emails[i].Trim().Equals("")) && (emails[i].Trim().Contains("@")))
                        {
                            // An entry that contains "@" but is still malformed makes the
                            // MailAddress constructor throw into the outer catch, which skips the
                            // rest of the e-mail step and the export marking.
                            MailAddress to = new MailAddress(emails[i].Trim(), "");
                            addTo.Add(to);
                        }
                    }

                    // The body is built once and sent the same to every recipient; it lists every
                    // fetched publication, not only the ones stored.
                    StringBuilder htmlMail = new StringBuilder();
                    htmlMail.Append("<html><head></head><title>E-mail enviado pelo Alnevo</title><body><hr size=1 width='100%' align='center' color='#1E528C'><center><img src='https://www.vendor.example/site/imagens/Cabecalho_CentralAlertas.jpg' border='0'></center><BR><center><font size='5'>Notas de Expediente</font></center><br>");
                    foreach (publicacao publicacao in publicacoes)
                    {
                        // One table block per publication: a grey header with lawyer, OAB, diary,
                        // pages, date, process, city, court and branch, followed by the despacho
                        // and the publication text.
                        htmlMail.Append("<hr size=1 width='100%' align='center' color='#1E528C'><table width='100%' border='0' cellspacing='0' cellpadding='0'><tr><td align='left' bgcolor='#EDEDED'>Advogado(a)/Vinculo: " + publicacao.nomeVinculo
                            + " | OAB: " + publicacao.OABNumero
                            + " | UF: " + publicacao.OABEstado
                            + "<BR>Diário: " + publicacao.descricaoDiario
                            + " | Páginas: " + publicacao.paginaInicial
                            + " a " + publicacao.paginaFinal
                            + " | Data: " + publicacao.dataPublicacao
                            + "<BR>Processo: " + publicacao.numeroProcesso
                            + " | Cidade: " + publicacao.cidadePublicacao
                            + "<BR>Orgão: " + publicacao.orgaoDescricao
                            + " | Vara: " + publicacao.varaDescricao
                            + "<BR><BR></td></tr><tr><td align='left'>" + publicacao.despachoPublicacao
                            + "</td></tr></td></tr><tr><td align='left'>" + publicacao.processoPublicacao
                            + "</td></tr></table>");
                    }

                    // With no publications, a notice row is added and the e-mail is still queued.
                    if (publicacoes.Length == 0)
                        htmlMail.Append("<hr size=1 width='100%' align='center' color='#1E528C'><table width='100%' border='0' cellspacing='0' cellpadding='0'><tr><td align='center' bgcolor='#EDEDED'>Não foram localizadas publicações na presente data.</td></tr></table>");

                    htmlMail.Append("<hr size=1 width='100%' align='center' color='#1E528C'></body></html>");

                    // One Email record per valid recipient is stored through DBEmail.IncluirEmail
                    // with StatusEnv 0; no message is sent from here.
                    for (int i = 0; i < emails.Length; i++)
                    {
                        if ((!emails[i].Trim().Equals("")) && (emails[i].Trim().Contains("@")))
                        {                            
                            Email email = new Email();
                            email.IdUsuario = 0;
                            email.TpTab = "N";
                            email.IdTabela = 0;
                            email.Tipo = "S";
                            // The title carries the current date and time, so each run's e-mails
                            // differ in subject.
                            email.Titulo = "Notas de Expediente - " + DateTime.Now;
                            email.Para = emails[i];
                            email.DataHora = DateTime.Now;
                            email.Formato = "H";
                            email.Corpo = htmlMail.ToString();
                            email.StatusEnv = 0;
                            
                            DBEmail dbEmail = new DBEmail();
                            dbEmail.IncluirEmail(email);
                        }
                        else
                        {
                            // Only non-blank entries lacking "@" are logged; blank entries left by
                            // the CRLF split pass silently.
                            if ((!emails[i].Trim().Equals("")) && (!emails[i].Trim().Contains("@")))
                                ControleLog.GravaLog("E-mail inválido! (" + emails[i].Trim() + ").", 2015);
                        }                            
                    }
                    // /Email

                    // Marca como exportado as publicações recuperadas no processo
                    if (!listPubExp.Trim().Equals(""))
                    {
                        try
                        {
                            wsPubWebJur.setPublicacoes(WusuarioWebJur, WsenhaWebJur, listPubExp);
                        }
                        catch (Exception ex) 
                        {
                            msgRetorno = "Ocorreu algum erro na marcação das notas como exportadas (WebJur): " + ex.ToString();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception stops the loop or the e-mail step where it happened; Conf and
                // Export keep the values reached so far.
                msgRetorno = "Ocorreu algum erro no processo de importação WebJur: " + ex.ToString();
            }

            // A login error or exception text set above is kept, and the counts follow it.
            if (msgRetorno.StartsWith("Ocorreu algum problema"))
                msgRetorno = "A sua solicitação de busca das notas do fornecedor WebJur, realizada em " + inicioImportacao + " foi concluída.";

            // With Conf 5 and Export 3, the text ends "Foram importados 3 andamentos com sucesso a
            // partir dos 5 processados."; with Conf 0, even after a login error, the "no
            // publications found" sentence is appended.
            if (Conf > 0)
            {
                if (Export == 0)
                    msgRetorno = msgRetorno + " Porém NENHUM andamento foi importado a partir dos " + Conf + " processados.";
                else
                    msgRetorno = msgRetorno + " Foram importados " + Export + " andamentos com sucesso a partir dos " + Conf + " processados.";
            }
            else
            {
                msgRetorno = msgRetorno + " Não foram localizadas publicações no período informado.";
            }

            if (clientSocket != null)
            {
                // The final report uses a different message prefix from the start notice sent
                // earlier.
                RotinasMsn.unicast("41ADMIN@#MENSIMP*" + msgRetorno, clientSocket);
            }

            // Cleared after the final message is sent, not in a finally block.
            Servidor.executandoWebJur = false;
        }

        private static string RemoverAcentos(string texto)
        {
            if (string.IsNullOrEmpty(texto)) return string.Empty;

            // Accents are split off (form D) and dropped, keeping the length; the result is only
            // used to locate "AUDIENCIA", not as text.
            return System.Text.RegularExpressions.Regex.Replace(texto.Normalize(System.Text.NormalizationForm.FormD), @"\p{Mn}", "");
        }

        /// <summary>
        /// Collects the run of digit characters next to posInicial, reading forward when sentido is
        /// 1 and backward otherwise, and stops at the first character Convert.ToInt16 rejects. In
        /// "12/05" with posInicial on the "/", the backward read gives 12 and the forward read
        /// gives 5. It returns -1 when there are no digits or the run overflows Int16, e.g.
        /// "123456".
        /// </summary>
        private static int BuscaNumero(int sentido, int posInicial, string str)
        {
            string num = "";
            if (sentido == 1)
            {
                for (int i = posInicial + 1; i < str.Length; i++)
                {
                    try
                    {
                        // The parse serves only as a digit test; its value is discarded.
                        Convert.ToInt16(str.Substring(i, 1));
                        num = num + str.Substring(i, 1);
                    }
                    catch (Exception) { break; }
                }
            }
            else
            {
                for (int i = posInicial - 1; i >= 0; i--)
                    try
                    {
                        Convert.ToInt16(str.Substring(i, 1));
                        num = str.Substring(i, 1) + num;
                    }
                    catch (Exception) { break; }
            }
            try
            {
                // An empty num makes the conversion throw, which returns -1.
                return Convert.ToInt16(num);
            }
            catch (Exception) { return -1; }
        }

        /// <summary>
        /// Reads a hearing date and time from a publication text. The word "AUDIENCIA" must occur,
        /// matched without accents or case, followed by a "/". "10/11/30 09:45" gives day 10, month
        /// 11, year 2030 and 9:45. Any failure, including a missing word or an impossible day such
        /// as 31 in a 30-day month, returns 1 Jan 1900 00:00.
        /// </summary>
        private static DateTime DataHoraAudiencia(String andamento)
        {
            int ano = 0;
            int mes = 0;
            int dia = 0;
            int hora = 0;
            int minuto = 0;

            try
            {
                int posicao = RemoverAcentos(andamento).Trim().ToUpper().IndexOf("AUDIENCIA"); //Andamentos com "Audiência" prefixado

                // Without both the word and a later "/", dia, mes and ano stay 0, and the DateTime
                // constructor throws into the 1900 fallback.
                if ((posicao > -1) && andamento.IndexOf("/", posicao) >= 0)
                {
                    while (true)
                    {
                        posicao = andamento.IndexOf("/", posicao + 1);

                        if (posicao == -1)
                            break;

                        // The day is read from the digits just before the "/"; a rejected
                        // candidate moves the search to the next "/".
                        dia = BuscaNumero(-1, posicao, andamento);

                        // With "99/05/30", 99 is rejected, and the next "/" then reads 05 as day
                        // and 30 as month, which fails the month test in turn.
                        if ((dia < 1) || (dia > 31))
                            continue; //Nro Entre dia, descarta

                        mes = BuscaNumero(1, posicao, andamento);

                        if ((mes < 1) || (mes > 12))
                            continue; //Nro Entre 1 e 12, descarta

                        // Moves to the "/" between month and year.
                        posicao = andamento.IndexOf("/", posicao + 1);

                        // A missing second "/" (-1) stops the search: no year is read.
                        if (posicao == -1)
                            break;

                        // A "/" with no digits after it gives -1, which passes the 2050 test, so
                        // the constructor later throws and the 1900 fallback is returned.
                        ano = BuscaNumero(1, posicao, andamento);

                        // A two-digit year (e.g. 27) is taken as 2000 + that year.
                        if (ano > -1 && ano < 100)
                            ano += 2000;

                        // Years above 2050 are rejected, and the search resumes from this second
                        // "/"; three-digit years pass unchanged.
                        if (ano <= 2050)
                            break;
                        else
                            continue;
                    }
                    // The time search starts from the last position found by the date loop, so
                    // only a ":" after the date is considered. Hours must be 0-23 and minutes
                    // 0-59; with no accepted time hora and minuto go back to 0.
                    while (true)
                    {
                        posicao = andamento.IndexOf(":", posicao + 1);

                        if (posicao == -1)
                        {
                            hora = 0;
                            minuto = 0;
                            break;
                        }

                        // The hour is read from the digits before the ":", e.g. 14 in "14:30", and
                        // the minutes from the digits after it.
                        hora = BuscaNumero(-1, posicao, andamento);

                        if ((hora < 0) || (hora > 23))
                            continue; //Nro Entre 0 e 23 descarta

                        minuto = BuscaNumero(1, posicao, andamento);

                        if ((minuto < 0) || (minuto > 59))
                            continue; //Nro entre 0 e 59 descarta

                        break;
                    }
                }

                // If no time was accepted hora and minuto are 0, giving midnight, which
                // InserirCompromisso treats as all day.
                return new DateTime(ano, mes, dia, hora, minuto, 0);
            }
            catch (Exception) { return new DateTime(1900, 1, 1, 0, 0, 0); }
        }

        /// <summary>
        /// Builds a Calendario entry owned by idAdmin for the hearing. It takes the case id from
        /// the process id through DBProcesso.BuscaIdCaso, then the person id from that case through
        /// DBPessoa.BuscaIdPessoa, and stores the entry through DBCalendario. Every failure is
        /// logged and not rethrown, so the calling publication stays counted as exported.
        /// </summary>
        private static void InserirCompromisso(DateTime dataHoraCompromisso, String nrProcesso, int idDesdProc, String historico)
        {
            try
            {
                Calendario comp = new Calendario();
                comp.Modo = "0";

                comp.DataHora = dataHoraCompromisso;
                comp.CreatedOn = DateTime.Now;
                comp.CreatedBy = idAdmin;
                comp.IdUsuario = idAdmin;
                comp.Assunto = "Possível audência processo: " + nrProcesso;
                comp.Notas = historico;

                comp.IdDesdProc = idDesdProc;
                DBProcesso p = new DBProcesso();
                // With no matched process, idDesdProc is 0, and that 0 is what both lookups
                // receive.
                comp.IdProcesso = p.BuscaIdCaso(comp.IdDesdProc);
                DBPessoa po = new DBPessoa();
                comp.IdPessoa = po.BuscaIdPessoa(comp.IdProcesso);

                comp.StartDate = dataHoraCompromisso.Date;
                comp.EndDate = dataHoraCompromisso.Date;

                // The string follows the current culture's short time pattern; the all-day case is
                // taken only when that pattern renders midnight as "00:00".
                String time = dataHoraCompromisso.ToShortTimeString();

                // Midnight means no time was read, so the entry is marked all day and shown from
                // 09:00 to 18:00.
                if (time.Equals("00:00"))
                {
                    comp.AllDay = "1";
                    comp.StartTime = "09:00";
                    comp.EndTime = "18:00";
                }
                else
                {
                    // A timed hearing starts and ends at the same minute on the same date.
                    comp.AllDay = "0";
                    comp.StartTime = time;
                    comp.EndTime = time;
                }

                comp.TipoEvento = "A";
                comp.Atribuido = 1;
                comp.DireitosUsu = 2;
                comp.Concluido = 0;

                DBCalendario dbComp = new DBCalendario();
                dbComp.IncluirCompromisso(comp);
            }
            catch (Exception ex)
            {
                ControleLog.GravaErro("ERRO: Falha ao gravar compromisso de audiência. Detalhes: " + ex.ToString(), 53);
            }
        }
    }

    //**************************************************************************************************************************************************************************

    //**************************************************************************************************************************************************************************
    // Thread - Spool
    public class ThreadSpooler
    {
        private ManualResetEvent printerWaitHandle;
        private Impressao impressao = new Impressao();

        /// <summary>
        /// Creating an instance starts LerEvento on a new thread that is not kept.
        /// </summary>
        public ThreadSpooler()
        {
            Thread oThread = new Thread(new ThreadStart(LerEvento));
            oThread.Start();                
        }

        private void LerEvento() 
        {
        }
    }

    // Thread Imp Modo 
    public class ThreadImpressaoModo
    {
        private string modo;
        StreamReader stream = null;
        private String arquivoProc = "";
        private DateTime dataRef;
        /// <summary>
        /// Public so that ThreadReprocImp can Join it and wait for the read to end.
        /// </summary>
        public Thread oThread;

        public ThreadImpressaoModo(string _modo, DateTime _dataRef)
        {
            modo = _modo;
            dataRef = _dataRef;

            oThread = new Thread(new ThreadStart(LerBilhetes));
            oThread.Start();
        }

        /// <summary>
        /// Imports new lines of the day's print log. The live file is copied to a .tmp file and
        /// read from there. Lines are numbered from 1, counting headers and blanks, and a line is
        /// stored only when its number exceeds the last Id already saved for this date and print
        /// server. Each stored line is either an administrative record or an untreated record that
        /// triggers a notification to its user.
        /// </summary>
        private void LerBilhetes()
        {
            Servidor.executandoImpressaoModo = true;

            try
            {
                DBLogPrinter dbLogP = new DBLogPrinter();
                LogPrinter logP = new LogPrinter();
                int indLinha = 0;
                // The print-server number is used both to find the last stored line and to tag
                // each new record.
                int servidorImp = Convert.ToInt32(Servidor.impressaoServidorImpNr);
                int ultId = dbLogP.retornaUltimoLogId(dataRef, servidorImp);
                // The file name is built from dataRef with a four-digit year and two-digit month
                // and day, inside the folder named by impressaoArquivoLog.
                String arqImpressao = Servidor.impressaoArquivoLog + "\\papercut-print-log-" + dataRef.Year + "-" + dataRef.ToString("MM") + "-" + dataRef.ToString("dd") + ".csv";

                try
                {
                    if ((ultId >= 0) && File.Exists(arqImpressao))
                    {
                        // The copy sits next to the log with a .tmp extension, so the reader never
                        // holds the live file open.
                        arquivoProc = arqImpressao.Replace(Path.GetExtension(arqImpressao), ".tmp");

                        try
                        {
                            // An older .tmp is deleted and recopied so each run reads a fresh
                            // snapshot; a copy failure is logged, and opening the reader then uses
                            // whatever .tmp exists or throws to the outer catch.
                            if (!File.Exists(arquivoProc))
                            {
                                File.Copy(arqImpressao, arquivoProc);
                            }
                            else
                            {
                                File.Delete(arquivoProc);
                                File.Copy(arqImpressao, arquivoProc);
                            }
                        }
                        catch (Exception ex)
                        {
                            ControleLog.GravaErro("Impressão - Erro ao processar o arquivo para leitura: " + ex.ToString(), 30);
                        }

                        // Encoding.Default reads the file in the system's default code page.
                        stream = new StreamReader(arquivoProc, System.Text.Encoding.Default);
                        // Starts at the current time and then follows the last parsed line date;
                        // it replaces dates that fail to parse.
                        DateTime UltimaData = DateTime.Now;

                        while (!stream.EndOfStream)
                        {
                            indLinha++;

                            // Skipped lines are still read so that indLinha stays equal to the
                            // file line number.
                            if (ultId >= indLinha)
                                stream.ReadLine();// ignora a linha se for numero de linha menor ou igual à última que está no banco
                            else
                            {
                                String linha = stream.ReadLine();

                                // Blank lines and header lines are passed over, but their numbers
                                // are still counted.
                                if ((linha == null) || (linha.Equals("")) || (linha.ToUpper().StartsWith("PAPERCUT")) || (linha.ToUpper().StartsWith("TIME")))
                                    continue;

                                try
                                {
                                    // Fields by position: 0 time, 1 user, 2 pages, 3 copies, 4
                                    // printer, 5 document, 6 machine.
                                    string[] impCampos = linha.Split(',');

                                    // A line with fewer than 7 fields is logged and not stored;
                                    // its number is still used up.
                                    if (impCampos.Length < 7)
                                        ControleLog.GravaErro("Impressão - A Linha obtida possui menos de 7 campos: " + linha, 30);
                                    else
                                    {
                                        DBUsuario dbu = new DBUsuario();
                                        Usuario usu = dbu.buscarId(impCampos[1]);

                                        try
                                        {
                                            // The date is parsed with the current culture's rules.
                                            logP.DataHoraT = Convert.ToDateTime(impCampos[0]);
                                            UltimaData = logP.DataHoraT;
                                        }
                                        catch (Exception)
                                        {
                                            ControleLog.GravaErro("Impressão - Erro ao tentar converter a data: " + impCampos[0], 30);
                                            logP.DataHoraT = UltimaData;
                                        }

                                        logP.ServidorImpNr = servidorImp;
                                        // Id is the file line number, the same numbering ultId is
                                        // compared against on the next run.
                                        logP.Id = indLinha;
                                        logP.Maquina = impCampos[6];
                                        logP.Usuario = impCampos[1];
                                        // buscarId returns an empty Usuario (Idaut 0), never null, for
                                        // a user not found; the line is then stored with IdUsuario 0
                                        // and the "user not found" warning below is logged.
                                        logP.IdUsuario = usu.Idaut;
                                        // A non-numeric copies or pages field throws, and the
                                        // per-line catch skips only this line.
                                        logP.NrVias = Convert.ToInt32(impCampos[3]);
                                        logP.PaginasImpr = Convert.ToInt32(impCampos[2]);
                                        logP.Impressora = impCampos[4];
                                        logP.Documento = impCampos[5];
                                        logP.Justificativa = "Impressão de documentos.";

                                        // Documents whose name starts with "ALNEVO -" count as
                                        // administrative only when impressaoAdmTxt is "S";
                                        // otherwise they follow the untreated path.
                                        if (logP.Documento.ToUpper().StartsWith("ALNEVO -") && Servidor.impressaoAdmTxt.Equals("S"))
                                        {
                                            // Documento do próprio Alnevo: grava como administrativo, sem notificação
                                            logP.IdProcesso = 0; // idProcesso
                                            logP.FlagTransf = 1; // registro inserido
                                            // Stored as already handled (IdProcesso 0, FlagTransf
                                            // 1), and no notification is sent.
                                            dbLogP.gravarLogPrinter(logP);

                                            if ((usu != null) && (usu.Idaut > 0))
                                                dbu.atualizaImpressaoAdm(logP.IdUsuario, logP.PaginasImpr);
                                        }
                                        else
                                        {
                                            // IdProcesso -1 with FlagTransf 0 marks the record for
                                            // later handling by the user it is sent to.
                                            logP.IdProcesso = -1; // não tratado
                                            logP.FlagTransf = 0; // registro não trabalhado ainda

                                            int IdLogPrinter = 0;

                                            try
                                            {
                                                IdLogPrinter = dbLogP.gravarLogPrinter(logP);
                                            }
                                            catch (Exception ex)
                                            {
                                                ControleLog.GravaErro("Impressão - Erro ao tentar gravar o bilhete: " + ex.ToString(), 30);
                                            }

                                            if ((usu != null) && (usu.Idaut > 0))
                                            {
                                                // With fenviZaTxt "S", the user is notified through
                                                // the connections held in Servidor.clientsList;
                                                // otherwise through a fresh connection to the
                                                // message server set in the parameters.
                                                if (Servidor.fenviZaTxt.Equals("S"))
                                                {
                                                    // Se o modo do hosting for o mesmo dos processos, busca o client Socket gravado via Msg para notificação
                                                    foreach (DictionaryEntry item in Servidor.clientsList)
                                                    {
                                                        // Keys are compared with usu.Id without regard to
                                                        // case; the loop breaks after the first successful
                                                        // send, while a failed send is logged and the scan
                                                        // goes on.
                                                        if (item.Key.ToString().ToUpper().Equals(usu.Id.ToUpper()))
                                                        {
                                                            Conexao reqConex = (Conexao)item.Value;

                                                            try
                                                            {
                                                                RotinasMsn.unicast("40" + "PRINTER@#IMPRESSAO*" + IdLogPrinter, reqConex.clientSocket);
                                                                break;
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                ControleLog.GravaErro("Impressão - Erro ao tentar notificar pelo Messenger: " + ex.ToString(), 30);
                                                            }
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    // Caso contrário, efetua uma conexão com o srv de mensagens e envia um channel request com o valor do id do LOGIMPRESSÃO TRANSFERIDO
                                                    TcpClient tcpClient = new TcpClient();
                                                    try
                                                    {
                                                        IPAddress serverAddr = IPAddress.Parse(Servidor.parametro.ServMens);
                                                        tcpClient.Connect(serverAddr, Convert.ToInt32(Servidor.parametro.PortMens));

                                                        // The login string is sent before the notification
                                                        // on the same connection.
                                                        RotinasMsn.unicast("10FENVIZA", tcpClient);// Efetuo o login
                                                        RotinasMsn.unicast("40" + usu.Id + "@#IMPRESSAO*" + IdLogPrinter, tcpClient);
                                                    }
                                                    finally
                                                    {
                                                        tcpClient.Close();
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                ControleLog.GravaAviso("Impressão - Não encontrou usuário: " + logP.Usuario, 2004);
                                            }
                                        }
                                    }
                                }
                                catch (System.Exception ex)
                                {
                                    ControleLog.GravaErro("Erro Thread Impressão, segundo nível de Try: " + ex.ToString(), 30);
                                }
                            }
                        }

                        // The temp copy is closed and deleted only after the whole file has been
                        // read.
                        stream.Close();
                        File.Delete(arquivoProc);
                    }
                }
                catch (System.Exception ex)
                {
                    ControleLog.GravaErro("Erro Thread Impressão, segundo nível de Try: " + ex.ToString(), 30);
                }
            }
            catch (System.Exception ex)
            {
                ControleLog.GravaErro("Erro Geral na Thread Impressão, primeiro nível de Try: " + ex.ToString(), 30);
            }

            // Cleared after both catch levels, as the last step of the method.
            Servidor.executandoImpressaoModo = false;
        }   
    }  
    //**************************************************************************************************************************************************************************

    //**************************************************************************************************************************************************************************
    // Thread - ReprocessarImpressao
    public class ThreadReprocImp
    {
        /// <summary>
        /// May be null; when it is, the start and end messages are not sent.
        /// </summary>
        private TcpClient clientSocket;
        private String remetente;
        private DateTime dataRef;

        public ThreadReprocImp(TcpClient _clientSocket, String _remetente, DateTime _dataRef)
        {
            clientSocket = _clientSocket;
            remetente = _remetente;
            dataRef = _dataRef;

            Thread oThread = new Thread(new ThreadStart(BuscaImpressoes));
            oThread.Start();
        }

        private void BuscaImpressoes()
        {
            // Raised while the reprocessing runs and cleared as the method's last step.
            Servidor.executandoReprocImp = true;
            Boolean executado = false;

            if (clientSocket != null)
                RotinasMsn.unicast("41ADMIN@#MENSAGEM*O processo de reprocessamento das impressões do dia "+ dataRef + " foi iniciado pelo servidor. Você será notificado ao concluir.", clientSocket);

            String msgRetorno = "";

            // Mode "0" reads the messages of every entry in the System event log into sb.
            if (Servidor.impressaoModoMonImp.Equals("0")) // Coletor de eventos
            {
                //Caso for o modo de coletor de eventos como origem, efetua a leitura do log de eventos do sistema
                StringBuilder sb = new StringBuilder();

                try
                {
                    EventLog evLog = new EventLog("System");
                
                    foreach (EventLogEntry entry in evLog.Entries)
                    {
                        sb.AppendLine(entry.Message);
                    }

                    executado = true;
                }
                catch (Exception ex)
                {
                    // Sem o log de eventos do sistema a thread não cai: o solicitante é avisado
                    msgRetorno = "Não foi possível o processamento, pois o log de eventos do sistema não pôde ser lido: " + ex.Message;
                }
            }
            else if (Servidor.impressaoModoMonImp.Equals("1")) // Drive de monitoramento
            {
                //Caso for o modo de monitoramento como origem, efetua o processo de leitura
                ThreadImpressaoModo threadImp = new ThreadImpressaoModo("1", dataRef);
                // The file read runs on its own thread; the success message waits for it to end.
                threadImp.oThread.Join();
                executado = true;
            }
            else
                msgRetorno = "Não foi possível o processamento, pois não existe origem de reprocessamento para o modo de monitoramento atual.";

            // Errors inside LerBilhetes are only logged, so in mode "1" they do not change this
            // success message.
            if (executado)
                msgRetorno = "O reprocessamento das impressões foi concluido com sucesso!";

            if (clientSocket != null)
                RotinasMsn.unicast("41ADMIN@#MENSIMP*" + msgRetorno, clientSocket);

            Servidor.executandoReprocImp = false;
        }
    }
    //**************************************************************************************************************************************************************************
}
