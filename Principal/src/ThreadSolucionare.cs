/*
 * Runs one Solucionare publication import on its own thread and reports the result. The
 * constructor starts the thread; `ImportaSolucionare` sets the shared
 * `Servidor.executandoSolucionare` flag, fetches the day's publications from the `SiseaImp` web
 * service and parses the returned XML. Each publication is linked to a case, skipped if its hash
 * is already stored, otherwise saved and added to an HTML summary. It may also become a hearing
 * appointment, with the date found by `DataHoraAudiencia` and `BuscaNumero`. Each publication that
 * is not a failed save is then confirmed to the provider. Counters feed a final message to the
 * requesting socket, and `finally` clears the flag.
 */
using System;
using System.Data;
using System.Xml;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using CamadaDados;
using CamadaMetadados;
using Principal.SiseaImp;

namespace Principal
{
    /// <summary>
    /// Creating an instance is enough to start an import; the caller gets no handle to the thread
    /// and learns the outcome only through socket messages and the log.
    /// </summary>
    public class ThreadSolucionare
    {
        TcpClient clientSocket;
        string remetente;
        DateTime dataInicial = DateTime.Now;
        /// <summary>
        /// Set when the instance is created, so it holds the moment the import was requested; the
        /// completion message prints it.
        /// </summary>
        DateTime inicioImportacao = DateTime.Now;

        public ThreadSolucionare(TcpClient _clientSocket, string _remetente, DateTime _dataInicial)
        {
            this.clientSocket = _clientSocket;
            this.remetente = _remetente;
            this.dataInicial = _dataInicial;
            // The constructor returns at once and all the work runs on this new thread, so any
            // socket passed in is used from that thread.
            Thread th = new Thread(new ThreadStart(ImportaSolucionare));
            th.Start();
        }

