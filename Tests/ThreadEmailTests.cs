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
using System.Xml;
using CamadaDados;
using Principal;
using Xunit;

using static FenviZa.Tests.StandIns;

namespace FenviZa.Tests
{
    /// <summary>
    /// The e-mail jobs, each run through ThreadEmail (built directly: the timer starts it only with
    /// a licence) on a new catalog, with the SMTP sink standing for the mail server and for SES.
    /// </summary>
    public class ThreadEmailTests
    {
        /// <summary>
        /// Read once when the class loads, so tests that also use DateTime.Now assume the run stays
        /// within one day.
        /// </summary>
        static readonly DateTime Hoje = DateTime.Today;

        public ThreadEmailTests()
        {
            // xUnit builds a new instance for each test, so every test starts on a fresh catalog.
            StandIns.NovoBanco();
            // DiasEnvioAtraso holds one flag per weekday, Monday first, so '1111111' lets the
            // overdue reports go every day. DataUEAniv set to today keeps the birthday list out of
            // tests that don't expect it.
            Sql("UPDATE SiseaSrv SET HostSMTP = '127.0.0.1', PortSMTP = @p0, AutentSMTP = 0, NomeRem = 'Cobranca', EMailRem = 'cobranca@fenviza.test', " +
                "SenhaCobr = 'x', EMailResp = 'resp@fenviza.test', DiasEnvioAtraso = '1111111', DataUEAniv = @p1", StandIns.Smtp(), Hoje);
            Servidor.alertaCompr = "0";
            // 'S' sends a row that has an IdUsuario from that user's own ContaSMTP account, as the
            // first test shows.
            Servidor.EmailsSMTPUserTxt = "N";
        }

        static int Id(string insert, params object[] valores)
        {
            // Run in the same batch as the insert, so @@Identity is the Idaut that insert made.
            return Convert.ToInt32(Sql(insert + " SELECT @@Identity", valores).Rows[0][0]);
        }

        // A person (a lawyer who keeps timesheets) with one contact; returns the Pessoas Idaut and
        // gives the contact's.
        static int Pessoa(string nome, string email, out int contato)
        {
            // Id is the upper-cased name, and later lookups such as the one on Usuarios find
            // people by it.
            int pessoa = Id("INSERT INTO Pessoas (Id, Classe, ControleTime, Status) VALUES (@p0, 'A', 1, 0)", nome.ToUpper());
            contato = Id("INSERT INTO Contatos (IdPessoa, Nome, Email, Status) VALUES (@p0, @p1, @p2, 0)", pessoa, nome, email);
            return pessoa;
        }

        static int Usuario(string nome, string email, string ramal = null)
        {
            int contato;
            Pessoa(nome, email, out contato);
            // The cast lets ?? join string and DBNull, so a missing extension is stored as NULL.
            return Id("INSERT INTO Usuarios (Id, IdContato, Status, InibeAlertas, RamalInt) VALUES (@p0, @p1, 0, 0, @p2)", nome.ToUpper(), contato, (object)ramal ?? DBNull.Value);
        }

        // One pass of ThreadEmail as the timer starts it, with the settings read again first;
        // viradaDia is the timer's alterouHora (the first tick of a day).
        static void Passe(bool viradaDia)
        {
            // Read on every pass, so updates a test makes after the constructor reach the job.
            Servidor.parametro = new DBParametro().LerParametros();
            // Set before the job starts: the pass clears it when done, and the wait below ends on
            // that.
            Servidor.executandoEmail = true;
            new ThreadEmail(viradaDia);
            Espera(() => !Servidor.executandoEmail);
        }

        // The day's first pass queues the reports; the next pass sends them.
        static void Dia()
        {
            Passe(true);
            Passe(false);
        }

        static int Fila(string tpTab, string para, int idUsuario = 0)
        {
            // StatusEnv 0 is a queued row waiting to be sent.
            return Id("INSERT INTO EMails (IdUsuario, TpTab, Titulo, Para, CCopia, Corpo, StatusEnv, DataHora) VALUES (@p0, @p1, 'Aviso', @p2, '', '<b>corpo</b>', 0, @p3)",
                idUsuario, tpTab, para, DateTime.Now);
        }

