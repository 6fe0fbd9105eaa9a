using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using CamadaDados;
using Principal;
using Xunit;

using static FenviZa.Tests.StandIns;

namespace FenviZa.Tests
{
    /// <summary>
    /// Each import job run from its class against the stand-ins, on data written here: the web
    /// stand-in's files and a new catalog with one case (DesdProc 1 of Processos 1).
    /// </summary>
    public class ImportacoesTests
    {
        /// <summary>
        /// The files give this case number either like this or in its 20 digits alone; both must
        /// find DesdProc 1.
        /// </summary>
        const string Cnj = "0001234-56.2023.8.26.0100";
        // The last day of this year, on or after yesterday on any day of the year, so that
        // processosComAndamentos lists the updates dated on it.
        static readonly DateTime Dia = new DateTime(DateTime.Today.Year, 12, 31);
        static int ultimoCliente = 700;
        readonly string pasta;
        readonly int cliente;

        public ImportacoesTests()
        {
            StandIns.NovoBanco();
            pasta = StandIns.ServicosWeb();
            // Every test instance gets a different client code (701 for the first), and the data
            // files name that code.
            cliente = ++ultimoCliente;
            Sql("UPDATE Parametros SET IdCliente = @p0", cliente);
            // DataIniAndam 2026-01-01 is the start date the requests use, so updates dated before
            // it are dropped.
            Sql("UPDATE SiseaSrv SET DestImport = 'notas@escritorio.example', GeraAudiencia = 2, ConsAndAutom = 1, DataIniAndam = @p0", new DateTime(2026, 1, 1));
            Sql("INSERT INTO Processos (Titulo, Situacao) VALUES ('Cobrança', 0)");
            Sql("INSERT INTO DesdProc (IdProcesso, NrUnificado, NrProcesso, RealizaImp, Encerrado) VALUES (1, @p0, '', 1, 0)", Cnj);
            Servidor.parametro = Servidor.dbParametro.LerParametros();
        }

        // A data file of the web stand-in (it reads the records under any root element).
        void Arquivo(string nome, string registros)
        {
            // Wraps the records in a root element so the file is one XML document.
            File.WriteAllText(Path.Combine(pasta, nome), "<Dados>" + registros + "</Dados>");
        }

        int Confirmados(string nome)
        {
            // Each confirmed record gets a Confirmado attribute, so the count is the number of
            // records confirmed.
            return Regex.Matches(File.ReadAllText(Path.Combine(pasta, nome)), "Confirmado=").Count;
        }

        // The text of the job's 41ADMIN@#MENSIMP* summary, the messages before it skipped.
        static string Resumo(TcpClient requisitante)
        {
            // Two minutes allow for a whole import job to run before the summary arrives.
            requisitante.ReceiveTimeout = 120000;
            StreamReader r = new StreamReader(requisitante.GetStream(), Encoding.UTF8);
            string linha;
            while (!(linha = r.ReadLine()).StartsWith("41ADMIN@#MENSIMP*"))
                Assert.StartsWith("41ADMIN@#MENSAGEM*", linha);
            // 17 is the length of "41ADMIN@#MENSIMP*".
            return linha.Substring(17);
        }

        // The full e-mail pass (ThreadEmail) that the movement jobs start must end before the
        // next test points the program at another catalog.
        static void AguardaEmails()
        {
            // The e-mail pass is started on its own thread; this waits up to 2 s (20 × 100 ms) for
            // it to begin, otherwise the next wait could see false before the pass has started.
            for (int i = 0; i < 20 && !Servidor.executandoEmail; i++)
                Thread.Sleep(100);
            Espera(() => !Servidor.executandoEmail, 120);
        }

        void AssertAudiencia(string assunto, string inicio)
        {
            DataRow a = Sql("SELECT Subject, StartTime, IdDesdProc, IdProcesso, Idaut FROM Atividades").Rows.Cast<DataRow>().Single();
            Assert.Equal("Possível audência processo: " + assunto, a["Subject"]);
            Assert.Equal(inicio, a["StartTime"]);
            // Every appointment gets exactly one Calendario row pointing back at it.
            Assert.Equal(1, Sql("SELECT Idaut FROM Calendario WHERE IdEvento = @p0", a["Idaut"]).Rows.Count);
        }

