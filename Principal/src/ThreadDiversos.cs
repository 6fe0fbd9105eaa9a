/*
 * Runs several background jobs for the server, each launched from its constructor on a new thread
 * that raises a shared Servidor flag while it works and lowers it on exit. ThreadIndFinanceiro
 * fetches an XML of financial indices and stores the day's currency quotations, inserting or
 * updating by date. ThreadRotinasDiaria calls the remote daily routines and then downloads the
 * previous night's backup zip into a local folder. SmtpClientEx lets the caller override
 * SmtpClient's private client-domain field by reflection. ThreadAdvise imports published notes as
 * case progress entries, optionally creates hearing appointments from their text, queues HTML
 * notification e-mails, marks the imported notes remotely and reports the outcome to a connected
 * client socket.
 */
using System;
using System.Net;
using System.Net.Mail;
using System.Net.Sockets;
using CamadaMetadados;
using CamadaDados;
using System.Collections.Generic;
using System.Text;
using System.Net.Mime;
using System.Data;
using System.Threading;
using System.Xml;
using System.Runtime.InteropServices;

namespace Principal
{
    /// <summary>
    /// Fetches the indices for the current date on its own thread and maps each registered
    /// currency's Referencia code to one XML value or to the average of a buy/sell pair.
    /// </summary>
    public class ThreadIndFinanceiro
    {
        private TcpClient clientSocket;
        /// <summary>
        /// Computed once when the object is built, so the web request and the database
        /// insert/update use the same date key even if the thread crosses midnight.
        /// </summary>
        private String dataCotacao = Conversores.MontaData(DateTime.Now);

        /// <summary>
        /// The thread starts at once, so the caller only needs to construct the object; nothing
        /// waits for the thread or returns its result.
        /// </summary>
        public ThreadIndFinanceiro()
        {
            Thread tIndFinanceiro = new Thread(BuscaIndFinanceiro);
            tIndFinanceiro.Start();
        }