        static string Estado(string tabela, int idaut)
        {
            DataRow r = Sql("SELECT StatusEnv, MensErro FROM " + tabela + " WHERE Idaut = @p0", idaut).Rows[0];
            // As "StatusEnv|MensErro", e.g. "1|OK" once sent or "2|" and the reason on failure.
            return r["StatusEnv"] + "|" + r["MensErro"];
        }

        // The message the SMTP sink got for this address and subject (subject and body decoded).
        static string Recebida(string para, string assunto)
        {
            string m;
            lock (StandIns.Mensagens)
                m = StandIns.Mensagens.Select(Decodifica).FirstOrDefault(x => x.Contains("RCPT:<" + para + ">") && x.Contains("\nSubject: " + assunto + "\n"));
            Assert.True(m != null, "no message to " + para + " titled " + assunto);
            return m;
        }

        // A report queued for this address went out: its EMails row says so and the sink got it.
        static string Enviado(string para, string assunto)
        {
            // Single: the report must be queued exactly once for this address and title.
            DataRow r = (DataRow)Assert.Single(Sql("SELECT StatusEnv, MensErro FROM EMails WHERE Para = @p0 AND Titulo = @p1", para, assunto).Rows);
            Assert.Equal("1|OK", r["StatusEnv"] + "|" + r["MensErro"]);
            return Recebida(para, assunto);
        }

        static string Decodifica(string m)
        {
            // Q-encoded words: "=C3=A7" gives bytes C3 A7, which UTF-8 reads as "ç"; "_" stands
            // for a space.
            m = Regex.Replace(m, @"=\?utf-8\?Q\?(.*?)\?=", x =>
            {
                List<byte> b = new List<byte>();
                string s = x.Groups[1].Value;
                for (int i = 0; i < s.Length; i++)
                {
                    // The i += 2 and the loop's i++ together step over "=" and both hex digits.
                    if (s[i] == '=') { b.Add(Convert.ToByte(s.Substring(i + 1, 2), 16)); i += 2; }
                    else b.Add((byte)(s[i] == '_' ? ' ' : s[i]));
                }
                return Encoding.UTF8.GetString(b.ToArray());
            });
            // A base64 body starts after the blank line that ends its part headers; line breaks
            // are removed before decoding.
            m = Regex.Replace(m, @"(?<=Content-Transfer-Encoding: base64\n(?:[^\n]+\n)*\n)[A-Za-z0-9+/=\n]+", x => Encoding.UTF8.GetString(Convert.FromBase64String(x.Value.Replace("\n", ""))), RegexOptions.IgnoreCase);
            // HTML entities are decoded so the asserts can use plain text.
            return WebUtility.HtmlDecode(m);
        }

