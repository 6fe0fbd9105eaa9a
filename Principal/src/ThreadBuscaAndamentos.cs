/*
 * Runs a search for case updates on a background thread, reporting progress through shared static
 * counters and flags on Servidor. The constructor stores its arguments and starts the thread at
 * once. The thread marks the search as running, resets the counters and runs Buscador. It then
 * builds a status text from the counters, moves the next scheduled search hour and starts the
 * email step, and notifies the requesting socket when one was given. ProcessaLista stores the
 * updates of each case, can turn hearing dates found in their text into calendar entries, and sets
 * the static idAdmin that InserirCompromisso reads, so it must run first.
 */
using System;
using System.Net.Sockets;
using System.Collections.Generic;
using CamadaDados;
using CamadaMetadados;
using System.Text;
using System.Threading;

using System.Net.Mail;
using System.Net.Mime;

using AlnevoImp;

namespace Principal
{
    //CLASSE PARA THREAD QUE PROCESSA O BUSCO DE ANDAMENTOS
    public class ThreadBuscaAndamentos
    {
        private TcpClient clientSocket;
        private String tipoImportacao;
        private string remetente;
        private DateTime dataInicial;

        /// <summary>
        /// Collects one entry per update that failed to be stored; the code only adds to it.
        /// </summary>
        private List<ItemLogImp> itensLogImp = new List<ItemLogImp>();
        /// <summary>
        /// Static, so shared by all instances; it starts at 1 and is replaced by the ADMIN user's
        /// id on each ProcessaLista call.
        /// </summary>
        static int idAdmin = 1;

        private DBProcesso objDBProcesso = new DBProcesso();

        //CONSTRUTOR
        public ThreadBuscaAndamentos(TcpClient _clientSocket, String _tipoImportacao, String _remetente, DateTime _dataInicial)
        {
            clientSocket = _clientSocket;
            tipoImportacao = _tipoImportacao;
            remetente = _remetente;
            dataInicial = _dataInicial;

            Thread thread;
            // The constructor returns as soon as the thread starts, before any work is done.
            thread = new Thread(new ThreadStart(this.BuscaAndamentos));
            thread.Start();
        }

        //MÉTODO DA THREAD
        private void BuscaAndamentos()
        {

            // These shared values let other parts of the server see that a search is running and
            // when it began.
            Servidor.executandoBuscaAndamentos = true;
            Servidor.dataHoraUltBusca = DateTime.Now;

            // A null socket skips both client notifications, the start notice here and the status
            // at the end.
            if (clientSocket != null)
                RotinasMsn.unicast("41ADMIN@#MENSAGEM*O processo de importação foi iniciado pelo servidor. Você será notificado ao concluir.", clientSocket);


            // 1 Jan 1900 acts as "no date given" and is replaced by the configured start date; day
            // and month are both 1, so the culture's date order does not matter.
            if (dataInicial.Equals(Convert.ToDateTime("01/01/1900")))
                dataInicial = Servidor.parametro.DataIniAndam;


            // This text is sent unchanged when quantProcessos is still 0 after the search.
            String mensagemStatus = "Ocorreu algum problema na sua solicitação de comunicação. ";



            // The counters are zeroed before the search so the status message below reflects only
            // this run.
            Servidor.quantProcessosExito = 0;
            Servidor.quantProcessos = 0;
            Servidor.quantAlertas = 0;
            Servidor.quantAndImp = 0;
            Servidor.quantAndAlertas = 0;
            Servidor.horaIniBuscaAndamentos = DateTime.Now;




            try {
                // An exception from the search is logged with event 54 and swallowed, so the
                // status message and the email step still run.
                new Buscador();
            }
            catch (Exception e) {
                ControleLog.GravaErro("Erro ao processar a thead de andamentos. Detalhes: " + e.ToString(), 54);
            }


            if (Servidor.quantProcessos > 0)
            {
                mensagemStatus = "A sua solicitação de busca, realizada em " + Servidor.dataHoraUltBusca + " foi concluída.";

                if (Servidor.quantProcessosExito == 0)
                {
                    mensagemStatus = mensagemStatus + " Porém NENHUM processo foi importado a partir dos " + Servidor.quantProcessos + " processados.";
                    // When nothing was imported the scheduled hour moves forward by one and wraps
                    // at midnight: 14 becomes 15, 23 becomes 0.
                    if (Servidor.horaBuscaAndamentos == 23) Servidor.horaBuscaAndamentos = 0; else Servidor.horaBuscaAndamentos++;
                }
                else {
                    mensagemStatus = mensagemStatus + " Foram importados " +Servidor.quantProcessosExito + " processos com sucesso a partir dos " + Servidor.quantProcessos + " processados.";
                    // On success, when idReqAndamentoStr is "0", the hour is reset to the first
                    // two characters of HoraImport, so "07:30" gives 7.
                    if (Servidor.idReqAndamentoStr.Equals("0")) Servidor.horaBuscaAndamentos = System.Convert.ToInt16(Servidor.parametro.HoraImport.Trim().Substring(0, 2));
                }
            }

            // The email step runs after every search, whether or not anything was imported.
            ThreadEmail objThreadEmail = new ThreadEmail(false);
            objThreadEmail.ProcessosComAndamentos();


            if (clientSocket != null)
                RotinasMsn.unicast("41ADMIN@#MENSIMP*" + mensagemStatus, clientSocket);

            Servidor.executandoBuscaAndamentos = false;

        }

