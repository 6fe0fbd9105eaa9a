using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using CamadaDados;
using CamadaMetadados;
using Xunit;

using static FenviZa.Tests.StandIns;

namespace FenviZa.Tests
{
    /// <summary>
    /// The data layer's jobs against the SQL Server stand-in, each on a new catalog.
    /// </summary>
    public class CamadaDadosTests
    {
        public CamadaDadosTests()
        {
            StandIns.NovoBanco();
        }

        [Fact]
        public void ParametrosDoBackupSaoLidosDeVolta()
        {
            DateTime quando = new DateTime(2024, 3, 5, 22, 30, 15);
            new DBParametro().atualizarSiseaSrv(quando, 4);

            Parametro p = new DBParametro().LerParametros();

            Assert.Equal(quando, p.UltBackup);
            Assert.Equal(4, p.ContBackup);
        }

        // An import hour stored without its leading zero, alone or with minutes, is read as that hour.
        [Fact]
        public void HoraDeImportacaoSemZeroAEsquerdaEhLida()
        {
            Sql("UPDATE SiseaSrv SET HoraImport = '9'");
            Assert.Equal("0900", new DBParametro().LerParametros().HoraImport);
            Sql("UPDATE SiseaSrv SET HoraImport = '930'");
            Assert.Equal("0900", new DBParametro().LerParametros().HoraImport);
        }

        [Fact]
        public void AndamentoIncluidoEhAchadoPeloHash()
        {
            Andamento a = new Andamento { IdDesdProc = 1, Data = DateTime.Now, Historico = "Juntada", CodigoHash = "9F3A", Origem = 9 };

            Assert.True(new DBAndamento().incluir(a) > 0);
            Assert.True(new DBAndamento().consultaCodigoHash("9f3a", 9));
            Assert.False(new DBAndamento().consultaCodigoHash("9f3a", 1));
        }

        [Fact]
        public void BilheteGravadoEhAchadoComoAnterior()
        {
            DateTime quando = new DateTime(2024, 3, 5, 9, 15, 0);
            int primeiro = new DBBilhete().gravarBilhetes(new Bilhete { DataHora = quando, Ramal = "201", Numero = "5551234", Valor = 1.25 });
            new DBBilhete().gravarBilhetes(new Bilhete { DataHora = quando, Ramal = "202", Numero = "5551234" });

            Bilhete b = new DBBilhete().buscaBilheteAnterior("5551234", "202");

            Assert.Equal(primeiro, b.Idaut);
            Assert.Equal(quando, b.DataHora);
            Assert.Equal(1.25, b.Valor);
        }

        [Fact]
        public void EmailNaFilaEhMarcadoComoEnviado()
        {
            string corpo = new string('é', 100000);
            new DBEmail().IncluirEmail(new Email { TpTab = "N", Tipo = "S", Titulo = "Aviso", Para = "a@b.c", DataHora = DateTime.Now, Formato = "H", Corpo = corpo });

            Email e = new DBEmail().BuscaEmails().Single();
            Assert.Equal(corpo, e.Corpo);
            Assert.True(new DBEmail().atualizaStatusEnv(e.Idaut, 1, DateTime.Now, "", "N"));
            Assert.Empty(new DBEmail().BuscaEmails());
        }

        [Fact]
        public void UltimoLogDeImpressaoEhODoDia()
        {
            DateTime dia = new DateTime(2024, 3, 5, 10, 0, 0);
            foreach (var log in new[] { Tuple.Create(7, dia), Tuple.Create(9, dia.AddHours(5)), Tuple.Create(20, dia.AddDays(1)) })
                new DBLogPrinter().gravarLogPrinter(new LogPrinter { Id = log.Item1, DataHoraT = log.Item2, ServidorImpNr = 1 });

            Assert.Equal(9, new DBLogPrinter().retornaUltimoLogId(dia, 1));
            Assert.Equal(0, new DBLogPrinter().retornaUltimoLogId(dia.AddDays(2), 1));
        }

        [Fact]
        public void CotacaoDoDiaEhGravada()
        {
            new DBCotacao().incluir(new List<Cotacao> { new Cotacao { NrValor = 0, Referencia = 1, Valor = 5.25m } }, "5/3/2024");

            Assert.True(new DBCotacao().consultaData("5/3/2024"));
            Assert.False(new DBCotacao().consultaData("6/3/2024"));
        }

        [Fact]
        public void CompromissoDeHojeVaiParaOsAlertas()
        {
            Sql("INSERT INTO Contatos (Nome, Email) VALUES (@p0, @p1)", "Ana", "ana@x.com");
            Sql("UPDATE Usuarios SET IdContato = 1 WHERE Idaut = 1");
            new DBCalendario().IncluirCompromisso(new Calendario { IdUsuario = 1, Modo = "0", Assunto = "Audiência", TipoEvento = "A",
                Lembrete = "0", StartDate = DateTime.Today, EndDate = DateTime.Today, StartTime = "09:00" });

            Calendario c = new DBCalendario().BuscaCompromissos(1).Single();

            Assert.Equal("Audiência", c.Assunto);
            Assert.Equal("Normal", c.Modo);
            Assert.Equal("ana@x.com", c.Email);
        }