        [Fact]
        public void FilaSaiPorSmtpComAnexosCampanhaEContaDoUsuario()
        {
            string docs = Path.Combine(StandIns.SqlPasta, "docs");
            Sql("UPDATE Parametros SET DirDocumentos = @p0", docs);
            Sql("UPDATE SiseaSrv SET NomeEMkt = 'Marketing', EmailEMkt = 'mkt@fenviza.test', SenhaEMkt = 'y', ERespEMkt = 'resp-mkt@fenviza.test'");
            // Two addresses split by ";" and the CC must all become recipients of one message.
            int f = Id("INSERT INTO EMails (TpTab, Titulo, Para, CCopia, Corpo, StatusEnv, DataHora) VALUES ('F', 'Cobrança', 'dest@fenviza.test; outro@fenviza.test', 'cc@fenviza.test', '<b>Fatura</b>', 0, @p0)", DateTime.Now);
            // Files in DirDocumentos\EMAILS\<Idaut> go out as attachments of that row.
            Directory.CreateDirectory(Path.Combine(docs, "EMAILS", f.ToString()));
            File.WriteAllText(Path.Combine(docs, "EMAILS", f.ToString(), "peticao.txt"), "texto da petição");
            int r = Fila("R", "rec@fenviza.test");
            Sql("UPDATE EMails SET Anexo = @p0, NomeAnexo = 'boleto.txt' WHERE Idaut = @p1", Encoding.UTF8.GetBytes("linha digitável"), r);
            // A 'C' row has no Para: each DestEmailM row is sent with its own body, and the 'C'
            // row ends as "1|" with no message.
            int c = Id("INSERT INTO EMails (TpTab, Titulo, StatusEnv) VALUES ('C', 'Novidades', 0)");
            int contato;
            Pessoa("Cli", "cli@fenviza.test", out contato);
            int d = Id("INSERT INTO DestEmailM (IdEmail, IdContato, Destinat, Corpo, StatusEnv) VALUES (@p0, @p1, 'cli@fenviza.test', 'Oferta para Cli', 0)", c, contato);
            int p = Fila("P", "juiz@fenviza.test", Usuario("Ana", "ana@fenviza.test"));
            Sql("UPDATE Contatos SET ContaSMTP = 'ana', SenhaSMTP = 'z' WHERE Nome = 'Ana'");
            Servidor.EmailsSMTPUserTxt = "S";

            Passe(false);

            string mf = Recebida("dest@fenviza.test", "Cobrança");
            Assert.Contains("RCPT:<outro@fenviza.test>", mf);
            Assert.Contains("RCPT:<cc@fenviza.test>", mf);
            Assert.Contains("From: \"Cobranca\" <cobranca@fenviza.test>", mf);
            Assert.Contains("Reply-To: resp@fenviza.test", mf);
            Assert.Contains("peticao.txt", mf);
            Assert.Contains("texto da petição", mf);
            Assert.Contains("linha digitável", Recebida("rec@fenviza.test", "Aviso"));
            string mc = Recebida("cli@fenviza.test", "Novidades");
            Assert.Contains("From: \"Marketing\" <mkt@fenviza.test>", mc);
            Assert.Contains("Oferta para Cli", mc);
            Assert.Contains("From: \"Ana\" <ana@fenviza.test>", Recebida("juiz@fenviza.test", "Aviso"));
            foreach (int id in new[] { f, r, p })
                Assert.Equal("1|OK", Estado("EMails", id));
            Assert.Equal("1|OK", Estado("DestEmailM", d));
            Assert.Equal("1|", Estado("EMails", c));
            Assert.NotNull(Sql("SELECT DataHoraEnv FROM EMails WHERE Idaut = @p0", f).Rows[0][0] as DateTime?);
        }

        [Fact]
        public void EnderecoSemArrobaFicaComStatus2EMotivo()
        {
            // No "@": the row gets status 2 with the reason, and nothing reaches the sink.
            int id = Fila("F", "secretaria");

            Passe(false);

            Assert.Equal("2|E-mail inválido para o usuário secretaria(secretaria).", Estado("EMails", id));
            Assert.Empty(StandIns.Mensagens);
        }

        [Fact]
        public void ErroDoServidorSmtpFicaNaLinhaEEhAvisadoAoServico()
        {
            string web = StandIns.ServicosWeb();
            // A free port is taken and closed again, so the SMTP connection is refused and
            // SmtpException follows.
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int fechada = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            Sql("UPDATE SiseaSrv SET PortSMTP = @p0", fechada);
            // A client code of its own finds this test's alert among any others.
            Sql("UPDATE Parametros SET IdCliente = 8101");
            int id = Fila("F", "dest@fenviza.test");

            Passe(false);

            Assert.StartsWith("2|ERRO: System.Net.Mail.SmtpException", Estado("EMails", id));
            XmlDocument alertas = new XmlDocument();
            alertas.Load(Path.Combine(web, "alertas.xml"));
            XmlElement a = (XmlElement)Assert.Single(alertas.SelectNodes("/Alertas/AlertasFenviZa[codCliente='8101']").Cast<XmlNode>());
            Assert.Contains("Problema no envio de e-mails", a["mensagem"].InnerText);
            Assert.Contains("dest@fenviza.test", a["mensagem"].InnerText);
            Assert.Equal("M", a["origem"].InnerText);
            Assert.Equal("ERRO", a["nivel"].InnerText);
        }