        private void ProcessaLista(List<Processo> objProcessos)
        {
            DBUsuario objDBUsuario = new DBUsuario();
            // The first user returned for "ADMIN" is taken; an empty result throws before any case
            // is handled.
            Usuario objUsuario = objDBUsuario.buscarPorId("ADMIN")[0];
            idAdmin = objUsuario.Idaut;


            foreach (Processo objProcesso in objProcessos)
            {

                List<Andamento> objAndamentos = objProcesso.Andamentos;


                //ANALIZA CADA ANDAMENTO
                foreach (Andamento andamento in objAndamentos)
                {
                    int idTpAcomp = 0;
                    // An update with an empty type keeps IdTpAcomp at 0; otherwise the type is
                    // looked up by its description and created with type "AC" when the lookup
                    // returns Idaut 0.
                    if (!andamento.TipoAndamento.Equals(""))
                    {
                        //BUSCA O TIPO DE ANDAMENTO
                        DBTabelasC objDBTabelasC = new DBTabelasC();
                        TabelasC objTabelasC = objDBTabelasC.buscarPorDescricao(andamento.TipoAndamento);

                        if (objTabelasC.Idaut == 0)
                        {
                            //INCLUI
                            objTabelasC = new TabelasC();
                            objTabelasC.Tipo = "AC";
                            objTabelasC.Descricao = andamento.TipoAndamento;
                            idTpAcomp = objDBTabelasC.incluir(objTabelasC);
                        }
                        else {
                            idTpAcomp = objTabelasC.Idaut;
                        }
                    }

                    andamento.IdProcesso = objProcesso.IdProcesso;
                    // The unified case number is preferred and the plain number is used only when
                    // it is empty.
                    if (!objProcesso.NrUnificado.Equals("")) andamento.NrProcesso = objProcesso.NrUnificado; else andamento.NrProcesso = objProcesso.NrProcesso;
                    andamento.IdDesdProc = objProcesso.Idaut;

                    andamento.IdTpAcomp = idTpAcomp;
                    andamento.Interno = 0;
                    andamento.Observacoes = "";
                    andamento.Origem = -1;

                    // ConsAndAutom equal to 1 gives IdServico 0; any other value gives -1.
                    if (Servidor.parametro.ConsAndAutom == 1) andamento.IdServico = 0; else andamento.IdServico = -1;

                    DBAndamento objDBAndamento = new DBAndamento();
                    // A return of 0 from incluir counts as a failure: the case number goes into
                    // the log list and quantAndAlertas rises; otherwise quantAndImp rises.
                    if (objDBAndamento.incluir(andamento) == 0)
                    {
                        ItemLogImp itemLog = new ItemLogImp();
                        itemLog.NrProcesso = andamento.NrProcesso;
                        itemLog.Alerta = "Erro no processamento em um andamento deste processo.";

                        itensLogImp.Add(itemLog);
                        Servidor.quantAndAlertas++;
                    }
                    else
                    {
                        Servidor.quantAndImp++;

                        if (Servidor.parametro.GeraAudiencia > 0)
                        {
                            DateTime dataHoraAud = DataHoraAudiencia(andamento.Historico);

                            // Year 1900 is the no-date value from DataHoraAudiencia and is
                            // skipped. GeraAudiencia 2 creates entries for any date, and 1 only
                            // for today or later.
                            if ((dataHoraAud.Year > 1900) && ((Servidor.parametro.GeraAudiencia == 2) || ((Servidor.parametro.GeraAudiencia == 1) && (dataHoraAud.Date >= DateTime.Now.Date))))
                            {
                                InserirCompromisso(dataHoraAud, andamento.NrProcesso, objProcesso.Idaut, andamento.Historico);
                            }
                        }
                    }
                }

                // The case's timestamp is updated after all its updates are handled, including
                // when some failed.
                objDBProcesso.atualizaProcesso(objProcesso.Idaut, DateTime.Now);
            }
        }

