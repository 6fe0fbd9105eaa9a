using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using CamadaDados;
using CamadaMetadados;
using Principal;
using Xunit;

using static FenviZa.Tests.StandIns;

namespace FenviZa.Tests
{
    /// <summary>
    /// Phone call records (ThreadPABX) and print logs (ThreadImpressaoModo, REPRINT, ThreadImpressao)
    /// against the SQL Server stand-in, with the files in a temp folder given as a backslash path and
    /// ALICE (Usuarios.Id, network user jsilva, extension 201) connected to the messenger.
    /// </summary>
    public class BilhetesImpressaoTests : IDisposable
    {
        /// <summary>
        /// A GUID in the folder name gives each test its own folder, which Dispose deletes with
        /// everything in it.
        /// </summary>
        readonly string pasta = Path.Combine(Path.GetTempPath(), "pabx" + Guid.NewGuid().ToString("N"));
        readonly string pastaIni;
        TcpClient alice;
        StreamReader recebido;

        public BilhetesImpressaoTests()
        {
            StandIns.NovoBanco();
            Directory.CreateDirectory(pasta);
            // Files are written through pasta, but Servidor is given this backslash form, so the
            // program's own path joins with "\\" (as in RodaPabx) must resolve to the same folder.
            pastaIni = pasta.Replace('/', '\\');
            // Pessoas 1 and Contatos 1 belong to ALICE; Pessoas 2 owns the contact whose phone
            // "(11) 3333-4444" has the digits of the number "1133334444" that Linha dials, so
            // calls are matched to person 2.
            Sql("INSERT INTO Pessoas (Status) VALUES (0)");
            Sql("INSERT INTO Contatos (IdPessoa, Status) VALUES (1, 0)");
            Sql("INSERT INTO Usuarios (Id, IdContato, NomeRede, RamalInt, Status) VALUES ('ALICE', 1, 'jsilva', '201', 0)");
            Sql("INSERT INTO Pessoas (Status) VALUES (0)");
            Sql("INSERT INTO Contatos (IdPessoa, Status, Telefone) VALUES (2, 0, '(11) 3333-4444')");
            // Servidor's settings are static: they are read again from this test's catalog so no
            // values linger from an earlier test.
            Servidor.parametro = Servidor.dbParametro.LerParametros();
            Servidor.fenviZaTxt = "S";
            Servidor.impressaoTxt = "S";
            Servidor.impressaoAdmTxt = "S";
            Servidor.impressaoModoMonImp = "1";
            Servidor.impressaoServidorImpNr = "1";
            Servidor.impressaoArquivoLog = pastaIni;
            // A connection registered by an earlier test would otherwise receive this test's
            // notices.
            Servidor.clientsList.Clear();
        }

        public void Dispose()
        {
            if (alice != null) alice.Close();
            Directory.Delete(pasta, true);
            // Threads started by a test may still be working on the list, so it is cleared under
            // the same lock they use.
            lock (Servidor.impressoes)
                Servidor.impressoes.Clear();
        }

        // ALICE logged in: a loopback pair whose server end is in Servidor.clientsList; returns that end.
        TcpClient ConectaAlice()
        {
            TcpClient ponta = Par(out alice);
            // After 20 s a missing notice makes ReadLine throw instead of hanging the run.
            alice.ReceiveTimeout = 20000;
            recebido = new StreamReader(alice.GetStream());
            // Notices for ALICE go to the server end (ponta); the test reads them from the client
            // end (alice).
            Servidor.clientsList["ALICE"] = new Conexao { clientSocket = ponta };
            return ponta;
        }

        static int Conta(string texto)
        {
            return Convert.ToInt32(Sql(texto).Rows[0][0]);
        }

        // Fixed columns: date 0-13, extension 14-21, number 25-40, seconds 42-46, type 64, value 94-108.
        static string Linha(string dataHora, string ramal, int segundos, string valor)
        {
            // Worked example: "25/12/26 14:30" fills 0-13; "201" padded to 11 fills 14-24; the
            // number padded to 17 fills 25-41; 125 becomes "  125" at 42-46; padding to 22 puts
            // "0" at 64; padding to 30 puts the value at 94-108, for 109 characters in all.
            return dataHora + ramal.PadRight(11) + "1133334444".PadRight(17) + segundos.ToString().PadLeft(5).PadRight(22)
                + "0".PadRight(30) + valor.PadLeft(15);
        }