        void AssertNotas(string fornecedor)
        {
            DataRow e = Sql("SELECT Para, Titulo, Corpo FROM EMails").Rows.Cast<DataRow>().Single();
            Assert.Equal("notas@escritorio.example", e["Para"]);
            Assert.StartsWith("Notas de Expediente - ", (string)e["Titulo"]);
            Assert.Contains(fornecedor, (string)e["Corpo"]);
        }

        [Fact]
        public void AndamentosPedidosPeloMensageiroSaoGravadosUmaVez()
        {
            Sql("INSERT INTO TabelasC (Tipo, Descricao) VALUES ('AC', 'Despacho')");
            Arquivo("requisicoes.xml", "<Requisicao Idaut=\"7\" Cliente=\"" + cliente + "\"/>");
            Arquivo("andamentos.xml", "<Processo Numero=\"" + Cnj + "\" Alerta=\"Segredo de justiça\">"
                + "<Andamento><Data>" + Dia.ToString("yyyy-MM-dd") + "</Data><Controle>4</Controle><TipoAndamento>Despacho</TipoAndamento><Historico>Cite-se.</Historico></Andamento>"
                + "<Andamento><Data>" + Dia.ToString("yyyy-MM-dd") + "</Data><Controle>5</Controle><TipoAndamento>Audiência</TipoAndamento><Historico>Audiência designada para 20/01/2027 às 14:00 (pregão até 14:30)</Historico></Andamento>"
                + "<Andamento><Data>2025-12-01</Data><Controle>3</Controle><TipoAndamento>Despacho</TipoAndamento><Historico>Antes da data pedida</Historico></Andamento></Processo>");
            TcpClient requisitante;
            // The start date 2026-01-01 drops the update dated 2025-12-01.
            new ThreadAndamentos(Par(out requisitante), "M", "ALICE", new DateTime(2026, 1, 1));

            Assert.EndsWith("Foram importados 1 processos com sucesso a partir dos 1 processados.", Resumo(requisitante));
            DataTable acs = Sql("SELECT IdProcesso, IdDesdProc, NrProcesso, Data, IdTpAcomp, Historico, Codigo, Origem, IdServico FROM AcomProc ORDER BY Idaut");
            Assert.Equal(new[] { "4", "5" }, acs.Rows.Cast<DataRow>().Select(r => r["Codigo"].ToString()));
            DataRow ac = acs.Rows[1];
            // Movements of this job carry Origem -1 and IdServico 0.
            Assert.Equal(new object[] { 1, 1, Cnj, Dia, -1, 0 }, new[] { ac["IdProcesso"], ac["IdDesdProc"], ac["NrProcesso"], ac["Data"], ac["Origem"], ac["IdServico"] });
            // "Despacho" already exists as type 1; "Audiência" has no row yet and is created as
            // type 2.
            Assert.Equal(new object[] { 1, 2 }, acs.Rows.Cast<DataRow>().Select(r => r["IdTpAcomp"]));
            Assert.Equal("Audiência", Sql("SELECT Descricao FROM TabelasC WHERE Idaut = 2 AND Tipo = 'AC'").Rows[0][0]);
            // Of "14:00 (pregão até 14:30)" only the first time, 14:00, is taken.
            AssertAudiencia(Cnj, "14:00");
            DataRow log = Sql("SELECT Idaut, Executor, TProc_Importados, TProc_Erros, TProc_Alertas, TAnd_Importados, Observacao FROM LogImportacao").Rows.Cast<DataRow>().Single();
            // One alert comes from the Alerta attribute; two updates are stored, since the third
            // is before the start date.
            Assert.Equal(new object[] { "ALICE", 1, 0, 1, 2, "" }, new[] { log["Executor"], log["TProc_Importados"], log["TProc_Erros"], log["TProc_Alertas"], log["TAnd_Importados"], log["Observacao"] });
            Assert.Contains("Segredo de justiça", (string)Sql("SELECT Alerta FROM ItemLogImp WHERE IdLogImp = @p0 AND NrProcesso = @p1", log["Idaut"], Cnj).Rows[0][0]);
            // The request is confirmed and the case stamped, so the next runs bring nothing again.
            Assert.Equal(1, Confirmados("requisicoes.xml"));
            Assert.NotEqual(DBNull.Value, Sql("SELECT UltImportacao FROM DesdProc").Rows[0][0]);
            // The e-mail pass tells DestImport of the new movements of a case with no team.
            Assert.Contains("Cite-se.", (string)Sql("SELECT Corpo FROM EMails WHERE Para = 'notas@escritorio.example' AND Titulo LIKE '%sem equipe definida%'").Rows[0][0]);
            AguardaEmails();
        }