        /// <summary>
        /// Accents are split off (form D) and dropped, so "Audiência" becomes "Audiencia". Null or
        /// empty input returns an empty string.
        /// </summary>
        private static String RemoverAcentos(String texto)
        {
            if (String.IsNullOrEmpty(texto))
                return String.Empty;

            return System.Text.RegularExpressions.Regex.Replace(texto.Normalize(System.Text.NormalizationForm.FormD), @"\p{Mn}", "");
        }
        /// <summary>
        /// Looks for "AUDIENCIA" in the accent-free, upper-case text, then scans slashes for a
        /// day/month/year and colons after the year for a time. For "Audiência em 12/03/24 às
        /// 14:30", the first slash gives day 12 and month 3, the next slash gives year 24, read as
        /// 2024, and the colon gives 14:30. When no date is found the fields stay 0, the DateTime
        /// constructor throws, and the catch returns 1 Jan 1900; an impossible date such as 31/02
        /// ends the same way.
        /// </summary>
        private static DateTime DataHoraAudiencia(String andamento)
        {
            try { 
            int anoAud = 0;
            int mesAud = 0;
            int diaAud = 0;
            int horaAud = 0;
            int minAud = 0;


            int iPos = RemoverAcentos(andamento).Trim().ToUpper().IndexOf("AUDIENCIA");
                if (iPos > -1)
                {
                    if (andamento.IndexOf("/", iPos) >=0)
                    {
                        while (true)
                        {
                            iPos = andamento.IndexOf("/", iPos + 1);
                            if (iPos == -1) break;
                            diaAud = BuscaNumero(-1, iPos, andamento);
                            // An out-of-range day or month moves the scan on to the next slash.
                            if ((diaAud < 1) || (diaAud > 31)) continue;

                            mesAud = BuscaNumero(1, iPos, andamento);
                            if ((mesAud < 1) || (mesAud > 12)) continue;

                            iPos = andamento.IndexOf("/", iPos + 1);
                            // A missing year slash ends the search without a date.
                            if (iPos == -1) break;

                            anoAud = BuscaNumero(1, iPos, andamento);
                            // A two-digit year such as 24 is taken as 2024.
                            if (anoAud > -1 && anoAud < 100) anoAud += 2000;
                            if (anoAud > 2050) continue;

                            break;
                        }

                        while (true)
                        {
                            // The time search starts just after the year's slash, so a colon
                            // earlier in the text is not read as the time.
                            iPos = andamento.IndexOf(":", iPos + 1);
                            // Without an accepted time the hearing is at midnight (all day).
                            if (iPos == -1)
                            {
                                horaAud = 0;
                                minAud = 0;
                                break;
                            }
                            horaAud = BuscaNumero(-1, iPos, andamento);
                            // Hours run 0 to 23 and minutes 0 to 59, so 10:00 and 00:30 are
                            // accepted.
                            if ((horaAud < 0) || (horaAud > 23)) continue;

                            minAud = BuscaNumero(1, iPos, andamento);
                            if ((minAud < 0) || (minAud > 59)) continue;


                            break;
                        }
                    }
                }

                return new DateTime(anoAud, mesAud, diaAud, horaAud, minAud, 0);
            }
            catch (Exception e)
            {
                return new DateTime(1900, 1, 1);
            }
        }

