/*
 * Sends each email through a SendgridPersistence aimed at StandIn.Address, then reads back what
 * arrived through StandIn.Outbox, filtered by recipient. Each test makes a fresh recipient, so
 * Assert.Single sees only its own message even when earlier runs left mail behind. The reset test
 * checks that placeholders are filled in both bodies. The claim test checks that the template
 * files pass through unchanged. The last test checks that a rejected key surfaces as
 * SendgridException.
 */
using CysaRio.MyPolicy.Logic.Options;
using CysaRio.MyPolicy.Logic.Processors.Email;
using CysaRio.Sendgrid;
using Microsoft.Extensions.Configuration;

namespace CysaRio.MyPolicy.Logic.Tests;

public class EmailTests
{
    private readonly SendgridPersistence sendgrid = new SendgridPersistence(Environment.GetEnvironmentVariable("MYPOLICY_SENDGRID_KEY"), StandIn.Address);

    /// <summary>
    /// Templates are read from a Templates folder beside the test binaries, so they must be copied
    /// to the output directory.
    /// </summary>
    private static string Template(string name) => Path.Combine(AppContext.BaseDirectory, "Templates", name);

    [Fact]
    public async Task ResetEmailIsFilledAndSent()
    {
        var portal = new PortalOptions { Email = "help@example.com", CompanyName = "Example Coverage, LLC" };
        var contact = new ContactOptions { From = "noreply@example.com", Address = "1 Main St", City = "San Juan", State = "PR", ZipCode = "00901" };
        var processor = new ForgotPasswordEmailProcessor(sendgrid, Microsoft.Extensions.Options.Options.Create(portal), Microsoft.Extensions.Options.Options.Create(contact));
        // A GUID in "N" form gives 32 hex digits without dashes, which makes an address unique to
        // this run.
        string to = $"{Guid.NewGuid():N}@example.com";

        await processor.SendForgotPasswordEmail(to, "Ana <Ruiz>", Template("ForgotPassword.html"), Template("ForgotPassword.txt"), "https://portal.example/reset/42");

        var mail = Assert.Single(StandIn.Outbox(to));
        string html = mail.GetProperty("html").GetString(), text = mail.GetProperty("text").GetString();
        // The name carries angle brackets so the test can see the HTML body escape them while the
        // text body keeps them as written.
        Assert.Contains("Hi Ana &lt;Ruiz&gt;,", html);
        Assert.Contains("href=\"https://portal.example/reset/42\"", html);
        Assert.Contains("Example Coverage, LLC", html);
        Assert.Contains("Hi Ana <Ruiz>,", text);
        Assert.Contains("San Juan, PR 00901", text);
        Assert.Equal("noreply@example.com", mail.GetProperty("from").GetString());
    }

    [Fact]
    public async Task ClaimEmailCarriesTheTemplateText()
    {
        var processor = new ClaimsProcessor(sendgrid, new ConfigurationBuilder().Build());
        string to = $"{Guid.NewGuid():N}@example.com";

        // No portal or contact options are passed here, and the assertions below expect both
        // bodies to equal the template files byte for byte.
        await processor.sendClaimsEmail(to, "Ana Ruiz", Template("Claim.html"), Template("Claim.txt"));

        var mail = Assert.Single(StandIn.Outbox(to));
        Assert.Equal(File.ReadAllText(Template("Claim.txt")), mail.GetProperty("text").GetString());
        Assert.Equal(File.ReadAllText(Template("Claim.html")), mail.GetProperty("html").GetString());
    }

    [Fact]
    public async Task RefusedSendThrows()
    {
        var processor = new ClaimsProcessor(new SendgridPersistence("SG.wrong", StandIn.Address), new ConfigurationBuilder().Build());

        await Assert.ThrowsAsync<SendgridException>(() => processor.sendClaimsEmail("ana@example.com", "Ana", Template("Claim.html"), Template("Claim.txt")));
    }
}