        private void ImportaSolucionare()
        {
            // Shared static flag. The `finally` block at the end resets it on every exit path,
            // including a failure before any publication is read.
            Servidor.executandoSolucionare = true;
            string texto = "Ocorreu algum problema na sua solicitação de comunicação. ";

            try
            {
                // With a null socket the import still runs; only the client notifications are
                // skipped.
                if (this.clientSocket != null)
                    RotinasMsn.unicast("41ADMIN@#MENSAGEM*O processo de importação da Solucionare foi iniciado pelo servidor. Você será notificado ao concluir.", this.clientSocket);

                SiseaImp.SiseaImp siseaImp = new SiseaImp.SiseaImp();
                siseaImp.Timeout = 120000; // 2 minutos
                XmlDocument xmlDocument = new XmlDocument();
                DBProcesso dbProcesso = new DBProcesso();
                int contadorTotal = 0;
                int contadorImportados = 0;
                int contadorErro = 0;
                int contadorDesvinculados = 0;
                string strHtml = "<html><head></head>"
                               + "<title>E-mail enviado pelo Sisea</title><body>"
                               + "<hr size=1 width='100%' align='center' color='#1E528C'>"
                               + "<center><img src='https://www.portal-alertas.example/imagens/Cabecalho_CentralAlertas.jpg' border='0'></center>"
                               + "<BR><center><font size='5'>Notas de Expediente</font></center><br>";

                // Both ends of the period are the current moment, so each run asks for the current
                // day's publications.
                string stringRetorno = siseaImp.BuscaSolucionare(Servidor.parametro.CodCliente, DateTime.Now, DateTime.Now);
                xmlDocument.LoadXml(stringRetorno);
                // `xNode.Count` is 0 when the response has no `Solucionare` elements; the loop
                // then does nothing and the summary reports that nothing was found.
                XmlNodeList xNode = xmlDocument.SelectNodes("/ArrayOfSolucionare/Solucionare");

                ControleLog.GravaLog("Solucionare quantidade encontrada para gravação: " + xNode.Count, 10003);

                foreach (XmlNode node in xNode)
                {
                    // Records whether `contadorImportados` was already raised for this node, so
                    // the catch below can undo it if a later step throws, such as building the
                    // HTML row.
                    bool contado = false;
                    try
                    {
                        // A lone node whose content starts with "ERRO:" is how the service reports
                        // a failure. `break` ends the loop with `contadorTotal` still 0, so the
                        // client is told no publications were found.
                        if (xNode.Count == 1)
                        {
                            string conteudo = node.SelectSingleNode("conteudoPublicacao").InnerText.Trim();

                            if (conteudo.StartsWith("ERRO:"))
                            {
                                ControleLog.GravaErro("Erro ao receber as publicações da Solucionare. "
                                                      + "Detalhes: " + conteudo, 3);
                                break;
                            }
                        }

                        Processo processo = new Processo();
                        Andamento andamento = new Andamento();

                        andamento.Historico = node.SelectSingleNode("conteudoPublicacao").InnerText;
             
                        andamento.NrProcesso = node.SelectSingleNode("numProcesso").InnerText;

                        // Length is checked after trimming: 25 characters is the punctuated
                        // unified number and is kept as is, 20 characters is converted with
                        // `Conversores.NrCNJ`, and any other length is stored only as
                        // `NrProcesso`.
                        if (andamento.NrProcesso.Trim().Length == 25)
                            processo.NrUnificado = andamento.NrProcesso;
                        else if (andamento.NrProcesso.Trim().Length == 20)
                            processo.NrUnificado = Conversores.NrCNJ(andamento.NrProcesso);
                        else
                            processo.NrProcesso = andamento.NrProcesso;

                        andamento.Origem = 9; // SOLUCIONARE

                        // `Idaut` is read right after this call to decide whether the publication
                        // is linked to a case, so the call must come first.
                        dbProcesso.complementaDados(processo, andamento.Origem);

                        // No case matched, so both ids are zeroed and the entry is saved unlinked
                        // and counted in contadorDesvinculados.
                        if (processo.Idaut == 0)
                        {
                            processo.IdProcesso = 0; processo.Idaut = 0;
                            contadorDesvinculados++;
                        }

                        andamento.IdProcesso = processo.IdProcesso;
                        andamento.IdDesdProc = processo.Idaut;
                        andamento.Data = Conversores.Data(node.SelectSingleNode("dataPublicacao").InnerText);
                        andamento.Interno = 0;
                        // A non-numeric code makes `Convert.ToInt32` throw, and the node is
                        // counted in `contadorErro` by the outer catch.
                        andamento.CodPublicacao = Convert.ToInt32(node.SelectSingleNode("codPublicacao").InnerText);
                        andamento.CodigoHash = node.SelectSingleNode("hashPublicaco").InnerText;
                        andamento.Diario = node.SelectSingleNode("siglaDiario").InnerText + " | Ed. " + node.SelectSingleNode("numEdicao").InnerText;
                        // `SelectSingleNode` returns null for a missing element, so a publication
                        // lacking any of these fields throws here and is counted as an error. It
                        // is then neither saved nor confirmed.
                        andamento.Observacoes = "[Data Disponibilização] " + Conversores.Data(node.SelectSingleNode("dataDisponibilizacao").InnerText).ToShortDateString() + "\n\n" +
                                                "[Data Publicação] " + Conversores.Data(node.SelectSingleNode("dataPublicacao").InnerText).ToShortDateString() + "\n\n" +
                                                "[Esfera Diário] " + node.SelectSingleNode("esferaDiario").InnerText + "\n\n" +
                                                "[Estado] " + node.SelectSingleNode("estado").InnerText + "\n\n" +
                                                "[Nome Diário] " + node.SelectSingleNode("nomeDiario").InnerText + "\n\n" +
                                                "[Nome Pesquisado] " + node.SelectSingleNode("nomePesquisado").InnerText + "\n\n" +
                                                "[Numero Edição] " + node.SelectSingleNode("numEdicao").InnerText + "\n\n" +
                                                "[OAB] " + node.SelectSingleNode("oab").InnerText + "\n\n" +
                                                "[Sigla Diário] " + node.SelectSingleNode("siglaDiario").InnerText + "\n\n" +
                                                "[Termo Pesquisado] " + node.SelectSingleNode("termoPesquisado").InnerText + "\n\n" +
                                                "[UF] " + node.SelectSingleNode("uf").InnerText + "\n\n" +
                                                "[Vara] " + node.SelectSingleNode("vara").InnerText;

                        // Indica se deverá consultar sistema de Automação
                        if (Servidor.parametro.ConsAndAutom == 1 && processo.Idaut > 0)
                            andamento.IdServico = 0;
                        else
                            andamento.IdServico = -1;

                        // Counts every node that got this far, including duplicates skipped below.
                        // Nodes that threw earlier are not counted, so the total can be smaller
                        // than `xNode.Count`.
                        contadorTotal++;

                        DBAndamento dBAndamento = new DBAndamento();

                        // The duplicate check uses the hash together with origin 9. A publication
                        // already stored is not saved again but still falls through to
                        // confirmation.
                        if (!(dBAndamento.consultaCodigoHash(andamento.CodigoHash, andamento.Origem)))
                        {
                            // `incluir` returning 0 is treated as a failed save.
                            if (dBAndamento.incluir(andamento) != 0)
                            {
                                contadorImportados++;
                                contado = true;

                                strHtml += "<hr size=1 width='100%' align='center' color='#1E528C'>"
                                        + "<table width='100%' border='0' cellspacing='0' cellpadding='0'>"
                                        + "<tr><td align='left' bgcolor='#EDEDED'>"
                                        + "<B>Advogado(a)/Vinculo:</B> " + node.SelectSingleNode("nomePesquisado").InnerText
                                        + " | <B>OAB:</B> " + node.SelectSingleNode("oab").InnerText
                                        + "<BR><B>Diário:</B> " + node.SelectSingleNode("siglaDiario").InnerText
                                        + "<BR><B>Data:</B> " + node.SelectSingleNode("dataPublicacao").InnerText
                                        + " (<B>Disponibilizado em:</B> " + node.SelectSingleNode("dataDisponibilizacao").InnerText + ")"
                                        + "<BR><B>Processo:</B> " + node.SelectSingleNode("numProcesso").InnerText
                                        + " | <B>Cidade:</B> " + node.SelectSingleNode("estado").InnerText
                                        + "<BR><B>Orgão:</B> " + node.SelectSingleNode("nomeDiario").InnerText
                                        + " | <B>Vara:</B> " + node.SelectSingleNode("vara").InnerText
                                        + "<BR><B>Histórico:</B> " + node.SelectSingleNode("conteudoPublicacao").InnerText
                                        + "</table>";

                                // inserir compromisso de audiência conforme parâmetro
                                if (Servidor.parametro.GeraAudiencia > 0)
                                {
                                    // Returns 1900-01-01 when no date can be read, which the `Year
                                    // > 1900` test below rejects.
                                    DateTime dataHoraAudiencia = DataHoraAudiencia(andamento.Historico);

                                    // Mode 1 creates appointments only for today or later; mode 2
                                    // creates them for any date found, past ones included.
                                    if (dataHoraAudiencia.Year > 1900
                                        && ((Servidor.parametro.GeraAudiencia == 1 && dataHoraAudiencia.Date >= DateTime.Now.Date) ||
                                            Servidor.parametro.GeraAudiencia == 2))
                                    {
                                        InserirCompromisso(dataHoraAudiencia, processo.NrUnificado, processo.Idaut, andamento.Historico);
                                    }
                                }

                            }
                            else
                            {
                                // Not saved: it is not confirmed, so the provider sends it again.
                                ControleLog.GravaErro("Erro ao gravar uma publicação. "
                                                      + "CodigoHash: " + andamento.CodigoHash
                                                      + " | Origem: " + andamento.Origem, 3);
                                continue;
                            }
                        }

                        // Confirmar a entrega do andamento
                        try
                        {
                            // A failed confirmation is only logged and does not change the
                            // counters; the publication stays saved.
                            siseaImp.BuscaSolucionareConfirma(Servidor.parametro.CodCliente, andamento.CodPublicacao);
                        }
                        catch (Exception)
                        {
                            ControleLog.GravaErro("Erro ao confirmar a entrega do andamento da Solucionare. "
                                                  + "CodPublicacao: " + andamento.CodPublicacao, 3);   
                        }

                    }
                    catch (Exception ex)
                    {
                        // Keeps `contadorImportados` counting only nodes processed without an
                        // exception.
                        if (contado) contadorImportados--;
                        contadorErro++;
                        ControleLog.GravaErro("Erro ao gravar andamento da Solucionare. Detalhes: " + ex.ToString(), 3);
                    }
                }

                ControleLog.GravaLog("Solucionare quantidade de êxito gravado: " + contadorImportados.ToString(), 10003);

                // Replaces the default failure text set at the start, which only survives if the
                // outer catch runs.
                texto = "A sua solicitação de busca das notas via Sisea, realizada em " + inicioImportacao + " foi concluída.";

                // Example: 5 nodes processed, 3 saved and 2 duplicates, gives "Foram importados 3
                // andamentos ... a partir dos 5 processados."
                if (contadorTotal > 0)
                {
                    if (contadorImportados == 0)
                    {
                        texto += " Porém NENHUM andamento foi importado a partir dos " + contadorTotal + " processados.";
                    }
                    else
                    {
                        texto += " Foram importados " + contadorImportados + " andamentos com sucesso a partir dos " + contadorTotal + " processados.";
                    }
                }
                else
                    texto += " Não foram localizadas publicações no período informado.";

                if (this.clientSocket != null)
                    RotinasMsn.unicast("41ADMIN@#MENSIMP*" + texto, this.clientSocket);
            }
            catch (Exception ex)
            {
                // Reached when the service call or `LoadXml` fails, for example on malformed XML,
                // since per-node failures are caught inside the loop.
                texto = "Ocorreu algum erro no processo de importação Solucionare: " + ex.ToString();
                ControleLog.GravaErro(texto, 3);
                if (this.clientSocket != null)
                    RotinasMsn.unicast("41ADMIN@#MENSIMP*" + texto, this.clientSocket);
            }
            finally
            {
                // Runs on every exit, so a failed import does not leave the flag set.
                Servidor.executandoSolucionare = false;

                ControleLog.GravaLog("Busca Solucionare finalizada! A mesma será executada na próxima virada de hora.", 10003);
            }
        }