        private void BuscaIndFinanceiro()
        {
            // The flag is cleared at the end on every path, because all work below sits inside a
            // try that catches any exception.
            Servidor.executandoBuscaIndFinanceiro = true;

            string mensagem = "";
            SiseaImp.SiseaImp siseaWeb = new Principal.SiseaImp.SiseaImp();
            // A timeout of -1 means the proxy call waits indefinitely for the remote service.
            siseaWeb.Timeout = -1;
            XmlDocument XmlIndices = new XmlDocument();
            DBCotacao dbCotacao = new DBCotacao();
            List<Cotacao> acotacao = new List<Cotacao>();

            try
            {
                string xmlIndices = siseaWeb.BuscarIndFinanceiro(Servidor.parametro.CodCliente.ToString(), dataCotacao);
                XmlIndices.LoadXml(xmlIndices);
                // If the response has no Erro element, Item(0) is null and InnerText throws; the
                // outer catch then turns it into the logged message.
                String erro = XmlIndices.GetElementsByTagName("Erro").Item(0).InnerText;
                // Any non-blank Erro text skips the whole update and is logged once at the end as
                // the failure reason.
                if (!erro.Trim().Equals(""))
                    mensagem = erro;
                else
                {
                    try
                    {
                        // If the query fails, acotacao stays the empty list created above, so the
                        // flow falls through to the 'no currency registered' warning.
                        acotacao = dbCotacao.consultaMoedas();
                    }
                    catch (Exception ex)
                    {
                        ControleLog.GravaErro("Erro ao consultar as moedas no banco de dados. Detalhes: " + ex.ToString(), 41);
                    }

                    if (acotacao.Count > 0)
                    {
                        foreach (Cotacao c in acotacao)
                        {
                            // Codes 1 and 2 are price indices, 3–14 are buy (C), sell (V) or their
                            // average for each currency; any other code is stored as 0. A missing
                            // tag throws and aborts the loop for all currencies.
                            switch (c.Referencia)
                            {
                                case 1:
                                    // Convert.ToDecimal parses with the current culture, so the
                                    // dot is swapped for a comma to suit a culture whose decimal
                                    // separator is a comma.
                                    c.Valor = Convert.ToDecimal(XmlIndices.GetElementsByTagName("INPC").Item(0).InnerText.Replace(".", ",")); //índice geral de preços
                                    break;
                                case 2:
                                    c.Valor = Convert.ToDecimal(XmlIndices.GetElementsByTagName("IGPM").Item(0).InnerText.Replace(".", ",")); //índice geral de preços
                                    break;
                                case 3:
                                    c.Valor = Convert.ToDecimal(XmlIndices.GetElementsByTagName("DolarOC").Item(0).InnerText.Replace(".", ","));
                                    break;
                                case 4:
                                    c.Valor = Convert.ToDecimal(XmlIndices.GetElementsByTagName("DolarOV").Item(0).InnerText.Replace(".", ","));
                                    break;
                                case 5:
                                    decimal dolarOC = Convert.ToDecimal(XmlIndices.GetElementsByTagName("DolarOC").Item(0).InnerText.Replace(".", ","));
                                    decimal dolarOV = Convert.ToDecimal(XmlIndices.GetElementsByTagName("DolarOV").Item(0).InnerText.Replace(".", ","));
                                    // Average of buy and sell, e.g. 5.10 and 5.20 give 5.15.
                                    c.Valor = (dolarOC + dolarOV) / 2;
                                    break;
                                case 6:
                                    c.Valor = Convert.ToDecimal(XmlIndices.GetElementsByTagName("DolarTC").Item(0).InnerText.Replace(".", ","));
                                    break;
                                case 7:
                                    c.Valor = Convert.ToDecimal(XmlIndices.GetElementsByTagName("DolarTV").Item(0).InnerText.Replace(".", ","));
                                    break;
                                case 8:
                                    decimal dolarTC = Convert.ToDecimal(XmlIndices.GetElementsByTagName("DolarTC").Item(0).InnerText.Replace(".", ","));
                                    decimal dolarTV = Convert.ToDecimal(XmlIndices.GetElementsByTagName("DolarTV").Item(0).InnerText.Replace(".", ","));
                                    c.Valor = (dolarTC + dolarTV) / 2;
                                    break;
                                case 9:
                                    c.Valor = Convert.ToDecimal(XmlIndices.GetElementsByTagName("EuroC").Item(0).InnerText.Replace(".", ","));
                                    break;
                                case 10:
                                    c.Valor = Convert.ToDecimal(XmlIndices.GetElementsByTagName("EuroV").Item(0).InnerText.Replace(".", ","));
                                    break;
                                case 11:
                                    decimal euroC = Convert.ToDecimal(XmlIndices.GetElementsByTagName("EuroC").Item(0).InnerText.Replace(".", ","));
                                    decimal euroV = Convert.ToDecimal(XmlIndices.GetElementsByTagName("EuroV").Item(0).InnerText.Replace(".", ","));
                                    c.Valor = (euroC + euroV) / 2;
                                    break;
                                case 12:
                                    c.Valor = Convert.ToDecimal(XmlIndices.GetElementsByTagName("LibraC").Item(0).InnerText.Replace(".", ","));
                                    break;
                                case 13:
                                    c.Valor = Convert.ToDecimal(XmlIndices.GetElementsByTagName("LibraV").Item(0).InnerText.Replace(".", ","));
                                    break;
                                case 14:
                                    decimal libraC = Convert.ToDecimal(XmlIndices.GetElementsByTagName("LibraC").Item(0).InnerText.Replace(".", ","));
                                    decimal libraV = Convert.ToDecimal(XmlIndices.GetElementsByTagName("LibraV").Item(0).InnerText.Replace(".", ","));
                                    c.Valor = (libraC + libraV) / 2;
                                    break;
                                default:
                                    c.Valor = 0;
                                    break;
                            }
                        }

                        try
                        {
                            // Upsert keyed by date: a first run of the day inserts, any later run
                            // overwrites that day's values.
                            if (!dbCotacao.consultaData(dataCotacao))
                                dbCotacao.incluir(acotacao, dataCotacao);
                            else
                                dbCotacao.atualizar(acotacao, dataCotacao);
                        }
                        catch (Exception ex)
                        {
                            ControleLog.GravaErro("Erro ao incluir a cotação do dia: " + dataCotacao + ". Detalhes: " + ex.ToString(), 42);
                        }
                    }
                    else
                        ControleLog.GravaAviso("A busca automática dos índices está habilitada, mas não existe nenhuma moeda cadastrada no banco de dados.", 2006);
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the web call, XML parsing or a missing/unparsable tag all end
                // here and are logged below with code 50.
                mensagem = "Erro: " + ex.ToString();
            }

            if (!mensagem.Equals(""))
                ControleLog.GravaErro("Erro na busca dos índices financeiros do dia " + dataCotacao + ". Detalhes: " + mensagem, 50);

            Servidor.executandoBuscaIndFinanceiro = false;
        }
    }

    /// <summary>
    /// Runs the daily remote routines and then copies the previous day's backup to this machine;
    /// each step has its own try, so a failure in the first does not skip the second.
    /// </summary>
    public class ThreadRotinasDiaria
    {
        /// <summary>
        /// The proxy is created with the object, before the thread starts.
        /// </summary>
        private Principal.Sisea.SiseaWS objSiseaWS = new Principal.Sisea.SiseaWS();