        [Fact]
        public void ErroDoServidorSmtpComServicoForaDoArTerminaOPasse()
        {
            StandIns.ServicosWeb();
            int fechada = PortaLivre();
            Sql("UPDATE SiseaSrv SET PortSMTP = @p0", fechada);
            Sql("UPDATE Parametros SET IdCliente = 8102");
            int id = Fila("F", "dest@fenviza.test");
            // The web service URL uses the closed port too, so sending the error report fails as
            // well.
            Principal.Properties.Settings.Default["Principal_Alnevo_AlnevoWS"] = "http://127.0.0.1:" + fechada + "/AlnevoWS.asmx";
            try
            {
                // The pass ends (executandoEmail false again) although the error report cannot be sent.
                Passe(false);
            }
            finally
            {
                StandIns.ServicosWeb();
            }

            Assert.StartsWith("2|ERRO: System.Net.Mail.SmtpException", Estado("EMails", id));
        }

        [Fact]
        public void LembreteVencidoVaiAoUsuarioEEhMarcado()
        {
            int usuario = Usuario("Ana", "ana@fenviza.test");
            int atividade = Id("INSERT INTO Atividades (Subject, Notes, StartDate, StartTime) VALUES ('Reunião', 'Levar contrato', @p0, '14:00')", Hoje);
            // ProximoAviso a minute in the past makes the reminder due.
            int cal = Id("INSERT INTO Calendario (IdUsuario, TipoEvento, IdEvento, Lembrete, ProximoAviso) VALUES (@p0, 'A', @p1, 2, @p2)", usuario, atividade, DateTime.Now.AddMinutes(-1));

            // The first pass queues the reminder as an 'L' row; the second sends it.
            Passe(false);
            Passe(false);

            string m = Enviado("ana@fenviza.test", "Reunião");
            Assert.Contains("From: \"Alnevo Alertas\" <no-reply@mailer.example>", m);
            Assert.Contains("Levar contrato", m);
            Assert.Equal("L", Sql("SELECT TpTab FROM EMails WHERE IdTabela = @p0", cal).Rows[0][0]);
            Assert.IsType<DateTime>(Sql("SELECT EnvioEmail FROM Calendario WHERE Idaut = @p0", cal).Rows[0][0]);
        }

        [Fact]
        public void AniversariantesDoDiaVaoAoDestinoEADataEhGravada()
        {
            // DataUEAniv set to yesterday means today's birthdays are not yet sent; the job then
            // writes today's date.
            Sql("UPDATE SiseaSrv SET DestAniv = 'aniv@fenviza.test', DataUEAniv = @p0", Hoje.AddDays(-1));
            int contato;
            Pessoa("Bia", "bia@fenviza.test", out contato);
            Sql("UPDATE Contatos SET DiaNasc = @p0, MesNasc = @p1 WHERE Idaut = @p2", Hoje.Day, Hoje.Month, contato);

            Passe(false);
            Passe(false);

            // Day and month appear without padding, e.g. "5/3".
            Assert.Contains("bia@fenviza.test", Enviado("aniv@fenviza.test", "Alnevo - Aniversariantes do dia - " + Hoje.Day + "/" + Hoje.Month));
            Assert.Equal(Hoje, Sql("SELECT DataUEAniv FROM SiseaSrv").Rows[0][0]);
        }

        [Fact]
        public void ParcelasDoDiaSaemSoNaViradaDoDia()
        {
            // No alert days set (NULL, as in a new catalog): the day's pass still ends.
            Sql("UPDATE SiseaSrv SET DestFluxoC = 'fin@fenviza.test', DiasEnvioAtraso = NULL");
            int contato;
            int cliente = Pessoa("Cliente Oito", "", out contato);
            int partido = Id("INSERT INTO Partidos (IdCliente, Status) VALUES (@p0, 0)", cliente);
            // UsaCheque 2 is shown as "boleto", and the single installment as "1/1".
            Sql("INSERT INTO EventosCobr (IdRegraC, Vencimento, NrParcela, UsaCheque, Valor) VALUES (@p0, @p1, 1, 2, 150)", partido, Hoje);

            // Without the day's first tick nothing is queued.
            Passe(false);
            Assert.Equal(0, Sql("SELECT COUNT(*) FROM EMails").Rows[0][0]);
            Dia();

            string m = Enviado("fin@fenviza.test", "Alnevo - Vencimento de Parcelas em Contratos do dia");
            Assert.Contains("<td align='center'>CLIENTE OITO</td><td align='center'>Cliente Oito</td><td align='center'>1/1</td><td align='center'>boleto</td>", m);
            Assert.Contains("150,00", m);
        }

