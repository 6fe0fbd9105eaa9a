using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using CamadaDados;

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
        static Process sql;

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

        // An empty folder under the test output (standins/<nome>), emptied again on each run.
        static string PastaNova(string nome)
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
