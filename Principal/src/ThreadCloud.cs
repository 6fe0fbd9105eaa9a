using System;
using System.Net;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Web;
using System.Threading;

using System.Net.Mail;
using System.Net.Mime;
using System.Security.Cryptography;
using System.Text;

using CamadaDados;
using CamadaMetadados;
using SoftwareKobo.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WebUtility = SoftwareKobo.Net.WebUtility;

namespace Principal {
    //CLASSE PARA THREAD QUE PROCESSA INTEGRAÇÃO COM O MCFILE
    public class ThreadCloud {

        //CONSTRUTOR
        public ThreadCloud() {
            Thread thread;
            thread = new Thread(new ThreadStart(this.ProcessaIntegracao));
            thread.Start();
        }


        /// <summary>
        /// Exports pending clients first and then pending cases to the cloud document service. Each
        /// record is flagged as exported only after the service returns an integration id.
        /// </summary>
        private void ProcessaIntegracao() {
            // Other code can read this flag to see that an export is running. It is cleared at the
            // end whether or not an exception was logged.
            Servidor.executandoIntegracaoCloud = true;

            String urlCloud = Servidor.parametro.URLCloud;
            String usuarioCloud = Servidor.parametro.UsuarioCloud;
            String senhaCloud = Servidor.parametro.SenhaCloud;

            try {
                String chave = "YOUR_API_KEY";

                DBPessoa objBD = new DBPessoa();
                List<Pessoa> objPessoas = new List<Pessoa>();

                objPessoas = objBD.BuscaExportacao();

                String urlAPIPessoa = urlCloud + "/mcfile/CtrlAPI?cmd=INTEGRACLIENTE";

                foreach (Pessoa objPessoa in objPessoas) {
                    try {
                        //bloco try catch para o cliente não parar a exportação dos demais clientes e dos processos
                        String tipoCliente = "";
                        // Only a class with "F" and without "C" becomes Fornecedor, so "CF" is sent as
                        // Cliente.
                        if (!objPessoa.Classe.ToUpper().Contains("C") && objPessoa.Classe.ToUpper().Contains("F")) tipoCliente = "Fornecedor"; else tipoCliente = "Cliente";

                        String tipoPessoa = "";
                        if (objPessoa.Tipo == 1) tipoPessoa = "Física"; else tipoPessoa = "Jurídica";

                        String situacao = "";
                        if (objPessoa.Status == 0) situacao = "Ativo"; else situacao = "Inativo";

                        // Every field value is URL-encoded, but the key is appended as it is. A null
                        // Nome, Apelido or CNPJ_CPF throws on Trim and ends this client's export only.
                        String postData = "chave=" + chave + "&status=A&clienteID=" + WebUtility.UrlEncode(objPessoa.Idaut.ToString()) + "&razaoSocial=" + WebUtility.UrlEncode(objPessoa.Nome.Trim()) +
                            "&nomeFantasia=" + WebUtility.UrlEncode(objPessoa.Apelido.Trim()) + "&cnpj=" + WebUtility.UrlEncode(objPessoa.CNPJ_CPF.Trim()) + "&tipoCliente=" + WebUtility.UrlEncode(tipoCliente.Trim()) +
                            "&tipoPessoa=" + WebUtility.UrlEncode(tipoPessoa.Trim()) + "&situacao=" + WebUtility.UrlEncode(situacao.Trim());

                        using (var wb = new WebClient())
                        {
                            wb.Encoding = System.Text.Encoding.UTF8;
                            wb.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded;charset=utf-8";

                            var response = wb.UploadString(urlAPIPessoa, "POST", postData);


                            // A response without "integrationId" throws here. The catch below logs it
                            // and goes on with the next client; this one stays unflagged.
                            JToken objJson = JToken.Parse(response);
                            // An empty id leaves the record unflagged, so it is picked up again on the
                            // next export.
                            String idIntegracao = objJson["integrationId"].ToString().Trim();

                            if (!idIntegracao.Equals("")) {
                                //atualizar flag de exporação
                                objBD.AtualizaFlagExportacao(objPessoa.Idaut);
                            }
                        }
                    }
                    catch (Exception ex) {
                        ControleLog.GravaLog("Erro ao exportar para o McFile. Destalhes: " + ex.ToString(), 1104);
                    }

                }

                DBProcesso objBDProcesso = new DBProcesso();
                List<Processo> objProcessos = new List<Processo>();

                objProcessos = objBDProcesso.processosExportacao();


                String urlAPIProcesso = urlCloud + "/mcfile/CtrlAPI?cmd=INTEGRAASSUNTO";

                // As in the client loop, each case has its own try block, so one failing case
                // does not stop the rest.
                foreach (Processo objProcesso in objProcessos) {
                    try {
                        //bloco try catch para o processo não parar caso existam alguma exceção
                        //em meio a execução dos itens da lista de processos

                        String strNRProcesso = "";
                        // The unified number is preferred, and the old-style number is used only
                        // when the unified one is blank.
                        if (!objProcesso.NrUnificado.Trim().Equals("")) strNRProcesso = objProcesso.NrUnificado; else strNRProcesso = objProcesso.NrProcesso;

                        String postData = "chave=" + chave + "&status=A&assuntoID=" + WebUtility.UrlEncode(objProcesso.Idaut.ToString()) + "&clienteID=" + WebUtility.UrlEncode(objProcesso.IdPessoa.ToString()) + "&tipoAssunto=Processo" + 
                            "&tituloAssunto=" + WebUtility.UrlEncode(objProcesso.Titulo.Trim()) + "&numProcesso=" + WebUtility.UrlEncode(strNRProcesso) + "&acao=" + WebUtility.UrlEncode(objProcesso.TipoAcao.Trim()) +
                            "&ramo=&vara=" + WebUtility.UrlEncode(objProcesso.Vara.Trim()) + "&foro=" + WebUtility.UrlEncode(objProcesso.Tribunal.Trim()) + "&parte=" + WebUtility.UrlEncode(objProcesso.Autor.Trim()) +
                            "&partePrincipal=" + WebUtility.UrlEncode(objProcesso.Reu.Trim());

                        using (var wb = new WebClient())
                        {
                            wb.Encoding = System.Text.Encoding.UTF8;
                            wb.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded;charset=utf-8";

                            var response = wb.UploadString(urlAPIProcesso, "POST", postData);

                            JToken objJson = JToken.Parse(response);
                            String idIntegracao = objJson["integrationId"].ToString().Trim();

                            if (!idIntegracao.Equals("")) {
                                //atualizar flag de exporação
                                objBDProcesso.AtualizaFlagExportacao(objProcesso.Idaut);
                            }
                        }
                    }
                    catch (Exception ex) {
                        ControleLog.GravaLog("Erro ao exportar para o McFile. Destalhes: " + ex.ToString(), 1104);
                    }

                }
            }
            catch (Exception e) {
                // This is logged as information even though it reports an error.
                ControleLog.GravaLog("Erro ao exportar para o McFile. Destalhes: " + e.ToString(), 1104);
            }

            // This is not in a finally block, but the outer catch covers every exception, so the
            // flag is still reset.
            Servidor.executandoIntegracaoCloud = false;
        }


    }

}
