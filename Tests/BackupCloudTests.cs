using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using CamadaDados;
using CamadaMetadados;
using Principal;
using Xunit;

using static FenviZa.Tests.StandIns;

namespace FenviZa.Tests
{
    /// <summary>
    /// Backup, cloud export and daily routines against the SQL Server and web services stand-ins.
    /// </summary>
    public class BackupCloudTests
    {
        readonly string banco = StandIns.NovoBanco();
        readonly string web = StandIns.ServicosWeb();

        /// <summary>
        /// A missing file yields an empty list, so counts taken before any service call start at
        /// zero.
        /// </summary>
        List<XElement> Registros(string arquivo, string nome)
        {
            string f = Path.Combine(web, arquivo);
            return File.Exists(f) ? XDocument.Load(f).Root.Elements(nome).ToList() : new List<XElement>();
        }

        [Fact]
        public void BackupGeraArquivoRestauravelZipEAlerta()
        {
            string docs = PastaNova("docs" + Guid.NewGuid().ToString("N").Substring(0, 8)), destino = PastaNova("destino" + Guid.NewGuid().ToString("N").Substring(0, 8));
            File.WriteAllText(Path.Combine(docs, "peticao.txt"), "inicial");
            Sql("UPDATE SiseaSrv SET DiasBackup = 3, TipoBackup = 0, UltBackup = GETDATE() - 1");
            Sql("UPDATE Parametros SET IdCliente = 9101, DirDocumentos = @p0", docs);
            Servidor.parametro = Servidor.dbParametro.LerParametros();
            Servidor.caminhoBackupTxt = destino;
            Servidor.geraBackupDocsTxt = "S";

            new ThreadBackup(3, 0);
            Espera(() => !Servidor.executandoBackup);

            // The SQL stand-in wrote it where the program looks: C:/Sisea/Backup under the shared current folder.
            string original = Path.Combine("C:", "Sisea", "Backup", banco + "_9101.bak");
            Assert.True(File.Exists(original));
            // C:/Sisea/Backup is shared by all tests, so the file is removed before others look
            // there.
            File.Delete(original);
            Parametro p = Servidor.dbParametro.LerParametros();
            Assert.Equal(DateTime.Today, p.UltBackup.Date);
            // The run started from counter 0, so this first backup is number 1.
            Assert.Equal(1, p.ContBackup);
            using (Ionic.Zip.ZipFile zip = Ionic.Zip.ZipFile.Read(Path.Combine(destino, "DocsSisea.zip")))
                Assert.Contains("peticao.txt", zip.EntryFileNames);
            // alertas.xml holds alerts from every test, so the match is on this test's client and
            // takes the latest.
            XElement alerta = Registros("alertas.xml", "AlertaBackup").Last(e => (string)e.Element("codCliente") == "9101");
            Assert.Equal("SiseaWS", (string)alerta.Attribute("Servico"));
            Assert.Contains(banco + "_1_de_3.bak", (string)alerta.Element("mensagem"));

            // The copy, opened as a catalog of its own, is the same database.
            string restaurado = "R" + banco;
            File.Copy(Path.Combine(destino, banco + "_1_de_3.bak"), Path.Combine(StandIns.SqlPasta, restaurado + ".db"));
            // strConnStr is static, so every later read in this test goes to the restored catalog
            // instead of banco.
            ConnectionManager.strConnStr = ConnectionManager.strConnStr.Replace(banco, restaurado);
            p = Servidor.dbParametro.LerParametros();
            Assert.Equal(9101, p.CodCliente);
            Assert.Equal(docs, p.DirDocumentos);
        }

        // Two runs of a backup of a client (IdCliente) with DiasBackup 3 and the given destination folder;
        // the second starts at the end of the rotation, so it takes the first run's name again.
        List<XElement> DoisBackups(int cliente, string destino)
        {
            Sql("UPDATE SiseaSrv SET DiasBackup = 3, TipoBackup = 0");
            Sql("UPDATE Parametros SET IdCliente = @p0", cliente);
            Servidor.parametro = Servidor.dbParametro.LerParametros();
            Servidor.caminhoBackupTxt = destino;
            Servidor.geraBackupDocsTxt = "N";
            // A date far in the past means no earlier backup alert counts as sent today, so the
            // first run of each pair is always told.
            Servidor.DataHoraAlertaBackup = new DateTime(1900, 1, 1);
            // The counter 3 equals DiasBackup, so the second run wraps to the first name of the
            // rotation.
            foreach (int cont in new[] { 0, 3 })
            {
                new ThreadBackup(3, cont);
                Espera(() => !Servidor.executandoBackup);
            }
            // Filtering by client keeps alerts from other tests out of the count.
            return Registros("alertas.xml", "AlertaBackup").Where(e => (string)e.Element("codCliente") == cliente.ToString()).ToList();
        }