        [Fact]
        public void AgendaDoDiaVaiACadaUsuarioComOsSeusCompromissos()
        {
            // EMailCompr 1 turns the daily agenda on.
            Sql("UPDATE SiseaSrv SET EMailCompr = 1");
            var usuarios = new[] { Tuple.Create("Ana", "Audiência"), Tuple.Create("Beto", "Perícia") };
            // The first user's address is not valid: only that user goes without the agenda.
            Sql("INSERT INTO Calendario (IdUsuario, TipoEvento, IdEvento) VALUES (@p0, 'A', @p1)", Usuario("Caio", "caio"),
                Id("INSERT INTO Atividades (Subject, StartDate, StartTime, Status, Modo) VALUES ('Prazo', @p0, '10:00', 0, 0)", Hoje));
            foreach (var u in usuarios)
            {
                int atividade = Id("INSERT INTO Atividades (Subject, StartDate, StartTime, Status, Modo) VALUES (@p0, @p1, '09:00', 0, 0)", u.Item2, Hoje);
                Sql("INSERT INTO Calendario (IdUsuario, TipoEvento, IdEvento) VALUES (@p0, 'A', @p1)", Usuario(u.Item1, u.Item1.ToLower() + "@fenviza.test"), atividade);
            }

            Dia();

            string titulo = "Alnevo - Relação de compromissos agendados para o dia " + Conversores.MontaData(DateTime.Now);
            foreach (var u in usuarios)
            {
                string m = Enviado(u.Item1.ToLower() + "@fenviza.test", titulo);
                Assert.Contains("Prezado(a) " + u.Item1 + ",", m);
                Assert.Contains(u.Item2, m);
                Assert.DoesNotContain(usuarios.Single(o => o != u).Item2, m);
                // EMails.IdUsuario holds the user's IdContato, not the Usuarios Idaut.
                Assert.Equal(Sql("SELECT IdContato FROM Usuarios WHERE Id = @p0", u.Item1.ToUpper()).Rows[0][0], Sql("SELECT IdUsuario FROM EMails WHERE Para = @p0", u.Item1.ToLower() + "@fenviza.test").Rows[0][0]);
            }
        }

        [Fact]
        public void AndamentosNovosVaoAoDestinoDeImportacao()
        {
            // A blank line and one without "@" in the list do not stop the mail to the others.
            Sql("UPDATE SiseaSrv SET DestImport = @p0", "imp@fenviza.test\r\n \r\nsecretaria");
            int processo = Id("INSERT INTO Processos (Titulo, Situacao) VALUES ('Ação de cobrança', 0)");
            int desd = Id("INSERT INTO DesdProc (IdProcesso, NrProcesso) VALUES (@p0, '123')", processo);
            Sql("INSERT INTO LitisCons (IdProcesso, Principal, NrPasta) VALUES (@p0, 1, 'P-1')", processo);
            // Origem 9 is shown as "Diário Oficial".
            Sql("INSERT INTO AcomProc (IdDesdProc, NrProcesso, Data, Origem, Historico) VALUES (@p0, '123', @p1, 9, 'Juntada de petição')", desd, Hoje.AddDays(-1));

            Dia();

            string m = Enviado("imp@fenviza.test", "Alnevo - Processos com andamentos novos (sem equipe definida e/ou processo não cadastrado)");
            Assert.Contains("Titulo: Ação de cobrança<BR>Processo: 123", m);
            Assert.Contains("Histórico: Juntada de petição<BR>Origem: Diário Oficial", m);
        }