        // TOP(1) inside a subquery (origem 9: the newest code) and MAX of CAST over numeric codes
        // only (other origins: 41, not the text maximum "7"); the case number is found without
        // its dots and dash through LIKE '%' + @p + '%'.
        [Fact]
        public void ComplementaDadosLeOUltimoControle()
        {
            Sql("INSERT INTO DesdProc (NrUnificado) VALUES (@p0)", "0001234-56.2024.8.26.0100");
            foreach (var a in new[] { Tuple.Create("41", 1), Tuple.Create("7", 1), Tuple.Create("9f3a", 9), Tuple.Create("5", 9) })
                Sql("INSERT INTO AcomProc (IdDesdProc, Codigo, Origem) VALUES (1, @p0, @p1)", a.Item1, a.Item2);
            Processo p9 = new Processo { NrUnificado = "00012345620248260100" };
            Processo p1 = new Processo { NrUnificado = "00012345620248260100" };

            new DBProcesso().complementaDados(p9, 9);
            new DBProcesso().complementaDados(p1, 1);

            Assert.Equal(1, p9.Idaut);
            Assert.Equal(5, p9.UltControle);
            Assert.Equal(41, p1.UltControle);
        }

        // GETDATE() - 0.5: a case imported an hour ago waits, one imported 13 hours ago is due. Its
        // last control is the highest numeric code, a Solucionare (origem 9) hash left out.
        [Fact]
        public void ProcessosImportadosHaMaisDeMeioDiaSaoBaixados()
        {
            foreach (int horas in new[] { 1, 13 })
                Sql("INSERT INTO DesdProc (NrProcesso, UltImportacao, RealizaImp) VALUES (@p0, @p1, 1)", "h" + horas, DateTime.Now.AddHours(-horas));
            foreach (var a in new[] { Tuple.Create("41", -1), Tuple.Create("9f3a", 9) })
                Sql("INSERT INTO AcomProc (IdDesdProc, Codigo, Origem) VALUES (2, @p0, @p1)", a.Item1, a.Item2);

            List<Processo> ps = new DBProcesso().baixarProcessos("");

            Assert.Equal(new[] { "h13" }, ps.Select(p => p.NrProcesso));
            Assert.Equal(41, ps[0].UltControle);
        }

        // Updates from midnight yesterday on are listed, older ones not. The first of January next
        // year has a day and a month below yesterday's, as today has on the first of a month.
        [Fact]
        public void AndamentosDesdeOntemSaoListados()
        {
            Sql("INSERT INTO Processos (Titulo, Situacao) VALUES ('Cobrança', 0)");
            Sql("INSERT INTO DesdProc (IdProcesso, NrProcesso) VALUES (1, '123/2026')");
            foreach (var a in new[] { Tuple.Create("Citação", new DateTime(DateTime.Today.Year + 1, 1, 1)), Tuple.Create("Vista", DateTime.Today.AddDays(-2)) })
                Sql("INSERT INTO AcomProc (IdDesdProc, Data, Historico, Origem) VALUES (1, @p0, @p1, 1)", a.Item2, a.Item1);

            List<Processo> ps = new DBProcesso().processosComAndamentos();

            Assert.Equal(new[] { "Citação" }, ps.Single().Andamentos.Select(a => a.Historico));
        }

        // A stalled case with no team is listed (IdEquipe 0), for DestImport.
        [Fact]
        public void ProcessoParadoSemEquipeEhListado()
        {
            Sql("INSERT INTO Processos (Titulo, Situacao) VALUES ('Cobrança', 0)");
            Sql("INSERT INTO DesdProc (IdProcesso, NrProcesso, Encerrado) VALUES (1, '123/2026', 0)");
            Sql("INSERT INTO LitisCons (IdProcesso, Principal, NrPasta) VALUES (1, 1, 'P-7')");

            Processo p = new DBProcesso().processosParados(30).Single();

            Assert.Equal(new object[] { 1, 0, "P-7" }, new object[] { p.Idaut, p.IdEquipe, p.NrPasta });
        }

        // A paid reimbursement whose requester has no person row is still listed, with person 0.
        [Fact]
        public void DebiteSemSolicitanteEhListado()
        {
            Sql("INSERT INTO MovFinan (Data) VALUES (@p0)", DateTime.Today.AddDays(-10));
            Sql("INSERT INTO Debites (IdPagamento, IdPesSol, Data, Valor) VALUES (1, 99, @p0, 12.5)", DateTime.Today.AddDays(-20));

            DebitePendente d = new DBDebitePendente().debitesPendentes(7).Single();

            Assert.Equal(new object[] { 0, 1, 12.5 }, new object[] { d.IdPessoa, d.IdDebite, d.Valor });
        }

        // Text compares ignore case and trailing blanks, as under SQL Server's default collation.
        [Fact]
        public void TipoDeAndamentoEhAchadoSemDistinguirCaixa()
        {
            int id = new DBTabelasC().incluir(new TabelasC { Tipo = "AC", Descricao = "Despacho " });

            Assert.Equal(id, new DBTabelasC().buscarPorDescricao("DESPACHO").Idaut);
        }
    }
}
