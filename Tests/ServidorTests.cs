using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using CamadaDados;
using Xunit;

namespace FenviZa.Tests
{
    /// <summary>
    /// The start and the messenger: FenviZa.exe started as the README starts it (mono "<folder>\FenviZa.exe"), here
    /// from its own folder, which holds a copy of the exe, its config and an FenviZa.ini written here; clients over TCP.
    /// </summary>
    public class ServidorTests : IDisposable
    {
        Process fenviza;
        int porta;
        string log;

        public ServidorTests()
        {
            StandIns.NovoBanco();
            StandIns.ServicosWeb();
            Inicia("RotinasImport=N", null);
        }

        // ini: the last lines of FenviZa.ini; tz: the TZ of FenviZa.exe, or null for the host's.
        void Inicia(string ini, string tz)
        {
            string bin = AppDomain.CurrentDomain.BaseDirectory;
            string pasta = StandIns.PastaNova("fenviza" + Guid.NewGuid().ToString("N").Substring(0, 8));
            File.Copy(Path.Combine(bin, "FenviZa.exe"), Path.Combine(pasta, "FenviZa.exe"));
            File.WriteAllText(Path.Combine(pasta, "FenviZa.exe.config"),
                File.ReadAllText(Path.Combine(bin, "FenviZa.exe.config")).Replace("127.0.0.1:8090", "127.0.0.1:" + StandIns.WebPorta));
            porta = StandIns.PortaLivre();
            File.WriteAllText(Path.Combine(pasta, "FenviZa.ini"), "[DIV]\r\nConexaoStr=" + ConnectionManager.strConnStr +
                "\r\nServidor=127.0.0.1\r\nPorta=" + porta + "\r\n" + ini + "\r\n");

            // sh stops FenviZa.exe when its standard input closes: at Dispose, or when the test host dies.
            ProcessStartInfo psi = new ProcessStartInfo("/bin/sh", "-c \"mono \\\"$FENVIZA\\\" & cat >/dev/null; kill $!\"")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                WorkingDirectory = pasta
            };
            psi.EnvironmentVariables["FENVIZA"] = pasta + "\\FenviZa.exe";
            psi.EnvironmentVariables["LANG"] = "pt_BR.UTF-8";
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            psi.EnvironmentVariables["MONO_PATH"] = bin;
            psi.EnvironmentVariables["MONO_EVENTLOG_TYPE"] = "local:" + Path.Combine(pasta, "log");
            if (tz != null)
                psi.EnvironmentVariables["TZ"] = tz;
            fenviza = Process.Start(psi);

            log = Path.Combine(pasta, "log", "Application");
            StandIns.Espera(() => Directory.Exists(log) && Directory.GetFiles(log, "*.log").Any(f => File.ReadAllText(f).Contains("Servidor Socket FenviZa iniciado")), 30);
            Assert.Contains(Directory.GetFiles(log, "*.log"), f => File.ReadAllText(f).Contains("Arquivo FenviZa.ini processado com sucesso"));
        }

        bool NoLog(string texto)
        {
            return Directory.GetFiles(log, "*.log").Any(f => File.ReadAllText(f).Contains(texto));
        }

        public void Dispose()
        {
            fenviza.StandardInput.Close();
            fenviza.WaitForExit(10000);
        }

        // A messenger client: sends lines ending in CR, reads the server's CRLF lines.
        class Cliente
        {
            readonly TcpClient tcp;
            readonly StreamReader leitor;

            public Cliente(int porta, string login)
            {
                tcp = new TcpClient("127.0.0.1", porta);
                tcp.ReceiveTimeout = 20000;
                leitor = new StreamReader(tcp.GetStream(), Encoding.UTF8);
                Envia(login);
                Assert.StartsWith("10", leitor.ReadLine());
            }

            public void Envia(string msg)
            {
                byte[] b = Encoding.UTF8.GetBytes(msg + "\r");
                tcp.GetStream().Write(b, 0, b.Length);
            }

