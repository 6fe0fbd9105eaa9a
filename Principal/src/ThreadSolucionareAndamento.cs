/*
 * Runs one import of progress updates on a thread of its own. ImportaSolucionareAndamento fetches
 * an XML list with AlnevoImp.BuscaSolucionareAndamento and walks each /ArrayOfAndamento/Andamento
 * node. Each node is matched to a stored process through DBProcesso and inserted as an Andamento.
 * For an inserted item, DataHoraAudiencia may find a date after "AUDIENCIA", and
 * InserirCompromisso books an appointment. Servidor.executandoSolucionareAndamento is set at the
 * start and cleared in finally, and a summary or error text goes to the optional client socket.
 */
using System;
using System.Net;
using System.Net.Sockets;
using CamadaDados;
using CamadaMetadados;
using Principal.AlnevoImp;
using System.Xml;

namespace Principal {
    /// <summary>
    /// Imports court progress updates through the AlnevoImp web service on a background thread.
    /// Each item is confirmed back to the service after it is handled.
    /// </summary>
    public class ThreadSolucionareAndamento {
        /// <summary>
        /// May be null, and then no notice or summary is sent.
        /// </summary>
        TcpClient clientSocket;
        string remetente;
        DateTime dataInicial = DateTime.Now;
        /// <summary>
        /// Creation time of this object, shown in the summary.
        /// </summary>
        DateTime inicioImportacao = DateTime.Now;

        /// <summary>
        /// User id recorded as creator and owner of the appointments booked here.
        /// </summary>
        static int idAdmin = 1;

        /// <summary>
        /// Starts the import on a new thread and returns at once.
        /// </summary>
        public ThreadSolucionareAndamento(TcpClient _clientSocket, string _remetente) {
            this.clientSocket = _clientSocket;
            this.remetente = _remetente;
            System.Threading.Thread sa = new System.Threading.Thread(ImportaSolucionareAndamento);
            sa.Start();
        }