        [Fact]
        public void BackupSemDestinoRenomeiaDeNovoNoMesmoNomeDoRodizio()
        {
            // An empty destination means no copy; the renamed backup stays in C:/Sisea/Backup.
            List<XElement> alertas = DoisBackups(9103, "");

            // Both runs renamed the backup to banco_1_de_3.bak in C:/Sisea/Backup; the second replaced the first's.
            Assert.False(File.Exists(Path.Combine("C:", "Sisea", "Backup", banco + "_9103.bak")));
            Assert.Equal(2, alertas.Count);
            Assert.All(alertas, e => Assert.StartsWith("Backup do banco de dados do sistema Sisea gerado com sucesso.", (string)e.Element("mensagem")));
            Assert.All(alertas, e => Assert.Contains(banco + "_1_de_3.bak", (string)e.Element("mensagem")));
            File.Delete(Path.Combine("C:", "Sisea", "Backup") + "\\" + banco + "_1_de_3.bak");
        }

        [Fact]
        public void CopiaQueFalhaDeNovoNoMesmoDiaNaoEhAvisadaComoSucesso()
        {
            // The destination folder named in the settings is a file, so the copy fails on both runs.
            string destino = Path.Combine(PastaNova("destino" + Guid.NewGuid().ToString("N").Substring(0, 8)), "backup");
            // A file at the destination path makes the folder unusable as a copy target.
            File.WriteAllText(destino, "");

            List<XElement> alertas = DoisBackups(9104, destino);

            // The first failure is told once; the second, the same day, is not told as a success.
            XElement alerta = Assert.Single(alertas);
            Assert.StartsWith("Erro: Ocorreu algum erro ao copiar o arquivo de backup do Sisea.", (string)alerta.Element("mensagem"));
            // After a failed copy the backup keeps its per-client name, so it is removed here.
            File.Delete(Path.Combine("C:", "Sisea", "Backup", banco + "_9104.bak"));
        }

        [Fact]
        public void TimerInformaAlnevoWSQuandoDataDoServicoAtrasa()
        {
            Sql("UPDATE SiseaSrv SET DiasBackup = 3, UltBackup = GETDATE()");
            Sql("UPDATE Parametros SET IdCliente = 9102");
            Servidor.parametro = Servidor.dbParametro.LerParametros();
            // With the other routines off, this tick runs only the backup manager.
            Servidor.enviaEmailsTxt = Servidor.impressaoTxt = Servidor.rotinasImportTxt = "N";
            Servidor.gerenciaBackupTxt = "S";
            // A tick at minute 59 could not be given a previous tick in an earlier minute of the
            // same hour, so the test waits for the minute to change.
            while (DateTime.Now.Minute == 59)
                Thread.Sleep(1000);
            // The previous tick at minute 59 of this hour makes this tick an hour change, not a day change.
            typeof(Servidor).GetField("dataHoraAnterior", BindingFlags.NonPublic | BindingFlags.Static)
                .SetValue(null, DateTime.Today.AddHours(DateTime.Now.Hour).AddMinutes(59));

            // The timer callback is static and ignores both arguments here.
            typeof(Servidor).GetMethod("ProcessaThreadTimer", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { null, null });

            Assert.Contains(Registros("alertas.xml", "AlertaBackup"),
                e => (string)e.Attribute("Servico") == "AlnevoWS" && (string)e.Element("codCliente") == "9102");
        }

        [Fact]
        public void CloudExportaClientesEProcessosUmaVez()
        {
            // The database name makes the client name unique within the shared cloud.xml.
            string nome = "Cliente " + banco;
            Sql("INSERT INTO Contatos (Nome) VALUES ('primeiro')");
            Sql("INSERT INTO Pessoas (Id, Classe, Tipo, Apelido, Status) VALUES ('C1', 'C', 1, 'Apelido', 0)");
            Sql("INSERT INTO Contatos (IdPessoa, Nome, CNPJ_CPF) VALUES (1, @p0, '123.456.789-00')", nome);
            Sql("INSERT INTO Processos (Titulo) VALUES ('Titulo')");
            // NrUnificado carries the unique database name so the posted case can be found.
            Sql("INSERT INTO DesdProc (IdProcesso, NrUnificado, NrProcesso, Autor, PteContr) VALUES (1, @p0, '', 'Autor', 'Reu')", banco);
            Sql("UPDATE Parametros SET URLCloud = @p0", "http://127.0.0.1:" + StandIns.WebPorta);
            Servidor.parametro = Servidor.dbParametro.LerParametros();
            Func<int> postados = () => Registros("cloud.xml", "INTEGRACLIENTE").Count + Registros("cloud.xml", "INTEGRAASSUNTO").Count;
            int antes = postados();

            // The flag is raised before the thread starts so the wait cannot see it false before
            // the run has begun.
            Servidor.executandoIntegracaoCloud = true;
            new ThreadCloud();
            Espera(() => !Servidor.executandoIntegracaoCloud);

            Assert.Equal(antes + 2, postados());
            Assert.Contains(Registros("cloud.xml", "INTEGRACLIENTE"), e => (string)e.Element("razaoSocial") == nome);
            Assert.Contains(Registros("cloud.xml", "INTEGRAASSUNTO"), e => (string)e.Element("numProcesso") == banco);
            Assert.Empty(new DBPessoa().BuscaExportacao());
            Assert.Empty(new DBProcesso().processosExportacao());

            // A second run with nothing pending must post nothing more.
            Servidor.executandoIntegracaoCloud = true;
            new ThreadCloud();
            Espera(() => !Servidor.executandoIntegracaoCloud);
            Assert.Equal(antes + 2, postados());
        }