        [Fact]
        public void BuscaLocalDeAndamentosResumeEAvisaDosAndamentosDoDia()
        {
            // A stored update dated on Dia must reach DestImport even though the search brings
            // nothing.
            Sql("INSERT INTO AcomProc (IdProcesso, IdDesdProc, NrProcesso, Data, Historico, Origem) VALUES (1, 1, @p0, @p1, 'Juntada de documentos', -1)", Cnj, Dia);
            TcpClient requisitante;
            new ThreadBuscaAndamentos(Par(out requisitante), "S", "SYS", new DateTime(1900, 1, 1));

            // The Buscador stand-in searches nothing, so no case was processed.
            Assert.Equal("Ocorreu algum problema na sua solicitação de comunicação. ", Resumo(requisitante));
            Assert.Contains("Juntada de documentos", (string)Sql("SELECT Corpo FROM EMails WHERE Para = 'notas@escritorio.example' AND Titulo LIKE '%andamentos novos%'").Rows[0][0]);
            Espera(() => !Servidor.executandoBuscaAndamentos);
            AguardaEmails();
        }

        // A recipient with no "@" in DestImport is only logged, and a hearing year of two digits is 20xx.
        [Fact]
        public void NotasDaWebJurPedidasPeloMensageiroSaoGravadasEMarcadas()
        {
            // Recipients in DestImport are separated by CRLF.
            Sql("UPDATE SiseaSrv SET DestImport = @p0", "notas@escritorio.example\r\nsecretaria");
            Servidor.parametro = Servidor.dbParametro.LerParametros();
            Arquivo("clientes.xml", "<Cliente Codigo=\"" + cliente + "\"><UsuarioWebJur>wj</UsuarioWebJur><SenhaWebJur>s1</SenhaWebJur></Cliente>");
            Arquivo("webjur.xml", "<P Usuario=\"wj\" Senha=\"s1\"><codPublicacao>11</codPublicacao><anoPublicacao>2026</anoPublicacao><numeroProcesso>00012345620238260100</numeroProcesso>"
                + "<dataPublicacao>10/12/2026</dataPublicacao><nomeVinculo>Dra. Ana</nomeVinculo><processoPublicacao>Audiência designada para 20/01/27 às 09:15</processoPublicacao><despachoPublicacao>Intimem-se.</despachoPublicacao></P>"
                + "<P Usuario=\"wj\" Senha=\"s1\"><codPublicacao>12</codPublicacao><anoPublicacao>2026</anoPublicacao><numeroProcesso>583.00.2009.123456</numeroProcesso>"
                + "<dataPublicacao>11/12/2026</dataPublicacao><nomeVinculo>Dra. Ana</nomeVinculo><processoPublicacao>Vista ao autor.</processoPublicacao><despachoPublicacao>Publique-se.</despachoPublicacao></P>");
            TcpClient requisitante;
            new ThreadWebJur(Par(out requisitante), "ALICE", new DateTime(2026, 12, 1));

            Assert.EndsWith("Foram importados 2 andamentos com sucesso a partir dos 2 processados.", Resumo(requisitante));
            DataTable acs = Sql("SELECT IdProcesso, IdDesdProc, NrProcesso, Data, IdTpAcomp, Obsv, Origem, IdServico FROM AcomProc ORDER BY Idaut");
            // WebJur notes get Origem 3; type 1 is the "Dra. Ana" row created for them.
            Assert.Equal(new object[] { 1, 1, Cnj, new DateTime(2026, 12, 10), 1, "Intimem-se.", 3, 0 }, acs.Rows[0].ItemArray);
            // A number in no CNJ form is kept, though no case has it.
            Assert.Equal(new object[] { 0, 0, "583.00.2009.123456", new DateTime(2026, 12, 11), 1, "Publique-se.", 3, -1 }, acs.Rows[1].ItemArray);
            Assert.Equal("Dra. Ana", Sql("SELECT Descricao FROM TabelasC WHERE Idaut = 1 AND Tipo = 'AC'").Rows[0][0]);
            AssertAudiencia(Cnj, "09:15");
            AssertNotas("Vista ao autor.");
            Assert.Equal(2, Confirmados("webjur.xml"));
        }

