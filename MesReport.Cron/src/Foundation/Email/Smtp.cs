using System;
using System.IO;
using System.Net;
using System.Net.Mail;
using System.Text;

namespace One.Foundation.Email {

    /// <summary>
    /// Sends e-mail through an SMTP server. The address is the server's host name, optionally
    /// followed by ":port" (25 when none is given).
    /// </summary>
    public sealed class Smtp {

        public string Host { get; private set; }

        public int Port { get; private set; } = 25;

        public string UserName { get; private set; }

        public string Password { get; private set; }

        public Smtp(string address, string userName, string password) {
            if (string.IsNullOrEmpty(address)) throw new ArgumentNullException(nameof(address));
            // The split uses the last colon, so "mail.host:587" gives host "mail.host" and port
            // 587.
            var colon = address.LastIndexOf(':');
            // colon > 0 requires text before the colon. A non-numeric suffix, as in "host:abc",
            // keeps the whole string as Host and leaves Port at 25.
            if (colon > 0 && int.TryParse(address.Substring(colon + 1), out var port)) {
                Host = address.Substring(0, colon);
                Port = port;
            }
            else Host = address;
            UserName = userName;
            Password = password;
        }

        /// <summary>
        /// Sends one message to every recipient; a failure throws.
        /// </summary>
        public void Send(Contact from, Contact[] to, string subject, Body body, Attachment[] attachments = null) {
            if (from == null) throw new ArgumentNullException(nameof(from));
            if (to == null || to.Length < 1) throw new ArgumentException("没有指定收件人。", nameof(to));
            using (var message = new MailMessage()) {
                message.From = new MailAddress(from.Address, from.Name, Encoding.UTF8);
                foreach (var contact in to) {
                    // Null or address-less recipients are skipped. If all of them are skipped, To
                    // stays empty and the send fails.
                    if (contact == null || string.IsNullOrEmpty(contact.Address)) continue;
                    message.To.Add(new MailAddress(contact.Address, contact.Name, Encoding.UTF8));
                }
                message.Subject = subject;
                message.SubjectEncoding = Encoding.UTF8;
                // A null body sends an empty plain-text message. HTML is used only when the body
                // is an HtmlBody.
                message.Body = body?.Text;
                message.BodyEncoding = Encoding.UTF8;
                message.IsBodyHtml = body is HtmlBody;
                if (attachments != null) {
                    foreach (var attachment in attachments) {
                        if (attachment == null || attachment.Data == null) continue;
                        // Each stream belongs to its attachment and is disposed along with the
                        // message at the end of the using block.
                        message.Attachments.Add(new System.Net.Mail.Attachment(new MemoryStream(attachment.Data), attachment.Name));
                    }
                }
                using (var client = new SmtpClient(Host, Port)) {
                    client.DeliveryMethod = SmtpDeliveryMethod.Network;
                    // Credentials are set only when a user name is given. Otherwise the client
                    // sends without any credentials.
                    if (!string.IsNullOrEmpty(UserName)) client.Credentials = new NetworkCredential(UserName, Password);
                    client.Send(message);
                }
            }
        }

    }

}