        [Fact]
        public void CloudSegueAposClienteRespondidoSemIntegrationId()
        {
            // A cloud service that answers the client named Recusado without an integrationId.
            int porta = PortaLivre();
            HttpListener servico = new HttpListener();
            servico.Prefixes.Add("http://127.0.0.1:" + porta + "/");
            servico.Start();
            List<string> postados = new List<string>();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        HttpListenerContext ctx = servico.GetContext();
                        string corpo = new StreamReader(ctx.Request.InputStream).ReadToEnd();
                        lock (postados) postados.Add(corpo);
                        // Each accepted post gets a distinct integrationId from the running count;
                        // only Recusado gets an answer without one.
                        byte[] b = Encoding.UTF8.GetBytes(corpo.Contains("razaoSocial=Recusado") ? "{\"erro\":\"cliente recusado\"}" : "{\"integrationId\":\"" + postados.Count + "\"}");
                        ctx.Response.OutputStream.Write(b, 0, b.Length);
                        ctx.Response.Close();
                    }
                }
                catch (Exception) { } // the listener was stopped
            }) { IsBackground = true }.Start();
            Sql("INSERT INTO Contatos (Nome) VALUES ('primeiro')");
            string[] nomes = { "Recusado", "Aceito" };
            for (int i = 0; i < nomes.Length; i++)
            {
                Sql("INSERT INTO Pessoas (Id, Classe, Tipo, Apelido, Status) VALUES (@p0, 'C', 1, @p0, 0)", nomes[i]);
                Sql("INSERT INTO Contatos (IdPessoa, Nome, CNPJ_CPF) VALUES (@p0, @p1, '123.456.789-00')", i + 1, nomes[i]);
            }
            Sql("INSERT INTO Processos (Titulo) VALUES ('Titulo')");
            Sql("INSERT INTO DesdProc (IdProcesso, NrUnificado, NrProcesso, Autor, PteContr) VALUES (1, @p0, '', 'Autor', 'Reu')", banco);
            Sql("UPDATE Parametros SET URLCloud = @p0", "http://127.0.0.1:" + porta);
            Servidor.parametro = Servidor.dbParametro.LerParametros();

            Servidor.executandoIntegracaoCloud = true;
            new ThreadCloud();
            Espera(() => !Servidor.executandoIntegracaoCloud);
            // Stopping the listener makes GetContext throw, which ends the serving thread.
            servico.Stop();

            // The other client and the case went; the refused client stays pending for the next run.
            Assert.Equal(3, postados.Count);
            Assert.Contains(postados, c => c.Contains("razaoSocial=Aceito"));
            Assert.Contains(postados, c => c.Contains("numProcesso=" + banco));
            Assert.Equal("Recusado", Assert.Single(new DBPessoa().BuscaExportacao()).Nome);
            Assert.Empty(new DBProcesso().processosExportacao());
        }

        [Fact]
        public void RotinasDiariaChamaOServicoESobreviveAoFtp()
        {
            int antes = Registros("alertas.xml", "RotinasDiaria").Count;

            // Raised before the thread starts, for the same reason as the cloud runs.
            Servidor.executandoAlertas = true;
            new ThreadRotinasDiaria();
            Espera(() => !Servidor.executandoAlertas);

            Assert.Equal(antes + 1, Registros("alertas.xml", "RotinasDiaria").Count);

            // With the service down the run still ends.
            Principal.Properties.Settings.Default["Principal_Sisea_SiseaWS"] = "http://127.0.0.1:" + PortaLivre() + "/SiseaWS.asmx";
            Servidor.executandoAlertas = true;
            new ThreadRotinasDiaria();
            Espera(() => !Servidor.executandoAlertas);
            StandIns.ServicosWeb();
        }
    }
}
