// Stand-in for the servers FenviZa's web-service proxies call, which can't be had: the maker's services
// (AlnevoWS, AlnevoImp, SiseaImp, SiseaWS, SiseaServicos, AlnevoServicos), the publication providers' services
// (WebJur wsPublicacao, Destaque Publicacao, Advise integracaoPublicacao) and the cloud document API that
// ThreadCloud posts to (/mcfile/CtrlAPI). SOAP 1.1 document/literal over HttpListener on 127.0.0.1; every answer
// is built from the XML files of a data folder, and marks, alerts and cloud records are written back there.
// Usage: mono WebServicesStandIn.exe <port> <dataFolder>   (file formats: README.md, "Stand-ins")
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using System.Text;
using System.Xml;

namespace WebServicesStandIn
{
    static class Program
    {
        const string SoapNs = "http://schemas.xmlsoap.org/soap/envelope/";
        static string pasta;

        static void Main(string[] args)
        {
            int porta = args.Length > 0 ? int.Parse(args[0]) : 8090;
            pasta = Path.GetFullPath(args.Length > 1 ? args[1] : "dados");
            Directory.CreateDirectory(pasta);
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + porta + "/");
            listener.Start();
            Console.WriteLine("Web services stand-in listening on http://127.0.0.1:" + porta + "/ (data: " + pasta + ")");
            Console.Out.Flush();
            if (Environment.GetEnvironmentVariable("STANDIN_STOP_ON_STDIN_EOF") == "1")
                new System.Threading.Thread(() => { while (Console.In.ReadLine() != null) { } Environment.Exit(0); }) { IsBackground = true }.Start();
            while (true)
            {
                HttpListenerContext ctx = listener.GetContext();
                try
                {
                    Atender(ctx);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine(e);
                }
            }
        }

        static void Atender(HttpListenerContext ctx)
        {
            string corpo, resposta, tipo;
            int status = 200;
            using (StreamReader r = new StreamReader(ctx.Request.InputStream, ctx.Request.ContentEncoding ?? Encoding.UTF8))
                corpo = r.ReadToEnd();
            bool cloud = ctx.Request.Url.AbsolutePath.EndsWith("/mcfile/CtrlAPI", StringComparison.OrdinalIgnoreCase);
            try
            {
                tipo = cloud ? "application/json; charset=utf-8" : "text/xml; charset=utf-8";
                resposta = cloud ? Cloud(ctx.Request.QueryString["cmd"], corpo) : Soap(corpo);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                status = 500;
                tipo = cloud ? "text/plain; charset=utf-8" : "text/xml; charset=utf-8";
                resposta = cloud ? e.Message : "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"" + SoapNs +
                    "\"><soap:Body><soap:Fault><faultcode>soap:Server</faultcode><faultstring>" + SecurityElement.Escape(e.Message) +
                    "</faultstring></soap:Fault></soap:Body></soap:Envelope>";
            }
            byte[] b = new UTF8Encoding(false).GetBytes(resposta);
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = tipo;
            ctx.Response.ContentLength64 = b.Length;
            ctx.Response.OutputStream.Write(b, 0, b.Length);
            ctx.Response.Close();
        }

        // ---- cloud document API: one record per POST, a new integrationId each ----
        static string Cloud(string cmd, string corpo)
        {
            if (cmd != "INTEGRACLIENTE" && cmd != "INTEGRAASSUNTO")
                throw new Exception("Unknown cmd: " + cmd);
            XmlDocument doc = Carregar("cloud.xml", "Cloud");
            XmlElement reg = doc.CreateElement(cmd);
            foreach (string par in corpo.Split('&'))
            {
                if (par.Length == 0)
                    continue;
                int i = par.IndexOf('=');
                string nome = WebUtility.UrlDecode(i < 0 ? par : par.Substring(0, i));
                Anexar(reg, XmlConvert.EncodeLocalName(nome), i < 0 ? "" : WebUtility.UrlDecode(par.Substring(i + 1)));
            }
            int id = 1;
            foreach (XmlElement e in Registros(doc))
                id = Math.Max(id, int.Parse(e.GetAttribute("integrationId")) + 1);
            reg.SetAttribute("integrationId", id.ToString());
            reg.SetAttribute("Recebido", Agora());
            doc.DocumentElement.AppendChild(reg);
            Salvar(doc, "cloud.xml");
            return "{\"integrationId\":\"" + id + "\"}";
        }

