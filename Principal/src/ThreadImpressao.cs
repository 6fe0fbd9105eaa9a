/*
 * Handles one print-job event from System.Management on its own thread. The job's printer, job id
 * and host queue identify a record in the shared Servidor.impressoes list, so the events of one
 * job reuse the same record; the first event seen for a job fills that record from the event's
 * TargetInstance. Only the deletion event acts. It looks up the job owner as a user, writes a
 * print log through CamadaDados, notifies the user over the messenger protocol and removes the
 * record from the list.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Collections;
using System.Net.Sockets;
using System.Net;
using System.Management;

namespace Principal
{
    public class ThreadImpressao
    {
        ManagementBaseObject evento;
        /// <summary>
        /// Starts as a fresh record and is replaced by the shared one when the job is already
        /// listed.
        /// </summary>
        CamadaMetadados.Impressao impressao = new CamadaMetadados.Impressao();

        /// <summary>
        /// The event is stored before the thread starts because LerEvento reads it at once.
        /// </summary>
        public ThreadImpressao(ManagementBaseObject _evento)
        {
            evento = _evento;
            Thread monitoraImpressao = new Thread(LerEvento);
            monitoraImpressao.Start();
        }

        private void LerEvento()
        {
            int jobId = Convert.ToInt32(((ManagementBaseObject)evento["TargetInstance"])["JobId"]);
            String printerName = ((ManagementBaseObject)evento["TargetInstance"])["Caption"].ToString();

            // The caption is cut at the first comma, so "Printer, 7" becomes "Printer"; a comma at
            // position 0 is kept because the test is > 0.
            if (printerName.IndexOf(",") > 0)
                printerName = printerName.Substring(0, printerName.IndexOf(","));

            String maquina = ((ManagementBaseObject)evento["TargetInstance"])["HostPrintQueue"].ToString();
            bool achouPrint = false;

            // A lista é compartilhada pelas threads de todos os eventos: busca e inclusão sob a mesma trava
            lock (Servidor.impressoes)
            {
                // There is no break, so if several records match, the last one wins.
                foreach (CamadaMetadados.Impressao objImpressao in Servidor.impressoes)
                {
                    if (objImpressao.Impressora == printerName && objImpressao.JobId == jobId && objImpressao.Computador == maquina)
                    {
                        impressao = objImpressao;
                        achouPrint = true;
                    }
                }

                if (!achouPrint)
                {
                    impressao.JobId = jobId;
                    impressao.Computador = maquina;
                    impressao.Impressora = printerName;

                    try
                    {
                        // The first 14 characters are read as yyyyMMddHHmmss; a short or malformed
                        // value is logged and replaced by the current time.
                        String dataImpr = ((ManagementBaseObject)evento["TargetInstance"])["TimeSubmitted"].ToString();
                        int Ano = Convert.ToInt32(dataImpr.Substring(0, 4));
                        int Mes = Convert.ToInt32(dataImpr.Substring(4, 2));
                        int Dia = Convert.ToInt32(dataImpr.Substring(6, 2));
                        int Hora = Convert.ToInt32(dataImpr.Substring(8, 2));
                        int Minuto = Convert.ToInt32(dataImpr.Substring(10, 2));
                        int Segundo = Convert.ToInt32(dataImpr.Substring(12, 2));
                        impressao.dataHora = new DateTime(Ano, Mes, Dia, Hora, Minuto, Segundo);
                    }
                    catch (Exception ex)
                    {
                        ControleLog.GravaErro("Impressão - Erro Conversão Data: " + ex.ToString(), 29);
                        impressao.dataHora = DateTime.Now;
                    }

                    try
                    {
                        // A null value converts to 0, which the deletion branch raises to 1; a
                        // failed conversion counts as one page.
                        impressao.TotalPaginas = Convert.ToInt32(((ManagementBaseObject)evento["TargetInstance"])["TotalPages"]);
                    }
                    catch (Exception)
                    {
                        impressao.TotalPaginas = 1;
                    }

                    // Owner, Document and JobStatus are copied only when present; otherwise the
                    // record keeps its defaults.
                    if (((ManagementBaseObject)evento["TargetInstance"])["Owner"] != null)
                        impressao.Usuario = ((ManagementBaseObject)evento["TargetInstance"])["Owner"].ToString();

                    if (((ManagementBaseObject)evento["TargetInstance"])["Document"] != null)
                        impressao.Documento = ((ManagementBaseObject)evento["TargetInstance"])["Document"].ToString();

                    if (((ManagementBaseObject)evento["TargetInstance"])["JobStatus"] != null)
                        impressao.Status = ((ManagementBaseObject)evento["TargetInstance"])["JobStatus"].ToString();

                    // Added inside the lock so a concurrent event for the same job finds this
                    // record instead of creating a second one.
                    Servidor.impressoes.Add(impressao);
                }
            }

            // Creation and modification only ensure the record exists; all logging happens on
            // deletion.
            switch (evento.ClassPath.ClassName)
            {
                case "__InstanceCreationEvent":
                    break;
                case "__InstanceModificationEvent":
                    break;
                case "__InstanceDeletionEvent":

                    if (impressao.TotalPaginas == 0)
                        impressao.TotalPaginas = 1;

                    /////// Obtém Dados do usuário

                    CamadaDados.DBUsuario objDBUsuario = new CamadaDados.DBUsuario();
                    // The job's Owner string is the key for the user lookup.
                    CamadaMetadados.Usuario usuarioLogado = objDBUsuario.buscarId(impressao.Usuario);
    
			
                    ///////// Gravação do Log

                    CamadaDados.DBLogPrinter objDBLogPrinter = new CamadaDados.DBLogPrinter();
                    CamadaMetadados.LogPrinter objLogPrinter = new CamadaMetadados.LogPrinter();                   

                    objLogPrinter.DataHoraT = impressao.dataHora;
                    objLogPrinter.Id = 0;
                    objLogPrinter.Maquina = impressao.Computador;
                    objLogPrinter.Usuario  = impressao.Usuario;
                    objLogPrinter.IdUsuario = usuarioLogado.Idaut;
                    objLogPrinter.NrVias = 1;
                    objLogPrinter.PaginasImpr = impressao.TotalPaginas;
                    objLogPrinter.Impressora = impressao.Impressora;
                    objLogPrinter.Documento = impressao.Documento;
                    objLogPrinter.Justificativa = "Impressão de documentos.";
                    
                    // A document whose title starts with "ALNEVO -" in any case, when
                    // Servidor.impressaoAdmTxt is "S", is logged with process 0 and flag 1. It is
                    // also added to the user's administrative page count, and no message is sent.
                    if (impressao.Documento.ToUpper().StartsWith("ALNEVO -") && Servidor.impressaoAdmTxt.Equals("S"))
                    {
                        objLogPrinter.IdProcesso = 0;
                        objLogPrinter.FlagTransf = 1;

                        objDBLogPrinter.gravarLogPrinter(objLogPrinter);

                        if (usuarioLogado != null && usuarioLogado.Idaut > 0)
                            objDBUsuario.atualizaImpressaoAdm(objLogPrinter.IdUsuario, objLogPrinter.PaginasImpr);
                    }
                    else
                    {
                        // Other jobs are logged with process -1 and flag 0, and the id returned by
                        // gravarLogPrinter goes to the user; if the write throws, the id stays 0
                        // and the message is still sent.
                        objLogPrinter.IdProcesso = -1;
                        objLogPrinter.FlagTransf = 0;
                        int retornoLog = 0;

                        try
                        {
                            retornoLog = objDBLogPrinter.gravarLogPrinter(objLogPrinter);
                        }
                        catch (Exception ex)
                        {
                            ControleLog.GravaErro("Impressão - Erro na gravação do Log: " + ex.ToString(), 30);
                        }

                        if (usuarioLogado != null && usuarioLogado.Idaut > 0)
                        {
                            // With Servidor.fenviZaTxt "S", the message goes straight to the
                            // user's socket in Servidor.clientsList, matched case-insensitively on
                            // the user id.
                            if (Servidor.fenviZaTxt.Equals("S"))
                            {
                                foreach (DictionaryEntry Item in Servidor.clientsList)
	                            {
	                                if (Item.Key.ToString().ToUpper().Equals(usuarioLogado.Id.ToUpper()))
	                                {
		                                CamadaMetadados.Conexao conexao = (CamadaMetadados.Conexao)Item.Value;

		                                try
		                                {
		                                    // MONTA MENSAGEM E POSTA PARA O USUÁRIO
		                                    RotinasMsn.unicast("40" + "PRINTER@#IMPRESSAO*" + retornoLog, conexao.clientSocket);
		                                    // unicast catches its own exceptions, so this break
		                                    // runs after the first matching entry.
		                                    break;
		                                }
		                                catch (Exception ex)
		                                {
		                                    ControleLog.GravaErro("Impressão - Erro ao tentar enviar via Messenger a informação de impressão do usuário: " + impressao.Usuario + " | Id: " + usuarioLogado.Id + " Detalhes: " + ex.ToString(), 30);
		                                }
	                                }
	                            }
                            }
                            else
                            {
                                // Otherwise the server connects to the configured messenger
                                // address as a client, sends "10SISEASRV", then "40" + user id +
                                // "@#IMPRESSAO*" + log id. A ThreadConexao routes that as kind 4,
                                // so the user receives "40", the sending connection's name and
                                // "@#IMPRESSAO*" plus the id.
                                TcpClient clientSocket = new TcpClient();

                                try
                                {
                                    //Endereço da maquina servidor
                                    IPAddress ServerAddr = IPAddress.Parse(Servidor.parametro.ServMens);

                                    //Endereço da porta de comunicação com os clientes
                                    clientSocket.Connect(ServerAddr, Convert.ToInt32(Servidor.parametro.PortMens));

                                    RotinasMsn.unicast("10" + "SISEASRV", clientSocket);
                                    RotinasMsn.unicast("40" + usuarioLogado.Id + "@#IMPRESSAO*" + retornoLog, clientSocket);
                                }
                                catch (Exception ex)
                                {
                                    ControleLog.GravaErro("Impressão - Erro ao tentar enviar via Messenger a informação de impressão do usuário: " + impressao.Usuario + " | Id: " + usuarioLogado.Id + " Detalhes: " + ex.ToString(), 30);
                                }
                                finally
                                {
                                    clientSocket.Close(); 
                                }
                            }
                        }
                        else
                        {
                            // With no matching user, no notification is sent and only a warning is
                            // logged.
                            ControleLog.GravaAviso("Impressão - Não encontrou usuário: " + impressao.Usuario, 2004);
                        }
                    }

                    // Removal takes the same lock as the lookup, so it cannot interleave with
                    // another event's search or insert.
                    lock (Servidor.impressoes)
                        Servidor.impressoes.Remove(impressao);
                    
                    break;
            }
        }
    }
}
