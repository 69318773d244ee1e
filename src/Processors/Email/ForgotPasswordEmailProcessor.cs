/*
 * Builds and sends a password reset email. It reads both template files and fills the same
 * placeholders in each from fixed text, the display name, the reset link and the portal and
 * contact options. It sends the result through SendGrid from the configured sender. A non-success
 * status surfaces as a SendgridException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Mail;
using System.Threading.Tasks;
using CysaRio.MyPolicy.Logic.Options;
using CysaRio.Sendgrid;
using Microsoft.Extensions.Options;
using SendGrid.Helpers.Mail;

namespace CysaRio.MyPolicy.Logic.Processors.Email;

public class ForgotPasswordEmailProcessor
{
    private readonly SendgridPersistence sendgrid_persistence;
    private readonly PortalOptions portal_options;
    private readonly ContactOptions contact_options;

    public ForgotPasswordEmailProcessor(SendgridPersistence persistence, IOptions<PortalOptions> portal_options, IOptions<ContactOptions> contact_options)
    {
        this.sendgrid_persistence = persistence;
        // Option values are captured once here, so this instance keeps them even if the bound
        // options change later.
        this.portal_options = portal_options.Value;
        this.contact_options = contact_options.Value;
    }

    public async Task SendForgotPasswordEmail(string email_address, string display_name, string html_path, string text_path, string resetLink)
    {
        string html_message = File.ReadAllText(html_path);
        string text_message = File.ReadAllText(text_path);

        // Each placeholder is replaced everywhere it occurs, by exact, case-sensitive match. Only
        // the HTML copy encodes the display name, so "Ann & Bo" becomes "Ann &amp; Bo" there but
        // stays as typed in the text copy. The reset link and option values go in unencoded.
        html_message = html_message
                        .Replace("[Product Name]", "JalviNex")
                        .Replace("{{name}}", WebUtility.HtmlEncode(display_name))
                        .Replace("{{action_url}}", resetLink)
                        .Replace("{{support_url}}", "mailto:" + portal_options.Email)
                        .Replace("[Company Name, LLC]", portal_options.CompanyName)
                        .Replace("[Address]", contact_options.Address)
                        .Replace("[City]", contact_options.City)
                        .Replace("[State]", contact_options.State)
                        .Replace("[ZipCode]", contact_options.ZipCode);

        text_message = text_message
                        .Replace("[Product Name]", "JalviNex")
                        .Replace("{{name}}", display_name)
                        .Replace("{{action_url}}", resetLink)
                        .Replace("{{support_url}}", "mailto:" + portal_options.Email)
                        .Replace("[Company Name, LLC]", portal_options.CompanyName)
                        .Replace("[Address]", contact_options.Address)
                        .Replace("[City]", contact_options.City)
                        .Replace("[State]", contact_options.State)
                        .Replace("[ZipCode]", contact_options.ZipCode);

        List<MailAddress> recipients = new List<MailAddress>()
        {
            new MailAddress(email_address, display_name)
        };

        // The sender shows the company name as its display name. A null, empty or malformed From
        // value makes the MailAddress constructor throw before anything is sent.
        SendGridMessage sendgrid_message = sendgrid_persistence.BuildMessage(recipients,
                    new MailAddress(contact_options.From, portal_options.CompanyName),
                    "Password Reset Requested",
                    text_message, html_message);

        SendGrid.Response resp = await sendgrid_persistence.SendMessage(sendgrid_message);

        if (!resp.IsSuccessStatusCode)
        {
            throw new SendgridException($"Error sending reset password email: {resp.StatusCode}");
        }
    }
}