            // Reads lines until one equals esperada (skipping others); fails on a timeout or a closed connection.
            public void Espera(string esperada)
            {
                string linha;
                while ((linha = leitor.ReadLine()) != esperada)
                    Assert.NotNull(linha);
            }

            public void Fecha()
            {
                tcp.Close();
            }

            // msg does not arrive within a second.
            public void NaoRecebe(string msg)
            {
                tcp.ReceiveTimeout = 1000;
                try
                {
                    string linha;
                    while ((linha = leitor.ReadLine()) != null)
                        Assert.NotEqual(msg, linha);
                }
                catch (IOException)
                {
                }
            }
        }

        [Fact]
        public void LoginListaEMensagemPrivada()
        {
            Cliente ana = new Cliente(porta, "10ANA");
            Cliente bel = new Cliente(porta, "11BEL");
            ana.Espera("21BEL@");
            bel.Espera("20ANA@");
            Cliente caio = new Cliente(porta, "10CAIO");

            caio.Envia("40BEL@Olá");
            bel.Espera("40CAIO@Olá");
            ana.NaoRecebe("40CAIO@Olá");

            // A manual request is not broadcast to the others.
            caio.Envia("90AANDAM#01/12/2026");
            bel.NaoRecebe("90AANDAM#01/12/2026");
        }

        [Fact]
        public void LoginDuplicadoSubstituiOAnterior()
        {
            Cliente ana = new Cliente(porta, "10ANA");
            Cliente bel = new Cliente(porta, "10BEL");
            Cliente novaAna = new Cliente(porta, "10ANA");
            novaAna.Espera("40ADMIN@#DUPLACONEXAO*127.0.0.1");
            novaAna.Espera("20BEL@");

            bel.Envia("40ANA@oi");
            novaAna.Espera("40BEL@oi");
            ana.NaoRecebe("40BEL@oi");

            // The older connection ends: the list sent then still holds the new ANA, who still gets messages.
            ana.Fecha();
            bel.NaoRecebe("2");
            bel.Envia("40ANA@de novo");
            novaAna.Espera("40BEL@de novo");
        }

        [Fact]
        public void PedidoManualSemDataMantemAConexao()
        {
            Cliente ana = new Cliente(porta, "10ANA");
            Cliente bel = new Cliente(porta, "10BEL");
            ana.Espera("20BEL@");
            ana.Envia("90AANDAM");
            ana.Espera("41ADMIN@#MENSAGEM*O processo de importação foi iniciado pelo servidor. Você será notificado ao concluir.");

            ana.Envia("40BEL@ainda");
            bel.Espera("40ANA@ainda");
        }

        // Started during hour 23 (a zone made by zic puts the clock 20 to 80 s before midnight), the WebJur
        // import waits for the next hour, 0, and runs on the first timer tick of that hour.
        [Fact]
        public void IniciadoAs23HorasImportaDaWebJurA0Hora()
        {
            Dispose();
            DateTime agora = DateTime.UtcNow;
            if (agora.Second > 40)
                agora = agora.AddMinutes(1);
            int minutos = ((23 * 60 + 59 - (agora.Hour * 60 + agora.Minute)) % 1440 + 1440) % 1440;
            if (minutos > 720)
                minutos -= 1440;
            string zonas = StandIns.PastaNova("zonas");
            File.WriteAllText(Path.Combine(zonas, "h23.zic"), "Zone Teste/Hora23 " + (minutos < 0 ? "-" : "") + Math.Abs(minutos) / 60 + ":" + (Math.Abs(minutos) % 60).ToString("00") + " - H23\n");
            Process.Start("zic", "-d \"" + zonas + "\" \"" + Path.Combine(zonas, "h23.zic") + "\"").WaitForExit();
            Inicia("RotinasImport=S\r\nIntervalo=1000", Path.Combine(zonas, "Teste", "Hora23"));

            StandIns.Espera(() => NoLog("Disparado Busca WebJur."), 120);
        }
    }
}