        // ---- SOAP: dispatch on the body element (namespace names the service, local name the method) ----
        static string Soap(string corpo)
        {
            XmlDocument req = new XmlDocument();
            req.LoadXml(corpo);
            XmlElement body = req.DocumentElement.ChildNodes.OfType<XmlElement>().First(e => e.LocalName == "Body");
            XmlElement chamada = body.ChildNodes.OfType<XmlElement>().First();
            string ns = chamada.NamespaceURI, metodo = chamada.LocalName, servico;
            if (ns == "http://tempuri.org/")
                servico = "wsPublicacao";
            else if (ns == "http://www1.destaque.adv.br/wspublicacao/")
                servico = "Publicacao";
            else
                servico = ns.TrimEnd('/').Substring(ns.TrimEnd('/').LastIndexOf('/') + 1);
            Dictionary<string, string> p = new Dictionary<string, string>();
            foreach (XmlElement e in chamada.ChildNodes.OfType<XmlElement>())
                p[e.LocalName] = e.InnerText.Trim();

            StringBuilder sb = new StringBuilder();
            XmlWriter w = XmlWriter.Create(sb, new XmlWriterSettings { OmitXmlDeclaration = true });
            w.WriteStartElement("soap", "Envelope", SoapNs);
            w.WriteStartElement("soap", "Body", SoapNs);
            w.WriteStartElement(metodo + "Response", ns);
            string r = metodo + "Result", texto = null;
            switch (servico + "." + metodo)
            {
                case "AlnevoWS.Licenciamento":
                    texto = Licenciamento(p["codCliente"]);
                    break;
                case "AlnevoWS.AlertaBackup":
                case "AlnevoWS.AlertasFenviZa":
                case "SiseaWS.AlertaBackup":
                case "SiseaWS.RotinasDiaria":
                    Alerta(servico, chamada);
                    break;
                case "AlnevoImp.BuscaSmartPendencia":
                    w.WriteElementString(r, ns, Registros(Carregar("requisicoes.xml", "Requisicoes"), "Cliente", p["codCliente"]).Count().ToString());
                    break;
                case "AlnevoImp.BuscaSolucionareAndamento":
                    texto = Pendentes("solucionare-andamentos.xml", "ArrayOfAndamento", p["codCliente"]);
                    break;
                case "AlnevoImp.BuscaSolucionareAndamentoConfirma":
                    Confirmar("solucionare-andamentos.xml", "ArrayOfAndamento", "Cliente", p["codCliente"], e => Campo(e, "Controle") == p["controle"]);
                    break;
                case "SiseaImp.BuscaSolucionare":
                    texto = Pendentes("solucionare.xml", "ArrayOfSolucionare", p["codCliente"]);
                    break;
                case "SiseaImp.BuscaSolucionareConfirma":
                    Confirmar("solucionare.xml", "ArrayOfSolucionare", "Cliente", p["codCliente"], e => Campo(e, "codPublicacao") == p["codPublicacao"]);
                    break;
                case "SiseaImp.BuscarSequencial":
                    texto = BuscarSequencial(p["codCliente"], p["nrProcesso"]);
                    break;
                case "SiseaImp.ConfirmaReqAndamento":
                    Confirmar("requisicoes.xml", "Requisicoes", null, null, e => e.GetAttribute("Idaut") == p["idaut"]);
                    break;
                case "SiseaImp.BuscarIndFinanceiro":
                    texto = Indices(p["data"]);
                    break;
                case "SiseaServicos.LoginAdvise":
                    texto = Login(p["codCliente"], "UsuarioAdvise", "SenhaAdvise", "CodGrupoAdvise");
                    break;
                case "AlnevoServicos.LoginWebJur":
                    texto = Login(p["codCliente"], "UsuarioWebJur", "SenhaWebJur");
                    break;
                case "AlnevoServicos.LoginDestaque":
                    texto = Login(p["codCliente"], "UsuarioDestaque", "SenhaDestaque");
                    break;
                case "wsPublicacao.getPublicacoesNaoExportadas":
                    Publicacoes(w, ns, r, "webjur.xml", "publicacao", p["usuario"], p["senha"]);
                    break;
                case "integracaoPublicacao.getPublicacoes":
                    Publicacoes(w, ns, r, "advise.xml", "publicacao", p["usuario"], p["senha"]);
                    break;
                case "Publicacao.GetPublicacao":
                    Publicacoes(w, ns, r, "destaque.xml", "PublicacaoInfo", p["login"], p["senha"]);
                    break;
                case "wsPublicacao.setPublicacoes":
                case "integracaoPublicacao.setPublicacoes":
                    Exportadas(servico == "wsPublicacao" ? "webjur.xml" : "advise.xml", p["usuario"], p["senha"], p["publicacoes"]);
                    break;
                case "Publicacao.CommitDownload":
                    Confirmar("destaque.xml", "Publicacoes", "Usuario", p["login"], e => e.GetAttribute("Senha") == p["senha"] && e.GetAttribute("Baixado") != "");
                    break;
                default:
                    throw new Exception("Unknown method " + metodo + " of " + ns);
            }
            if (texto != null)
                w.WriteElementString(r, ns, texto);
            w.WriteEndElement();
            w.WriteEndElement();
            w.WriteEndElement();
            w.Flush();
            return "<?xml version=\"1.0\" encoding=\"utf-8\"?>" + sb;
        }

