/*
 * Sends a claim notification through SendGrid. It reads the HTML and text bodies from the two
 * template files, addresses them to one recipient from a fixed sender with a fixed subject, and
 * sends the message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Mail;
using System.Threading.Tasks;
using CysaRio.Sendgrid;
using Microsoft.Extensions.Configuration;

namespace CysaRio.MyPolicy.Logic.Processors.Email;

public class ClaimsProcessor
{
    private SendgridPersistence sendgridPersistence;
    private IConfiguration configuration;

    public ClaimsProcessor(SendgridPersistence persistence, IConfiguration configuration)
    {
        this.sendgridPersistence = persistence;
        this.configuration = configuration;
    }

    /// <summary>
    /// Builds a single-recipient claim notification from the templates at html_path and text_path,
    /// with nothing substituted here.
    /// </summary>
    public async Task sendClaimsEmail(string email_address, string display_name, string html_path, string text_path)
    {
        string html_message = File.ReadAllText(html_path);
        string text_message = File.ReadAllText(text_path);

        List<MailAddress> recipients = new List<MailAddress>()
        {
            new MailAddress(email_address, display_name)
        };

        SendGrid.Helpers.Mail.SendGridMessage sendgrid_message = sendgridPersistence.BuildMessage(recipients,
            new MailAddress("noreply@jalvinex.example"),
            "new Claim submitted", text_message, html_message);

        SendGrid.Response resp = await sendgridPersistence.SendMessage(sendgrid_message);

        // A non-success HTTP status becomes a SendgridException carrying the status code. A
        // missing template file fails earlier, in File.ReadAllText, before anything is sent.
        if (!resp.IsSuccessStatusCode)
        {
            throw new SendgridException($"Error sending reset password email: {resp.StatusCode}");
        }
    }
}
