/*
 * Imports court-case progress entries for local cases on a background thread that the constructor
 * starts at once. Each case from baixarProcessos is searched through the SiseaImp service. The XML
 * reply is parsed, and an entry is kept only if it is dated on or after dataInicial and its
 * Controle exceeds the case's UltControle. ProcessaLista then stores the kept entries and may
 * create a calendar appointment when an entry's text holds a hearing date. Counters and flags on
 * Servidor are shared with the rest of the program. When it finishes, a log row with its items is
 * written and the requesting client, if there is one, is told the result.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Xml;
using System.Text;
using System.Threading;
using System.Net.Sockets;
using CamadaDados;
using CamadaMetadados;
using Principal.SiseaImp;

namespace Principal
{
	public class ThreadAndamentos
	{
		/// <summary>
		/// Loads the cases to search, and marks each case updated after its entries are stored.
		/// </summary>
		private CamadaDados.DBProcesso objDBProcesso = new CamadaDados.DBProcesso();
		/// <summary>
		/// Collects error and alert items from both the search and ProcessaLista. They are saved
		/// under the new log id at the end of BuscaAndamentos.
		/// </summary>
		private List<ItemLogImp> itensLogImp = new List<ItemLogImp>();
		/// <summary>
		/// May be null; then no messages are sent to any client.
		/// </summary>
		private TcpClient clientSocket;
		private string tipoImportacao;
        private string remetente;
        private DateTime dataInicial;
        
        /// <summary>
        /// The fields are set before the thread starts, so BuscaAndamentos sees them. The caller
        /// does not wait for the import to finish.
        /// </summary>
        public ThreadAndamentos(TcpClient _clientSocket, string _tipoImportacao, string _remetente, DateTime _dataInicial)
		{
			this.clientSocket = _clientSocket;
			this.tipoImportacao = _tipoImportacao;
            this.remetente = _remetente;
            this.dataInicial = _dataInicial;

            Thread ThBuscaAnds = new Thread(this.BuscaAndamentos);
			ThBuscaAnds.Start();
		}

        /// <summary>
        /// ProcessaLista overwrites this with the ADMIN user's Idaut before any appointment is
        /// built, and InserirCompromisso uses it as both creator and owner.
        /// </summary>
        private static int idAdmin = 1;

		private void BuscaAndamentos()
		{
			// executandoBusca stays true until the last line of this method. dataHoraUltBusca
			// feeds both the status message and the logged duration.
			Servidor.executandoBusca = true;
            Servidor.dataHoraUltBusca = DateTime.Now;
            if (clientSocket != null)
                RotinasMsn.unicast("41ADMIN@#MENSAGEM*O processo de importação foi iniciado pelo servidor. Você será notificado ao concluir.", clientSocket);
            // A dataInicial of 1900-01-01 means no start date was given, so the configured
            // DataIniAndam is used instead.
            if (dataInicial.Equals(Convert.ToDateTime("01/01/1900")))
                dataInicial = Servidor.parametro.DataIniAndam;
			// This default text is kept if no case is loaded. On a general error the exception
			// text is appended to it.
			string mensagemStatus = "Ocorreu algum problema na sua solicitação de comunicação. ";
			SiseaImp.SiseaImp objSiseaImp = new SiseaImp.SiseaImp();
			// 300000 ms, which is five minutes per service call.
			objSiseaImp.Timeout = 300000;
			objSiseaImp.RequestEncoding = System.Text.Encoding.UTF8;
            XmlDocument xmlDoc = new XmlDocument();
            LogImportacao logImportacao = new LogImportacao();
            logImportacao.Executor = remetente;

            List<Processo> processosImportados = new List<Processo>();
            XmlNodeList nodeProcBuscados;
            bool dadosvalidos = true;
			try
			{
                // Counters are reset only when idReqAndamentoStr is "0". Otherwise this run's
                // counts are added to the earlier totals.
                if (Servidor.idReqAndamentoStr.Trim().Equals("0"))
                {
                    Servidor.quantProcessosExito = 0;
                    Servidor.quantProcessos = 0;
                    Servidor.quantAlertas = 0;
                    Servidor.quantAndImp = 0;
                    Servidor.quantAndAlertas = 0;
                    Servidor.horaIniBuscaAndamentos = DateTime.Now;
                }
                List<Processo> listaProcessos = objDBProcesso.baixarProcessos(tipoImportacao);
                // quantProcessosExito starts equal to the number of loaded cases and is
                // decremented once for each failed case. For example, 10 cases with 2 errors end
                // at 8.
                Servidor.quantProcessos += listaProcessos.Count;
                Servidor.quantProcessosExito += listaProcessos.Count;
                string nrBuscado;
                foreach (Processo processo in listaProcessos)
                {
                    xmlDoc = new XmlDocument();

                    try
                    {
                        // NrUnificado is sent when present. Otherwise the number is built from
                        // Tribunal and NrProcesso, so Tribunal "819" with NrProcesso "123" gives
                        // "8.19,123". Tribunal "819" with a non-empty NrProcesso uses this older
                        // form even when NrUnificado is set.
                        nrBuscado = processo.NrUnificado;
                        if (nrBuscado.Trim().Equals(""))
                        {
                            nrBuscado = "";
                            if (!processo.Tribunal.Trim().Equals(""))
                                nrBuscado = processo.Tribunal.Substring(0, 1) + "." + processo.Tribunal.Substring(1, 2) + "," + processo.NrProcesso;
                        }//formato antigo
                        else if (processo.Tribunal.Trim().Equals("819") && !processo.NrProcesso.Trim().Equals(""))  //bloqueio para tirar o +1 do caso unificado
                        {
                            nrBuscado = processo.Tribunal.Substring(0, 1) + "." + processo.Tribunal.Substring(1, 2) + "," + processo.NrProcesso;
                        }//formato antigo
                        // A case whose number cannot be built is skipped with no log item, and it
                        // still counts as a success.
                        if (nrBuscado == "")
                        {
                            continue;
                        }
                        string result = objSiseaImp.BuscarSequencial(true, Servidor.parametro.CodCliente.ToString(), nrBuscado, "");

                        xmlDoc.LoadXml(result);
                        // If the reply has no Erro element, Item(0) is null and the exception goes
                        // to the per-case catch below.
                        string erroGeralRetProc = xmlDoc.GetElementsByTagName("Erro").Item(0).InnerText;
                        nodeProcBuscados = xmlDoc.GetElementsByTagName("Processo");

                        string erroProc, alertaProc;
                        // With no Processo element, erroProc gets a message, so the case counts as
                        // failed.
                        if (nodeProcBuscados.Count > 0)
                        {
                            erroProc = nodeProcBuscados[0].SelectSingleNode("Erro").InnerText;
                            alertaProc = nodeProcBuscados[0].SelectSingleNode("Alerta").InnerText;
                        }
                        else
                        {
                            erroProc = "Nenhum dado foi retornado";
                            alertaProc = "";
                        }

                        List<Andamento> listaAndsProc;
                        XmlNodeList andamentosRetornados;

                        // A general or case error logs one item and lowers the success count. Any
                        // entries in the reply are still processed.
                        if (!erroGeralRetProc.Trim().Equals("") | !erroProc.Trim().Equals(""))
                        {
                            ItemLogImp itemLogImp = new ItemLogImp();
                            if (processo.NrUnificado.Equals(""))
                                itemLogImp.NrProcesso = processo.NrProcesso;
                            else
                                itemLogImp.NrProcesso = processo.NrUnificado;
                            itemLogImp.Alerta = "Erro: " + erroGeralRetProc + erroProc;
                            itensLogImp.Add(itemLogImp);
                            Servidor.quantProcessosExito--;
                        }

                        // An alert is logged and counted in quantAlertas but does not lower the
                        // success count.
                        if (!alertaProc.Equals(""))
                        {
                            ItemLogImp itemLogImp = new ItemLogImp();
                            if (processo.NrUnificado.Equals(""))
                                itemLogImp.NrProcesso = processo.NrProcesso;
                            else
                                itemLogImp.NrProcesso = processo.NrUnificado;
                            itemLogImp.Alerta = "Houve um alerta no processamento deste processo: " + alertaProc;
                            itensLogImp.Add(itemLogImp);
                            Servidor.quantAlertas++;
                        }

                        listaAndsProc = new List<Andamento>();

                        andamentosRetornados = xmlDoc.GetElementsByTagName("Andamento");

                        // Only entries newer than the last stored control are kept. For example,
                        // with UltControle 40, entries 39 and 41 keep only 41. A conversion
                        // failure logs one item and moves on to the next entry without changing
                        // any counter.
                        for (int i = 0; i < andamentosRetornados.Count; i++)
                        {
                            try
                            {
                                DateTime dataAnd = Conversores.Data(andamentosRetornados[i].SelectSingleNode("Data").InnerText);
                                if( dataAnd >= dataInicial)
                                {
                                    int controle = Conversores.Inteiro(andamentosRetornados[i].SelectSingleNode("Controle").InnerText);
                                    if( processo.UltControle < controle)
                                    {
                                        Andamento andamento = new Andamento();
                                        andamento.Controle = controle;
                                        andamento.Data = dataAnd;
                                        andamento.TipoAndamento = andamentosRetornados[i].SelectSingleNode("TipoAndamento").InnerText;
                                        andamento.Historico = andamentosRetornados[i].SelectSingleNode("Historico").InnerText;

                                        listaAndsProc.Add(andamento);
                                    }
                                }//fim-if de data válida
                            }
                            catch (Exception erro)
                            {
                                ItemLogImp itemLogImp = new ItemLogImp();
                                if (processo.NrUnificado.Equals(""))
                                    itemLogImp.NrProcesso = processo.NrProcesso;
                                else
                                    itemLogImp.NrProcesso = processo.NrUnificado;
                                itemLogImp.Alerta = "Erro na conversão de dados no andamento deste processo: " + erro.ToString();
                                itensLogImp.Add(itemLogImp);
                            }
                        }//fim-for na coleção de andamentos do processo

                        // The case is queued even after an error or with no kept entries. An empty
                        // list just leads ProcessaLista to mark the case updated.
                        processo.Andamentos = listaAndsProc;
                        processosImportados.Add(processo);
                    }
                    catch (Exception erroProcessamento)
                    {
                        // Any exception in the call, the XML load or element lookup marks the case
                        // failed. The continue skips both queueing and the Idaut confirmation.
                        processo.Erro = erroProcessamento.ToString();
                        ItemLogImp itemLogImp = new ItemLogImp();
                        if (processo.NrUnificado.Equals(""))
                            itemLogImp.NrProcesso = processo.NrProcesso;
                        else
                            itemLogImp.NrProcesso = processo.NrUnificado;
                        itemLogImp.Alerta = "Erro: " + erroProcessamento.ToString();
                        itensLogImp.Add(itemLogImp);
                        Servidor.quantProcessosExito--;
                        continue;
                    }

                    // Confirmation is sent only when the response carries a positive Idaut. A
                    // response without an Idaut element is not confirmed.
                    if (!xmlDoc.InnerText.Trim().Equals("") && xmlDoc.GetElementsByTagName("Idaut").Count > 0 && Convert.ToInt32(xmlDoc.GetElementsByTagName("Idaut").Item(0).InnerText) > 0)
                    {
                        //Confirmar importação no SISEA
                        objSiseaImp.ConfirmaReqAndamento(xmlDoc.GetElementsByTagName("Idaut").Item(0).InnerText);
                    }
                }//foratch (aqui deveria termina a busca por processo)

                //PROCESSAR PROCESSOS QUE FORAM IMPORTADOS ////////////////////
                ProcessaLista(processosImportados);
                // The list is cleared once ProcessaLista has stored its contents.
                processosImportados.Clear();
                // The status message is built only when at least one case was loaded in this run
                // or in earlier runs since the last reset.
                if (Servidor.quantProcessos > 0)
				{
					mensagemStatus = "A sua solicitação de busca, realizada em " + Servidor.dataHoraUltBusca + " foi concluída.";
                    // When no case succeeded, horaBuscaAndamentos moves one hour ahead, wrapping
                    // from 23 to 0.
                    if (Servidor.quantProcessosExito == 0)
                    {
                        mensagemStatus += " Porém NENHUM processo foi importado a partir dos " + Servidor.quantProcessos + " processados.";
                        if (Servidor.horaBuscaAndamentos == 23)
                            Servidor.horaBuscaAndamentos = 0;
                        else
                            Servidor.horaBuscaAndamentos++;
                    }
                    else
                    {
                        mensagemStatus += " Foram importados " + Servidor.quantProcessosExito
                            + " processos com sucesso a partir dos " + Servidor.quantProcessos + " processados.";
                        // After success with idReqAndamentoStr "0", the hour is taken from the
                        // first two characters of HoraImport, so "07:30" gives 7.
                        if(Servidor.idReqAndamentoStr.Equals("0") && !Servidor.parametro.HoraImport.Trim().Equals(""))
                            Servidor.horaBuscaAndamentos = Convert.ToInt16(Servidor.parametro.HoraImport.Trim().Substring(0, 2));
                    }
				}
			}
			catch(Exception erro)
			{
				// The search stops here but logging and notification below still run. The hour
				// wraps from 23 to 0, or rises to the current hour if it is behind. For example, 5
				// at 14:10 becomes 14.
				ControleLog.GravaErro("Parada 2: Erro Geral na busca, mas continuará a ser processada. Detalhes: " + erro.ToString(), 18);
				mensagemStatus = mensagemStatus + "Referência: " + erro.ToString();
				logImportacao.Observacao = "Ocorreu um erro geral na importação: " + erro.ToString();
				if (Servidor.horaBuscaAndamentos == 23)
					Servidor.horaBuscaAndamentos = 0;
				else if (Servidor.horaBuscaAndamentos < DateTime.Now.Hour)
					Servidor.horaBuscaAndamentos = DateTime.Now.Hour;
			}
			/////////////////////////////////////////////////////////////////////
            ThreadEmail objThEmail = new ThreadEmail(false);
            // The e-mail step and log writing run after both a normal end and a general error.
            objThEmail.ProcessosComAndamentos();

            logImportacao.TProc_Importados = Servidor.quantProcessosExito;
            // Failed cases are the processed total minus the successes.
            logImportacao.TProc_Erros = Servidor.quantProcessos - Servidor.quantProcessosExito;
            logImportacao.TProc_Alertas = Servidor.quantAlertas;
            logImportacao.TAnd_Importados = Servidor.quantAndImp;
            logImportacao.Data = DateTime.Now;
            // Seconds since the search started. Convert.ToInt16 accepts values up to 32767.
            logImportacao.Duracao = Convert.ToInt16(DateTime.Now.Subtract(Servidor.dataHoraUltBusca).TotalSeconds);
            DBLogImportacao objDBLogImportacao = new DBLogImportacao();
            // Items are saved only when the log insert returns a positive id, which each item then
            // carries.
            int id = objDBLogImportacao.incluir(logImportacao);
            if (id > 0)
            {
                foreach (ItemLogImp item in itensLogImp)
                {
                    item.IdLogImp = id;
                    DBItemLogImp objDBItemLogImp = new DBItemLogImp();
                    objDBItemLogImp.incluir(item);
                }
            }
            if (clientSocket != null)
                RotinasMsn.unicast("41ADMIN@#MENSIMP*" + mensagemStatus, clientSocket);
            // The pending requests were searched; the next hourly poll tells whether more came.
            Servidor.idReqAndamentoStr = "0";
            // Cleared last, after the log and message are done.
            Servidor.executandoBusca = false;
		}

		/// <summary>
		/// Stores the kept entries of each queued case and then marks the case updated. It first
		/// reads the ADMIN user's Idaut, so buscarPorId("ADMIN") must return at least one row. Each
		/// entry's type is looked up by description. When the lookup gives Idaut 0, a new row of
		/// Tipo "AC" is inserted and its returned id is used. An entry with an empty type keeps id
		/// 0.
		/// </summary>
		private void ProcessaLista(List<Processo> objProcessos)
		{
			CamadaDados.DBUsuario objDBUsuario = new CamadaDados.DBUsuario();
			idAdmin = objDBUsuario.buscarPorId("ADMIN")[0].Idaut;

			foreach (Processo processo in objProcessos)
			{
				List<Andamento> andamentos = processo.Andamentos;

                foreach (Andamento andamento in andamentos)
				{
					int idTpAnd = 0;
					if (!andamento.TipoAndamento.Equals(""))
					{
						DBTabelasC objDBTpAndamento = new DBTabelasC();
						TabelasC tpAnd = objDBTpAndamento.buscarPorDescricao(andamento.TipoAndamento);
                        if (tpAnd.Idaut == 0)
						{
							tpAnd = new TabelasC();
							tpAnd.Tipo = "AC";
							tpAnd.Descricao = andamento.TipoAndamento;
							idTpAnd = objDBTpAndamento.incluir(tpAnd);
						}
						else
							idTpAnd = tpAnd.Idaut;
					}
                    // The entry takes the case's ids and the same number form used in log items.
                    andamento.IdProcesso = processo.IdProcesso;
                    if (!processo.NrUnificado.Equals(""))
                        andamento.NrProcesso = processo.NrUnificado;
                    else
                        andamento.NrProcesso = processo.NrProcesso;
                    andamento.IdDesdProc = processo.Idaut;
                    andamento.IdTpAcomp = idTpAnd;
                    andamento.Interno = 0;
					andamento.Observacoes = "";
					andamento.Origem = -1;
					// IdServico is 0 when ConsAndAutom is 1, and -1 otherwise.
					if (Servidor.parametro.ConsAndAutom == 1)
						andamento.IdServico = 0;
					else
						andamento.IdServico = -1;

					DBAndamento objDBAndamento = new DBAndamento();
					// A return of 0 counts as a failed insert. It logs an item and raises
					// quantAndAlertas. Otherwise quantAndImp is raised.
					if(objDBAndamento.incluir(andamento) == 0)
					{
						ItemLogImp itemLogImp = new ItemLogImp();
						itemLogImp.NrProcesso = andamento.NrProcesso;
						itemLogImp.Alerta = "Erro no processamento em um andamento deste processo.";
						itensLogImp.Add(itemLogImp);
						Servidor.quantAndAlertas++;
					}
					else
					{
						Servidor.quantAndImp++;
						//Processar audiência, gerando compromisso
						if(Servidor.parametro.GeraAudiencia > 0)
						{
							// With GeraAudiencia 2, any parsed date makes an appointment. With 1,
							// only dates from today on do. The year test rejects the 1900 value
							// that DataHoraAudiencia returns on failure.
							DateTime dataHoraCompromisso = DataHoraAudiencia(andamento.Historico);
							if(dataHoraCompromisso.Year > 1900 && ((Servidor.parametro.GeraAudiencia == 2) || 
								((Servidor.parametro.GeraAudiencia == 1) && (dataHoraCompromisso.Date >= DateTime.Now.Date))))
							{
								InserirCompromisso(dataHoraCompromisso, andamento.NrProcesso, processo.Idaut, andamento.Historico);
							}
						}
					}
				}//foreach de andamentos
				//Atualizar processos
				objDBProcesso.atualizaProcesso(processo.Idaut, DateTime.Now);
			}
		}

		#region FUNÇÕES PARTICULARES
		private static string RemoverAcentos(string texto)
		{
			if (string.IsNullOrEmpty(texto))
				return string.Empty;
			// Accents are split off (form D) and dropped, so "Audiência" becomes "Audiencia" with
			// the same length. The result is used only to locate the "AUDIENCIA" index.
			return System.Text.RegularExpressions.Regex.Replace(texto.Normalize(System.Text.NormalizationForm.FormD), @"\p{Mn}", "");
		}

		/// <summary>
		/// Finds "AUDIENCIA" in the accent-free, upper-cased text, then scans later slashes for
		/// day, month and year and later colons for the time. For example, "Audiência designada
		/// para 15/03/24 às 14:30" gives 2024-03-15 14:30. Without the word, or without a slash
		/// after it, the fields stay 0 and the DateTime constructor throws, so 1900-01-01 is
		/// returned.
		/// </summary>
		private static DateTime DataHoraAudiencia(string andamento)
		{
			try
			{
				int ano = 0, mes = 0, dia = 0, hora = 0, min = 0;

				int posAud = RemoverAcentos(andamento).Trim().ToUpper().IndexOf("AUDIENCIA");

				if(posAud > -1 && andamento.IndexOf("/", posAud) >= 0)
				{
					while(true)
					{
						// Each rejected day or month moves the search on to the next slash.
						posAud = andamento.IndexOf("/", posAud + 1);
						if(posAud == -1)
							break;
						dia = BuscaNumero(-1, posAud, andamento);
						if(dia < 1 | dia > 31)
							continue;
						mes = BuscaNumero(1, posAud, andamento);
						if(mes < 1 | mes > 12)
							continue;
						posAud = andamento.IndexOf("/", posAud + 1);
						if(posAud == -1)
							break;
						// A slash with no digits after it gives -1. That value passes the checks
						// below, and the constructor later throws.
						ano = BuscaNumero(1, posAud, andamento);
						// The year is the digits after the second "/". A two-digit year like 24
						// is taken as 2024.
						if(ano > -1 && ano < 100)
							ano += 2000;
						// Years above 2050 are rejected and the scan moves on to the following
						// slash.
						if(ano > 2050)
							continue;
						break;
					}
					while(true)
					{
						// The time search starts after the slash that gave the year.
						posAud = andamento.IndexOf(":", posAud + 1);
						// If no time is accepted, the hearing is at midnight (an all-day entry).
						if(posAud == -1)
						{
							hora = 0;
							min = 0;
							break;
						}
						hora = BuscaNumero(-1, posAud, andamento);
						// Hours run 0-23 and minutes 0-59.
						if(hora < 0 | hora > 23)
							continue;
						min = BuscaNumero(1, posAud, andamento);
						if(min < 0 | min > 59)
							continue;
						break;
					}
				}
				// Invalid combinations such as 31/02 make the constructor throw, and the catch
				// turns that into the failure value.
				return new DateTime(ano, mes, dia, hora, min, 0);
			}
			catch(Exception)
			{
				// Callers treat a year of 1900 or earlier as meaning no hearing was found.
				return new DateTime(1900, 01, 01);
			}
		}

		/// <summary>
		/// Builds a calendar entry for a possible hearing, created by and assigned to idAdmin. It
		/// is linked to the case from BuscaIdCaso and the person from BuscaIdPessoa. Exceptions are
		/// logged and not rethrown, so a failed appointment does not stop the import.
		/// </summary>
		private static void InserirCompromisso(DateTime dataHoraCompromisso, string nrProcesso, int idDesdProc, string historico)
		{
			try
			{
				Calendario cal = new Calendario();
				cal.Modo = "0";

				cal.DataHora = dataHoraCompromisso;
				cal.CreatedOn = System.DateTime.Now;
				cal.CreatedBy = idAdmin;
				cal.IdUsuario = idAdmin;

				cal.Assunto = "Possível audência processo: " + nrProcesso;
				cal.Notas = historico;//Histórico do andamento
				cal.IdDesdProc = idDesdProc;

				DBProcesso objDBProcesso = new DBProcesso();
				cal.IdProcesso = objDBProcesso.BuscaIdCaso(idDesdProc);

                DBPessoa objDBPessoa = new DBPessoa();
                cal.IdPessoa = objDBPessoa.BuscaIdPessoa(cal.IdProcesso);

				cal.StartDate = dataHoraCompromisso.Date;
				cal.EndDate = dataHoraCompromisso.Date;
				string hora = dataHoraCompromisso.ToShortTimeString();
				// A time shown as "00:00", which DataHoraAudiencia gives when no time was found,
				// makes an all-day entry from 09:00 to 18:00. Otherwise the entry starts and ends
				// at the same time.
				if(hora.Equals("00:00"))
				{
					cal.AllDay = "1";
					cal.StartTime = "09:00";
					cal.EndTime = "18:00";
				}
				else
				{
					cal.AllDay = "0";
					cal.StartTime = hora;
					cal.EndTime = hora;
				}

				cal.TipoEvento = "A";
				cal.Atribuido = 1;
				cal.DireitosUsu = 2;
				cal.Concluido = 0;
				DBCalendario objDBCalendario = new DBCalendario();
				objDBCalendario.IncluirCompromisso(cal);
			}
			catch(Exception erro)
			{
				ControleLog.GravaErro("ERRO: Falha ao gravar compromisso de audiência. Detalhes: " + erro.ToString(), 53);
			}
		}

		/// <summary>
		/// Collects the run of digits next to posInicial, going forward when sentido is 1 and
		/// backward otherwise. It stops at the first character Convert.ToInt16 rejects. In "15/03"
		/// at the slash, going back gives 15 and going forward gives 3.
		/// </summary>
		private static int BuscaNumero(int sentido, int posInicial, string str)
		{
			string resultado = "";
			if(sentido == 1)
			{
				for(int idx = posInicial + 1; idx < str.Length; idx++)
				{
					try
					{
						Convert.ToInt16(str.Substring(idx, 1));
						resultado = resultado + str.Substring(idx, 1);
					}
					catch(Exception)
					{
						break;
					}
				}
			}
			else
			{
				for(int idx = posInicial - 1; idx >= 0; idx--)
				{
					try
					{
						Convert.ToInt16(str.Substring(idx, 1));
						resultado = str.Substring(idx, 1) + resultado;
					}
					catch(Exception)
					{
						break;
					}
				}//fim-for
			}//fim-if-else
			// No digits, or a value above 32767, returns -1.
			try
			{
				return Convert.ToInt16(resultado);
			}
			catch(Exception)
			{
				return -1;
			}
		}
		#endregion
	}//end-of: classe ThreadAndamentos
}//end-of: Principal
