/*
 * Sends one email through Amazon Simple Email Service and reports the outcome as a string instead
 * of throwing. The same message text goes out as both the HTML and the plain-text body, with UTF-8
 * bodies. The sender is one of two built-in addresses, chosen by whether any reply-to addresses
 * were given. Success returns "OK" and a send failure returns "ERRO:" followed by the exception
 * message.
 */
using System;
using System.Net.Sockets;
using System.Collections.Generic;
using CamadaDados;
using CamadaMetadados;

using System.Net.Mail;
using System.Net.Mime;

using AlnevoImp;
using Amazon.SimpleEmail;
using Amazon.SimpleEmail.Model;

namespace Principal
{
    class EnviadorAmazon
    {
        public string Enviar(string assunto, string mensagem, List<System.Net.Mail.MailAddress> destinatarios, List<System.Net.Mail.MailAddress> remetentes)
        {
            string enderecoRemetente = "Alnevo Alertas<no-reply@mailer.example>";
            // A null or empty remetentes list keeps the default sender, and a null list also sends
            // no reply-to addresses.
            if (remetentes != null)
            {
                if (remetentes.Count > 0)
                {
                    enderecoRemetente = "Alnevo Alertas<alertas@mailer.example>";
                }
            }
            string retorno;

            Amazon.Runtime.BasicAWSCredentials credentials = new Amazon.Runtime.BasicAWSCredentials("YOUR_AWS_ACCESS_KEY", "YOUR_AWS_SECRET_KEY");

            // A new client for the US East 1 region is built on each call and disposed when the
            // send returns.
            using (Amazon.SimpleEmail.AmazonSimpleEmailServiceClient client = new AmazonSimpleEmailServiceClient(credentials, Amazon.RegionEndpoint.USEast1))
            {
                // destinatarios must not be null: ConvertAll runs here, before the try, so a null
                // list throws to the caller instead of yielding an ERRO string.
                SendEmailRequest request = new SendEmailRequest
                {
                    Source = enderecoRemetente,
                    ReplyToAddresses = remetentes != null ? remetentes.ConvertAll(obj => obj.Address) : null,
                    Destination = new Destination
                    {
                        ToAddresses = destinatarios.ConvertAll(obj => obj.Address)
                    },

                    Message = new Message
                    {
                        Subject = new Content(assunto),

                        Body = new Body
                        {
                            Html = new Content
                            {
                                Charset = "UTF-8",
                                Data = mensagem
                            },
                            Text = new Content
                            {
                                Charset = "UTF-8",
                                Data = mensagem
                            }
                        }
                    }
                };
                try
                {
                    client.SendEmail(request);
                    retorno = "OK";
                }
                catch (Exception ex)
                {
                    retorno = "ERRO:" + ex.Message;
                }
            }
            return retorno;
        }
    }
}
