/*
 * Runs one import of publication notices on a thread of its own. The constructor starts
 * ImportaDestaque. That method gets credentials from AlnevoServicos.LoginDestaque and downloads
 * the notices with Publicacao.GetPublicacao. Each notice is matched to a stored process through
 * DBProcesso and inserted as an Andamento. For an inserted notice, DataHoraAudiencia may find a
 * date after "AUDIENCIA" in the text, and InserirCompromisso then books an appointment. One HTML
 * digest is queued as an e-mail to each configured recipient, the download is committed once any
 * notice was inserted, and a summary goes back over the client socket. Servidor.executandoDestaque
 * marks the run.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using CamadaDados;
using CamadaMetadados;
using Principal.AlnevoS;
using System.Net.Mail;
using Principal.DestaqueWS;
using System.Xml;

namespace Principal {
    public class ThreadDestaque {
        /// <summary>
        /// May be null, and then neither the start notice nor the final summary is sent.
        /// </summary>
        TcpClient clientSocket;
        string remetente;
        DateTime dataInicial = DateTime.Now;
        /// <summary>
        /// Field initializers run at construction, so this is the creation time of the object, and
        /// it is shown in the final summary.
        /// </summary>
        DateTime inicioImportacao = DateTime.Now;

        /// <summary>
        /// User id recorded as both creator and owner of every appointment InserirCompromisso
        /// books.
        /// </summary>
        static int idAdmin = 1;

        /// <summary>
        /// The constructor starts the import on a new thread and returns at once. The thread is a
        /// foreground thread by default, so it keeps running on its own.
        /// </summary>
        public ThreadDestaque(TcpClient _clientSocket, string _remetente, DateTime _dataInicial) {
            this.clientSocket = _clientSocket;
            this.remetente = _remetente;
            this.dataInicial = _dataInicial;
            System.Threading.Thread td = new System.Threading.Thread(ImportaDestaque);
            td.Start();
        }

        void ImportaDestaque() {
            // Shared static flag, set true here and set false again as the last step of this
            // method.
            Servidor.executandoDestaque = true;

            if (clientSocket != null) {
                RotinasMsn.unicast("41ADMIN@#MENSAGEM*O processo de importação da Destaque foi iniciado pelo servidor. Você será notificado ao concluir.", clientSocket);
            }

            // Works as a sentinel. Near the end, a text that still starts with "Ocorreu algum
            // problema" means no error text replaced it, and it gives way to the success summary.
            string mensagemStatus = "Ocorreu algum problema na sua solicitação de comunicação. ";
            AlnevoServicos alnevoServicos = new AlnevoServicos();
            Publicacao destaque = new Publicacao();
            // A timeout of -1 lets these web service calls wait without limit.
            alnevoServicos.Timeout = -1;
            destaque.Timeout = -1;

            XmlDocument docLogin = new XmlDocument();
            DBProcesso dbProcesso = new DBProcesso();

            int qtdeDown = 0, qtdeImport = 0, qtdeSemProcesso = 0;
            try {
                // The login reply is XML with Erro, UsuarioDestaque and SenhaDestaque elements. A
                // non-blank Erro becomes the status and skips the whole import. If an element is
                // missing, Item(0) is null, and the resulting exception lands in the outer catch.
                string xmlLogin = alnevoServicos.LoginDestaque(Servidor.parametro.CodCliente, "");
                docLogin.LoadXml(xmlLogin);
                string erroXML = docLogin.GetElementsByTagName("Erro").Item(0).InnerText;
                if (!erroXML.Trim().Equals("")) {
                    mensagemStatus = erroXML;
                } else {
                    string login = docLogin.GetElementsByTagName("UsuarioDestaque").Item(0).InnerText;
                    string senha = docLogin.GetElementsByTagName("SenhaDestaque").Item(0).InnerText;

                    PublicacaoInfo[] publiInfo = destaque.GetPublicacao(login, senha);
                    // Collects "Codigo,Year" pairs joined by "|", for example "101,2024|102,2024".
                    // Here it is only tested for being empty, to decide whether CommitDownload
                    // runs.
                    string codigos = "";

                    foreach (PublicacaoInfo info in publiInfo) {
                        // Tells the catch below whether this notice was already added to
                        // qtdeImport.
                        bool contado = false;
                        try {
                            Andamento andamento = new Andamento();
                            Processo processo = new Processo();
                            andamento.NrProcesso = info.Processo;
                            processo.NrProcesso = andamento.NrProcesso;

                            // A trimmed number shorter than 25 characters goes through
                            // Conversores.NrCNJ. A longer one is taken as the unified number as it
                            // is.
                            if (andamento.NrProcesso.Trim().Length < 25) processo.NrUnificado = Conversores.NrCNJ(andamento.NrProcesso);
                            else processo.NrUnificado = andamento.NrProcesso;
                            dbProcesso.complementaDados(processo, 0);
                            // An Idaut of 0 after complementaDados means no stored process
                            // matched. Both ids are forced to 0 and qtdeSemProcesso counts it, but
                            // the notice is still inserted.
                            if (processo.Idaut == 0) {
                                processo.IdProcesso = 0;
                                processo.Idaut = 0;
                                qtdeSemProcesso++;
                            }
                            andamento.IdProcesso = processo.IdProcesso;
                            andamento.IdDesdProc = processo.Idaut;
                            int idCategoria = 0;
                            // A known type description maps to the Idaut of its TabelasC row. An
                            // unknown one is added as a type "AC" row, and the id returned by
                            // incluir is used. With no type, the category stays 0.
                            if (andamento.TipoAndamento != null) {
                                DBTabelasC buscarTB = new DBTabelasC();
                                TabelasC itemTB = buscarTB.buscarPorDescricao(andamento.TipoAndamento);
                                if (itemTB == null) {
                                    itemTB = new TabelasC();
                                    itemTB.Tipo = "AC";
                                    itemTB.Descricao = andamento.TipoAndamento;
                                    idCategoria = buscarTB.incluir(itemTB);
                                } else {
                                    idCategoria = itemTB.Idaut;
                                }
                            }
                            andamento.IdTpAcomp = idCategoria;
                            // A leading line feed (a "\r\n" pair reads as one "\n" from the XML) is
                            // dropped.
                            if (info.Texto.StartsWith("\n")) andamento.Historico = info.Texto.Substring(1, (info.Texto.Length - 1));
                            else andamento.Historico = info.Texto;
                            andamento.Observacoes = info.Obs ?? "";
                            try {
                                // If the number is still short, the text is searched for "CNJ",
                                // and the characters from just after it up to the next ")" are
                                // taken, with ":" removed. Only a 25-character result is used.
                                // "(CNJ 0001234-56.2023.8.26.0100)" yields
                                // "0001234-56.2023.8.26.0100". A missing ")" makes the length
                                // negative, and the swallowed exception leaves the number as it
                                // was.
                                if (processo.NrUnificado.Trim().Length < 25) {
                                    int posini = (andamento.Historico.ToUpper().IndexOf("CNJ") + 3);
                                    int tamanho = (andamento.Historico.ToUpper().IndexOf(")", posini) - posini);
                                    string nrCNJ = andamento.Historico.Substring(posini, tamanho).Trim().Replace(":", "");
                                    if (nrCNJ.Length == 25) processo.NrUnificado = nrCNJ;
                                }
                            } catch (Exception erro) { }
                            // A non-empty unified number is what gets stored as the notice's
                            // process number.
                            if (!processo.NrUnificado.Equals("")) andamento.NrProcesso = processo.NrUnificado; else andamento.NrProcesso = processo.NrProcesso;
                            andamento.Data = info.Data;
                            andamento.Interno = 0;
                            andamento.Origem = 2;
                            // IdServico is 0 only when ConsAndAutom is 1 and a process matched.
                            // Otherwise it is -1.
                            if (Servidor.parametro.ConsAndAutom == 1 && processo.Idaut > 0) andamento.IdServico = 0;
                            else andamento.IdServico = -1;
                            // Counts the notices that reach the insert. A notice that throws
                            // earlier is counted in neither qtdeDown nor qtdeImport.
                            qtdeDown++;

                            DBAndamento dbAndamento = new DBAndamento();
                            // A non-zero result from incluir is taken as success. Only then is the
                            // code queued for the commit and an appointment considered.
                            if (dbAndamento.incluir(andamento) != 0) {
                                if (codigos.Trim().Equals("")) codigos = (info.Codigo + "," + info.Data.Year);
                                else codigos = (codigos + "|" + info.Codigo + "," + info.Data.Year);
                                qtdeImport++;
                                contado = true;

                                // gera audiências nos andamentos do Destaque
                                if (Servidor.parametro.GeraAudiencia > 0) {
                                    DateTime dataHoraCompromisso = DataHoraAudiencia(andamento.Historico);
                                    // A year of 1900 is DataHoraAudiencia's failure value, so only
                                    // a parsed date passes. GeraAudiencia 1 books only dates from
                                    // today onward, and 2 books any date.
                                    if (dataHoraCompromisso.Year > 1900 && ((Servidor.parametro.GeraAudiencia == 1 && dataHoraCompromisso.Date >= DateTime.Now.Date) || Servidor.parametro.GeraAudiencia == 2)) InserirCompromisso(dataHoraCompromisso, processo.NrUnificado, processo.Idaut, andamento.Historico);
                                }
                            }
                        } catch (Exception erroLin) {
                            // Only a notice already counted as imported is taken off the count.
                            if (contado) qtdeImport--;
                        }
                    }

                    List<MailAddress> list = new List<MailAddress>();
                    // The split is on both '\r' and '\n' as separate characters. "a\r\nb" gives
                    // "a", "" and "b", and the empty entry is skipped by the checks.
                    string[] destinatarios = Servidor.parametro.DestImport.Split("\r\n".ToCharArray());
                    for (int cont = 0; cont < destinatarios.Length; cont++) {
                        // Blank entries and those without "@" are skipped, as in the loop that queues
                        // the e-mails below.
                        if ((!destinatarios[cont].Trim().Equals("")) && destinatarios[cont].Trim().Contains("@")) {
                            // An address that MailAddress rejects throws here. The outer catch
                            // then ends the run before any e-mail is queued and before the commit.
                            MailAddress maSD = new MailAddress(destinatarios[cont].Trim(), "");
                            list.Add(maSD);
                        }
                    }

                    String sEmailGenerico = "<html><head></head><title>E-mail enviado pelo Alnevo</title><body><hr size=1 width='100%' align='center' color='#1E528C'><center><img src='https://www.alnevo.example/Alnevo_site/AlnevoImagens/Cabecalho_CentralAlertas.jpg' border='0'></center><BR><center><font size='5'>Notas de Expediente</font></center><br>";

                    // Every downloaded notice goes into the e-mail, including ones that failed to
                    // import. A notice with no observation (null) gets an empty one.
                    foreach (PublicacaoInfo info in publiInfo) {
                        // The text fields are HTML-encoded, while Data is added in its default
                        // string form.
                        sEmailGenerico = sEmailGenerico + "<hr size=1 width='100%' align='center' color='#1E528C'><table width='100%' border='0' cellspacing='0' cellpadding='0'><tr><td align='left' bgcolor='#EDEDED'>Advogado(a)/Vinculo: " + WebUtility.HtmlEncode(info.Nome) + " | <BR>Diário: " + WebUtility.HtmlEncode(info.Diario) + " | Páginas: " + WebUtility.HtmlEncode(info.Pagina) + " | Data: " + info.Data + "<BR>Processo: " + WebUtility.HtmlEncode(info.Processo) + "<BR><BR></td></tr><tr><td align='left'>" + WebUtility.HtmlEncode(info.Texto) + "</td></tr></td></tr><tr><td align='left'>" + WebUtility.HtmlEncode((info.Obs ?? "").TrimStart().Replace("\n\n", "")) + "</td></tr></table>";
                    }

                    // An empty download still produces an e-mail, with a "none found" row.
                    if (publiInfo.Length == 0) {
                        sEmailGenerico = sEmailGenerico + "<hr size=1 width='100%' align='center' color='#1E528C'><table width='100%' border='0' cellspacing='0' cellpadding='0'><tr><td align='center' bgcolor='#EDEDED'>Não foram localizadas publicações na presente data.</td></tr></table>";
                    }
                    sEmailGenerico = sEmailGenerico + "<hr size=1 width='100%' align='center' color='#1E528C'></body></html>";

                    // Each recipient that passes the checks gets its own Email row with the same
                    // body, queued through DBEmail.IncluirEmail with StatusEnv 0.
                    for (int cont = 0; cont < destinatarios.Length; cont++) {
                        if ((!destinatarios[cont].Trim().Equals("")) && destinatarios[cont].Trim().Contains("@")) {
                            Email nEmail = new Email();
                            nEmail.IdUsuario = 0;
                            nEmail.TpTab = "N";
                            nEmail.IdTabela = 0;
                            nEmail.Tipo = "S";
                            nEmail.Titulo = "Notas de Expediente - " + DateTime.Now;
                            nEmail.Para = destinatarios[cont];
                            nEmail.DataHora = DateTime.Now;
                            nEmail.Formato = "H";
                            nEmail.Corpo = sEmailGenerico;
                            nEmail.StatusEnv = 0;

                            DBEmail dbEmail = new DBEmail();
                            dbEmail.IncluirEmail(nEmail);
                        } else {
                            // Blank entries are skipped silently. A non-blank entry without "@" is
                            // logged.
                            if ((!destinatarios[cont].Trim().Equals("")) && !destinatarios[cont].Trim().Contains("@")) ControleLog.GravaLog("E-mail inválido! (" + destinatarios[cont].Trim() + ").", 2015);
                        }
                    }

                    // The download is committed only if at least one notice was inserted. A commit
                    // failure replaces the status with its error text, and that text is kept
                    // because it lacks the sentinel prefix.
                    if (!codigos.Trim().Equals("")) {
                        try {
                            destaque.CommitDownload(login, senha);
                        } catch (Exception erroCommit) { mensagemStatus = "Ocorreu algum erro na marcação das notas como exportadas (Destaque): " + erroCommit.ToString(); }
                    }
                }
            } catch (Exception ex) {
                // Any failure not caught per notice ends the run here. The counters reached so far
                // are still appended below.
                mensagemStatus = "Ocorreu algum erro no processo de importação Destaque: " + ex.ToString();
            }

            // An error text set above is kept; otherwise the user gets the summary built from the
            // counters.
            if (mensagemStatus.StartsWith("Ocorreu algum problema")) mensagemStatus = "A sua solicitação de busca das notas do fornecedor Destaque, realizada em " + inicioImportacao + " foi concluída.";
            // The counts are appended to an error text as well. With 3 notices processed and 0
            // inserted, the NENHUM sentence is added.
            if (qtdeDown > 0) {
                if (qtdeImport == 0) mensagemStatus += " Porém NENHUM andamento foi importado a partir dos " + qtdeDown + " processados.";
                else mensagemStatus += " Foram importados " + qtdeImport + " andamentos com sucesso a partir dos " + qtdeDown + " processados.";
            } else mensagemStatus += " Não foram localizadas publicações no período informado.";

            if (clientSocket != null) RotinasMsn.unicast("41ADMIN@#MENSIMP*" + mensagemStatus, clientSocket);

            // Not reached if the unicast above throws, because it sits outside the try.
            Servidor.executandoDestaque = false;
        }

        /// <summary>
        /// Splits accents off (form D) and drops them, keeping the length. The result is used only
        /// to find the position of "AUDIENCIA", and that index is then applied to the original
        /// string.
        /// </summary>
        private static String RemoverAcentos(String texto) {
            // Null or empty input gives an empty string.
            if (String.IsNullOrEmpty(texto))
                return String.Empty;

            return System.Text.RegularExpressions.Regex.Replace(texto.Normalize(System.Text.NormalizationForm.FormD), @"\p{Mn}", "");
        }
        /// <summary>
        /// Finds a date and an optional time after the word "AUDIENCIA". "AUDIENCIA em 15/03/2025
        /// as 14:30" gives day 15 before the first slash and month 3 after it. The year 2025
        /// follows the second slash, and 14:30 is read around the next ":". When the marker or a
        /// slash is missing, every part stays 0, the DateTime constructor throws, and 1900-01-01
        /// comes back. An impossible date such as 31/02 does the same.
        /// </summary>
        private static DateTime DataHoraAudiencia(string andamento) {
            try {
                int nAno = 0, nMes = 0, nDia = 0, nHor = 0, nMin = 0;
                int posicao = RemoverAcentos(andamento).Trim().ToUpper().IndexOf("AUDIENCIA");
                if (posicao > -1 && andamento.IndexOf("/", posicao) >= 0) {
                    // The pre-increment starts each search one character past the previous hit. A
                    // rejected day or month moves on to the next slash.
                    while ((posicao = andamento.IndexOf("/", ++posicao)) != -1) {
                        nDia = BuscaNumero(-1, posicao, andamento);
                        if (nDia < 1 || nDia > 31) continue;
                        nMes = BuscaNumero(1, posicao, andamento);
                        if (nMes < 1 || nMes > 12) continue;
                        // No second slash (IndexOf gives -1) ends the search.
                        if ((posicao = andamento.IndexOf("/", ++posicao)) == -1) break;
                        nAno = BuscaNumero(1, posicao, andamento);
                        // With no digits, BuscaNumero gives -1. That passes the "<= 2050" test and
                        // breaks the loop, and the constructor below then throws.
                        if (nAno > -1 && nAno < 100) nAno += 2000;
                        // Years up to 2050 are accepted, and a larger number keeps the search
                        // going. A two-digit year such as "5/3/24" gives year 2024.
                        if (nAno <= 2050) break;
                    }

                    // The time search carries on from where the date search stopped, so a time is
                    // only looked for after the date.
                    while ((posicao = andamento.IndexOf(":", ++posicao)) != -1) {
                        nHor = BuscaNumero(-1, posicao, andamento);
                        if (nHor < 0 || nHor > 23) continue;
                        nMin = BuscaNumero(1, posicao, andamento);
                        if (nMin < 0 || nMin > 59) continue;
                        break;
                    }
                    // If no time was accepted, hour and minute go back to 0, which gives midnight.
                    // InserirCompromisso treats midnight as an all-day event.
                    if (posicao == -1) { nHor = 0; nMin = 0; }
                }
                // Any out-of-range part makes this throw, which gives the 1900-01-01 failure
                // value.
                return new DateTime(nAno, nMes, nDia, nHor, nMin, 0);
            } catch (Exception) { return new DateTime(1900, 01, 01); }
        }
        /// <summary>
        /// Books one appointment for the matched process. The process id comes from idDesdProc
        /// through BuscaIdCaso, and the person from that process id. Any failure is logged with
        /// code 53 and not rethrown, so the notice stays imported.
        /// </summary>
        private static void InserirCompromisso(DateTime dataHoraCompromisso, string nrProcesso, int idDesdProc, string historico) {
            try {
                Calendario cEvents = new Calendario();
                cEvents.Modo = "0";
                cEvents.DataHora = dataHoraCompromisso;
                cEvents.CreatedOn = DateTime.Now;
                cEvents.CreatedBy = idAdmin;
                cEvents.IdUsuario = idAdmin;
                cEvents.Assunto = "Possível audência processo: " + nrProcesso;
                cEvents.Notas = historico;
                cEvents.IdDesdProc = idDesdProc;
                DBProcesso dbProcesso = new DBProcesso();
                cEvents.IdProcesso = dbProcesso.BuscaIdCaso(idDesdProc);
                DBPessoa dbPessoa = new DBPessoa();
                cEvents.IdPessoa = dbPessoa.BuscaIdPessoa(cEvents.IdProcesso);
                cEvents.StartDate = dataHoraCompromisso.Date;
                cEvents.EndDate = dataHoraCompromisso.Date;

                string horaAudiencia = dataHoraCompromisso.ToShortTimeString();
                // "00:00" is checked against ToShortTimeString, which follows the current
                // culture's short time pattern. A match is booked as an all-day event from 09:00
                // to 18:00. Any other time is both start and end.
                if (horaAudiencia.Equals("00:00")) {
                    cEvents.AllDay = "1";
                    cEvents.StartTime = "09:00";
                    cEvents.EndTime = "18:00";
                } else {
                    cEvents.AllDay = "0";
                    cEvents.StartTime = horaAudiencia;
                    cEvents.EndTime = horaAudiencia;
                }

                cEvents.TipoEvento = "A";
                cEvents.Atribuido = 1;
                cEvents.DireitosUsu = 2;
                cEvents.Concluido = 0;

                DBCalendario dbCalendario = new DBCalendario();
                dbCalendario.IncluirCompromisso(cEvents);
            } catch (Exception eEvents) { ControleLog.GravaErro("ERRO: Falha ao gravar compromisso de audiência. Detalhes: " + eEvents.ToString(), 53); }
        }
        /// <summary>
        /// Reads the run of digits next to posInicial, forward for 1 and backward otherwise. Around
        /// the slash in "15/03", backward gives 15 and forward gives 3. Returns -1 when there are
        /// no digits or the run exceeds the Int16 range.
        /// </summary>
        private static int BuscaNumero(int sentido, int posInicial, string str) {
            string numero = "";
            if (sentido == 1) {
                //sentido->[ 1 - Para frente / -1 - Para traz]
                for (int cont = (posInicial + 1); cont < str.Length; cont++) {
                    try {
                        // A non-digit character makes Convert.ToInt16 throw, which ends the run.
                        Convert.ToInt16(str.Substring(cont, 1));
                        numero += str.Substring(cont, 1);
                    } catch (Exception) { break; }
                }
            } else {
                for (int cont = (posInicial - 1); cont >= 0; cont--) {
                    try {
                        Convert.ToInt16(str.Substring(cont, 1));
                        numero = str.Substring(cont, 1) + numero;
                    } catch (Exception) { break; }
                }
            }

            try {
                return Convert.ToInt16(numero);
            } catch (Exception) { return -1; }
        }
    }
}