        void RodaPabx(params string[] linhas)
        {
            // Model "1" reads the call file named in bilhetesTxt1.
            Servidor.modeloBilhetesTxt = "1";
            Servidor.bilhetesTxt1 = pastaIni + "\\bilhetes.txt";
            File.WriteAllLines(Path.Combine(pasta, "bilhetes.txt"), linhas);
            new ThreadPABX(1);
            // The pass runs on its own thread, so its end is seen only when executandoPABX drops
            // back to false.
            Espera(() => !Servidor.executandoPABX, 20);
        }

        [Fact]
        public void ArquivoDeBilhetesViraBilhetesEAvisaORamal()
        {
            ConectaAlice();

            // The 203 call has 0 seconds and is not stored. The 202 call is added to the 201 call
            // as a transfer: 125 + 60 = 185 s and 0,50 + 0,25 = 0.75.
            RodaPabx(Linha("25/12/26 14:30", "201", 125, "0,50"),
                     Linha("25/12/26 14:31", "203", 0, "0,00"),
                     Linha("25/12/26 14:33", "202", 60, "0,25"));

            // The call file is moved out of the way, into Backup\ddMMyyyy as bilhetes_*.bak, so
            // the next pass does not read it again.
            Assert.False(File.Exists(Path.Combine(pasta, "bilhetes.txt")));
            Assert.Single(Directory.GetFiles(Path.Combine(pasta, "Backup", DateTime.Today.ToString("ddMMyyyy")), "bilhetes_*.bak"));
            DataRow b = Sql("SELECT * FROM Bilhetes").Rows.Cast<DataRow>().Single();
            Assert.Equal(new DateTime(2026, 12, 25, 14, 30, 0), b["DataHora"]);
            Assert.Equal("201", b["Ramal"]);
            Assert.Equal(185, b["Duracao"]);
            Assert.Equal(0.75, Convert.ToDouble(b["Valor"]), 6);
            Assert.Equal(2, b["IdPessoa"]);
            Assert.Contains("Transferido para o ramal: 202, Duração: 00:01:00", b["Justificativa"].ToString());
            // ALICE is told because 201 is her RamalInt; the notice carries the call's Idaut.
            Assert.Equal("40PABX@#TELEFONE*" + b["Idaut"], recebido.ReadLine());
        }

        // A line shorter than the date field (a PABX page break) is skipped, not the rest of the file.
        [Fact]
        public void LinhaRuimDoArquivoDeBilhetesEhPulada()
        {
            // "----" has 4 characters, fewer than the 14 of the date field.
            RodaPabx("----", Linha("25/12/26 14:30", "201", 125, "0,50"));

            Assert.Equal(1, Conta("SELECT COUNT(*) FROM Bilhetes"));
        }

        // ModeloBilhetes 0, FenviZa=C: the pending row is marked done and the extension's user is
        // told through the messenger server at SiseaSrv.ServMens:PortMens.
        [Fact]
        public void BilhetePendenteDoBancoEhAvisadoPeloServidorDeMensagens()
        {
            // Port 0 lets the OS pick a free port.
            TcpListener mensageiro = new TcpListener(IPAddress.Loopback, 0);
            mensageiro.Start();
            Sql("UPDATE SiseaSrv SET ServMens = '127.0.0.1', PortMens = @p0", ((IPEndPoint)mensageiro.LocalEndpoint).Port.ToString());
            Servidor.parametro = Servidor.dbParametro.LerParametros();
            Servidor.fenviZaTxt = "C";
            // FlagTransf -1 marks the row as not yet sent; after the pass it must be 0.
            Sql("INSERT INTO Bilhetes (Tipo, DataHora, Ramal, Numero, Duracao, Valor, FlagTransf) VALUES (0, @p0, '201', '1133334444', 30, 0.2, -1)", DateTime.Now);

            // The assertions that follow at once expect the mode-0 pass to be over by the time the
            // constructor returns.
            new ThreadPABX(0);

            Assert.False(Servidor.executandoPABX);
            Assert.Equal(0, Conta("SELECT FlagTransf FROM Bilhetes"));
            using (TcpClient c = mensageiro.AcceptTcpClient())
                Assert.Equal("10SISEASRV\r\n40ALICE@#TELEFONE*1\r\n", new StreamReader(c.GetStream()).ReadToEnd());
            mensageiro.Stop();
        }

        string EscreveCsv(DateTime dia, params string[] linhas)
        {
            string data = dia.ToString("yyyy-MM-dd");
            File.WriteAllLines(Path.Combine(pasta, "papercut-print-log-" + data + ".csv"),
                new[] { "PaperCut Print Logger - http://www.papercut.com/", "Time,User,Pages,Copies,Printer,Document Name,Client,Paper Size,Language,Height,Width,Duplex,Grayscale,Size" }
                .Concat(linhas.Select(l => data + " " + l + ",PC-ADV01,A4,PCL6,29.7cm,21cm,NOT DUPLEX,GRAYSCALE,120kb")));
            return data;
        }

