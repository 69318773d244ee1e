// Stand-in for the maker's library CysaRio.Sendgrid, which no registry serves: only the members
// that CysaRio.MyPolicy.Logic calls, sending through the SendGrid package.
using System.Net.Mail;
using SendGrid;
using SendGrid.Helpers.Mail;

namespace CysaRio.Sendgrid
{
    public class SendgridException : Exception
    {
        public SendgridException(string message) : base(message)
        {
        }
    }

    public class SendgridPersistence
    {
        private readonly SendGridClient client;

        /// <param name="host">The SendGrid API host; a setting points it at the stand-in server.</param>
        public SendgridPersistence(string apiKey, string host)
        {
            client = new SendGridClient(apiKey, host);
        }

        public SendGridMessage BuildMessage(List<MailAddress> recipients, MailAddress from, string subject, string plainText, string html)
        {
            SendGridMessage message = new SendGridMessage();
            message.SetFrom(new EmailAddress(from.Address, from.DisplayName));
            message.AddTos(recipients.Select(r => new EmailAddress(r.Address, r.DisplayName)).ToList());
            message.SetSubject(subject);
            message.AddContent(MimeType.Text, plainText);
            message.AddContent(MimeType.Html, html);
            return message;
        }

        public Task<Response> SendMessage(SendGridMessage message)
        {
            return client.SendEmailAsync(message);
        }
    }
}