        public ThreadRotinasDiaria()
        {
            Thread tRotinasDiaria = new Thread(ProcessaAlertas);
            tRotinasDiaria.Start();
        }

        private void ProcessaAlertas()
        {
            Servidor.executandoAlertas = true;

            // The first comparison always holds, so the choice depends only on the day: the first
            // of the month logs the month-turn message, any other day the ordinary one.
            if (DateTime.Today > DateTime.Today.AddDays(-1) && !DateTime.Today.Day.Equals(1))
                ControleLog.GravaLog("Disparado Envio de Alertas Interno TORNEVIO/Sisea do dia " + DateTime.Now + ".", 1004);
            else
                ControleLog.GravaLog("Disparado Envio de Alertas Interno TORNEVIO/Sisea de virada de mês. Dia " + DateTime.Now + ".", 1004);
            // EXECUTA ROTINAS

            try
            {
                // Errors here are logged and do not stop the backup download below.
                objSiseaWS.RotinasDiaria();
            }
            catch (Exception ex)
            {
                ControleLog.GravaLog("Erro ao executar as rotinas diárias do SiseaWS. Detalhes: " + ex.ToString(), 1004);
            }

            //Realiza cópia do backup de produção para a máquina local
            try
            {
                // Faz download do arquivo do backup da produção
                string dir = "C:\\Sisea\\Backups\\".Replace('\\', System.IO.Path.DirectorySeparatorChar);
                // CreateDirectory makes any missing parent folders, so the whole path exists
                // before the download writes into it.
                if (!System.IO.Directory.Exists(dir))
                    System.IO.Directory.CreateDirectory(dir);

                // The name uses day-month-year_HhMm with no zero padding, so a run at 9:05 gives a
                // suffix like 9h5m; two runs in the same minute produce the same name.
                string arquivoLocal = "Sisea_TORNEVIO_" + DateTime.Now.Day.ToString() + "-" + DateTime.Now.Month.ToString() + "-" + DateTime.Now.Year.ToString() + "_" + DateTime.Now.Hour.ToString() + "h" + DateTime.Now.Minute.ToString() + "m.zip";
                // The remote file is named by yesterday's date as yyyyMMdd, while the local name
                // uses the current date and time.
                baixarArquivo("ftp://download.servidor.example/backups/sisea_backup_" + DateTime.Now.AddDays(-1).ToString("yyyyMMdd") + "_2300.zip", dir + arquivoLocal);
            }
            catch (Exception ex)
            {
                ControleLog.GravaLog("Erro ao baixar arquivo de download para cópia local. Destalhes: " + ex.ToString(), 1004);
            }
            // FIM - ROTINAS

            Servidor.executandoAlertas = false;
        }

        /// <summary>
        /// Downloads one remote file to a local path using FTP credentials read from the
        /// application settings; any error propagates to the caller.
        /// </summary>
        private void baixarArquivo(string arquivoFTP, string arquivoLocal)
        {
            try
            {
                using (WebClient client = new WebClient())
                {
                    client.Credentials = new NetworkCredential(Properties.Settings.Default.UsuarioFTP, Properties.Settings.Default.SenhaFTP);
                    client.DownloadFile(arquivoFTP, arquivoLocal);
                }
            }
            catch (Exception)
            {
                // A bare throw rethrows with the original stack trace, so ProcessaAlertas logs the
                // real source of the failure.
                throw;
            }
        }
    }

    #region SMTP FIX

    /// <summary>
    /// Estende a funcionalidade da classe SmtpClient, permitindo acesso ao nome do servidor local.
    /// </summary>
    public class SmtpClientEx : System.Net.Mail.SmtpClient
    {
        #region Helpers

        /// <summary>
        /// Writes the value into SmtpClient's non-public instance field named clientDomain on this
        /// object.
        /// </summary>
        private void SetClient(String client)
        {
            //hackery
            Type smtpClient = typeof(System.Net.Mail.SmtpClient);
            System.Reflection.FieldInfo fieldInfo = smtpClient.GetField("clientDomain", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            // If the running framework has no such field, GetField returns null and the
            // null-conditional call skips the assignment without error.
            fieldInfo?.SetValue(this, client);
        }

        #endregion

        #region Constructors

        public SmtpClientEx()
            : base()
        {
        }

        /// <summary>
        /// These constructors first let the base class set itself up, then override the client
        /// domain; the parameterless one keeps the base default.
        /// </summary>
        public SmtpClientEx(String client)
            : base()
        {
            SetClient(client);
        }

        public SmtpClientEx(String host, String client)
            : base(host)
        {
            SetClient(client);
        }

        public SmtpClientEx(String host, Int32 port, String client)
            : base(host, port)
        {
            SetClient(client);
        }

        #endregion
    }

