/*
 * Drives PaycloudService against the payment gateway under StandIn.Address + "/paycloud". It
 * builds the same chain the service needs: an IHttpClientFactory, a PaymentCloudProvider with
 * PaycloudOptions, then PaycloudPersistence and PaycloudService. Tokens are made by posting to the
 * gateway's token endpoint directly, and their state is read back with the private key. That lets
 * a test check what Sale and Confirm changed on the gateway side. Each test mints its own tokens,
 * because a token that has been sold is declined on a second sale.
 */
using System.Net.Http.Json;
using System.Text.Json;
using CysaRio.MyPolicy.Logic.Options;
using CysaRio.MyPolicy.Logic.Persistence;
using CysaRio.MyPolicy.Logic.Providers;
using CysaRio.MyPolicy.Logic.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;

namespace CysaRio.MyPolicy.Logic.Tests;

public class PaycloudTests
{
    private static readonly string PrivateKey = Environment.GetEnvironmentVariable("MYPOLICY_PAYCLOUD_KEY");
    private readonly HttpClient http = new HttpClient();
    private readonly PaycloudService service;

    public PaycloudTests()
    {
        service = Service(StandIn.Address + "/paycloud");
    }

    /// <summary>
    /// Takes the domain as a parameter so a test can build a service aimed at a path the gateway
    /// does not serve, as ConfirmationThatFailsThrows does with "/offline".
    /// </summary>
    private static PaycloudService Service(string domain)
    {
        var factory = new ServiceCollection().AddHttpClient().BuildServiceProvider().GetRequiredService<IHttpClientFactory>();
        var options = new PaycloudOptions { Domain = domain, PrivateKey = PrivateKey };
        var provider = new PaymentCloudProvider(NullLogger<PaymentCloudProvider>.Instance, Microsoft.Extensions.Options.Options.Create(options), factory);
        return new PaycloudService(new PaycloudPersistence(provider));
    }

    /// <summary>
    /// Makes a token as the gateway's card form would.
    /// </summary>
    private async Task<string> Token(string cardNumber)
    {
        var form = new FormUrlEncodedContent(new Dictionary<string, string> { ["account_number"] = "PA-1001", ["card_number"] = cardNumber, ["amount"] = "140.42" });
        var answer = await (await http.PostAsync(StandIn.Address + "/paycloud/payments/token", form)).Content.ReadFromJsonAsync<JsonElement>();
        return answer.GetProperty("data").GetProperty("payment_token").GetString();
    }

    private async Task<string> Status(string token)
    {
        // Reads the token's state straight from the gateway, apart from the service under test, so
        // the check does not rely on the code it is checking.
        var answer = await http.GetFromJsonAsync<JsonElement>($"{StandIn.Address}/paycloud/payments/{token}?key={PrivateKey}");
        return answer.GetProperty("data").GetProperty("payment_token_status").GetString();
    }

    [Fact]
    public async Task SaleOfAGoodTokenReturnsItsTransactionAndIsConfirmed()
    {
        string token = await Token("4111111111111111");

        string transaction = await service.Sale(token, "PA-1001");
        await service.Confirm(token);

        Assert.StartsWith("tr_", transaction);
        Assert.Equal("confirmed", await Status(token));
    }

    [Fact]
    public async Task RevokedUnknownOrSpentTokensAreDeclined()
    {
        // The order matters: spent is sold once first, so the third assertion checks that a second
        // sale of it is declined, while revoked and "tok_unknown" are declined with no earlier
        // sale.
        string revoked = await Token("4111111111111112");
        string spent = await Token("4111111111111111");
        await service.Sale(spent, "PA-1001");

        await Assert.ThrowsAsync<PaymentDeclinedException>(() => service.Sale(revoked, "PA-1001"));
        await Assert.ThrowsAsync<PaymentDeclinedException>(() => service.Sale("tok_unknown", "PA-1001"));
        await Assert.ThrowsAsync<PaymentDeclinedException>(() => service.Sale(spent, "PA-1001"));
    }

    [Fact]
    public async Task ConfirmationThatFailsThrows()
    {
        string token = await Token("4111111111111111");

        await Assert.ThrowsAsync<HttpRequestException>(() => Service(StandIn.Address + "/offline").Confirm(token));
    }
}