        private static string RemoverAcentos(string texto)
        {
            if (string.IsNullOrEmpty(texto))
                return string.Empty;

            // FormD splits a letter such as "Ê" into "E" plus a combining mark, and removing the
            // `\p{Mn}` marks leaves "E". "Audiência" therefore becomes "Audiencia".
            return System.Text.RegularExpressions.Regex.Replace(texto.Normalize(System.Text.NormalizationForm.FormD), @"\p{Mn}", "");
        }

        /// <summary>
        /// Searches the text after the word "AUDIENCIA" for a dd/mm/yyyy date and then an HH:mm
        /// time. Example: "Audiência designada para 15/03/2025 às 14:30" gives day 15, month 3,
        /// year 2025, hour 14 and minute 30. Any invalid combination left at the end, such as zeros
        /// when the word or slash is absent, makes the `DateTime` constructor throw, and the
        /// 1900-01-01 sentinel is returned.
        /// </summary>
        private static DateTime DataHoraAudiencia(string andamento)
        {
            try
            {
                int intAno = 0, intMes = 0, intDia = 0, intHora = 0, intMinuto = 0;
                // Accents are stripped and case is folded only for finding the word; the position
                // found is then used as the search start in the original text.
                int intUltimaBarra = RemoverAcentos(andamento).Trim().ToUpper().IndexOf("AUDIENCIA");

                if (intUltimaBarra > -1 && andamento.IndexOf("/", intUltimaBarra) >= 0)
                {
                    while (true)
                    {
                        // Each slash after the word is a candidate date. A rejected day or month
                        // moves on to the next slash, because `intUltimaBarra` still points at
                        // this one.
                        intUltimaBarra = andamento.IndexOf("/", intUltimaBarra + 1);

                        if (intUltimaBarra == -1)
                            break;

                        // Digits just before the slash are read as the day; `BuscaNumero` returns
                        // -1 when there are none, which fails the range check.
                        intDia = BuscaNumero(-1, intUltimaBarra, andamento);

                        if (intDia < 1 || intDia > 31)
                            continue;

                        intMes = BuscaNumero(1, intUltimaBarra, andamento);

                        if (intMes < 1 || intMes > 12)
                            continue;

                        // The year follows the second slash of the candidate, as in "15/03/2025".
                        intUltimaBarra = andamento.IndexOf("/", intUltimaBarra + 1);

                        // Without a second slash there is no year, and the search ends.
                        if (intUltimaBarra == -1)
                            break;

                        intAno = BuscaNumero(1, intUltimaBarra, andamento);

                        // A two-digit year such as 24 is taken as 2024.
                        if (intAno > -1 && intAno < 100)
                            intAno += 2000;

                        // A year above 2050 rejects the candidate and the search continues from
                        // this second slash.
                        if (intAno > 2050)
                            continue;

                        break;
                    }

                    while (true)
                    {
                        // The time is searched after the position where the date search stopped,
                        // normally the year's slash, so an earlier colon is ignored.
                        intUltimaBarra = andamento.IndexOf(":", intUltimaBarra + 1);

                        // No accepted time: a rejected candidate is not kept.
                        if (intUltimaBarra == -1)
                        {
                            intHora = 0;
                            intMinuto = 0;
                            break;
                        }

                        intHora = BuscaNumero(-1, intUltimaBarra, andamento);

                        if (intHora < 0 || intHora > 23)
                            continue;

                        intMinuto = BuscaNumero(1, intUltimaBarra, andamento);

                        // The hour must be between 0 and 23 and the minute between 0 and 59, so
                        // "14:00" is accepted.
                        if (intMinuto < 0 || intMinuto > 59)
                            continue;

                        break;
                    }
                }

                // If no valid time follows the date, hour and minute are 0 and the result is
                // midnight of that date.
                return new DateTime(intAno, intMes, intDia, intHora, intMinuto, 0);
            }
            catch (Exception)
            {
                // Sentinel for "no date"; callers test `Year > 1900` against it.
                return new DateTime(1900, 1, 1);
            }
        }