        void ImportaSolucionareAndamento() {
            Servidor.executandoSolucionareAndamento = true;

            // Both the success path and the outer catch overwrite this before anything is sent.
            string mensagemStatus = "Ocorreu algum problema na sua solicitação de comunicação. ";
            try {
                if (clientSocket != null) {
                    RotinasMsn.unicast("41ADMIN@#MENSAGEM*O processo de importação dos andamentos via WebService foi iniciado pelo servidor. Você será notificado ao concluir.", clientSocket);
                }

                AlnevoImp.AlnevoImp alnevoImp = new AlnevoImp.AlnevoImp();
                // 120000 ms limits each web service call to two minutes.
                alnevoImp.Timeout = 120000;
                XmlDocument xmlDocument = new XmlDocument();
                DBProcesso dbProcesso = new DBProcesso();

                int qtdeDown = 0, qtdeImport = 0, qtdeErro = 0, qtdeSemProcesso = 0;

                string sEmailGenerico = "<html><head></head><title>E-mail enviado pelo Alnevo</title><body><hr size=1 width='100%' align='center' color='#1E528C'><center><img src='https://www.alnevo.example/Alnevo_site/AlnevoImagens/Cabecalho_CentralAlertas.jpg' border='0'></center><BR><center><font size='5'>Andamentos Site Tribunais</font></center><br>";

                String docAndamSolucionareCont = alnevoImp.BuscaSolucionareAndamento(Servidor.parametro.CodCliente);

                xmlDocument.LoadXml(docAndamSolucionareCont);
                // A reply whose root is not ArrayOfAndamento gives no nodes, and the run reports
                // that nothing was found.
                XmlNodeList listNodes = xmlDocument.SelectNodes("/ArrayOfAndamento/Andamento");

                ControleLog.GravaLog("Andamentos da Solucionare quantidade encontrada para gravação: " + listNodes.Count, 100003);
                foreach (XmlNode nodeAndam in listNodes) {
                    bool contado = false;
                    try {
                        //Trecho para captura de erros
                        if (listNodes.Count == 1) {
                            String consultarHistorico = listNodes[0].SelectSingleNode("Historico").InnerText.Trim();
                            if (consultarHistorico.StartsWith("ERRO:")) {
                                ControleLog.GravaErro("Erro ao receber o andamento da Solucionare. Detalhes: " + consultarHistorico, 33);
                                break;
                            }
                        }

                        Processo processo = new Processo();
                        Andamento andamento = new Andamento();

                        andamento.Historico = nodeAndam.SelectSingleNode("Historico").InnerText;
                        andamento.NrProcesso = nodeAndam.SelectSingleNode("NrProcesso").InnerText;
                        // The length is measured on the trimmed number. A 25-character number is
                        // used as unified, a 20-character one goes through Conversores.NrCNJ, and
                        // any other length is kept only as NrProcesso.
                        if (andamento.NrProcesso.Trim().Length == 25) processo.NrUnificado = andamento.NrProcesso;
                        else if (andamento.NrProcesso.Trim().Length == 20) processo.NrUnificado = Conversores.NrCNJ(andamento.NrProcesso);
                        else processo.NrProcesso = andamento.NrProcesso;
                        andamento.Origem = -1;
                        // Origem -1 is set on the item and also passed to complementaDados.
                        dbProcesso.complementaDados(processo, andamento.Origem);

                        // An Idaut of 0 means no stored process matched. The ids are forced to 0,
                        // and the item is still inserted.
                        if (processo.Idaut == 0) {
                            processo.IdProcesso = 0;
                            processo.Idaut = 0;
                            qtdeSemProcesso++;
                        }
                        andamento.IdProcesso = processo.IdProcesso;
                        andamento.IdDesdProc = processo.Idaut;
                        andamento.Data = Conversores.Data(nodeAndam.SelectSingleNode("Data").InnerText);
                        andamento.Interno = 0;
                        // A non-numeric Controle throws here, and the item's catch counts it as an
                        // error.
                        andamento.CodPublicacao = Convert.ToInt32(nodeAndam.SelectSingleNode("Controle").InnerText);
                        andamento.Diario = "Via WebService Alnevo";

                        // IdServico is 0 only when ConsAndAutom is 1 and a process matched.
                        if (Servidor.parametro.ConsAndAutom == 1 && processo.Idaut > 0) andamento.IdServico = 0;
                        else andamento.IdServico = -1;
                        // Counts the items that reach the insert.
                        qtdeDown++;

                        DBAndamento dbAndamento = new DBAndamento();
                        // A non-zero result is success. Only inserted items are appended to
                        // sEmailGenerico and checked for a hearing.
                        if (dbAndamento.incluir(andamento) != 0) {

                            qtdeImport++;
                            contado = true;
                            sEmailGenerico = sEmailGenerico + "<hr size=1 width='100%' align='center' color='#1E528C'><table width='100%' border='0' cellspacing='0' cellpadding='0'><tr><td align='left' bgcolor='#EDEDED'><B>Data:</B> " + WebUtility.HtmlEncode(nodeAndam.SelectSingleNode("Data").InnerText) + "<BR><B>Processo:</B> " + WebUtility.HtmlEncode(nodeAndam.SelectSingleNode("NrProcesso").InnerText) + "<BR><B>Histórico:</B> " + WebUtility.HtmlEncode(nodeAndam.SelectSingleNode("Historico").InnerText) + "</table>";

                            // gera audiências nos andamentos da Solucionare
                            if (Servidor.parametro.GeraAudiencia > 0) {
                                DateTime dataHoraCompromisso = DataHoraAudiencia(andamento.Historico);
                                // Year 1900 is the parse failure value. GeraAudiencia 1 books
                                // dates from today onward, and 2 books any date.
                                if (dataHoraCompromisso.Year > 1900 && ((Servidor.parametro.GeraAudiencia == 1 && dataHoraCompromisso.Date >= DateTime.Now.Date) || Servidor.parametro.GeraAudiencia == 2)) InserirCompromisso(dataHoraCompromisso, processo.NrUnificado, processo.Idaut, andamento.Historico);
                            }
                        } else {
                            ControleLog.GravaErro("Erro ao gravar um andamento. Código Andamento: " + andamento.CodPublicacao + " | Origem: " + andamento.Origem, 33);
                            continue;
                        }

                        //Confirmando entrega do andamento...
                        try {
                            // Delivery is confirmed only after the insert. An item the insert
                            // returned 0 for is left unconfirmed, so it is delivered again.
                            alnevoImp.BuscaSolucionareAndamentoConfirma(Servidor.parametro.CodCliente, andamento.CodPublicacao);
                        } catch (Exception) {
                            // A failed confirmation is only logged. The item stays inserted and
                            // counted.
                            ControleLog.GravaErro("Erro ao confirmar a entrega do andamento da Solucionare. CodAndamento: " + andamento.CodPublicacao, 33);
                        }
                    } catch (Exception erroLin) {
                        // Only an item already counted by qtdeImport++ is taken off again.
                        if (contado) qtdeImport--;
                        qtdeErro++;
                        // Per-item failures are logged with the full exception, and the loop goes
                        // on to the next node.
                        ControleLog.GravaErro("Erro ao gravar andamento da Solucionare. Detalhes: " + erroLin.ToString(), 33);
                    }
                }

                ControleLog.GravaLog("Andamento da Solucionare quantidade de êxito gravado: " + qtdeImport.ToString(),100003);

                // With 5 items processed and 4 inserted, "Foram importados 4 andamentos com
                // sucesso a partir dos 5 processados." is appended.
                mensagemStatus = "A sua solicitação de busca dos andamentos via Alnevo, realizada em " + inicioImportacao + " foi concluída.";
                if (qtdeDown > 0) {
                    if (qtdeImport == 0) mensagemStatus += " Porém NENHUM andamento foi importado a partir dos " + qtdeDown + " processados.";
                    else mensagemStatus += " Foram importados " + qtdeImport + " andamentos com sucesso a partir dos " + qtdeDown + " processados.";
                } else mensagemStatus += " Não foram localizados andamentos no período informado.";
                // The success message is sent from inside the try. After an outer exception the
                // catch sends the error text instead.
                if (clientSocket != null) RotinasMsn.unicast("41ADMIN@#MENSIMP*" + mensagemStatus, clientSocket);

            } catch (Exception ex) {
                // An outer failure replaces the summary with this text, which is logged and sent.
                mensagemStatus = "Ocorreu algum erro no processo de importação dos Andamentos da Solucionare: " + ex.ToString();
                ControleLog.GravaErro(mensagemStatus, 33);
                if (clientSocket != null) RotinasMsn.unicast("41ADMIN@#MENSIMP*" + mensagemStatus, clientSocket);
            } finally {
                // Runs on every path, so the flag is cleared even after an exception.
                Servidor.executandoSolucionareAndamento = false;
                ControleLog.GravaLog("Busca Andamentos Solucionare finalizada! A mesma será executada na próxima virada de hora.", 100003);
            }
        }
        /// <summary>
        /// Removes combining marks after form D normalization. Null or empty input gives an empty
        /// string.
        /// </summary>
        private static String RemoverAcentos(String texto) {
            if (String.IsNullOrEmpty(texto))
                return String.Empty;

            return System.Text.RegularExpressions.Regex.Replace(texto.Normalize(System.Text.NormalizationForm.FormD), @"\p{Mn}", "");
        }
        /// <summary>
        /// Same parsing as ThreadDestaque.DataHoraAudiencia. It reads day/month/year after
        /// "AUDIENCIA", then an optional hh:mm further on, and gives 1900-01-01 when the parts do
        /// not form a valid date.
        /// </summary>
        private static DateTime DataHoraAudiencia(string andamento) {
            try {
                int nAno = 0, nMes = 0, nDia = 0, nHor = 0, nMin = 0;
                // The index is found in the accent-stripped, upper-cased text and then used on the
                // original.
                int posicao = RemoverAcentos(andamento).Trim().ToUpper().IndexOf("AUDIENCIA");
                // Without the marker or a slash after it, all parts stay 0 and the constructor
                // below throws.
                if (posicao > -1 && andamento.IndexOf("/", posicao) >= 0) {
                    while ((posicao = andamento.IndexOf("/", ++posicao)) != -1) {
                        nDia = BuscaNumero(-1, posicao, andamento);
                        if (nDia < 1 || nDia > 31) continue;
                        nMes = BuscaNumero(1, posicao, andamento);
                        if (nMes < 1 || nMes > 12) continue;
                        // A missing second slash ends the date search.
                        if ((posicao = andamento.IndexOf("/", ++posicao)) == -1) break;
                        nAno = BuscaNumero(1, posicao, andamento);
                        // A two-digit year is moved to 2000 onward, so "24" gives 2024. A year
                        // over 2050 makes the search continue.
                        if (nAno > -1 && nAno < 100) nAno += 2000;
                        if (nAno <= 2050) break;
                    }

                    // The time is only looked for after the date just found.
                    while ((posicao = andamento.IndexOf(":", ++posicao)) != -1) {
                        nHor = BuscaNumero(-1, posicao, andamento);
                        if (nHor < 0 || nHor > 23) continue;
                        nMin = BuscaNumero(1, posicao, andamento);
                        if (nMin < 0 || nMin > 59) continue;
                        break;
                    }
                    // No accepted time: midnight, not a rejected leftover.
                    if (posicao == -1) { nHor = 0; nMin = 0; }
                }
                // An impossible date such as 31/02 throws here and gives the 1900 value.
                return new DateTime(nAno, nMes, nDia, nHor, nMin, 0);
            } catch (Exception) { return new DateTime(1900, 01, 01); }
        }
        /// <summary>
        /// Books one appointment for the matched process, with the process and person ids looked up
        /// from idDesdProc. A failure is logged with code 53 and not rethrown.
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
                // Depends on the culture's short time pattern. A midnight match becomes an all-day
                // event from 09:00 to 18:00.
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
        /// Reads the digit run beside posInicial, forward for 1 and backward otherwise. Returns -1
        /// when there is no digit or the value is out of the Int16 range.
        /// </summary>
        private static int BuscaNumero(int sentido, int posInicial, string str) {
            string numero = "";
            if (sentido == 1) {
                //sentido->[ 1 - Para frente / -1 - Para traz]
                for (int cont = (posInicial + 1); cont < str.Length; cont++) {
                    try {
                        // A non-digit character throws, which ends the run.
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