        [Fact]
        public void LoginRecusadoPelaWebJurEhInformado()
        {
            // An empty clients file leaves the client with no credentials.
            Arquivo("clientes.xml", "");
            TcpClient requisitante;
            new ThreadWebJur(Par(out requisitante), "ALICE", new DateTime(2026, 12, 1));

            Assert.StartsWith("Cliente " + cliente + " sem UsuarioWebJur cadastrado.", Resumo(requisitante));
        }

        [Fact]
        public void NotasDaAdvisePedidasPeloMensageiroSaoGravadasEMarcadas()
        {
            // A recipient entry without "@" is only logged; the others still get the notes.
            Sql("UPDATE SiseaSrv SET DestImport = @p0", "notas@escritorio.example\r\nRecepção");
            Servidor.parametro = Servidor.dbParametro.LerParametros();
            Arquivo("clientes.xml", "<Cliente Codigo=\"" + cliente + "\"><UsuarioAdvise>ad</UsuarioAdvise><SenhaAdvise>s2</SenhaAdvise><CodGrupoAdvise>3</CodGrupoAdvise></Cliente>");
            Arquivo("advise.xml", "<P Usuario=\"ad\" Senha=\"s2\"><codPublicacao>21</codPublicacao><anoPublicacao>2026</anoPublicacao><numeroProcesso>" + Cnj + "</numeroProcesso>"
                + "<dataPublicacao>10/12/2026</dataPublicacao><nomeVinculo>Dr. Rui</nomeVinculo><processoPublicacao>Audiência de conciliação em 05/02/2027 às 10:00. Local: sala 3</processoPublicacao><despachoPublicacao>Cumpra-se.</despachoPublicacao></P>");
            TcpClient requisitante;
            new ThreadAdvise(Par(out requisitante), "ALICE", new DateTime(2026, 12, 1));

            Assert.EndsWith("Foram importados 1 andamentos com sucesso a partir dos 1 processados.", Resumo(requisitante));
            // Advise notes get Origem 1.
            Assert.Equal(new object[] { 1, 1, Cnj, new DateTime(2026, 12, 10), 1, "Cumpra-se.", 1, 0 },
                Sql("SELECT IdProcesso, IdDesdProc, NrProcesso, Data, IdTpAcomp, Obsv, Origem, IdServico FROM AcomProc").Rows.Cast<DataRow>().Single().ItemArray);
            AssertAudiencia(Cnj, "10:00");
            AssertNotas("Cumpra-se.");
            Assert.Equal(1, Confirmados("advise.xml"));
        }

        [Fact]
        public void LoginRecusadoPelaAdviseEhInformadoENadaEhGravado()
        {
            Arquivo("clientes.xml", "");
            TcpClient requisitante;
            new ThreadAdvise(Par(out requisitante), "ALICE", new DateTime(2026, 12, 1));

            Assert.StartsWith("Cliente " + cliente + " sem UsuarioAdvise cadastrado.", Resumo(requisitante));
            Assert.Equal(0, Sql("SELECT Idaut FROM AcomProc").Rows.Count);
            Assert.Equal(0, Sql("SELECT Idaut FROM EMails").Rows.Count);
        }

