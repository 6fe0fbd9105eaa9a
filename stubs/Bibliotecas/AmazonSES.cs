// Stand-in for the Amazon SES client library (AWSSDK.SimpleEmail, with the Amazon and Amazon.Runtime parts it needs),
// with only what EnviadorAmazon.cs calls. SendEmail really sends: it delivers the message by SMTP to the host and port
// of the HostSMTP and PortaSMTP settings (FenviZa.exe.config) and throws when delivery fails.
using System;
using System.Collections.Generic;
using System.Net.Mail;
using System.Text;
using Amazon.Runtime;
using Amazon.SimpleEmail.Model;

namespace Amazon
{
    public class RegionEndpoint
    {
        public static readonly RegionEndpoint USEast1 = new RegionEndpoint();
    }
}

namespace Amazon.Runtime
{
    public class BasicAWSCredentials
    {
        public BasicAWSCredentials(string accessKey, string secretKey)
        {
        }
    }
}

namespace Amazon.SimpleEmail
{
    public class AmazonSimpleEmailServiceClient : IDisposable
    {
        public AmazonSimpleEmailServiceClient(BasicAWSCredentials credentials, RegionEndpoint region)
        {
        }

        public SendEmailResponse SendEmail(SendEmailRequest request)
        {
            using (MailMessage msg = new MailMessage())
            using (SmtpClient smtp = new SmtpClient(Bibliotecas.Properties.Settings.Default.HostSMTP, Bibliotecas.Properties.Settings.Default.PortaSMTP))
            {
                msg.From = new MailAddress(request.Source);
                if (request.ReplyToAddresses != null)
                {
                    foreach (string endereco in request.ReplyToAddresses)
                        msg.ReplyToList.Add(endereco);
                }
                foreach (string endereco in request.Destination.ToAddresses)
                    msg.To.Add(endereco);
                msg.Subject = request.Message.Subject.Data;
                msg.SubjectEncoding = Encoding.UTF8;
                // Only the Html part is sent, always as UTF-8, ignoring Charset; SES also sends a
                // Text body, and a request without Html fails here.
                msg.Body = request.Message.Body.Html.Data;
                msg.BodyEncoding = Encoding.UTF8;
                msg.IsBodyHtml = true;
                smtp.Send(msg);
            }
            return new SendEmailResponse();
        }

        public void Dispose()
        {
        }
    }
}

namespace Amazon.SimpleEmail.Model
{
    public class SendEmailRequest
    {
        public string Source { get; set; }
        public List<string> ReplyToAddresses { get; set; }
        public Destination Destination { get; set; }
        public Message Message { get; set; }
    }

    public class SendEmailResponse
    {
    }

    public class Destination
    {
        public List<string> ToAddresses { get; set; }
    }

    public class Message
    {
        public Content Subject { get; set; }
        public Body Body { get; set; }
    }

    public class Content
    {
        public Content()
        {
        }

        public Content(string data)
        {
            Data = data;
        }

        public string Charset { get; set; }
        public string Data { get; set; }
    }

    public class Body
    {
        public Content Html { get; set; }
        public Content Text { get; set; }
    }
}