        /// <summary>
        /// Used as both creator and assigned user of every appointment created here.
        /// </summary>
        private static int idAdmin = 1;

        /// <summary>
        /// Creates a calendar appointment for a probable hearing. Failures are logged and
        /// swallowed, so a bad appointment never interrupts the import loop.
        /// </summary>
        private static void InserirCompromisso(DateTime dataHoraCompromisso, string nrProcesso, int idDesdProc, string historico)
        {
            try
            {
                Calendario cal = new Calendario();
                cal.Modo = "0";
                cal.DataHora = dataHoraCompromisso;
                cal.CreatedOn = DateTime.Now;
                cal.CreatedBy = idAdmin;
                cal.IdUsuario = idAdmin;
                cal.Assunto = "Possível audência processo: " + nrProcesso;
                cal.Notas = historico;
                cal.IdDesdProc = idDesdProc;

                DBProcesso bdProcesso = new DBProcesso();
                // The case id comes from the linked id passed in, and the person id comes from
                // that case id in turn, so these two lookups must stay in this order.
                cal.IdProcesso = bdProcesso.BuscaIdCaso(idDesdProc);

                DBPessoa bdPessoa = new DBPessoa();
                cal.IdPessoa = bdPessoa.BuscaIdPessoa(cal.IdProcesso);

                cal.StartDate = dataHoraCompromisso.Date;
                cal.EndDate = dataHoraCompromisso.Date;

                // `ToShortTimeString` follows the current culture. The "00:00" test below only
                // matches midnight where the short time pattern is HH:mm.
                string horaMinuto = dataHoraCompromisso.ToShortTimeString();

                // Midnight here means no time was found in the text, so the appointment becomes
                // all-day with a 09:00 to 18:00 window.
                if (horaMinuto.Equals("00:00"))
                {
                    cal.AllDay = "1";
                    cal.StartTime = "09:00";
                    cal.EndTime = "18:00";
                }
                else
                {
                    cal.AllDay = "0";
                    cal.StartTime = horaMinuto;
                    cal.EndTime = horaMinuto;
                }

                cal.TipoEvento = "A";
                cal.Atribuido = 1;
                cal.DireitosUsu = 2;
                cal.Concluido = 0;

                DBCalendario dbCal = new DBCalendario();

                dbCal.IncluirCompromisso(cal);
            }
            catch (Exception ex)
            {
                // Logged and not rethrown, so the caller goes on to the next publication.
                ControleLog.GravaErro("ERRO: Falha ao gravar compromisso de audiência. Detalhes: " + ex.ToString(), 53);
            }
        }