        [Fact]
        public void NotasDaDestaqueSaoGravadasEConfirmadas()
        {
            // A blank recipient entry is skipped.
            Sql("UPDATE SiseaSrv SET DestImport = @p0", "notas@escritorio.example\r\n ");
            Servidor.parametro = Servidor.dbParametro.LerParametros();
            Arquivo("clientes.xml", "<Cliente Codigo=\"" + cliente + "\"><UsuarioDestaque>de</UsuarioDestaque><SenhaDestaque>s3</SenhaDestaque></Cliente>");
            Arquivo("destaque.xml", "<P Usuario=\"de\" Senha=\"s3\"><Codigo>31</Codigo><Data>2026-12-10T00:00:00</Data><Processo>00012345620238260100</Processo>"
                + "<Texto>Audiência una: 03/03/2027, 16:00. Sala: 4</Texto><Obs>DJE p. 4</Obs><Nome>Dra. Ana</Nome><Diario>DJSP</Diario><Pagina>4</Pagina></P>"
                + "<P Usuario=\"de\" Senha=\"s3\"><Codigo>32</Codigo><Data>2026-12-11T00:00:00</Data><Processo>583.00.2009.123456</Processo>"
                + "<Texto>Vista ao autor.</Texto><Nome>Dra. Ana</Nome><Diario>DJSP</Diario><Pagina>5</Pagina></P>");
            // The flag is raised before the job starts and is cleared by the job when it ends;
            // without it the wait below could return before any work was done.
            Servidor.executandoDestaque = true;
            // A null connection means no requester is told; the job only writes to the database.
            new ThreadDestaque(null, "SYS", DateTime.Now);
            Espera(() => !Servidor.executandoDestaque, 120);

            DataTable acs = Sql("SELECT IdProcesso, IdDesdProc, NrProcesso, Data, IdTpAcomp, Obsv, Origem, IdServico FROM AcomProc ORDER BY Idaut");
            // Destaque notices get Origem 2 and type 0.
            Assert.Equal(new object[] { 1, 1, Cnj, new DateTime(2026, 12, 10), 0, "DJE p. 4", 2, 0 }, acs.Rows[0].ItemArray);
            // A notice with no observation is stored and sent too.
            Assert.Equal(new object[] { 0, 0, "583.00.2009.123456", new DateTime(2026, 12, 11), 0, "", 2, -1 }, acs.Rows[1].ItemArray);
            // The notice has no movement type: none is made up.
            Assert.Equal(0, Sql("SELECT Idaut FROM TabelasC").Rows.Count);
            AssertAudiencia(Cnj, "16:00");
            AssertNotas("DJE p. 4");
            AssertNotas("Vista ao autor.");
            Assert.Equal(2, Confirmados("destaque.xml"));
        }

        [Fact]
        public void LoginRecusadoPelaDestaqueEhInformado()
        {
            Arquivo("clientes.xml", "");
            TcpClient requisitante;
            new ThreadDestaque(Par(out requisitante), "ALICE", DateTime.Now);

            Assert.StartsWith("Cliente " + cliente + " sem UsuarioDestaque cadastrado.", Resumo(requisitante));
            Assert.Equal(0, Sql("SELECT Idaut FROM AcomProc").Rows.Count);
        }

        [Fact]
        public void PublicacoesDaSolucionareSaoGravadasEConfirmadas()
        {
            Arquivo("solucionare.xml", "<Solucionare Cliente=\"" + cliente + "\"><codPublicacao>41</codPublicacao><hashPublicaco>a1b2</hashPublicaco><numProcesso>00012345620238260100</numProcesso>"
                + "<dataPublicacao>2026-12-10</dataPublicacao><dataDisponibilizacao>2026-12-09</dataDisponibilizacao><conteudoPublicacao>Audiência redesignada: 04/04/2027 às 13:00. Local: Fórum Central</conteudoPublicacao>"
                + "<siglaDiario>DJSP</siglaDiario><numEdicao>3</numEdicao><esferaDiario>E</esferaDiario><estado>SP</estado><nomeDiario>Diário</nomeDiario><nomePesquisado>Ana</nomePesquisado>"
                + "<oab>123</oab><termoPesquisado>Ana</termoPesquisado><uf>SP</uf><vara>2ª Vara</vara></Solucionare>"
                // A hearing day with no year, in a text that starts with its case number: no appointment.
                + "<Solucionare Cliente=\"" + cliente + "\"><codPublicacao>42</codPublicacao><hashPublicaco>c3d4</hashPublicaco><numProcesso>00123456720268260100</numProcesso>"
                + "<dataPublicacao>2026-12-10</dataPublicacao><dataDisponibilizacao>2026-12-09</dataDisponibilizacao><conteudoPublicacao>0012345-67.2026.8.26.0100 - Audiência de conciliação designada para 10/05, às 14:00</conteudoPublicacao>"
                + "<siglaDiario>DJSP</siglaDiario><numEdicao>3</numEdicao><esferaDiario>E</esferaDiario><estado>SP</estado><nomeDiario>Diário</nomeDiario><nomePesquisado>Ana</nomePesquisado>"
                + "<oab>123</oab><termoPesquisado>Ana</termoPesquisado><uf>SP</uf><vara>2ª Vara</vara></Solucionare>");
            Servidor.executandoSolucionare = true;
            new ThreadSolucionare(null, "SYS", DateTime.Now);
            Espera(() => !Servidor.executandoSolucionare, 120);

            DataTable acs = Sql("SELECT IdDesdProc, NrProcesso, Data, Codigo, Origem, Diario, Obsv FROM AcomProc ORDER BY Idaut");
            Assert.Equal(2, acs.Rows.Count);
            DataRow ac = acs.Rows[0];
            // The hash becomes the Codigo and Origem is 9; Diario joins siglaDiario and numEdicao
            // as "DJSP | Ed. 3". NrProcesso is kept as received.
            Assert.Equal(new object[] { 1, "00012345620238260100", new DateTime(2026, 12, 10), "a1b2", 9, "DJSP | Ed. 3" }, ac.ItemArray.Take(6));
            Assert.Contains("[Vara] 2ª Vara", (string)ac["Obsv"]);
            AssertAudiencia(Cnj, "13:00");
            Assert.Equal(2, Confirmados("solucionare.xml"));
        }