        // StatusCliente is never 0: this licence server stand-in grants nothing. DataHoraUltBackup is when the
        // client's last AlnevoWS.AlertaBackup arrived.
        static string Licenciamento(string cliente)
        {
            string ultimo = "1900-01-01T00:00:00";
            foreach (XmlElement e in Registros(Carregar("alertas.xml", "Alertas")))
                if (e.GetAttribute("Servico") == "AlnevoWS" && e.LocalName == "AlertaBackup" && Campo(e, "codCliente") == cliente)
                    ultimo = e.GetAttribute("Recebido");
            return "<Licenciamento><StatusCliente>1</StatusCliente><DataHoraUltBackup>" + ultimo + "</DataHoraUltBackup></Licenciamento>";
        }

        static void Alerta(string servico, XmlElement chamada)
        {
            XmlDocument doc = Carregar("alertas.xml", "Alertas");
            XmlElement reg = doc.CreateElement(chamada.LocalName);
            reg.SetAttribute("Servico", servico);
            reg.SetAttribute("Recebido", Agora());
            foreach (XmlElement e in chamada.ChildNodes.OfType<XmlElement>())
                Anexar(reg, e.LocalName, e.InnerText);
            doc.DocumentElement.AppendChild(reg);
            Salvar(doc, "alertas.xml");
        }

        static string Login(string cliente, params string[] campos)
        {
            XmlElement c = Registros(Carregar("clientes.xml", "Clientes")).FirstOrDefault(e => e.GetAttribute("Codigo") == cliente);
            if (c == null || Campo(c, campos[0]) == "")
                return "<Login><Erro>" + SecurityElement.Escape("Cliente " + cliente + " sem " + campos[0] + " cadastrado.") + "</Erro></Login>";
            StringBuilder sb = new StringBuilder("<Login><Erro></Erro>");
            foreach (string campo in campos)
                sb.Append("<" + campo + ">" + SecurityElement.Escape(Campo(c, campo)) + "</" + campo + ">");
            return sb.Append("</Login>").ToString();
        }

        // Open requests of the client (for this case or for any case) give the Idaut that ConfirmaReqAndamento closes.
        static string BuscarSequencial(string cliente, string numero)
        {
            XmlElement req = Registros(Carregar("requisicoes.xml", "Requisicoes"), "Cliente", cliente)
                .FirstOrDefault(e => e.GetAttribute("Processo").Trim() == "" || e.GetAttribute("Processo").Trim() == numero);
            XmlElement proc = Registros(Carregar("andamentos.xml", "Processos")).FirstOrDefault(e => e.GetAttribute("Numero").Trim() == numero);
            StringBuilder sb = new StringBuilder("<Retorno><Erro></Erro><Idaut>" + (req == null ? "0" : req.GetAttribute("Idaut")) + "</Idaut><Processo>");
            if (proc == null)
                sb.Append("<Erro>" + SecurityElement.Escape("Processo " + numero + " não encontrado.") + "</Erro><Alerta></Alerta>");
            else
                sb.Append("<Erro></Erro><Alerta>" + SecurityElement.Escape(proc.GetAttribute("Alerta")) + "</Alerta>" + proc.InnerXml);
            return sb.Append("</Processo></Retorno>").ToString();
        }

