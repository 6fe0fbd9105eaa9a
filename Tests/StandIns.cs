using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Text.RegularExpressions;
using CamadaDados;
using Xunit;

// The program keeps its connection string and settings in statics, so tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace FenviZa.Tests
{
    /// <summary>
    /// Starts the stand-ins (stubs/) once per test run, each on a free port with a fresh data
    /// folder, and stops them with the test process.
    /// </summary>
    public static class StandIns
    {
        static readonly object trava = new object();
        static Process sql, web;

        public static int SqlPorta { get; private set; }
        public static string SqlPasta { get; private set; }

        /// <summary>
        /// A new, empty catalog (made from the schema script on first use) on the SQL Server
        /// stand-in; ConnectionManager.strConnStr points at it. Returns the catalog name.
        /// </summary>
        public static string NovoBanco()
        {
            lock (trava)
            {
                if (sql == null)
                {
                    SqlPasta = PastaNova("sql");
                    string linha;
                    sql = Inicia(Path.Combine("stubs", "SqlServerStandIn"), "SqlServerStandIn.exe", "0 \"" + SqlPasta + "\"", out linha);
                    SqlPorta = int.Parse(Regex.Match(linha, @"127\.0\.0\.1:(\d+)").Groups[1].Value);
                }
            }
            string nome = "T" + Guid.NewGuid().ToString("N").Substring(0, 12);
            ConnectionManager.strConnStr = "Data Source=127.0.0.1," + SqlPorta + ";Initial Catalog=" + nome + ";User ID=sa;Password=x";
            return nome;
        }

        public static int WebPorta { get; private set; }
        public static string WebPasta { get; private set; }

        /// <summary>
        /// Starts the web services stand-in (once) and points every proxy URL of FenviZa.exe's
        /// settings at it. Returns its data folder; write the data files there.
        /// </summary>
        public static string ServicosWeb()
        {
            lock (trava)
            {
                if (web == null)
                {
                    WebPasta = PastaNova("web");
                    WebPorta = PortaLivre();
                    string linha;
                    web = Inicia(Path.Combine("stubs", "WebServicesStandIn"), "WebServicesStandIn.exe", WebPorta + " \"" + WebPasta + "\"", out linha);
                }
                foreach (SettingsProperty p in Principal.Properties.Settings.Default.Properties)
                    Principal.Properties.Settings.Default[p.Name] = Regex.Replace((string)p.DefaultValue, @"//[^/]+/", "//127.0.0.1:" + WebPorta + "/");
            }
            return WebPasta;
        }

        /// <summary>
        /// An SMTP server on a free port that keeps every message it receives; the SES stand-in
        /// (Bibliotecas) is pointed at it too. Set SiseaSrv.HostSMTP/PortSMTP to 127.0.0.1/SmtpPorta.
        /// </summary>
        public static List<string> Mensagens = new List<string>();
        public static int SmtpPorta { get; private set; }

        public static int Smtp()
        {
            lock (trava)
            {
                if (SmtpPorta == 0)
                {
                    TcpListener escuta = new TcpListener(IPAddress.Loopback, 0);
                    escuta.Start();
                    SmtpPorta = ((IPEndPoint)escuta.LocalEndpoint).Port;
                    new Thread(() => { while (true) AtendeSmtp(escuta.AcceptTcpClient()); }) { IsBackground = true }.Start();
                }
                Bibliotecas.Properties.Settings.Default["HostSMTP"] = "127.0.0.1";
                Bibliotecas.Properties.Settings.Default["PortaSMTP"] = SmtpPorta;
                Mensagens.Clear();
            }
            return SmtpPorta;
        }

        // Just enough SMTP for System.Net.Mail: each message is kept as its envelope recipients
        // ("RCPT:<addr>" lines) followed by the raw DATA text.
        static void AtendeSmtp(TcpClient c)
        {
            using (c)
            {
                NetworkStream ns = c.GetStream();
                StreamReader r = new StreamReader(ns);
                StreamWriter w = new StreamWriter(ns) { AutoFlush = true, NewLine = "\r\n" };
                w.WriteLine("220 sink");
                string env = "", linha;
                while ((linha = r.ReadLine()) != null)
                {
                    string cmd = linha.ToUpperInvariant();
                    if (cmd.StartsWith("EHLO") || cmd.StartsWith("HELO")) w.WriteLine("250 sink");
                    else if (cmd.StartsWith("RCPT")) { env += "RCPT:" + linha.Substring(linha.IndexOf(':') + 1).Trim() + "\n"; w.WriteLine("250 ok"); }
                    else if (cmd.StartsWith("DATA"))
                    {
                        w.WriteLine("354 go");
                        System.Text.StringBuilder dados = new System.Text.StringBuilder(env);
                        while ((linha = r.ReadLine()) != null && linha != ".") dados.Append(linha).Append("\n");
                        lock (Mensagens) Mensagens.Add(dados.ToString());
                        env = "";
                        w.WriteLine("250 queued");
                    }
                    else if (cmd.StartsWith("QUIT")) { w.WriteLine("221 bye"); break; }
                    else w.WriteLine("250 ok");
                }
            }
        }

        /// <summary>
        /// Runs SQL on the current catalog through the data layer's ConnectionManager, the values
        /// as @p0, @p1...; rows the code only reads are put in this way.
        /// </summary>
        public static DataTable Sql(string texto, params object[] valores)
        {
            List<SqlParameter> ps = valores.Select((v, i) => new SqlParameter("@p" + i, v)).ToList();
            return new ConnectionManager().retornarTabela(texto, ps, "t");
        }

        /// <summary>Waits until condicao holds; the test fails after the given seconds.</summary>
        public static void Espera(Func<bool> condicao, int segundos = 60)
        {
            DateTime limite = DateTime.Now.AddSeconds(segundos);
            while (!condicao())
            {
                Assert.True(DateTime.Now < limite, "timed out");
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// A connected loopback pair, as the messenger holds a client's socket: returns the
        /// server's end and gives the client's.
        /// </summary>
        public static TcpClient Par(out TcpClient cliente)
        {
            TcpListener escuta = new TcpListener(IPAddress.Loopback, 0);
            escuta.Start();
            cliente = new TcpClient();
            cliente.Connect((IPEndPoint)escuta.LocalEndpoint);
            TcpClient servidor = escuta.AcceptTcpClient();
            escuta.Stop();
            return servidor;
        }

        public static int PortaLivre()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int porta = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return porta;
        }

        // An empty folder under the test output (standins/<nome>), emptied again on each run.
        public static string PastaNova(string nome)
        {
            string p = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "standins", nome);
            if (Directory.Exists(p)) Directory.Delete(p, true);
            Directory.CreateDirectory(p);
            return p;
        }

        // Runs stubs/<projeto>/bin/<configuration>/<exe> under mono and waits for its first line.
        // Each stand-in stops when the test process exits or its standard input closes.
        static Process Inicia(string projeto, string exe, string argumentos, out string linha)
        {
            string bin = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);
            string raiz = bin;
            while (!File.Exists(Path.Combine(raiz, "FenviZa.sln"))) raiz = Path.GetDirectoryName(raiz);
            string caminho = Path.Combine(raiz, projeto, "bin", Path.GetFileName(bin), exe);
            ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + caminho + "\" " + argumentos)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardInput = true
            };
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            // The test host may be ended without running ProcessExit: the stand-in then sees its
            // standard input close and stops.
            psi.EnvironmentVariables["STANDIN_STOP_ON_STDIN_EOF"] = "1";
            Process p = Process.Start(psi);
            AppDomain.CurrentDomain.ProcessExit += (s, e) => { try { p.Kill(); } catch { } };
            linha = p.StandardOutput.ReadLine();
            if (linha == null) throw new InvalidOperationException(caminho + " did not start");
            return p;
        }
    }
}