        [Fact]
        public void AndamentosDaSolucionareDoClienteSaoGravadosEConfirmados()
        {
            Arquivo("solucionare-andamentos.xml", "<Andamento Cliente=\"" + cliente + "\"><Historico>Audiência marcada para 06/05/2027 às 15:00, em substituição à das 16:45</Historico>"
                + "<NrProcesso>" + Cnj + "</NrProcesso><Data>2026-12-10</Data><Controle>55</Controle></Andamento>"
                // A hearing day with no year, in a text that starts with its case number: no appointment.
                + "<Andamento Cliente=\"" + cliente + "\"><Historico>0012345-67.2026.8.26.0100 - Audiência de conciliação designada para 10/05, às 14:00</Historico>"
                + "<NrProcesso>0012345-67.2026.8.26.0100</NrProcesso><Data>2026-12-10</Data><Controle>56</Controle></Andamento>");
            Servidor.executandoSolucionareAndamento = true;
            new ThreadSolucionareAndamento(null, "SYS");
            Espera(() => !Servidor.executandoSolucionareAndamento, 120);

            DataTable acs = Sql("SELECT IdProcesso, IdDesdProc, NrProcesso, Data, Origem, Diario, IdServico FROM AcomProc ORDER BY Idaut");
            Assert.Equal(2, acs.Rows.Count);
            // Of "15:00 ... à das 16:45" only the first time counts.
            Assert.Equal(new object[] { 1, 1, Cnj, new DateTime(2026, 12, 10), -1, "Via WebService Alnevo", 0 }, acs.Rows[0].ItemArray);
            AssertAudiencia(Cnj, "15:00");
            Assert.Equal(2, Confirmados("solucionare-andamentos.xml"));
        }

        [Fact]
        public void IndicesDoDiaVaoParaACotacaoDeCadaMoeda()
        {
            // Each currency is matched to the day's indices through Referencia1: 3, 11 and 0.
            Sql("INSERT INTO TabelasC (Tipo, Descricao, Referencia1) VALUES ('MD', 'Dólar compra', 3)");
            Sql("INSERT INTO TabelasC (Tipo, Descricao, Referencia1) VALUES ('MD', 'Euro médio', 11)");
            Sql("INSERT INTO TabelasC (Tipo, Descricao, Referencia1) VALUES ('MD', 'Real', 0)");
            Arquivo("indices.xml", "<Indice Data=\"" + DateTime.Today.ToString("yyyy-MM-dd") + "\"><DolarOC>5.1234</DolarOC><EuroC>6.10</EuroC><EuroV>6.20</EuroV></Indice>");
            Servidor.executandoBuscaIndFinanceiro = true;
            new ThreadIndFinanceiro();
            Espera(() => !Servidor.executandoBuscaIndFinanceiro, 120);

            DataRow c = Sql("SELECT Data, Valor0, Valor1, Valor2 FROM Cotacoes").Rows.Cast<DataRow>().Single();
            // Reference 3 takes DolarOC, 5.1234. Reference 11 takes the mean of EuroC and EuroV,
            // (6.10 + 6.20) / 2 = 6.15. Reference 0 gets no value, so its column stays null.
            Assert.Equal(new object[] { DateTime.Today, 5.1234m, 6.15m, DBNull.Value }, new[] { c["Data"], Convert.ToDecimal(c["Valor0"]), Convert.ToDecimal(c["Valor1"]), c["Valor2"] });
        }
    }
}
