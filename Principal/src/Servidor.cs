/*
 * Runs a background service that reads its settings from an INI file beside the executable, loads
 * parameters from the database, checks the license through a web service and then keeps two loops
 * running. The constructor starts Principal on its own thread. Principal fills the static
 * configuration fields before it creates the timer and the socket listener, so ProcessaThreadTimer
 * and the worker threads it launches read those shared statics. On each tick the timer starts a
 * worker only while that worker's executando flag is false. The listener registers messenger
 * clients in clientsList, which it shares with ThreadConexao and RotinasMsn. The license status in
 * licenciamento decides whether e-mail, PABX, print monitoring and financial-index work may start.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Globalization;
using Principal.Alnevo;
using System.Threading;
using System.Data;

using System.IO;
using System.Xml;
using System.Management;

using CamadaDados;
using CamadaMetadados;
using Principal.AlnevoImp;


namespace Principal
{
    public class Servidor
    {        
        public static CultureInfo culturaInfo = new CultureInfo("pt-BR");

        /// <summary>
        /// Principal gives this log the "FenviZa" source and an empty log name before anything else
        /// runs.
        /// </summary>
        public static System.Diagnostics.EventLog eventoDeLog = new System.Diagnostics.EventLog();
        
        /// <summary>
        /// Maps the user name a client sent at login to its Conexao. Keys are stored exactly as
        /// received, but the duplicate check at login compares them trimmed and in upper case.
        /// </summary>
        public static Hashtable clientsList = new Hashtable();
        /// <summary>
        /// The timer checks each of these flags before it creates the matching worker, so a worker
        /// is not started again while its flag is true. All start false, so the first tick may
        /// launch any enabled worker.
        /// </summary>
        public static bool executandoPABX = false;
        public static bool executandoAlertas = false;
        public static bool executandoEmail = false;
        public static bool executandoBackup = false;
        public static bool executandoBusca = false;
        public static bool executandoBuscaAndamentos = false;
        public static bool executandoReprocImp = false;
        public static bool executandoImpressaoModo = false;
        public static bool executandoAdvise = false;
        public static bool executandoWebJur = false;
        public static bool executandoSolucionare = false;
        public static bool executandoSolucionareAndamento = false;
        public static bool executandoDestaque = false;
        public static bool executandoBuscaIndFinanceiro = false;
        public static bool executandoIntegracaoCloud = false;
        /// <summary>
        /// Holds the request id returned by BuscaSmartPendencia as text. The timer parses it with
        /// Convert.ToInt32, and any value above zero starts ThreadAndamentos on any tick, whatever
        /// the hour.
        /// </summary>
        public static string idReqAndamentoStr = "0";

        public static string usuarioSolAndamentos;
        public static string usuarioSolReprocImp;
       
        /// <summary>
        /// Settings read from the [DIV] section of FenviZa.ini. Flags use "S" to enable a feature,
        /// and for Impressao and ImpressaoAdm a value of "T" is turned into "S".
        /// </summary>
        public static string ipWebService;
        public static string fenviZaTxt;
        public static string nomeDataBaseTxt;
        public static string impressaoTxt;
        public static string impressaoAdmTxt;
        public static string gerenciaBackupTxt;
        public static string geraBackupDocsTxt;
        public static string caminhoBackupTxt;
        public static string enviaEmailsTxt;
        public static string EmailsSMTPUserTxt;
        public static string rotinasImportTxt;
        public static string alertaCompr;
        public static string impressaoServidorImpNr;
        public static string impressaoModoMonImp;
        public static string impressaoArquivoLog;

        /// <summary>
        /// Hour from 0 to 23 taken from the first two characters of parametro.HoraImport, so
        /// "08:30" gives 8. The timer compares it with DateTime.Now.Hour.
        /// </summary>
        public static int horaBuscaAndamentos = 0;
        public static int quantProcessosExito = 0;
        public static int quantProcessos = 0;
        public static int quantAlertas = 0;
        public static int quantAndImp = 0;
        public static int quantAndAlertas = 0;

        public static DateTime horaIniBuscaAndamentos = new DateTime(1900, 1, 1);
        /// <summary>
        /// Hours at which the Advise, WebJur and Destaque imports run. Principal moves each of them
        /// to the next hour when the service starts at or after 12h, so a start at 15:20 gives 16
        /// and a start at 23:10 gives 0.
        /// </summary>
        public static int horaConsultaAdvise = 12;
        public static int horaConsultaWebJur = 12;
        public static int horaConsultaDestaque = 12;
        /// <summary>
        /// "-1" skips reading the Bilhetes keys. "0" runs ThreadPABX without a file, and "1" runs
        /// it only when the Bilhetes1 file exists.
        /// </summary>
        public static string modeloBilhetesTxt = "-1";
        public static string bilhetesTxt1 = "";
        public static string bilhetesTxt2 = "";
        public static DBParametro dbParametro = new DBParametro();
        /// <summary>
        /// Stays null until dbParametro.LerParametros succeeds. The timer reloads it once per
        /// hourly rollover.
        /// </summary>
        public static Parametro parametro;
        public static List<Impressao> impressoes = new List<Impressao>();

        public static DateTime dataHoraUltBusca = new DateTime(1900, 1, 1);
        /// <summary>
        /// Time of the previous timer tick. The default 00:00 means the first tick sees no
        /// rollover. EnvioImediato replaces it with 23:59 so the first tick fires the hourly and
        /// daily tasks at once.
        /// </summary>
        private static DateTime dataHoraAnterior = new DateTime(1900, 1, 1);
        /// <summary>
        /// -1 until the first successful license check, then the StatusCliente value from the web
        /// service. Only 0 lets the e-mail, PABX, print-monitor and index workers start.
        /// </summary>
        private static int licenciamento = -1;

        public static int contBackup;
        public static DateTime DataHoraAlertaBackup = new DateTime(1900, 1, 1);

        /// <summary>
        /// Runs Principal on a separate thread so the constructor returns at once, since Principal
        /// ends in loops that never exit. A failure to start the thread is logged with code 0.
        /// </summary>
        public Servidor() 
        {
            try
            {
                Thread th = new Thread(Principal);
                th.Start();
            }
            catch (System.Exception erro)
            {
                ControleLog.GravaErro("Erro Geral ao iniciar a Thread Principal" +
                   ". Detalhes: " + erro.ToString(), 0);
            }
        }

        /// <summary>
        /// Startup sequence: register the event source, locate and read FenviZa.ini, load
        /// parameters with retries, check the license, start the timer and optional print monitor,
        /// then run in the mode given by the FenviZa key. In mode "S" it serves socket logins
        /// forever, in mode "C" it idles forever, and any other value ends the thread.
        /// </summary>
        public void Principal()
        {
            // Fallback values used when FenviZa.ini cannot be read. A missing Porta key instead
            // yields 1010 through the Read default, and 1020 stays only if reading throws before
            // that key.
            string ipTxt = "";
            int porta = 1020;
            double intervaloTimer = 60000;
            string envioImediatoTxt = "N";
            
            if (!System.Diagnostics.EventLog.SourceExists("FenviZa"))
            {
                System.Diagnostics.EventLog.CreateEventSource("FenviZa", "");
            }

            eventoDeLog.Source = "FenviZa";
            eventoDeLog.Log = "";

            string localArquivoIni = "";

            //Obtem caminho do executável do FenviZa.exe e atribui a iniFile
            try
            {
                // The command line starts with the executable path, which may be quoted. The
                // backward scan keeps everything before the last backslash and appends
                // FenviZa.ini. For example, "\"C:\\App\\FenviZa.exe\"" has its last backslash at
                // index 7, so Substring(1, 6) gives C:\App and the result is C:\App\FenviZa.ini.
                localArquivoIni = System.Environment.CommandLine;

                // A command line shorter than three characters cannot hold a usable path, so the
                // thread is aborted after the error is logged.
                if (localArquivoIni.Length < 3)
                {
                    ControleLog.GravaErro("O Servidor não pode iniciar pois o path encontrado é inválido: " +
                       localArquivoIni, 1);
                    Thread.CurrentThread.Abort();
                }

                for (int i = localArquivoIni.Length - 1; i >= 0; i--)
                {
                    if (localArquivoIni.Substring(i, 1).Equals("\\"))
                    {
                        // Só a aspa inicial de um caminho entre aspas é descartada
                        int inicio = localArquivoIni.StartsWith("\"") ? 1 : 0;
                        localArquivoIni = localArquivoIni.Substring(inicio, i - inicio) + "\\FenviZa.ini";                        
                        break;
                    }
                }

                ControleLog.GravaLog("Path encontrado: " + localArquivoIni, 2000);               
            }
            catch (System.Exception erro)
            {
                ControleLog.GravaErro("Erro ao definir o arquivo FenviZa.ini. Detalhes: " +
                   erro.ToString(), 51);
            }
                      

            //Ler o arquivo FenviZa.ini
            try
            {
                // Each Read takes a section, a key and the default returned when the key is
                // absent. An exception on any key skips every key after it; the catch logs code 3
                // and startup goes on with whatever was already read.
                CamadaMetadados.INIFile iniFile= new CamadaMetadados.INIFile(localArquivoIni);

                ConnectionManager.strConnStr = iniFile.Read("DIV", "ConexaoStr", @"Data Source=LOCALHOST\MSSQLSISEA;Initial Catalog=Alnevo;User ID=sa;Password=SUA_SENHA");
                nomeDataBaseTxt = iniFile.Read("DIV", "NomeDataBase", "ALNEVO");
                impressaoTxt = iniFile.Read("DIV", "Impressao", "N");
                
                if (impressaoTxt.Equals("T"))
                    impressaoTxt = "S";
                
                impressaoAdmTxt = iniFile.Read("DIV", "ImpressaoAdm", "N");
                
                if (impressaoAdmTxt.Equals("T"))
                    impressaoAdmTxt = "S";
                
                impressaoModoMonImp = iniFile.Read("DIV", "ModoMonImp", "0");
                impressaoServidorImpNr = iniFile.Read("DIV", "ServidorImpNr", "0");                    
                impressaoArquivoLog = iniFile.Read("DIV", "ArquivoLogImp", "");                    

                modeloBilhetesTxt = iniFile.Read("DIV", "ModeloBilhetes", "-1");

                // Convert.ToInt32 throws on a non-numeric value, which ends the INI reading at
                // this point.
                if (Convert.ToInt32(modeloBilhetesTxt) > -1)
                {
                    bilhetesTxt1 = iniFile.Read("DIV", "Bilhetes1", "");
                    bilhetesTxt2 = iniFile.Read("DIV", "Bilhetes2", "");
                }
                        
                ipWebService = iniFile.Read("DIV", "IPWebService", "");
                fenviZaTxt = iniFile.Read("DIV", "FenviZa", "S");
                gerenciaBackupTxt = iniFile.Read("DIV", "GerenciaBackup", "S");
                geraBackupDocsTxt = iniFile.Read("DIV", "GeraBackupDocs", "S");
                caminhoBackupTxt = iniFile.Read("DIV", "CaminhoBackup", "Teste");
                enviaEmailsTxt = iniFile.Read("DIV", "EnviaEmails", "S");
                EmailsSMTPUserTxt = iniFile.Read("DIV", "EmailsSMTPUser", "N");
                rotinasImportTxt = iniFile.Read("DIV", "RotinasImport", "S");
                alertaCompr = iniFile.Read("DIV", "AlertaCompr", "0");                

                try
                {
                    // Address the listener binds to. An empty value makes the socket server listen
                    // on all interfaces.
                    ipTxt = iniFile.Read("DIV", "Servidor", "127.0.0.1");
                }
                catch (System.Exception)
                {
                    ipTxt = "127.0.0.1";
                }

                porta = Conversores.Inteiro(iniFile.Read("DIV", "Porta", "1010"));
                intervaloTimer = Conversores.Double(iniFile.Read("DIV", "Intervalo", "60000"));
                envioImediatoTxt = iniFile.Read("DIV", "EnvioImediato", "N");
                // Both "S" and "T" enable immediate sending. With the previous tick set to 23:59,
                // the first tick sees the minute and the hour go down unless it happens at :59 or
                // during hour 23.
                if (envioImediatoTxt.Equals("S") || envioImediatoTxt.Equals("T"))
                {
                    dataHoraAnterior = new DateTime(1900, 1, 1, 23, 59, 0);
                }
                               

                ControleLog.GravaLog("Arquivo FenviZa.ini processado com sucesso.",
                   2005);
            }
            catch (System.Exception erro)
            {
                ControleLog.GravaErro("Falha carregando FenviZa.ini: " + erro.ToString(), 3);
            }
                                  
            // Makes up to six attempts, sleeping five minutes after each exception, so a database
            // that stays down delays startup by about thirty minutes before giving up.
            int qtdTentativas = 0;

            while(parametro == null && qtdTentativas < 6)
            {
                try
                {
                    parametro = dbParametro.LerParametros();
                }
                catch (System.Exception erro)
                {
                    ControleLog.GravaErro("Erro ao ler parâmetros. Detalhes: " +
                       erro.ToString(), 49);
                    ControleLog.GravaAviso("FenviZa não operacional. O parâmetro está nulo devido à algum erro na leitura do banco de dados, será feito uma nova tentativa de leitura. Verificar evento de erro 0049.",
                       2013);
                    Thread.Sleep(5 * 60 * 1000); // Dorme 5 minutos                
                    qtdTentativas = qtdTentativas + 1;
                }
            }

            // Without parameters the thread ends here, so neither the timer nor the socket server
            // is started.
            if(parametro == null)
                ControleLog.GravaAviso("FenviZa finalizado. O parâmetro está nulo devido à algum erro na leitura. Verificar evento de erro 0049.",
                   2013);
            else
            {
                if (!parametro.HoraImport.Trim().Equals(""))
                    horaBuscaAndamentos = Convert.ToInt16(parametro.HoraImport.Substring(0, 2));

                // The license is checked only for a positive client code, after a 30-second pause.
                // Otherwise licenciamento stays -1 and the licensed features never start.
                if (parametro.CodCliente > 0)
                {
                    Thread.Sleep(30 * 1000); // Dorme 30s
                    verificaLicenciamento();
                }

                if (DateTime.Now.Hour >= horaConsultaAdvise && DateTime.Now.Hour < 24)
                    horaConsultaAdvise = (DateTime.Now.Hour + 1) % 24;

                if (DateTime.Now.Hour >= horaConsultaWebJur && DateTime.Now.Hour < 24)
                    horaConsultaWebJur = (DateTime.Now.Hour + 1) % 24;

                if (DateTime.Now.Hour >= horaConsultaDestaque && DateTime.Now.Hour < 24)
                    horaConsultaDestaque = (DateTime.Now.Hour + 1) % 24;

                //Cria timer para controlar horário de envio das mensagens
                System.Timers.Timer timer = new System.Timers.Timer(intervaloTimer);
                timer.Elapsed += new System.Timers.ElapsedEventHandler(ProcessaThreadTimer);
                timer.Enabled = true;
                timer.Start();

                // Print mode "0" uses the WMI watcher in MonitoraImpressao on its own thread. Mode
                // "1" is instead handled by ThreadImpressaoModo from the timer.
                if (licenciamento.Equals(0))
                {
                    if (impressaoTxt.Equals("S") && impressaoModoMonImp.Equals("0"))
                    {
                        Thread thImp = new Thread(MonitoraImpressao);
                        thImp.Start();
                    }
                }

                // "S" runs the messenger socket server. "C" only keeps this thread alive while the
                // timer works. Any other value logs code 46 and lets the thread end.
                if (fenviZaTxt.Equals("S"))
                {
                    TcpClient clientSocket = null;
                    TcpListener serverSocket;

                    if (!ipTxt.Equals(""))
                    {
                        serverSocket = new TcpListener(IPAddress.Parse(ipTxt), porta);
                    }
                    else
                    {
                        serverSocket = new TcpListener(IPAddress.Any, porta);
                    }

                    // The outer loop restarts the listener after a fatal socket error, following a
                    // five-minute pause.
                    while (true)
                    {
                        try
                        {
                            serverSocket.Start();
                            ControleLog.GravaLog("Servidor Socket FenviZa iniciado...",
                               2001);
                            while (true)
                            {
                                try
                                {
                                    // Clients are accepted one at a time. Only a single Read of up
                                    // to 8192 bytes is taken, so the whole login message must
                                    // arrive in that read.
                                    clientSocket = serverSocket.AcceptTcpClient();
                                    NetworkStream stream = clientSocket.GetStream();
                                    if (stream.CanRead)
                                    {
                                        byte[] bbf = new byte[8192];
                                        stream.Read(bbf, 0, bbf.Length);

                                        // limpaArray's result is used as the message length, and a
                                        // zero count means nothing usable was received, so the
                                        // client is dropped.
                                        int cnt = RotinasMsn.limpaArray(bbf);

                                        if (cnt == 0)
                                        {
                                            clientSocket.Close();
                                            continue;
                                        }

                                        string msg = System.Text.Encoding.Default.GetString(bbf, 0, cnt);

                                        // Login messages start with "1", the second character is a
                                        // numeric status and the rest is the user name, so
                                        // "10USUARIO" gives status 0 and user "USUARIO". A
                                        // non-digit status makes Convert.ToInt16 throw, and the
                                        // inner catch then closes the socket.
                                        if (msg.Substring(0, 1).Equals("1"))
                                        {
                                            string status = msg.Substring(1, 1);
                                            string nomeUsuario = msg.Substring(2);

                                            CamadaMetadados.Conexao conexao = new CamadaMetadados.Conexao();
                                            conexao.clientSocket = clientSocket;
                                            conexao.status = Convert.ToInt16(status);

                                            // Confirms the connection to the client with reply
                                            // code "10" before the duplicate check runs.
                                            RotinasMsn.unicast("10" + "Conexão estabilizada com o AlnevoServ", clientSocket);

                                            // Verifica se o cliente desta comunicação já estava logado
                                            try
                                            {
                                                // A second login under the same name, compared
                                                // case-insensitively, removes the old entry and
                                                // sends the new client code "40" with the old
                                                // client's address. The break is required because
                                                // removing from a Hashtable during foreach makes the
                                                // next step of the enumeration throw.
                                                foreach (DictionaryEntry cliente in clientsList)
                                                {
                                                    if (cliente.Key.ToString().Trim().ToUpper().Equals(nomeUsuario.Trim().ToUpper()))
                                                    {
                                                        string ipLogado = ((CamadaMetadados.Conexao)cliente.Value).clientSocket.Client.RemoteEndPoint.ToString();
                                                        // Cuts the port from the "host:port" endpoint text
                                                        // at the last colon.
                                                        ipLogado = ipLogado.Substring(0, ipLogado.LastIndexOf(":"));

                                                        RotinasMsn.unicast("40" + "ADMIN@#DUPLACONEXAO*" + ipLogado, clientSocket);
                                                        ControleLog.GravaAviso("Usuário do Messenger em duplicidade: " + nomeUsuario,
                                                           1001);
                                                        clientsList.Remove(cliente.Key);
                                                        ControleLog.GravaAviso("Usuário do Messenger em duplicidade REMOVIDO: " + nomeUsuario,
                                                           1001);
                                                        break;
                                                    }
                                                }
                                                clientsList.Add(nomeUsuario, conexao);
                                            }
                                            catch (System.Exception erro)
                                            {
                                                // Sends the error to the client with reply code "11"
                                                // and drops it without registering the connection.
                                                RotinasMsn.unicast("11" + erro.ToString(), clientSocket);
                                                ControleLog.GravaErro("Erro no servidor socket (2). Detalhes: " +
                                                   erro.ToString(), 5);
                                                clientSocket.Close();
                                                continue;
                                            }

                                            // The FENVIZA connection, matched in any case, does
                                            // not trigger the broadcast of the user list.
                                            if (!nomeUsuario.ToUpper().Equals("FENVIZA"))
                                                RotinasMsn.enviaListaUsuarios();

                                            // ThreadConexao takes over the socket. Clearing the
                                            // local variable keeps the catch below from closing a
                                            // connection that now belongs to that thread.
                                            new ThreadConexao(clientSocket, nomeUsuario, clientsList);
                                            clientSocket = null; // a conexão agora é da ThreadConexao

                                        }
                                        else
                                            clientSocket.Close();
                                    }
                                }
                                catch (System.Exception erro)
                                {
                                    ControleLog.GravaErro("Erro no servidor socket (1): "
                                                                 + erro.ToString(), 6);
                                    // Closes only the client still owned by this loop, meaning one
                                    // that failed before being handed to ThreadConexao.
                                    if (clientSocket != null)
                                        clientSocket.Close();
                                }
                            }
                        }
                        catch (System.Exception erro)
                        {
                            ControleLog.GravaErro("Erro no servidor socket (3): "
                                                         + erro.ToString(), 7);
                            // After a listener failure every registered client is forgotten and
                            // the listener is stopped before the retry wait.
                            clientsList.Clear();
                            serverSocket.Stop();
                            ControleLog.GravaLog("Servidor Alnevo Finalizado por erro.",
                               8);
                            Thread.Sleep(5 * 60 * 1000); // Dorme 5 minutos antes de tentar iniciar de novo
                        }
                    }
                }
                else if (fenviZaTxt.Equals("C"))
                {
                    // Client mode keeps Principal alive without serving sockets. The timer started
                    // above does the work.
                    while (true)
                    {
                        Thread.Sleep(1000); // Dorme 1 segundo
                    }
                }
                else
                    ControleLog.GravaLog("FenviZa Finalizado. Não foi possível determinar se o modo de operação do FenviZa será SERVIDOR OU CLIENTE.",
                       46);
            }
        }

        #region Processa Threads

        /// <summary>
        /// Called on every timer tick to decide which workers to start. With the default 60000 ms
        /// interval, ticks run a minute apart, so the "minute" test is true about once an hour and
        /// the "hour" test once a day. An exception skips the remaining steps of that tick only,
        /// and the timer still calls this method again on the next tick.
        /// </summary>
        private static void ProcessaThreadTimer(object sender,
           System.Timers.ElapsedEventArgs e)
        {
            try
            {
                // These compare against the previous tick rather than testing for any change. The
                // minute goes down only at an hour rollover, so 10:59 to 11:00 gives 0 < 59. The
                // hour goes down only at midnight, so 23:59 to 00:00 gives 0 < 23.
                bool alterouMinuto = (DateTime.Now.Minute < dataHoraAnterior.Minute);
                bool alterouHora = (DateTime.Now.Hour < dataHoraAnterior.Hour);
                dataHoraAnterior = DateTime.Now;

                // Parameters are reloaded before the license check because verificaLicenciamento
                // writes UltBackupWS into the current parametro object. In the reverse order, the
                // reload would replace that value.
                if (alterouMinuto)
                    parametro = dbParametro.LerParametros();               

                // Realiza o licenciamento
                if (alterouMinuto && parametro.CodCliente > 0)
                {
                    verificaLicenciamento();                    
                }

                //Inicia thread que processa os alertas ALNEVO CLOUD
                if(!parametro.URLCloud.Equals("") && !executandoIntegracaoCloud)
                {
                    new ThreadCloud();
                }

                // Inicia thread que processa os e-mails para envio
                if (enviaEmailsTxt.Equals("S") && licenciamento.Equals(0) && !executandoEmail)
                {
                    new ThreadEmail(alterouHora);
                }

                // Inicia thread busca os alertas do cliente Alnevo
                //RODA DIARIAMENTE TODAS AS ROTINAS QUE SAO EXECUTADAS DIARIAMENTE
                if (alterouHora && parametro.CodCliente.Equals(1) && !executandoAlertas)
                {
                    new ThreadRotinasDiaria();
                }

                // Inicia thread que monitora impressões de terceiros
                if (!executandoImpressaoModo && impressaoTxt.Equals("S") && impressaoModoMonImp.Equals("1"))
                {
                    new ThreadImpressaoModo(impressaoModoMonImp, DateTime.Now);

                    if (alterouHora)
                        ControleLog.GravaLog("Monitoramento de impressões de terceiros iniciado.", 2007);
                }

                //Inicia thread que processa o bilhete de PABX
                if (licenciamento.Equals(0) && !executandoPABX)
                {
                    try
                    {
                        //processando sem bilhete
                        if (modeloBilhetesTxt.Equals("0"))
                        {
                            new ThreadPABX(0);
                        }
                        else if (File.Exists(bilhetesTxt1))
                        {
                            if (modeloBilhetesTxt.Equals("1"))
                            {
                                new ThreadPABX(1);
                            }
                        }
                    }
                    catch (System.Exception erro)
                    {
                        ControleLog.GravaErro("Erro ao ler o arquivo de bilhete 1. Detalhes: " +
                           erro.ToString(),
                           47);
                    }

                    //bilhete 2
                    if (!bilhetesTxt2.Equals("") && !executandoPABX)
                    {
                        try
                        {
                            if (File.Exists(bilhetesTxt2))
                            {
                                new ThreadPABX(2);
                            }
                        }
                        catch (System.Exception erro)
                        {
                            ControleLog.GravaErro("Erro ao ler o arquivo de bilhete 2. Detalhes: " +
                               erro.ToString(), 47);
                        }
                    }
                }

                //Inicia thread que processa os backups do banco de dados
                if (gerenciaBackupTxt.Equals("S") && !executandoBackup && parametro.DiasBackup > 0 &&
                   parametro.UltBackup.Date < DateTime.Now.Date)
                {
                    ControleLog.GravaLog("Disparado Comando para Backup.",
                       1001);
                    new ThreadBackup(parametro.DiasBackup, parametro.ContBackup);
                }
                else if (parametro.UltBackupWS.Date < parametro.UltBackup.Date & alterouMinuto)
                {
                    try
                    {
                        AlnevoWS conn = new AlnevoWS();
                        conn.Timeout = 120000; // *********   2 minutos    ************
                        conn.AlertaBackup(parametro.CodCliente.ToString(), "",
                           DateTime.Now.ToString(), "Information");
                        ControleLog.GravaLog("Atualização da data de backup no AlnevoWS.",
                           2014);
                    }                   
                    catch { }
                }
                // At midnight on weekdays, an hour still at 0 is reloaded from HoraImport, so a
                // value changed in the database takes effect for the next day.
                if (alterouHora && horaBuscaAndamentos.Equals(0) &&
                   !parametro.HoraImport.Trim().Equals("") &&
                   (!DateTime.Now.DayOfWeek.ToString().ToUpper().Equals("SATURDAY") &&
                   !DateTime.Now.DayOfWeek.ToString().ToUpper().Equals("SUNDAY")))
                {
                    horaBuscaAndamentos = Convert.ToInt16(parametro.HoraImport.Substring(0, 2));
                }

                //Inicia thread que importa processos da Advise
                if (rotinasImportTxt.Equals("S") & !executandoAdvise & alterouMinuto &
                    (DateTime.Now.Hour == horaConsultaAdvise))
                {
                    ControleLog.GravaLog("Disparado Busca Advise.", 1002);
                    new ThreadAdvise(null, "SYS", DateTime.Now);
                }

                //Inicia thread que importa processos da WebJur
                if (rotinasImportTxt.Equals("S") & !executandoWebJur & alterouMinuto &
                   (DateTime.Now.Hour == horaConsultaWebJur))
                {
                    ControleLog.GravaLog("Disparado Busca WebJur.", 10002);
                    new ThreadWebJur(null, "SYS", DateTime.Now);
                }

                //Inicia thread que importa processos da Solucionare
                if (rotinasImportTxt.Equals("S") & !executandoSolucionare & alterouMinuto)
                {
                    ControleLog.GravaLog("Disparado Busca Solucionare.", 10003);
                    new ThreadSolucionare(null, "SYS", DateTime.Now);
                }

                //Inicia thread que busca Andamentos a partir de documentos da Solucionare
                if (rotinasImportTxt.Equals("S") & !executandoSolucionareAndamento & alterouMinuto)
                {
                    ControleLog.GravaLog("Disparado Busca Solucionare de Andamentos.", 100003);
                    new ThreadSolucionareAndamento(null, "SYS");
                }

                //Inicia thread que importa processos da DESTAQUE
                if (rotinasImportTxt.Equals("S") & !executandoDestaque & alterouMinuto &
                   (DateTime.Now.Hour == horaConsultaDestaque))
                {
                    ControleLog.GravaLog("Disparado Busca Destaque.", 10002);
                    new ThreadDestaque(null, "SYS", DateTime.Now);
                }

                // Consulta se existe pendencia de andamento via web service
                if (!executandoBusca & alterouMinuto)
                {
                    global::Principal.AlnevoImp.AlnevoImp conn = new global::Principal.AlnevoImp.AlnevoImp();
                    conn.Timeout = 120000; // *********   2 minutos    ************
                    idReqAndamentoStr = conn.BuscaSmartPendencia(parametro.CodCliente).ToString();
                }

                // Inicia busca de processos
                if (!executandoBusca && (Convert.ToInt32(idReqAndamentoStr) > 0 ||
                    (rotinasImportTxt.Equals("S") & !parametro.HoraImport.Trim().Equals("")) & alterouMinuto &
                    DateTime.Now.Hour == horaBuscaAndamentos))
                {
                    ControleLog.GravaLog("Disparado Busca AlnevoWS: Iniciado conforme programado.",
                       1003);                    
                    new ThreadAndamentos(null, "S", "SYS", new DateTime(1900, 1, 1));
                }

                // Inicia busca de andamentos no banco de dados local
                if (!executandoBuscaAndamentos && (rotinasImportTxt.Equals("S") & !parametro.HoraImport.Trim().Equals("")) & alterouMinuto &
                     DateTime.Now.Hour == horaBuscaAndamentos)
                    if (!executandoBuscaAndamentos && (rotinasImportTxt.Equals("S") & !parametro.HoraImport.Trim().Equals("")))
                {
                    ControleLog.GravaLog("Disparado Busca Andamentos Local: Iniciado conforme programado.",
                       1003);
                    new ThreadBuscaAndamentos(null, "S", "SYS", new DateTime(1900, 1, 1));                  
                }

                // Inicia thread que busca os índices financeiros
                if (rotinasImportTxt.Equals("S") && licenciamento.Equals(0) && !executandoBuscaIndFinanceiro &&
                   parametro.ImportaIdFin == 1 && alterouHora && DateTime.Now.Hour >= 10)
                {
                    ControleLog.GravaLog("Disparado Busca Índices.", 1006);
                    new ThreadIndFinanceiro();
                }
            }
            catch (System.Exception erro)
            {
                ControleLog.GravaErro("Ocorreu um erro na thread ProcessaThreadTimer. Detalhes: " +
                   erro.ToString(), 48);
                ControleLog.GravaAviso("A thread ProcessaThreadTimer foi finalizada.", 2009);
            }
        }

        #endregion

        #region Monitora a classe Win32_PrintJob

        /// <summary>
        /// Watches Windows print jobs through WMI, polling every second for any creation, change or
        /// deletion of a Win32_PrintJob instance. WaitForNextEvent blocks until an event arrives,
        /// and each event is handed to its own ThreadImpressao. The loop never ends, which is why
        /// Principal runs this on a separate thread.
        /// </summary>
        private void MonitoraImpressao()
        {
            WqlEventQuery criterio =
                new WqlEventQuery("__InstanceOperationEvent",
                new TimeSpan(0, 0, 1),
                "TargetInstance isa \"Win32_PrintJob\"");

            ManagementEventWatcher observ = new ManagementEventWatcher();
            observ.Query = criterio;
            observ.Start();

            ControleLog.GravaLog("Monitoramento de impressões do FenviZa iniciado.", 2002);

            while (true)
            {
                ManagementBaseObject obj = observ.WaitForNextEvent(); //Aguarda até que ocorra impressao
                new ThreadImpressao(obj);
            }
        }

        #endregion

        #region Sistema de Liceciemnto

        /// <summary>
        /// Sends the client code, the first address resolved for "localhost" and the assembly
        /// version to the Licenciamento web method. It reads StatusCliente into licenciamento and
        /// DataHoraUltBackup into parametro.UltBackupWS. Failures are retried at once. After the
        /// third failure it logs code 44, tries to report the error through AlertasFenviZa and
        /// gives up, leaving licenciamento at its previous value.
        /// </summary>
        private static void verificaLicenciamento()
        {
            int tentativa = 0;

            while (true)
            {
                try
                {
                    System.Net.IPHostEntry host = System.Net.Dns.GetHostByName("localhost"); ;
                    XmlDocument doc = new XmlDocument();

                    AlnevoWS conn = new AlnevoWS();
                    Console.Write(conn.Url);
                    conn.Timeout = 60000;
                    doc.LoadXml(conn.Licenciamento(parametro.CodCliente, "SYS", host.AddressList[0].ToString(), 
                        System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString()));

                    // Success is logged only on the first check, when licenciamento is still -1.
                    // Later checks stay silent unless the status is not 0.
                    bool newConsulta = (licenciamento == -1);
                    licenciamento = Convert.ToInt32(doc.GetElementsByTagName("StatusCliente").Item(0).InnerText);
                    parametro.UltBackupWS = Convert.ToDateTime(doc.GetElementsByTagName("DataHoraUltBackup").Item(0).InnerText);

                    if (!licenciamento.Equals(0))
                        ControleLog.GravaAviso("Existe algum problema de licenciamento junto à Alnevo. Entre em contato com suporte@fornecedor.example para maiores esclarecimentos.",
                           2007);
                    else if (newConsulta)
                        ControleLog.GravaLog("Licenciamento verificado com sucesso. Código do cliente " + parametro.CodCliente + " Status da da licença " + licenciamento, 1007);
                }
                catch (System.Exception erro)
                {
                    tentativa = tentativa + 1;

                    if (tentativa > 2)
                    {
                     	string detalheErro =  "<i>FenviZa Vs. " +  System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString() + "</i> Erro ao checar se o licenciamento do cliente é válido. Detalhes: ";
                                                
                        ControleLog.GravaErro(detalheErro + erro.ToString(),
                           44);

                        try
                        {
                            AlnevoWS wsAlerta = new AlnevoWS();
                            // -1 removes the time limit, so this alert call waits for the service
                            // as long as it takes.
                            wsAlerta.Timeout = -1;
                            wsAlerta.AlertasFenviZa(parametro.CodCliente.ToString(),
                               detalheErro + erro.Message, DateTime.Now.ToString(),
                               "L", "ERRO");
                        }
                        catch (System.Exception e)
                        {
                            ControleLog.GravaErro("Erro ao se comunicar com webservice para noticicações. Detalhes: " + e.ToString(), 45);
                        }
                        // Leaves the retry loop after the failure has been reported. The continue
                        // below retries the first and second failures, and the break after the try
                        // ends the loop on success.
                        break;
                    }
                    continue;
                }
                break;
            }
        }

        #endregion
    }        
}