        /// <summary>
        /// Builds an appointment for the hearing, owned by and assigned to idAdmin, and linked to
        /// the case found through idDesdProc and to that case's person.
        /// </summary>
        private static void InserirCompromisso(DateTime dataHoraCompromisso, String nrProcesso, int idDesdProc, String historico)
        {
            try {

            Calendario objCalendario = new Calendario();

                objCalendario.Modo = "0";

                objCalendario.DataHora = dataHoraCompromisso;

                objCalendario.CreatedOn = DateTime.Now;
                objCalendario.CreatedBy = idAdmin;

                objCalendario.IdUsuario = idAdmin;
                objCalendario.Assunto = "Possível audência processo: " + nrProcesso;
                objCalendario.Notas = historico;
                objCalendario.IdDesdProc = idDesdProc;

                DBProcesso objProc = new DBProcesso();
                objCalendario.IdProcesso = objProc.BuscaIdCaso(idDesdProc);

                DBPessoa objDBPessoa = new DBPessoa();
                objCalendario.IdPessoa = objDBPessoa.BuscaIdPessoa(objCalendario.IdProcesso);

                objCalendario.StartDate = dataHoraCompromisso.Date;
                objCalendario.EndDate = dataHoraCompromisso.Date;

                String horaParaComparar = dataHoraCompromisso.ToShortTimeString();
                // Midnight, which DataHoraAudiencia returns when no time was found, is matched by
                // the short time text "00:00" and stored as an all-day entry from 09:00 to 18:00.
                if (horaParaComparar.Equals("00:00"))
                {
                    objCalendario.AllDay = "1";
                    objCalendario.StartTime = "09:00";
                    objCalendario.EndTime = "18:00";
                }
                else
                {
                    objCalendario.AllDay = "0";
                    objCalendario.StartTime = horaParaComparar;
                    objCalendario.EndTime = horaParaComparar;
                }

                objCalendario.TipoEvento = "A";

                objCalendario.Atribuido = 1;
                objCalendario.DireitosUsu = 2;
                objCalendario.Concluido = 0;

                DBCalendario objDBCalendario = new DBCalendario();
                objDBCalendario.IncluirCompromisso(objCalendario);
            }
            catch (Exception e)
            {
                // A failure is logged with event 53 and swallowed, so the remaining updates are
                // still processed.
                ControleLog.GravaErro("ERRO: Falha ao gravar compromisso de audiência. Detalhes: " + e.ToString(), 53);
            }
        }

        /// <summary>
        /// Reads the run of digits next to posInicial, leaving that character out: forward when
        /// sentido is 1, backward otherwise. Each character counts as a digit when Convert.ToInt16
        /// accepts it alone. In "12/03" with the slash at index 2, backward gives 12 and forward
        /// gives 3.
        /// </summary>
        private static int BuscaNumero(int sentido, int posInicial, String str)
        {
            String numeroStr = "";
            int numero;

            if (sentido == 1)
            {
                for (int i = posInicial + 1; i < str.Length; i++)
                {
                    try
                    {
                        Convert.ToInt16(str.Substring(i, 1));
                        numeroStr = numeroStr + str.Substring(i, 1);
                    }
                    catch (Exception e)
                    {
                        break;
                    }
                }
            }
            else {
                for (int i = posInicial - 1; i >= 0; i--)
                {
                    try
                    {
                        Convert.ToInt16(str.Substring(i, 1));
                        numeroStr = str.Substring(i, 1) + numeroStr;
                    }
                    catch (Exception e)
                    {
                        break;
                    }
                }
            }

            try
            {
                numero = Convert.ToInt16(numeroStr);
            }
            catch (Exception e)
            {
                // No digits, or a run too large for a 16-bit integer such as "99999", gives -1,
                // which the range checks in DataHoraAudiencia then reject.
                numero = -1;
            }

            return numero;
        }
    }
}