        [Fact]
        public void FaturasEContasAPagarSaemNosDiasDaMascara()
        {
            // Today's flag is set to 0, with Monday at 0 and Sunday at 6: on a Wednesday (3) index
            // 2 gives "1101111".
            Sql("UPDATE SiseaSrv SET DestFluxoC = 'fin@fenviza.test', DiasEnvioAtraso = @p0", "1111111".Remove(((int)Hoje.DayOfWeek + 6) % 7, 1).Insert(((int)Hoje.DayOfWeek + 6) % 7, "0"));
            int contato;
            int cliente = Pessoa("Cliente Oito", "", out contato);
            // Shown as TipoFatura plus NrFatura, "F10"; it fell due 10 days ago, past the 3-day
            // limit in the title.
            int fatura = Id("INSERT INTO Faturas (TipoFatura, NrFatura, NrNFSe, Emissao, PrevPag, Status, IdCliente) VALUES ('F', '10', '7700', @p0, @p0, 'P', @p1)", Hoje.AddDays(-10), cliente);
            Sql("INSERT INTO Vencimentos (IdTabela, TpTabela, Valor, Vencimento) VALUES (@p0, 'R', 300, @p1)", fatura, Hoje.AddDays(-10));
            int conta = Id("INSERT INTO CtaPagar (Historico) VALUES ('Aluguel')");
            // Due in 5 days, within the 10 days the report covers.
            Sql("INSERT INTO Vencimentos (IdTabela, TpTabela, Valor, Vencimento, NrParcela) VALUES (@p0, 'P', 50, @p1, 1)", conta, Hoje.AddDays(5));

            // With today's flag off, even the day's first pass queues neither report.
            Passe(true);
            Assert.Equal(0, Sql("SELECT COUNT(*) FROM EMails").Rows[0][0]);
            Sql("UPDATE SiseaSrv SET DiasEnvioAtraso = '1111111'");
            Dia();

            string m = Enviado("fin@fenviza.test", "Alnevo - Faturas vencidas há mais de 3 dias");
            Assert.Contains("<td>F10</td>  <td>7700</td>  <td>CLIENTE OITO</td>  <td>Cliente Oito</td>", m);
            Assert.Contains("300,00", m);
            Assert.Contains("<td>Aluguel</td>", Enviado("fin@fenviza.test", "Alnevo - Contas a Pagar vencidas e/ou a vencer nos próximos 10 dias"));
        }

        [Fact]
        public void DebitesPendentesVaoACadaSolicitante()
        {
            // Lia, first in the list, has no address: the others still get their mail.
            foreach (string nome in new[] { "Lia", "Rui", "Zeca" })
            {
                int contato;
                int pessoa = Pessoa(nome, nome == "Lia" ? "" : nome.ToLower() + "@fenviza.test", out contato);
                int pagamento = Id("INSERT INTO MovFinan (Data) VALUES (@p0)", Hoje.AddDays(-10));
                Sql("INSERT INTO Debites (IdPesSol, IdPagamento, Data, Valor) VALUES (@p0, @p1, @p2, 25)", pessoa, pagamento, Hoje.AddDays(-12));
            }

            Dia();

            foreach (string nome in new[] { "Rui", "Zeca" })
                Assert.Contains("Prezado(a) " + nome + ", os seguintes debites", Enviado(nome.ToLower() + "@fenviza.test", "Alnevo - Debites Pendentes"));
        }

        [Fact]
        public void ImpressoesETelefonemasSemClassificacaoVaoAoUsuarioEAoDestino()
        {
            // LembrImpTel 1 turns on the print and call reminders.
            Sql("UPDATE Parametros SET LembrImpTel = 1");
            Sql("UPDATE SiseaSrv SET DestImpressao = 'ti@fenviza.test'");
            int usuario = Usuario("Ana", "ana@fenviza.test", "201");
            Sql("INSERT INTO LogPrinter (IdUsuario, DataHoraT, Impressora, Documento, PaginasImpr, FlagTransf) VALUES (@p0, @p1, 'HP-2', 'contrato.doc', 3, 0)", usuario, Hoje.AddDays(-1));
            // Ramal "201" matches Ana's RamalInt, so the call is hers; 125 seconds is shown as
            // "2:05".
            Sql("INSERT INTO Bilhetes (Ramal, DataHora, Numero, Duracao, Valor, Tipo, FlagTransf) VALUES ('201', @p0, '5551234', 125, 1.5, 0, 0)", Hoje.AddDays(-1));

            Dia();

            foreach (string para in new[] { "ana@fenviza.test", "ti@fenviza.test" })
            {
                Assert.Contains("<td>HP-2</td>  <td>contrato.doc</td>  <td>3</td>", Enviado(para, "Alnevo - Impressões pendentes de classificação"));
                Assert.Contains("<td align='center'>5551234</td>  <td align='center'>2:05</td>", Enviado(para, "Alnevo - Telefonemas pendentes de classificação"));
            }
        }

