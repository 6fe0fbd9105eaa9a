/*
 * Serves one connected messenger client on its own thread. It reads raw socket data, cuts each
 * read at the first NUL or CR, and routes the text by its first character (the kind) and second
 * character (the subtype). Chat traffic is relayed through RotinasMsn to other entries of the
 * client table, and kind 9 requests start search or reprint worker threads. When the read loop
 * ends for any reason, the client's table entry is removed only if it still holds this socket, the
 * remaining clients get a fresh user list, and the socket is closed.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Collections;
using System.Net.Sockets;
using System.Threading;

namespace Principal
{
    class ThreadConexao
    {
        //Armazena o objeto do usuário remetente da mensagem
        private TcpClient clientSocket;

        //Armazena o nome do remetente
        private String remetente;

        //Objeto que contém todos os dados dos usuários conectados
        Hashtable clientsList;

        /// <summary>
        /// The fields are assigned before Start because the new thread reads them at once; a Thread
        /// is a foreground thread by default.
        /// </summary>
        public ThreadConexao(TcpClient _clientSocket, String remetente, Hashtable _clientsList)
        {
            this.clientSocket = _clientSocket;
            this.remetente = remetente;
            this.clientsList = _clientsList;

            Thread monitoraConnecao = new Thread(monitoraConexao);
            monitoraConnecao.Start();
        }

        private void monitoraConexao()
        {
            //Mensagem recebida
            Byte[] bytesFrom = new byte[8192];

            String mensagemRecebida = null;
            int count;

            // Recupera a string recebida via socket
            try
            {
                while (true)
                {
                    // Connected only reflects the last socket operation, so a dropped peer is
                    // usually detected by Read returning 0 or throwing below.
                    if (!clientSocket.Connected)
	                    break;

                    count = 0;

                    NetworkStream networkStream = clientSocket.GetStream();

                    if (!networkStream.CanRead)
                        continue;

                    //Lê mensagem enviada pelo cliente remetente
                    try
                    {
                        // Read blocks until data arrives, and each Read result is handled as one
                        // message.
                        count = networkStream.Read(bytesFrom, 0, bytesFrom.Length);
                    }
                    catch (Exception ex)
                    {
                        ControleLog.GravaErro("Erro na Thread de Conexão (1): " + ex.ToString(), 21);
                        break;
                    }

                    // Zero bytes means the peer closed the connection.
                    if (count == 0)
	                    break;

                    try
                    {
                        // limpaArray returns the index of the first NUL or CR, so for the bytes
                        // "41ANA@oi\r\n" the length is 8 and the CR LF that unicast appends is
                        // excluded.
                        int array_length = RotinasMsn.limpaArray(bytesFrom);

                        // A read that starts with NUL or CR gives length 0 and is skipped.
                        if (array_length == 0)
	                    continue;

                        //Converte mensagem recebida para string
                        mensagemRecebida = Encoding.Default.GetString(bytesFrom, 0, array_length);
                    }
                    catch (Exception ex)
                    {
                        ControleLog.GravaErro("Erro na Thread de Conexão (2): " + ex.ToString(), 22);
                        break;
                    }

                    // A message shorter than two characters makes these Substring calls throw; the
                    // outer catch logs it and the connection ends.
                    String iden = mensagemRecebida.Substring(0, 1);

                    String tipo = mensagemRecebida.Substring(1, 1);

                    switch (iden)
                    {
                        // Kind 3 is relayed to everyone but the sender, with the sender name and
                        // "@" inserted after the subtype: "31data" from ANA becomes "31ANA@data".
                        case "3":  // ARQUIVO INFORMANDO NOVAS MENSAGENS
                            String passoDois = mensagemRecebida.Substring(2);
                            //Realiza BROADCAST MENSAGEM para todos exceto remetente
                            RotinasMsn.broadcast("3" + tipo + remetente + "@" + passoDois, remetente);
                            break;
                        // Kind 4 is "4", the subtype, recipient names each followed by "@", then
                        // the text. For "41ANA@BIA@oi", destinatarios is "@ANA@BIA@oi" and frase
                        // is "oi". A name matches when "@NAME@" occurs in upper case, so ANA and
                        // BIA each get "41" + sender + "@oi".
                        case "4": // MENSAGEM INDIVIDUAL
                            //Envia mensagem para o(s) cliente(s) destinatário(os)                            
                            String frase = mensagemRecebida.Substring(mensagemRecebida.LastIndexOf("@") + 1);
                            String destinatarios = "@" + mensagemRecebida.Substring(2);

                            // This loop reads the table passed to the constructor, whereas
                            // RotinasMsn.broadcast reads Servidor.clientsList.
                            foreach (DictionaryEntry Item in clientsList)
                            {
                                                              
                                //Se destinatário faz parte da mensagem
                                if (destinatarios.ToUpper().Contains("@" + Item.Key.ToString().ToUpper() + "@"))
		                        {
			
			                        RotinasMsn.unicast("4" + tipo + remetente + "@" + frase, ((CamadaMetadados.Conexao)Item.Value).clientSocket);
		                        }
                                
                            }

                            break;
                        // Kind 5 moves the subtype after the sender name, so "5X" from ANA is
                        // broadcast as "5ANA@X", and any further characters are dropped.
                        case "5":  // ARQUIVO DE CONFIGURAÇÃO DE USUÁRIO
                            RotinasMsn.broadcast("5" + remetente + "@" + tipo, remetente);
                            break;
                        // Kind 6 takes the name between the header and the first "@" ("61BIA@..."
                        // gives "BIA") and sends "6", the subtype and the sender name to that
                        // user; without "@" the Substring length is negative, it throws, and the
                        // connection ends.
                        case "6":  // SOLICITAÇÃO DE ARQUIVO AO USUÁRIO
                            foreach (DictionaryEntry Item in clientsList)
                            {
                                //Solicita ao usuário de destino do arquivo que envie ao usuário o arquivo
                                String enderecoDestino = mensagemRecebida.Substring(2, mensagemRecebida.IndexOf("@") - 2);

                                if (enderecoDestino.ToUpper().Equals(Item.Key.ToString().ToUpper()))
			                        RotinasMsn.unicast("6" + tipo + remetente, ((CamadaMetadados.Conexao)Item.Value).clientSocket);
                            }
                            break;
                        // The markers are tested in this order, so a message holding both AANDAM
                        // and REPRINT takes the AANDAM branch; a message with no marker is
                        // broadcast unchanged.
                        case "9":  // SOLICITAÇÕES MANUAIS DE BUSCAS
                            if ((mensagemRecebida.Contains("AANDAM")))
                            {
                                //Pedido de busca Siseaws                                    
                                DateTime dataLimite;
                                // The optional date is the ten characters after the first "#":
                                // two-digit day, a separator, two-digit month, a separator,
                                // four-digit year. Without "#" the limit is 30 days before now,
                                // and a short or non-numeric date throws and ends the connection.
                                int i = mensagemRecebida.IndexOf("#");

                                if (i < 0)
                                    dataLimite = DateTime.Now.AddDays(-30);
                                else
                                {
                                    String dia = mensagemRecebida.Substring(i + 1, 10);
                                    int diaNum = Convert.ToInt16(dia.Substring(0, 2));
                                    int mesNum = Convert.ToInt16(dia.Substring(3, 2));
                                    int anoNum = Convert.ToInt16(dia.Substring(6, 4));
                                    dataLimite = new DateTime(anoNum, mesNum, diaNum);
                                }

                                // A global search is refused within one hour of
                                // Servidor.dataHoraUltBusca; the requester gets a kind 4 reply
                                // naming the user recorded as the last requester.
                                if (Servidor.dataHoraUltBusca.AddHours(1) > DateTime.Now)
                                {
                                    RotinasMsn.unicast("41" + "ADMIN@#MENSAGEM*" + "O usuário " + Servidor.usuarioSolAndamentos + " já solicitou uma busca global a menos de 1 hora.", clientSocket);
                                }
                                else
                                {
                                    Servidor.usuarioSolAndamentos = remetente;
                                    // The search type is the single character at index 7 of the
                                    // message.
                                    String tipoConsulta = mensagemRecebida.Substring(7, 1);
                                    ControleLog.GravaLog("Disparado Busca SiseaWS: Solicitado manualmente.", 1003);

                                    new ThreadAndamentos(clientSocket, tipoConsulta, remetente, dataLimite);
                                }
                            }
                            else if (mensagemRecebida.Contains("INOTAEXP"))
                            {
                                //Pedido de busca Advise
                                DateTime dataLimite;
                                int i = mensagemRecebida.IndexOf("#");

                                if (i < 0)
                                    dataLimite = DateTime.Now;
                                else
                                {
                                    String dia = mensagemRecebida.Substring(i + 1, 10);
                                    int diaNum = Convert.ToInt16(dia.Substring(0, 2));
                                    int mesNum = Convert.ToInt16(dia.Substring(3, 2));
                                    int anoNum = Convert.ToInt16(dia.Substring(6, 4));
                                    dataLimite = new DateTime(anoNum, mesNum, diaNum);
                                }

                                // j searches from just after the first "#". When the message has
                                // no "#", or no second one, j is -1 and tipoJornal is the leading
                                // "9", so the request falls through to ThreadWebJur.
                                int j = mensagemRecebida.IndexOf("#", i + 1);
                                String tipoJornal = mensagemRecebida.Substring(j + 1, 1);

                                // Subtype "1" starts ThreadAdvise, "2" starts nothing, and any
                                // other value starts ThreadWebJur; the date defaults to now here.
                                if (tipoJornal.Trim().Equals("1"))     ////// Advise 1
                                {                                    
                                    ControleLog.GravaLog("Disparado Busca Advise: Solicitado manualmente.", 1008);
                                    new ThreadAdvise(clientSocket, remetente, dataLimite);
                                }
                                else
                                {
                                    if (tipoJornal.Trim().Equals("2"))     ////// Advise 2
                                    {
                                        //Nada no momento
                                    }
                                    else     ////// WebJur
                                    {   
                                        ControleLog.GravaLog("Disparado Busca WebJur: Solicitado manualmente.", 1010);
                                        new ThreadWebJur(clientSocket, remetente, dataLimite);
                                    }
                                }
                            }
                            else if (mensagemRecebida.Contains("REPRINT"))
                            {
                                //Pedido de reprocessamento da impressão
                                DateTime dataLimite;
                                int i = mensagemRecebida.IndexOf("#");

                                if (i < 0)
                                    dataLimite = DateTime.Now;
                                else
                                {
                                    String dia = mensagemRecebida.Substring(i + 1, 10);
                                    int diaNum = Convert.ToInt16(dia.Substring(0, 2));
                                    int mesNum = Convert.ToInt16(dia.Substring(3, 2));
                                    int anoNum = Convert.ToInt16(dia.Substring(6, 4));
                                    dataLimite = new DateTime(anoNum, mesNum, diaNum);
                                }

                                // The requester is recorded on Servidor before the reprint thread
                                // starts, with no hourly limit like the AANDAM branch.
                                Servidor.usuarioSolReprocImp = remetente;

                                new ThreadReprocImp(clientSocket, remetente, dataLimite);
                            }
                            else
                                RotinasMsn.broadcast(mensagemRecebida, remetente);
                            break;
                        default:
                            // Kind 8 is dropped, and every other kind not handled above is relayed
                            // unchanged to all other clients.
                            if (!iden.Equals("8"))
		                        RotinasMsn.broadcast(mensagemRecebida, remetente);
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception from parsing or routing ends the loop, so one malformed message
                // disconnects the client.
                ControleLog.GravaErro("Erro na Thread de Conexão (3): " + ex.ToString(), 23);
            }

            try
            {
                // Um login duplicado já trocou a entrada: ela fica com a nova conexão
                if (((CamadaMetadados.Conexao)clientsList[remetente])?.clientSocket == clientSocket)
                    clientsList.Remove(remetente);
                // This runs even when nothing was removed, so every remaining client gets its list
                // rebuilt.
                RotinasMsn.enviaListaUsuarios();
            }
            catch (Exception ex)
            {
                ControleLog.GravaErro("Erro na Thread de Conexão (4): " + ex.ToString(), 23);
            }
            finally
            {
                // In finally so the socket is released even if the removal or the list broadcast
                // throws.
                clientSocket.Close();
            }
        }
    }
}