        // The timer's job (Impressao=S, ModoMonImp=1) on today's PaperCut log.
        [Fact]
        public void LogDoPaperCutViraLogPrinterEAvisaQuemImprimiu()
        {
            ConectaAlice();
            EscreveCsv(DateTime.Today, "10:15:02,jsilva,3,1,HP LaserJet 400,Peticao inicial.docx", "10:20:44,jsilva,4,2,HP LaserJet 400,ALNEVO - Relatorio");

            new ThreadImpressaoModo(Servidor.impressaoModoMonImp, DateTime.Now);

            // The wait is for 4, the page count of the ALNEVO line: its 2 copies are not
            // multiplied in.
            Espera(() => Conta("SELECT QtImpAdm FROM Usuarios WHERE Id = 'ALICE'") == 4, 20);
            DataRow[] logs = Sql("SELECT * FROM LogPrinter ORDER BY Id").Rows.Cast<DataRow>().ToArray();
            Assert.Equal(new object[] { 3, 4 }, logs.Select(l => l["Id"]));
            Assert.Equal(new object[] { 0, 1 }, logs.Select(l => l["FlagTransf"]));
            // IdUsuario 2 is ALICE's Idaut, because the new catalog already holds user 1.
            Assert.Equal(new object[] { 2, 2 }, logs.Select(l => l["IdUsuario"]));
            Assert.Equal(DateTime.Today.AddHours(10).AddMinutes(15).AddSeconds(2), logs[0]["DataHoraT"]);
            Assert.Equal("Peticao inicial.docx", logs[0]["Documento"]);
            Assert.Equal("40PRINTER@#IMPRESSAO*" + logs[0]["Idaut"], recebido.ReadLine());
            // No .tmp copy of the log may be left behind.
            Assert.False(File.Exists(Path.Combine(pasta, "papercut-print-log-" + DateTime.Today.ToString("yyyy-MM-dd") + ".tmp")));
        }

        // 90REPRINT#dd/mm/yyyy from ALICE's messenger session: the day is read again after the last
        // line already stored.
        [Fact]
        public void ReprintReprocessaODiaDepoisDaUltimaLinhaGravada()
        {
            DateTime ontem = DateTime.Today.AddDays(-1);
            EscreveCsv(ontem, "10:15:02,jsilva,3,1,HP LaserJet 400,Peticao inicial.docx", "11:00:00,jsilva,1,1,HP LaserJet 400,Contrato.docx");
            new DBLogPrinter().gravarLogPrinter(new LogPrinter { Id = 3, DataHoraT = ontem.AddHours(10), ServidorImpNr = 1 });
            TcpClient ponta = ConectaAlice();
            // The connection thread is created by name and given the server end of ALICE's pair,
            // so it reads what ALICE writes.
            Activator.CreateInstance(typeof(Servidor).Assembly.GetType("Principal.ThreadConexao"), ponta, "ALICE", Servidor.clientsList);

            byte[] pedido = System.Text.Encoding.UTF8.GetBytes("90REPRINT#" + ontem.ToString("dd/MM/yyyy") + "\r\n");
            alice.GetStream().Write(pedido, 0, pedido.Length);

            Assert.StartsWith("41ADMIN@#MENSAGEM*O processo de reprocessamento das impressões do dia " + ontem.ToString("dd/MM/yyyy"), recebido.ReadLine());
            // The purchase notice and the completion message are checked as a set, without fixing
            // their order.
            List<string> respostas = new List<string> { recebido.ReadLine(), recebido.ReadLine() };
            DataRow log = Sql("SELECT * FROM LogPrinter WHERE Id > 3").Rows.Cast<DataRow>().Single();
            Assert.Equal(4, log["Id"]);
            Assert.Equal(ontem.AddHours(11), log["DataHoraT"]);
            Assert.Contains("40PRINTER@#IMPRESSAO*" + log["Idaut"], respostas);
            Assert.Contains("41ADMIN@#MENSIMP*O reprocessamento das impressões foi concluido com sucesso!", respostas);
            alice.Close();
            // Closing ALICE's end must make the connection thread drop her from clientsList; the
            // test waits for that so the thread is over before the next test.
            Espera(() => !Servidor.clientsList.ContainsKey("ALICE"), 20);
        }

