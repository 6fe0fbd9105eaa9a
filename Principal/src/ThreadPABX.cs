/*
 * Imports bilhete records, each with a ramal, number, date and time, duration, type and value, and
 * notifies the users of the ramal. With source 0, the constructor processes the records from
 * DBBilhete.buscaBilhetesWS on the caller's thread and then updates each one. With source 1 or 2,
 * it starts a thread that moves the configured text file into a backup folder and parses it as
 * fixed-width lines. Both paths use processaBilhete, which links the number to a person, merges a
 * type 0 record into a just-ended previous one, stores it and messages the users. RotinasMsn holds
 * the messenger helpers used across the server.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Net.Sockets;
using System.Net;

namespace Principal
{
    public class ThreadPABX
    {
        String bilhetesTxt = "";
        /// <summary>
        /// Source selector: 0 for database records, 1 or 2 for Servidor's text file paths;
        /// processaBilhete reads it to choose how a record is stored.
        /// </summary>
        int fonte = 0;

        public ThreadPABX(int p_Fonte)
        {
            // Cleared at the end of the synchronous loop below or at the end of LerBilhetes.
            Servidor.executandoPABX = true;
		
            if (p_Fonte == 0)
            {
                CamadaDados.DBBilhete objDBBilhete = new CamadaDados.DBBilhete();
                List<CamadaMetadados.Bilhete> lstBilhetes = objDBBilhete.buscaBilhetesWS();

                foreach (CamadaMetadados.Bilhete objBilhete in lstBilhetes)
                {
	                processaBilhete(objBilhete);
	                objDBBilhete.atualizaBilhete(objBilhete, true);
                }

		        Servidor.executandoPABX = false;
            }
            else
            {
                fonte = p_Fonte;
                // Any source other than 1 uses bilhetesTxt2.
                if(fonte == 1)
                    bilhetesTxt = Servidor.bilhetesTxt1;
                else
                    bilhetesTxt = Servidor.bilhetesTxt2;

                Thread monitoraBilhete = new Thread(LerBilhetes);
                monitoraBilhete.Start();
            }
        }

        /// <summary>
        /// Rotina que realiza busca do arquivo texto para leitura dos bilhetes
        /// </summary>
        private void LerBilhetes()
        {
            try
            {
                // For D:\x\calls.txt, pasta is D:\x, the backup folder is D:\x\Backup plus today's
                // short date without slashes, and nomeArquivo is calls. A path without a backslash
                // or a dot makes Substring throw, and the outer catch logs it.
                int i = bilhetesTxt.LastIndexOf("\\");
                String pasta = bilhetesTxt.Substring(0, i);
                String pastaBackup = pasta + "\\Backup\\" + DateTime.Today.ToShortDateString().Replace("/", "");
                if (!Directory.Exists(pastaBackup))
                    Directory.CreateDirectory(pastaBackup);
                i = bilhetesTxt.LastIndexOf(".");
                String nomeArquivo = bilhetesTxt.Substring(0, i);
                nomeArquivo = bilhetesTxt.Substring(pasta.Length + 1, i - (pasta.Length + 1));

                // The backup name adds DateTime.Now.ToString() with slashes and colons removed and
                // spaces turned into underscores.
                String arquivoBackup = pastaBackup + "\\" + nomeArquivo + "_" + DateTime.Now.ToString().Replace("/", "").Replace(":", "").Replace(" ", "_") + ".bak";

                // Moving before reading frees the original path for new records, so the same lines
                // are not parsed twice; if the file is missing, Move throws and the import ends
                // with a logged error.
                File.Move(bilhetesTxt, arquivoBackup);

                using (StreamReader arq = new StreamReader(arquivoBackup))
                {
                    while (!arq.EndOfStream)
                    {
                        String linha = arq.ReadLine();

                        if (linha.Equals(""))
                            continue;

                        CamadaMetadados.Bilhete objBilhete = new CamadaMetadados.Bilhete();

                        try
                        {
                            // Fixed columns: 0-13 date and time, 14-21 ramal, 25-40 number, 42-46
                            // duration, 64 type, 94-108 value. A line shorter than 109 characters
                            // throws and is skipped, and lines whose ramal contains "<" or whose
                            // duration is 0 are skipped too.
                            objBilhete.Ramal = linha.Substring(14, 8).Trim();

                            if (objBilhete.Ramal.Contains("<"))
                                continue;

                            objBilhete.Numero = linha.Substring(25, 16).Trim();
                            // Date and value are parsed with Servidor.culturaInfo, so their format
                            // follows that culture.
                            objBilhete.DataHora = Convert.ToDateTime(linha.Substring(0, 14), Servidor.culturaInfo);
                            objBilhete.Duracao = Convert.ToInt32(linha.Substring(42, 5).Trim());
                            objBilhete.Tipo = Convert.ToInt32(linha.Substring(64, 1));
                            objBilhete.Valor = Convert.ToDouble(linha.Substring(94, 15).Trim(), Servidor.culturaInfo);
                        }
                        catch (Exception ex)
                        {
                            // At most 14 characters are shown because the line may be shorter.
                            ControleLog.GravaErro("Numero: " + objBilhete.Numero + " | Data: " + linha.Substring(0, Math.Min(14, linha.Length)) + " | Detalhes: " + ex.ToString(), 24);
                            continue;
                        }

                        if (objBilhete.Duracao == 0)
                            continue;

                        processaBilhete(objBilhete);
                    }
                }
            }
            catch (Exception ex)
            {
                ControleLog.GravaErro(ex.ToString(), 28);
            }

            Servidor.executandoPABX = false;
        }

        private void processaBilhete(CamadaMetadados.Bilhete p_bilhete)
        {
            CamadaMetadados.Bilhete objBilhete = p_bilhete;

            // A number under 8 characters skips the person lookup; a failed lookup is logged, and
            // in both cases IdPessoa keeps its value.
            if (objBilhete.Numero.Length >= 8)
            {
                try
                {
                    CamadaDados.DBPessoa objDBPessoa = new CamadaDados.DBPessoa();
                    CamadaMetadados.Pessoa objPessoa = objDBPessoa.buscarPorTelefone(objBilhete.Numero);
                    objBilhete.IdPessoa = objPessoa.Idaut;
                }
                catch(Exception ex)
                {
                    ControleLog.GravaErro("Numero: " + objBilhete.Numero + "  " + ex.ToString(), 25);
                }
            }

            if (objBilhete.IdPessoa == 0)
                objBilhete.IdProcesso = -1;

            objBilhete.FlagTransf = 0;
            
            try
            {
                CamadaDados.DBBilhete objDBBilhete = new CamadaDados.DBBilhete();
                bool bilheteTransf = false;
                CamadaMetadados.Bilhete objBilheteTransf = new CamadaMetadados.Bilhete();
                
                // Only type 0 records can merge with a previous record for the same number and
                // ramal.
                if (objBilhete.Tipo == 0)
                {
                    objBilheteTransf = objDBBilhete.buscaBilheteAnterior(objBilhete.Numero, objBilhete.Ramal);

                    if (objBilheteTransf.Erro.Trim().Equals("") && objBilheteTransf.Idaut > 0)
                    {
                        // A previous record at 10:00:00 lasting 120 s ends at 10:02:00, so with
                        // the one-minute margin a new record at 10:02:40 is merged, while one at
                        // 10:03:00 is stored separately.
                        DateTime dataHoraFinal = objBilheteTransf.DataHora.AddSeconds(objBilheteTransf.Duracao);

                        if (dataHoraFinal.AddMinutes(1) > objBilhete.DataHora)
                        {
                            // The previous record absorbs this record's duration and value, and
                            // its justification notes the new ramal and duration.
                            objBilheteTransf.Duracao = objBilheteTransf.Duracao + objBilhete.Duracao;
                            objBilheteTransf.Valor = objBilheteTransf.Valor + objBilhete.Valor;
                            objBilheteTransf.Justificativa = objBilheteTransf.Justificativa + "\n\nTransferido para o ramal: " + objBilhete.Ramal + ", Duração: " + CamadaDados.Conversores.SegundoMinuto(objBilhete.Duracao);
                            bilheteTransf = true;
                        }
                    }
                }

                int idBilhete = 0;

                // Source 0 records already exist, so their own Idaut is used and the caller
                // updates them afterwards. From a file, a new record is inserted and its id kept,
                // or after a merge only the previous record is updated and idBilhete stays 0.
                if (fonte == 0)
                    idBilhete = objBilhete.Idaut;
                else
                {
                    if(!bilheteTransf)
                        idBilhete = objDBBilhete.gravarBilhetes(objBilhete);
                    else
                        objDBBilhete.atualizaBilhete(objBilheteTransf, false);
                }

                // Merged records send no message; only unmerged type 0 records notify the users of
                // their ramal.
                if (!bilheteTransf && objBilhete.Tipo == 0)
                {
                    CamadaDados.DBUsuario objDBUsuario = new CamadaDados.DBUsuario();

                    List<CamadaMetadados.Usuario> lstUsuarios = objDBUsuario.buscarPorRamal(objBilhete.Ramal.Trim());

                    if (lstUsuarios.Count == 0)
                    {
                        ControleLog.GravaAviso("Não foi localizado usuário para o ramal " + objBilhete.Ramal + ".", 2003);
                    }
                    else
                    {
                        String idUsuario = "";

                        // With fenviZaTxt "S", each user is messaged on its own socket from
                        // Servidor.clientsList, and users without a connection get nothing.
                        if (Servidor.fenviZaTxt.Equals("S"))
                        {
                            foreach (CamadaMetadados.Usuario destinatario in lstUsuarios)
                            {
                                idUsuario = destinatario.Id;

                                foreach (DictionaryEntry Item in Servidor.clientsList)
                                {
	                                if (Item.Key.ToString().ToUpper().Equals(idUsuario.ToUpper()))
	                                {
		                                CamadaMetadados.Conexao conexao = (CamadaMetadados.Conexao)Item.Value;

		                                RotinasMsn.unicast("40" + "PABX@#TELEFONE*" + idBilhete, conexao.clientSocket);
                                    
		                                break;
	                                }
                                }
                            }
                        }
                        else
                        {
                            // Otherwise one client connection to the configured messenger server
                            // carries "10SISEASRV" and then one kind 4 message per user. Parse or
                            // Connect errors reach the outer catch and are logged with the number.
                            TcpClient clientSocket = new TcpClient();

                            try
                            {
                                //Endereço da maquina servidor
                                IPAddress ServerAddr = IPAddress.Parse(Servidor.parametro.ServMens);

                                //Endereço da porta de comunicação com os clientes
                                clientSocket.Connect(ServerAddr, Convert.ToInt32(Servidor.parametro.PortMens));

                                RotinasMsn.unicast("10" + "SISEASRV", clientSocket);

                                foreach (CamadaMetadados.Usuario destinatario in lstUsuarios)
                                {
                                    idUsuario = destinatario.Id;
                                    RotinasMsn.unicast("40" + idUsuario + "@#TELEFONE*" + idBilhete, clientSocket);
                                }
                            }
                            finally
                            {
                                clientSocket.Close(); 
                            }
                        }
    
                    }
                }
            }
            catch (Exception ex)
            {
                ControleLog.GravaErro("Numero: " + objBilhete.Numero + ". " + ex.ToString(), 27);
            }
        }
    }

    /// <summary>
    /// Static messenger helpers: framing of received bytes, user lists, and sending to one or all
    /// entries of Servidor.clientsList.
    /// </summary>
    class RotinasMsn
    {
        /// <summary>
        /// limpa array de caracteres
        /// </summary>
        /// <param name="matriz">Array byte que deseja remover bytes conforme critério</param>
        public static int limpaArray(byte[] matriz)
        {
            // Returns the index of the first NUL (0) or CR (13), or the array length when neither
            // occurs; for "oi\r\n" it returns 2.
            int i = 0;
            for (i = 0; i < matriz.Length; i++)
            {
                if (matriz[i] == 0 | matriz[i] == 13)
                {
                    break;
                }
            }
            return i;
        }

        /// <summary>
        /// Envia via Messenger lista de todos os usuários para todos os usuários executando o SiseaMessenger
        /// </summary>
        public static void enviaListaUsuarios()
        {
            // Each client gets its own list that leaves itself out, compared case-insensitively:
            // with ANA and BIA connected, ANA receives "2" + BIA's status + "BIA@" and BIA
            // receives the reverse.
            foreach (DictionaryEntry Item in Servidor.clientsList)
            {
                String listaUsuarios = "";

                foreach (DictionaryEntry Item2 in Servidor.clientsList)
                {
                    if (!Item.Key.ToString().ToUpper().Equals(Item2.Key.ToString().ToUpper()))
                    {
                        CamadaMetadados.Conexao conexao = (CamadaMetadados.Conexao)Item2.Value;

                        // Each entry is the connection status followed directly by the name and a
                        // closing "@".
                        listaUsuarios += conexao.status + Item2.Key.ToString() + "@";
                    }
                }

                unicast("2" + listaUsuarios, ((CamadaMetadados.Conexao)Item.Value).clientSocket);
            }
        }

        /// <summary>
        /// Rotina responsável por enviar mensagem para um determinado usuário (somente será utilizada pelo SiseaMessenger)
        /// </summary>
        /// <param name="mensagem">Mensagem que será enviada</param>
        /// <param name="destinatarioSocket">TCPClient do usuário destinatário</param>
        public static void unicast(string mensagem, System.Net.Sockets.TcpClient destinatarioSocket)
        {
            try
            {
                // Every message ends with CR LF, which limpaArray cuts off when this server reads
                // it.
                NetworkStream networkStream = destinatarioSocket.GetStream();

                //Monta Byte a ser enviado ao usuário
                Byte[] sendBytes = Encoding.Default.GetBytes(mensagem + "\r\n");

                //Envia mensagem para o cliente destinatáro
                networkStream.Write(sendBytes, 0, sendBytes.Length);
                networkStream.Flush();
            }
            catch (Exception e)
            {
                // Failures are logged as warnings and not rethrown, so callers carry on with the
                // next recipient.
                ControleLog.GravaAviso("Erro ao enviar mensagem via messenger para um determinado usuário que não foi possível identificar. Detalhes: " + e.ToString(), 2011);
            }
        }

        /// <summary>
        /// Rotina responsável por executar broadcast de mensagens para todos os usuários via SiseaMessenger
        /// </summary>
        /// <param name="msg">Mensagem que será enviada</param>
        public static void broadcast(string msg, string userName)
        {
            foreach (DictionaryEntry Item in Servidor.clientsList)
            {
                try
                {
                    // The sender is skipped by name, case-insensitively, and the try around each
                    // entry keeps one failing entry from stopping the rest.
                    if (!Item.Key.ToString().ToUpper().Equals(userName.ToUpper()))
                    {
                        CamadaMetadados.Conexao conexao = (CamadaMetadados.Conexao)Item.Value;

                        unicast(msg, conexao.clientSocket);
                    }
                }
                catch (Exception ex)
                {
                    ControleLog.GravaAviso("Erro ao enviar mensagem via messenger para um determinado usuário que não foi possível identificar. Detalhes: " + ex.ToString(), 2011);
                }
            }
        }
    }
}