        // The latest values dated on or before the asked date ("d/M/yyyy").
        static string Indices(string data)
        {
            DateTime dia = DateTime.ParseExact(data, "d/M/yyyy", CultureInfo.InvariantCulture);
            XmlElement melhor = null;
            foreach (XmlElement e in Registros(Carregar("indices.xml", "Indices")))
            {
                DateTime d = DateTime.ParseExact(e.GetAttribute("Data"), "yyyy-MM-dd", CultureInfo.InvariantCulture);
                if (d <= dia && (melhor == null || d >= DateTime.ParseExact(melhor.GetAttribute("Data"), "yyyy-MM-dd", CultureInfo.InvariantCulture)))
                    melhor = e;
            }
            if (melhor == null)
                return "<Indices><Erro>" + SecurityElement.Escape("Nenhum índice até " + data + ".") + "</Erro></Indices>";
            return "<Indices><Erro></Erro>" + melhor.InnerXml + "</Indices>";
        }

        // Unconfirmed records of the client, their child elements as they are in the file.
        static string Pendentes(string arquivo, string raiz, string cliente)
        {
            XmlDocument saida = new XmlDocument();
            XmlNode r = saida.AppendChild(saida.CreateElement(raiz));
            foreach (XmlElement e in Registros(Carregar(arquivo, raiz), "Cliente", cliente))
            {
                XmlElement c = (XmlElement)r.AppendChild(saida.ImportNode(e, true));
                c.Attributes.RemoveAll();
            }
            return saida.OuterXml;
        }

        // Typed answer (publicacao[] / PublicacaoInfo[]) of the user's unconfirmed publications; Destaque's are
        // marked Baixado so that CommitDownload confirms just what was handed out.
        static void Publicacoes(XmlWriter w, string ns, string r, string arquivo, string item, string usuario, string senha)
        {
            XmlDocument doc = Carregar(arquivo, "Publicacoes");
            w.WriteStartElement(r, ns);
            foreach (XmlElement e in Registros(doc, "Usuario", usuario).Where(e => e.GetAttribute("Senha") == senha))
            {
                w.WriteStartElement(item, ns);
                foreach (XmlElement c in e.ChildNodes.OfType<XmlElement>())
                    w.WriteElementString(c.LocalName, ns, c.InnerText);
                w.WriteEndElement();
                if (item == "PublicacaoInfo")
                    e.SetAttribute("Baixado", Agora());
            }
            w.WriteEndElement();
            if (item == "PublicacaoInfo")
                Salvar(doc, arquivo);
        }

        // setPublicacoes: "cod,ano|cod,ano" marks those publications of the user as exported.
        static void Exportadas(string arquivo, string usuario, string senha, string lista)
        {
            string[][] pares = lista.Split('|').Select(par => par.Split(',')).ToArray();
            Confirmar(arquivo, "Publicacoes", "Usuario", usuario, e => e.GetAttribute("Senha") == senha &&
                pares.Any(c => Campo(e, "codPublicacao") == c[0].Trim() && Campo(e, "anoPublicacao") == c[c.Length - 1].Trim()));
        }

        static void Confirmar(string arquivo, string raiz, string atributo, string valor, Func<XmlElement, bool> filtro)
        {
            XmlDocument doc = Carregar(arquivo, raiz);
            foreach (XmlElement e in Registros(doc, atributo, valor).Where(filtro).ToList())
                e.SetAttribute("Confirmado", Agora());
            Salvar(doc, arquivo);
        }

        static IEnumerable<XmlElement> Registros(XmlDocument doc)
        {
            return doc.DocumentElement.ChildNodes.OfType<XmlElement>();
        }

        // Records not yet confirmed whose attribute has the value (attribute null: every unconfirmed record).
        static IEnumerable<XmlElement> Registros(XmlDocument doc, string atributo, string valor)
        {
            return Registros(doc).Where(e => e.GetAttribute("Confirmado") == "" && (atributo == null || e.GetAttribute(atributo).Trim() == valor));
        }

        static void Anexar(XmlElement reg, string nome, string valor)
        {
            XmlNode c = reg.AppendChild(reg.OwnerDocument.CreateElement(nome));
            if (valor != "")
                c.InnerText = valor;
        }

        static string Campo(XmlElement e, string nome)
        {
            XmlElement c = e[nome];
            return c == null ? "" : c.InnerText.Trim();
        }

        static string Agora()
        {
            return DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
        }

        static XmlDocument Carregar(string arquivo, string raiz)
        {
            XmlDocument doc = new XmlDocument();
            string f = Path.Combine(pasta, arquivo);
            if (File.Exists(f))
                doc.Load(f);
            else
                doc.AppendChild(doc.CreateElement(raiz));
            return doc;
        }

        static void Salvar(XmlDocument doc, string arquivo)
        {
            doc.Save(Path.Combine(pasta, arquivo));
        }
    }
}