        /// <summary>
        /// TargetInstance carries the job's fields. The event class defaults to a deletion, which
        /// marks a finished job.
        /// </summary>
        static ManagementBaseObject EventoDeImpressao(int job, string documento, string classe = "__InstanceDeletionEvent")
        {
            ManagementBaseObject trabalho = new ManagementBaseObject();
            trabalho["JobId"] = job;
            // The printer name is the Caption before ", " and the job number.
            trabalho["Caption"] = "HP LaserJet 400, " + job;
            trabalho["HostPrintQueue"] = @"\\PC-ADV01";
            // DMTF time with a -180 minute offset; the test expects 10:15:02 on 13/12/2026 with no
            // shift for the offset.
            trabalho["TimeSubmitted"] = "20261213101502.000000-180";
            trabalho["TotalPages"] = 3;
            trabalho["Owner"] = "jsilva";
            trabalho["Document"] = documento;
            trabalho["JobStatus"] = "Printing";
            ManagementBaseObject evento = new ManagementBaseObject();
            evento.ClassPath.ClassName = classe;
            evento["TargetInstance"] = trabalho;
            return evento;
        }

        // WMI mode: a finished print job becomes a LogPrinter row and ALICE is told; the system's
        // own documents (ALNEVO -, as in the PaperCut mode) are only counted into QtImpAdm.
        [Fact]
        public void TrabalhoDeImpressaoDoWmiViraLogPrinterEAvisaQuemImprimiu()
        {
            ConectaAlice();

            new ThreadImpressao(EventoDeImpressao(7, "Peticao.docx"));
            // Reading the first notice before raising the second event fixes the order of the two
            // jobs.
            string aviso = recebido.ReadLine();
            new ThreadImpressao(EventoDeImpressao(8, "ALNEVO - Relatorio"));

            // 3 is the TotalPages of the ALNEVO job.
            Espera(() => Conta("SELECT QtImpAdm FROM Usuarios WHERE Id = 'ALICE'") == 3, 20);
            DataRow[] logs = Sql("SELECT * FROM LogPrinter ORDER BY Idaut").Rows.Cast<DataRow>().ToArray();
            Assert.Equal("40PRINTER@#IMPRESSAO*" + logs[0]["Idaut"], aviso);
            Assert.Equal(new object[] { 0, 1 }, logs.Select(l => l["FlagTransf"]));
            Assert.Equal("HP LaserJet 400", logs[0]["Impressora"]);
            Assert.Equal(new DateTime(2026, 12, 13, 10, 15, 2), logs[0]["DataHoraT"]);
            Assert.Equal(3, logs[0]["PaginasImpr"]);
            Assert.Equal(2, logs[0]["IdUsuario"]);
        }

        // Twenty jobs change at once while older jobs of another computer are still listed: the threads of
        // the events share the list of jobs in progress, and each job is listed once.
        [Fact]
        public void TrabalhosDeImpressaoDoWmiAlteradosAoMesmoTempo()
        {
            // 5000 jobs (ids 1000-5999) from another computer make the list long enough for the
            // twenty threads to overlap while scanning it.
            lock (Servidor.impressoes)
                Servidor.impressoes.AddRange(Enumerable.Range(1000, 5000).Select(j => new Impressao { JobId = j, Impressora = "HP LaserJet 400", Computador = @"\\PC-ADV02" }));

            // Modification events are for jobs still in progress, which are added to the shared
            // list.
            for (int job = 1; job <= 20; job++)
                new ThreadImpressao(EventoDeImpressao(job, "Peticao.docx", "__InstanceModificationEvent"));

            // A duplicated job would push the count past 20, and a lost one would keep it below.
            Espera(() => { lock (Servidor.impressoes) return Servidor.impressoes.Count(i => i.Computador == @"\\PC-ADV01") == 20; }, 20);
            lock (Servidor.impressoes)
                Assert.Equal(Enumerable.Range(1, 20), Servidor.impressoes.Where(i => i.Computador == @"\\PC-ADV01").Select(i => i.JobId).OrderBy(j => j));
        }

        // FenviZa=C with the messenger server down: the job is still logged and leaves the list of jobs in
        // progress (the thread does not die on the refused connection).
        [Fact]
        public void TrabalhoDeImpressaoDoWmiComOServidorDeMensagensForaDoAr()
        {
            // No one listens on this port, so connecting to the messenger server is refused.
            Sql("UPDATE SiseaSrv SET ServMens = '127.0.0.1', PortMens = @p0", PortaLivre().ToString());
            Servidor.parametro = Servidor.dbParametro.LerParametros();
            Servidor.fenviZaTxt = "C";

            new ThreadImpressao(EventoDeImpressao(9, "Peticao.docx"));

            Espera(() => Conta("SELECT COUNT(*) FROM LogPrinter") == 1, 20);
            // Job 9 must leave the list even though its notice could not be sent.
            Espera(() => { lock (Servidor.impressoes) return !Servidor.impressoes.Any(i => i.JobId == 9); }, 20);
        }
    }
}