        [Fact]
        public void FichaDeTempoEmAtrasoVaiAoDestino()
        {
            Sql("UPDATE SiseaSrv SET DestAtraso = 'rh@fenviza.test', DiasAtraso = 1");
            int contato;
            int advogado = Pessoa("Dra. Lia", "", out contato);
            int servico = Id("INSERT INTO Servicos (IdAdvogadoE) VALUES (@p0)", advogado);
            // An insert of the SER row 10 days back, with DiasAtraso 1, is reported as 10 days
            // late.
            Sql("INSERT INTO Auditoria (Tabela, Operacao, IdTabela, DataHora) VALUES ('SER', 'I', @p0, @p1)", servico, Hoje.AddDays(-10));

            Dia();

            Assert.Contains("<td>Dra. Lia</td>  <td align='center'>10</td>", Enviado("rh@fenviza.test", "Alnevo - Ficha de tempo em atraso"));
        }

        [Fact]
        public void ProcessosParadosVaoAEquipe()
        {
            Sql("UPDATE SiseaSrv SET DiasAtrsAndam = 5");
            int equipe = Id("INSERT INTO TabelasC (Tipo, Referencia1, Descricao) VALUES ('EP', 1, 'Cível')");
            int contato;
            Sql("INSERT INTO Equipes (IdEquipe, IdPessoa) VALUES (@p0, @p1)", equipe, Pessoa("Ana", "ana@fenviza.test", out contato));
            // A member whose field holds two addresses is left out; the rest of the team still gets the list.
            Sql("INSERT INTO Equipes (IdEquipe, IdPessoa) VALUES (@p0, @p1)", equipe, Pessoa("Bia", "bia@fenviza.test;bia@casa.test", out contato));
            int processo = Id("INSERT INTO Processos (Titulo, Situacao, IdEquipe) VALUES ('Inventário', 0, @p0)", equipe);
            int desd = Id("INSERT INTO DesdProc (IdProcesso, NrProcesso, Encerrado) VALUES (@p0, '456', 0)", processo);
            Sql("INSERT INTO LitisCons (IdProcesso, Principal, NrPasta) VALUES (@p0, 1, 'P-2')", processo);
            // The last movement is 20 days back, over DiasAtrsAndam 5; the team's TabelasC
            // Descricao goes into the title.
            Sql("INSERT INTO AcomProc (IdDesdProc, Data, Origem) VALUES (@p0, @p1, 9)", desd, Hoje.AddDays(-20));

            Dia();

            string m = Enviado("ana@fenviza.test", "Alnevo - Processos parados (Cível)");
            Assert.Contains("<td>P-2</td>  <td>Inventário</td>  <td>456</td>  <td>" + Hoje.AddDays(-20), m);
        }

        [Fact]
        public void EmprestimosEmAtrasoVaoAoTomadorEAoArquivo()
        {
            Sql("UPDATE SiseaSrv SET DestEmprestimos = 'arq@fenviza.test', DiasAtrsEmpr = 2");
            int processo = Id("INSERT INTO Processos (Titulo) VALUES ('Despejo')");
            Sql("INSERT INTO LitisCons (IdProcesso, Principal, NrPasta) VALUES (@p0, 1, 'P-3')", processo);
            int contato;
            int tom = Pessoa("Tom", "tom@fenviza.test", out contato);
            // A second contact of Tom holds two addresses in one field: it is left out, the rest still goes.
            Sql("INSERT INTO Contatos (IdPessoa, Nome, Email, Status) VALUES (@p0, 'Tom', 'tom@casa.test;tom@x.test', 0)", tom);
            // IdUsuario takes the Pessoas Idaut; a loan made 10 days ago is past DiasAtrsEmpr 2.
            Sql("INSERT INTO Emprestimos (IdUsuario, IdTabela, Status, DataEmpr, NrVolume) VALUES (@p0, @p1, 1, @p2, '2')", tom, processo, Hoje.AddDays(-10));

            Dia();

            foreach (string para in new[] { "tom@fenviza.test", "arq@fenviza.test" })
            {
                string m = Enviado(para, "Alnevo - Empréstimos em Atraso");
                Assert.Contains("há mais de 2 dias para <u>Tom.</u>", m);
                Assert.Contains("<td>P-3</td>  <td>Despejo</td>  <td>2</td>", m);
            }
        }
    }
}