        /// <summary>
        /// Reads the run of digits next to `posInicial` without including it. A `sentido` of 1
        /// reads forward and any other value reads backward. Example: in "15/03/2025" with the
        /// slash at index 2, backward gives 15 and forward gives "03", which is 3. The result is -1
        /// when there are no digits or the value exceeds `Int16`.
        /// </summary>
        private static int BuscaNumero(int sentido, int posInicial, string str)
        {
            string strNumero = "";

            if (sentido == 1)
            {
                // Reading stops at the first character that `Convert.ToInt16` rejects, such as a
                // space or slash, or at the end of the string.
                for (int i = posInicial + 1; i < str.Length; i++)
                {
                    try
                    {
                        Convert.ToInt16(str.Substring(i, 1));
                        strNumero = strNumero + str.Substring(i, 1);
                    }
                    catch (Exception)
                    {
                        break;
                    }
                }
            }
            else
            {
                // Digits are prepended here, because the scan moves from right to left.
                for (int i = posInicial - 1; i >= 0; i--)
                {
                    try
                    {
                        Convert.ToInt16(str.Substring(i, 1));
                        strNumero = str.Substring(i, 1) + strNumero;
                    }
                    catch (Exception)
                    {
                        break;
                    }
                }
            }

            try
            {
                // An empty string throws `FormatException` and more than 32767 throws
                // `OverflowException`; both give -1.
                return Convert.ToInt16(strNumero);
            }
            catch (Exception)
            {
                return -1;
            }
        }
    }
}