    #endregion

    /// <summary>
    /// Imports published notes for a date range on its own thread and reports start and result to
    /// an optional client socket.
    /// </summary>
    public class ThreadAdvise
    {
        private TcpClient clientSocket;
        private String remetente;
        /// <summary>
        /// The initializer is always replaced by the constructor argument; it marks the start of
        /// the publication search range.
        /// </summary>
        private DateTime dataInicial = DateTime.Now;
        /// <summary>
        /// Time this object was created, quoted in the completion message sent to the client.
        /// </summary>
        DateTime inicioImportacao = DateTime.Now;
        /// <summary>
        /// User id recorded as creator and owner of every appointment made by InserirCompromisso.
        /// </summary>
        private static int idAdmin = 1;

        /// <summary>
        /// The socket may be null; then the import still runs but no start or end notice is sent.
        /// </summary>
        public ThreadAdvise(TcpClient _clientSocket, string _remetente, DateTime _dataInicial)
        {
            clientSocket = _clientSocket;
            remetente = _remetente;
            dataInicial = _dataInicial;

            Thread tAdvise = new Thread(ImportaAdvise);
            tAdvise.Start();
        }

        private void ImportaAdvise()
        {
            Servidor.executandoAdvise = true;

            if (clientSocket != null)
            {
                RotinasMsn.unicast("41ADMIN@#MENSAGEM*" + "O processo de importação da Advise foi iniciado pelo servidor. Você será notificado ao concluir.", clientSocket);
            }

            // Sentinel text: if no error replaces it, it still starts with 'Ocorreu algum
            // problema' at the end and is swapped for the success message.
            string mensagem = "Ocorreu algum problema na sua solicitação de comunicação. ";
            Principal.SiseaS.SiseaServicos siseaServicos = new Principal.SiseaS.SiseaServicos();
            Principal.AdviseWS.integracaoPublicacao advise = new Principal.AdviseWS.integracaoPublicacao();
            siseaServicos.Timeout = -1;
            advise.Timeout = -1;

            XmlDocument xmlLogin = new XmlDocument();
            DBProcesso dbProcesso = new DBProcesso();

            int TotalNotas = 0;
            int TotalAndAdicionados = 0;
            int TotalSemProcesso = 0;
            string codImportados = "";

            try
            {
                // The login response supplies the credentials and group code for the publications
                // service, or a non-blank Erro that skips the import.
                String dadosAdvise = siseaServicos.LoginAdvise(Servidor.parametro.CodCliente, "");
                xmlLogin.LoadXml(dadosAdvise);
                String erro = xmlLogin.GetElementsByTagName("Erro").Item(0).InnerText;
                if (!erro.Trim().Equals(""))
                    mensagem = erro;
                else
                {
                    string usuario = xmlLogin.GetElementsByTagName("UsuarioAdvise").Item(0).InnerText;
                    string senha = xmlLogin.GetElementsByTagName("SenhaAdvise").Item(0).InnerText;
                    // ToUpper has no effect on the number; a non-numeric value throws and is
                    // reported through the outer catch.
                    int grupoAdvise = Convert.ToInt32(xmlLogin.GetElementsByTagName("CodGrupoAdvise").Item(0).InnerText.ToUpper());

                    // Dates are sent as year-month-day without zero padding, e.g. month 3 and day
                    // 5 become -3-5.
                    string dataDe = dataInicial.Year + "-" + dataInicial.Month + "-" + dataInicial.Day;
                    DateTime hoje = DateTime.Now;
                    String dataAte = hoje.Year + "-" + hoje.Month + "-" + hoje.Day;

                    // The search spans from dataInicial to now; each returned publication becomes
                    // at most one progress entry.
                    Principal.AdviseWS.publicacao[] publicacoes = advise.getPublicacoes(usuario, senha, dataDe, dataAte, grupoAdvise, 0);

                    foreach (Principal.AdviseWS.publicacao p in publicacoes)
                    {
                        // Tracks whether this publication was already counted as added, so a later
                        // exception in the same iteration can undo the count.
                        bool contado = false;
                        try
                        {
                            Andamento andamento = new Andamento();
                            Processo processo = new Processo();
                            andamento.NrProcesso = p.numeroProcesso;
                            processo.NrUnificado = andamento.NrProcesso;
                            // Looks up the local case by its unified number; Idaut of 0 means none
                            // was found and the entry is stored unlinked.
                            dbProcesso.complementaDados(processo, 0);
                            if (processo.Idaut == 0)
                            {
                                processo.IdProcesso = 0;
                                processo.Idaut = 0;
                                TotalSemProcesso++;
                            }

                            andamento.IdProcesso = processo.IdProcesso;
                            andamento.IdDesdProc = processo.Idaut;
                            andamento.TipoAndamento = p.nomeVinculo;
                            // Stays 0 when the publication has no vinculo name; otherwise the type
                            // is looked up by description and created with Tipo 'AC' if missing.
                            int idtpacomp = 0;
                            if (andamento.TipoAndamento != null)
                            {
                                DBTabelasC dbTabelasC = new DBTabelasC();
                                TabelasC tabelasC = dbTabelasC.buscarPorDescricao(andamento.TipoAndamento);
                                if (tabelasC.Idaut == 0)
                                {
                                    tabelasC = new TabelasC();
                                    tabelasC.Tipo = "AC";
                                    tabelasC.Descricao = andamento.TipoAndamento;
                                    idtpacomp = dbTabelasC.incluir(tabelasC);
                                }
                                else
                                {
                                    idtpacomp = tabelasC.Idaut;
                                }
                            }
                            andamento.IdTpAcomp = idtpacomp;
                            andamento.Historico = p.processoPublicacao;

                            try
                            {
                                // Only when the stored number is shorter than 25 characters does
                                // it try to pull a 25-character number from the note text.
                                if (processo.NrUnificado.Trim().Length < 25)
                                {
                                    // Takes the text after 'CNJ' up to the next ')', minus colons;
                                    // if 'CNJ' is absent, IndexOf gives -1 and the start is 2. Any
                                    // resulting bad range throws and is ignored by the empty
                                    // catch, keeping the original number.
                                    int posCNJ = andamento.Historico.ToUpper().IndexOf("CNJ") + 3;
                                    int tamCNJ = andamento.Historico.ToUpper().IndexOf(")", posCNJ) - posCNJ;
                                    String nrCNJHist = andamento.Historico.Substring(posCNJ, tamCNJ).Trim().Replace(":", "");
                                    if (nrCNJHist.Length == 25)
                                    {
                                        processo.NrUnificado = nrCNJHist;
                                    }
                                }
                            }
                            catch (Exception)
                            {
                            }

                            // Prefers the unified number, otherwise the case's own number.
                            if (!processo.NrUnificado.Equals(""))
                                andamento.NrProcesso = processo.NrUnificado;
                            else
                                andamento.NrProcesso = processo.NrProcesso;

                            andamento.Data = Conversores.DataBr(p.dataPublicacao);
                            andamento.Interno = 0;
                            andamento.Observacoes = p.despachoPublicacao;
                            andamento.Origem = 1;
                            if ((Servidor.parametro.ConsAndAutom == 1 && processo.Idaut > 0)) // Gravação de andamentos sem serviço se existir código no banco local
                                andamento.IdServico = 0;
                            else
                                andamento.IdServico = -1;

                            // Counted before the insert, so TotalNotas covers every publication
                            // that reached this point, whether or not it was stored.
                            TotalNotas++;

                            DBAndamento dbAndamento = new DBAndamento();
                            // A non-zero return counts as stored; only stored notes are added to
                            // codImportados and later marked remotely.
                            if (dbAndamento.incluir(andamento) != 0)
                            {
                                // Builds a list like cod,ano|cod,ano with no leading separator.
                                if (codImportados.Trim().Equals(""))
                                    codImportados = p.codPublicacao + "," + p.anoPublicacao;
                                else
                                    codImportados += "|" + p.codPublicacao + "," + p.anoPublicacao;

                                TotalAndAdicionados++;
                                contado = true;

                                // Se a flag for maior que zero tenta gravar a audiência no calendário.
                                if (Servidor.parametro.GeraAudiencia > 0)
                                {
                                    DateTime dataHoraCompromisso = DataHoraAudiencia(andamento.Historico);
                                    // The 1900 year filters out DataHoraAudiencia's fallback.
                                    // GeraAudiencia 2 accepts any date, 1 only today or later,
                                    // other positive values none.
                                    if (dataHoraCompromisso.Year > 1900 && (Servidor.parametro.GeraAudiencia == 2 || (Servidor.parametro.GeraAudiencia == 1 && dataHoraCompromisso.Date >= DateTime.Now.Date)))
                                        InserirCompromisso(dataHoraCompromisso, processo.NrUnificado, processo.Idaut, andamento.Historico);
                                }
                            }
                        }
                        catch (Exception)
                        {
                            // Undoes the count for an entry that was stored but then failed;
                            // exceptions before the insert just skip that publication.
                            if (contado)
                                TotalAndAdicionados--;
                        }
                    }
                    #region ENVIA E-MAIL DE NOTIFIACAO

                    // Prepara lista de destinatarios
                    List<MailAddress> destinatarios = new List<MailAddress>();

                    // Splitting on both CR and LF yields empty pieces between them; these are
                    // skipped by the blank checks below.
                    String[] dest = Servidor.parametro.DestImport.Split("\r\n".ToCharArray());
                    for (int c = 0; c < dest.Length; c++)
                    {
                        if (!(dest[c].Trim().Equals("")) && dest[c].Trim().Contains("@"))
                        {
                            MailAddress email = new MailAddress(dest[c].Trim(), "");
                            destinatarios.Add(email);
                        }
                    }

                    // One shared HTML body is built for all recipients; every publication field
                    // goes through TextoHtml so its text cannot break the markup.
                    String avisotxt = "<html><head></head><title>E-mail enviado pelo Sisea</title><body><hr size=1 width='100%' align='center' color='#1E528C'><center><img src='https://www.servidor.example/Sisea_site/SiseaImagens/Cabecalho_CentralAlertas.jpg' border='0'></center><BR>"
                        + "<center><font size='5'>Notas de Expediente</font></center><br>";

                    foreach (Principal.AdviseWS.publicacao p in publicacoes)
                    {
                        // Lists every returned publication, including ones whose insert failed.
                        avisotxt += "<hr size=1 width='100%' align='center' color='#1E528C'>"
                                + "<table width='100%' border='0' cellspacing='0' cellpadding='0'>"
                            + "<tr>"
                            + "<td align='left' bgcolor='#EDEDED'>Advogado(a)/Vinculo: " + TextoHtml(p.nomeVinculo) + " | OAB: " + TextoHtml(p.OABNumero) + " | UF: " + TextoHtml(p.OABEstado) + "<BR>"
                            + "Diário: " + TextoHtml(p.descricaoDiario) + " | Páginas: " + TextoHtml(p.paginaInicial) + " a " + TextoHtml(p.paginaFinal) + " | Data: " + TextoHtml(p.dataPublicacao) + "<BR>"
                            + "Processo: " + TextoHtml(p.numeroProcesso) + " | Cidade: " + TextoHtml(p.cidadePublicacao) + "<BR>"
                            + "Orgão: " + TextoHtml(p.orgaoDescricao) + " | Vara: " + TextoHtml(p.varaDescricao) + "<BR><BR></td></tr>"
                            + "<tr><td align='left'>" + TextoHtml(p.despachoPublicacao) + "</td></tr></td></tr>"
                            + "<tr><td align='left'>" + TextoHtml(p.processoPublicacao) + "</td></tr></table>";
                    }

                    // Caso não existam publicações envia o seguinte:
                    if (publicacoes.Length == 0)
                        avisotxt += "<hr size=1 width='100%' align='center' color='#1E528C'><table width='100%' border='0' cellspacing='0' cellpadding='0'><tr><td align='center' bgcolor='#EDEDED'>Não foram localizadas publicações na presente data.</td></tr></table>";

                    avisotxt += "<hr size=1 width='100%' align='center' color='#1E528C'></body></html>";


                    // E-mails are only queued in the database with StatusEnv 0; each valid address
                    // gets its own copy, and non-blank entries without '@' are logged instead.
                    for (int c = 0; c < dest.Length; c++)
                    {
                        if (!(dest[c].Trim().Equals("")) && dest[c].Trim().Contains("@"))
                        {
                            Email email = new Email();
                            email.IdUsuario = 0;
                            email.TpTab = "N";
                            email.IdTabela = 0;
                            email.Tipo = "S";
                            email.Titulo = "Notas de Expediente - " + DateTime.Now;
                            email.Para = dest[c];
                            email.DataHora = DateTime.Now;
                            email.Formato = "H";
                            email.Corpo = avisotxt;
                            email.StatusEnv = 0;
                            DBEmail dbemail = new DBEmail();
                            dbemail.IncluirEmail(email);
                        }
                        else if (!(dest[c].Trim().Equals("")) && !dest[c].Trim().Contains("@"))
                        {
                            ControleLog.GravaLog("E-mail inválido! (" + dest[c].Trim() + ").", 2015);
                        }
                    }
                    #endregion
                    // Remote marking runs only if at least one note was stored, and sends just the
                    // stored codes.
                    if (!codImportados.Trim().Equals(""))
                    {
                        try
                        {
                            advise.setPublicacoes(usuario, senha, codImportados);
                        }
                        catch (Exception ex)
                        {
                            // This replaces the sentinel, so the final message reports this error
                            // followed by the counts.
                            mensagem = "Ocorreu algum erro na marcação das notas como exportadas (Advise): " + ex.ToString();
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                mensagem = "Ocorreu algum erro no processo de importação Advise: " + ex.ToString();
            }

            // Any error text, from login or an exception, replaces the sentinel; the counts below
            // are appended in every case.
            if (mensagem.StartsWith("Ocorreu algum problema"))
                mensagem = "A sua solicitação de busca das notas do fornecedor Advise, realizada em " + inicioImportacao + " foi concluída.";
            // E.g. 3 processed and 2 stored gives ' Foram importados 2 andamentos com sucesso a
            // partir dos 3 processados.'
            if (TotalNotas > 0)
                if (TotalAndAdicionados == 0)
                    mensagem += " Porém NENHUM andamento foi importado a partir dos " + TotalNotas + " processados.";
                else
                    mensagem += " Foram importados " + TotalAndAdicionados + " andamentos com sucesso a partir dos " + TotalNotas + " processados.";
            else
                mensagem += " Não foram localizadas publicações no período informado.";

            if (clientSocket != null)
            {
                // The result prefix differs from the start notice, so the receiver can tell the
                // two messages apart.
                RotinasMsn.unicast("41ADMIN@#MENSIMP*" + mensagem, clientSocket);
            }

            // The flag is reached on every path, since all import work sits in the try above.
            Servidor.executandoAdvise = false;
        }

        /// <summary>
        /// Convert.ToString turns null into an empty string, so null fields render as nothing.
        /// </summary>
        private static string TextoHtml(object valor)
        {
            return WebUtility.HtmlEncode(Convert.ToString(valor));
        }

        private static string RemoverAcentos(string texto)
        {
            if (String.IsNullOrEmpty(texto))
                return String.Empty;
            else
            {
                // Decomposes accented letters and strips the combining marks, so 'AUDIÊNCIA'
                // becomes 'AUDIENCIA'; null or empty gives an empty string.
                return System.Text.RegularExpressions.Regex.Replace(texto.Normalize(System.Text.NormalizationForm.FormD), @"\p{Mn}", "");
            }
        }

        /// <summary>
        /// Finds the first plausible date and time after the word AUDIENCIA in the text; any
        /// failure, including no word or no valid date, returns 1900-01-01.
        /// </summary>
        private static DateTime DataHoraAudiencia(string andamento)
        {
            try
            {
                int ano = 0;
                int mes = 0;
                int dia = 0;
                int hora = 0;
                int minuto = 0;

                // The position is found in the accent-free, trimmed, upper-case copy but is then
                // used on the original text.
                int posicao = RemoverAcentos(andamento).Trim().ToUpper().IndexOf("AUDIENCIA");

                // Without the word or a slash after it, all parts stay 0 and the DateTime
                // constructor below throws, giving the fallback.
                if ((posicao > -1) && (andamento.IndexOf("/", posicao) >= 0))
                {
                    while (true)
                    {
                        // Each slash is tried in turn: digits before it must be a day 1–31, digits
                        // after it a month 1–12, else the search moves to the next slash.
                        posicao = andamento.IndexOf("/", posicao + 1);
                        if (posicao == -1)
                            break;

                        dia = BuscaNumero(-1, posicao, andamento);
                        if (dia < 1 || dia > 31)
                            continue;

                        mes = BuscaNumero(1, posicao, andamento);
                        if (mes < 1 || mes > 12)
                            continue;

                        // The year is read after the following slash, e.g. '15/3/25' gives day 15,
                        // month 3 and year 25.
                        posicao = andamento.IndexOf("/", posicao + 1);
                        if (posicao == -1)
                            break;

                        ano = BuscaNumero(1, posicao, andamento);
                        // Two-digit years are taken as 20xx, so 25 becomes 2025 and 99 becomes
                        // 2099.
                        if (ano > -1 && ano < 100)
                            ano += 2000;
                        // Years above 2050 reject this candidate and the search resumes from the
                        // year's slash; a missing year (-1) stops the search and makes the
                        // constructor throw.
                        if (ano > 2050)
                            continue;
                        else
                            break;
                    }

                    while (true)
                    {
                        // The time search starts after the date, taking the first colon with an
                        // hour 0–23 before it and a minute 0–59 after it, e.g. '14:30' gives 14
                        // and 30.
                        posicao = andamento.IndexOf(":", posicao + 1);
                        if (posicao == -1)
                        {
                            // Nenhum horário aceito: meia-noite (compromisso de dia todo).
                            hora = 0;
                            minuto = 0;
                            break;
                        }

                        hora = BuscaNumero(-1, posicao, andamento);
                        if (hora < 0 || hora > 23)
                            continue;

                        minuto = BuscaNumero(1, posicao, andamento);
                        if (minuto < 0 || minuto > 59)
                            continue;
                        else
                            break;
                    }
                }

                // Invalid combinations such as day 31 in a 30-day month also throw here and return
                // the fallback.
                return new DateTime(ano, mes, dia, hora, minuto, 0);
            }
            catch (Exception)
            {
                return new DateTime(1900, 1, 1);
            }
        }

        // Método para gravar o compromisso de audiência.
        private static void InserirCompromisso(DateTime dataHoraCompromisso, string nrProcesso, int idDesdProc, string historico)
        {
            try
            {
                // Builds an appointment owned by idAdmin and linked to the case found through
                // idDesdProc; any failure is logged with code 53 and not passed on, so the import
                // continues.
                Calendario compromisso = new Calendario();
                compromisso.Modo = "0";
                compromisso.DataHora = dataHoraCompromisso;
                compromisso.CreatedOn = DateTime.Now;
                compromisso.CreatedBy = idAdmin;
                compromisso.IdUsuario = idAdmin;
                compromisso.Assunto = "Possível audência processo: " + nrProcesso;
                compromisso.Notas = historico;
                compromisso.IdDesdProc = idDesdProc;

                DBProcesso dbProcesso = new DBProcesso();
                // The case id comes from the id passed in, and the person id in turn from that
                // case id, so the lookups must run in this order.
                compromisso.IdProcesso = dbProcesso.BuscaIdCaso(idDesdProc);

                DBPessoa dbPessoa = new DBPessoa();
                compromisso.IdPessoa = dbPessoa.BuscaIdPessoa(compromisso.IdProcesso);

                compromisso.StartDate = dataHoraCompromisso.Date;
                compromisso.EndDate = dataHoraCompromisso.Date;

                // Se o horário for 0:00 o compromisso é configurado como dia todo.
                string horario = dataHoraCompromisso.ToShortTimeString();
                // ToShortTimeString follows the current culture; the all-day branch is taken only
                // when midnight is rendered as '00:00'.
                if (horario.Equals("00:00"))
                {
                    compromisso.AllDay = "1";
                    // All-day entries get a fixed 09:00–18:00 window; timed ones start and end at
                    // the same minute.
                    compromisso.StartTime = "09:00";
                    compromisso.EndTime = "18:00";
                }
                else
                {
                    compromisso.AllDay = "0";
                    compromisso.StartTime = horario;
                    compromisso.EndTime = horario;
                }

                compromisso.TipoEvento = "A";

                compromisso.Atribuido = 1;
                compromisso.DireitosUsu = 2;
                compromisso.Concluido = 0;

                DBCalendario dbCalendario = new DBCalendario();
                dbCalendario.IncluirCompromisso(compromisso);
            }
            catch (Exception ex)
            {
                ControleLog.GravaErro("ERRO: Falha ao gravar compromisso de audiência. Detalhes: " + ex.ToString(), 53);
            }
        }

        /// <summary>
        /// sentido: 1 (para frente) ou -1 (para trás)
        /// </summary>
        private static int BuscaNumero(int sentido, int posInicial, string str)
        {
            // Walks from the character next to posInicial in the given direction, collecting
            // digits until the first non-digit or the string edge.
            string numeroStr = "";
            if (sentido == 1)//para frente
            {
                for (int i = (posInicial + 1); i < str.Length; i++)
                {
                    try
                    {
                        // The conversion only tests whether the single character is a digit; a
                        // non-digit throws and ends the scan.
                        Convert.ToInt16(str.Substring(i, 1));
                        numeroStr += str.Substring(i, 1);
                    }
                    catch (Exception)
                    {
                        break;
                    }
                }
            }
            else//para trás
            {
                for (int i = (posInicial - 1); i >= 0; i--)
                {
                    try
                    {
                        Convert.ToInt16(str.Substring(i, 1));
                        // Going backwards, each digit is prepended, so '15/' read from the slash
                        // gives '15', not '51'.
                        numeroStr = str.Substring(i, 1) + numeroStr;
                    }
                    catch (Exception)
                    {
                        break;
                    }
                }
            }

            try
            {
                // No digits gives an empty string, and more digits than Int16 holds overflow; both
                // throw and return -1, which callers treat as out of range.
                return Convert.ToInt16(numeroStr);
            }
            catch (Exception)
            {
                return -1;
            }
        }
    }
}
