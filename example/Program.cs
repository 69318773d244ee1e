// Joins the library as the portal would and runs each of its jobs once, printing a line for each
// result. Run it beside the stand-ins: stubs/run.sh dotnet run --project example -- EMAIL PASSWORD PHONE
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using CysaRio.Helpers.PortalLogic.Persistence;
using CysaRio.Helpers.PortalLogic.Services;
using CysaRio.Insuresoft.Persistence;
using CysaRio.MyPolicy.Logic.Entities;
using CysaRio.MyPolicy.Logic.Enum;
using CysaRio.MyPolicy.Logic.Options;
using CysaRio.MyPolicy.Logic.Persistence;
using CysaRio.MyPolicy.Logic.Processors.Email;
using CysaRio.MyPolicy.Logic.Providers;
using CysaRio.MyPolicy.Logic.Services;
using CysaRio.MyPolicy.Logic.Services.Requests.Accounts;
using CysaRio.Quoting.Framework.Entities;
using CysaRio.Quoting.Framework.Services;
using CysaRio.Sendgrid;
using CysaRio.Stubs;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;

string[] names = ["EMAIL", "PASSWORD", "PHONE"];
string[] missing = names.Where((name, i) => args.Length <= i || string.IsNullOrWhiteSpace(args[i])).ToArray();
if (missing.Length > 0)
{
    Console.WriteLine($"arguments: missing {string.Join(", ", missing)} (usage: EMAIL PASSWORD PHONE)");
    return 2;
}
// The check above proves all three positions exist and are not blank, so these reads cannot go out
// of range.
string email = args[0], password = args[1], phone = args[2];

// The classes, joined as the portal joins them.
string db = Environment.GetEnvironmentVariable("MYPOLICY_DB");
string standIn = Environment.GetEnvironmentVariable("MYPOLICY_STANDIN");
var twilio = new TwilioOptions
{
    SID = Environment.GetEnvironmentVariable("MYPOLICY_TWILIO_SID"),
    Token = Environment.GetEnvironmentVariable("MYPOLICY_TWILIO_TOKEN"),
    Phone = "+15555550199"
};
TwilioStandIn.Use(twilio.SID, twilio.Token, standIn);
// The persistence is kept in its own variable because several steps below read or write it
// directly (by customer GUID, by MFA request ID, MFA logs) rather than through AccountService.
var accountPersistence = new AccountPersistence(new SqlAccountProvider(db), new NullCacheProvider());
var accounts = new AccountService(accountPersistence, NullLogger<AccountService>.Instance, new TwilioPersistence(new TwilioProvider(Options.Create(twilio))));
var payments = new PaymentLogService(NullLogger<PaymentLogService>.Instance, new PaymentLogPersistence(new PaymentLogProvider(db)));
var receipts = new ReceiptBlobService(NullLogger<ReceiptBlobService>.Instance, new ReceiptBlobPersistence(new ReceiptBlobProvider(db)));
var sendgrid = new SendgridPersistence(Environment.GetEnvironmentVariable("MYPOLICY_SENDGRID_KEY"), standIn);
var portal = new PortalOptions { Email = "help@example.com", CompanyName = "Example Coverage, LLC" };
var contact = new ContactOptions { From = "noreply@example.com", Address = "1 Main St", City = "San Juan", State = "PR", ZipCode = "00901" };
var resetEmail = new ForgotPasswordEmailProcessor(sendgrid, Options.Create(portal), Options.Create(contact));
// A ConfigurationBuilder with no sources builds an empty configuration, so ClaimsProcessor finds
// no keys in it.
var claims = new ClaimsProcessor(sendgrid, new ConfigurationBuilder().Build());
var paycloud = new PaycloudOptions { Domain = standIn + "/paycloud", PrivateKey = Environment.GetEnvironmentVariable("MYPOLICY_PAYCLOUD_KEY") };
// A bare service collection holding only the HTTP client registrations supplies the
// IHttpClientFactory that PaymentCloudProvider asks for.
var httpFactory = new ServiceCollection().AddHttpClient().BuildServiceProvider().GetRequiredService<IHttpClientFactory>();
var sales = new PaycloudService(new PaycloudPersistence(new PaymentCloudProvider(NullLogger<PaymentCloudProvider>.Instance, Options.Create(paycloud), httpFactory)));
// DiamondPersistence and the templates below are read from folders beside the built program, under
// AppContext.BaseDirectory, not from the working directory.
var policies = new PolicyService(new DiamondPersistence(Path.Combine(AppContext.BaseDirectory, "diamond")), NullLogger<PolicyService>.Instance, new CatalogService());
string Template(string name) => Path.Combine(AppContext.BaseDirectory, "Templates", name);

bool failed = false;
// Each step prints its result, or FAILED with the exception message, and in that case sets failed;
// the exception never escapes, so every later step still runs. If the first step fails, account
// stays null, and the steps that read account fail with a NullReferenceException, which is
// reported the same way.
async Task Step(string name, Func<Task<string>> run)
{
    try
    {
        Console.WriteLine($"{name}: {await run()}");
    }
    catch (Exception e)
    {
        failed = true;
        Console.WriteLine($"{name}: FAILED {e.Message}");
    }
}
// run is called inside the lambda that Step awaits, so an exception it throws lands in Step's
// catch.
Task Run(string name, Func<string> run) => Step(name, () => Task.FromResult(run()));
ServiceRequest<T> Request<T>(T data) => new ServiceRequest<T> { RequestData = data };
void Check(ServiceResponse response)
{
    if (response.Errors.Count > 0)
        throw new Exception(string.Join("; ", response.Errors));
}
// Errors become an exception. With no errors the data is returned even when it is null, as Login
// gives for a wrong password, so callers that need a value test for null themselves.
T Ok<T>(ServiceResponse<T> response)
{
    Check(response);
    return response.ResponseData;
}

Account account = null;
// SaveAccount fills AccountId on the account it returns, and the profile fields are then written
// with UpdateAccount. The result is read back through GetAccount for its CustomerGuid and then
// looked up by that GUID; [0] throws if that lookup finds nothing.
await Run("account saved", () =>
{
    account = Ok(accounts.SaveAccount(Request(new Account { Email = email, Username = email, Password = password, IPAddress = "127.0.0.1" })));
    account.PhoneNumber = phone;
    account.DisplayName = email.Split('@')[0];
    account.PolicyNumber = "1001";
    Ok(accounts.UpdateAccount(Request(account)));
    return $"account {account.AccountId}, customer {accountPersistence.SelectAccountByCustomerGuid(Ok(accounts.GetAccount(Request(account.AccountId))).CustomerGuid)[0].Email}";
});
// Login answers a wrong password with null data and no error, so the ?? throw turns that case into
// a failed step.
await Run("logged in", () => Ok(accounts.Login(Request(new LoginData { Username = email, Password = password })))?.DisplayName ?? throw new Exception("wrong e-mail or password"));
// The phone shown comes from the local account object set in the first step, not from the account
// just found.
await Run("found by e-mail", () => $"account {Ok(accounts.SelectAccountByEmail(Request(email))).AccountId}, phone {account.PhoneNumber}");
// The petition is created, read back by its GUID, and e-mailed with a reset link built from that
// GUID. Only then is it deleted, so the run leaves no petition behind.
await Step("reset petition and its e-mail", async () =>
{
    Guid id = Ok(accounts.SaveForgotPassword(Request(new ForgotPasswordRequestData { Email = email, RemoteAddress = "127.0.0.1" })));
    var petition = Ok(accounts.SelectForgotPasswordByForgottenId(Request(id)));
    await resetEmail.SendForgotPasswordEmail(petition.Email, account.DisplayName, Template("ForgotPassword.html"), Template("ForgotPassword.txt"), $"https://portal.example/reset/{id}");
    Check(accounts.DeleteForgottenPasswordPetition(Request(id)));
    return $"petition {id} e-mailed to {petition.Email}, then deleted";
});
await Run("password changed", () =>
{
    // From here on, the account's password is the given one with "!" appended, so "pw" becomes
    // "pw!"; the login just below proves the store took it.
    Check(accounts.ChangePassword(Request(new ChangePasswordData { AccountId = account.AccountId, Password = password + "!" })));
    bool loggedIn = Ok(accounts.Login(Request(new LoginData { Username = email, Password = password + "!" }))) != null;
    return $"the new password logs in: {loggedIn}";
});
await Run("sign-in code texted and verified", () =>
{
    // Random.Next excludes its upper bound, so the code runs from 100000 to 999998 and always has
    // six digits.
    var request = new MFARequest { AccessCode = Random.Shared.Next(100000, 999999), Email = email, Password = password };
    // InsertMFARequest stores the request, fills its RequestId and texts the code. SendSMSMessage
    // below sends a second, different text, so the phone gets two messages.
    Check(accounts.InsertMFARequest(Request(new MFARequestData { AccountPhoneNumber = phone, mfaRequest = request })));
    accounts.SendSMSMessage(Request(new MFARequestData { AccountPhoneNumber = phone, mfaRequest = request }));
    // The code is read back from the store by the RequestId that InsertMFARequest filled, and [0]
    // throws if no row came back.
    string code = accountPersistence.SelectMFARequestByRequestId(request.RequestId)[0].AccessCode.ToString();
    // The result of this insert is not checked. VerifyCode gives the petition back only when its
    // code matches one saved within the last ten minutes, and null otherwise.
    accounts.InsertMFAPetition(Request(new MFAPetition { UserId = account.AccountId, Code = code }));
    var verified = Ok(accounts.VerifyCode(Request(new MFAPetition { UserId = account.AccountId, Code = code })));
    var log = new MFALogs { PolicyNumber = account.PolicyNumber, CustomerName = account.DisplayName, LogDescription = "Sign-in code verified", IPAddress = "127.0.0.1" };
    // InsertMFALog fills LogId on the object it is given, and the read-back below uses that ID.
    accountPersistence.InsertMFALog(log);
    return $"code {code} texted to {phone}, verified: {verified != null}, logged as {accountPersistence.SelectMFALogByLogId(log.LogId)[0].LogId}";
});
// transaction stays null unless the sale returns, and the payment log step records success as
// transaction != null.
string transaction = null;
await Step("card sale", async () =>
{
    var card = new FormUrlEncodedContent(new Dictionary<string, string> { ["account_number"] = "1001", ["card_number"] = "4111111111111111", ["amount"] = "140.42" });
    var answer = await (await new HttpClient().PostAsync(standIn + "/paycloud/payments/token", card)).Content.ReadFromJsonAsync<JsonElement>();
    string token = answer.GetProperty("data").GetProperty("payment_token").GetString();
    transaction = await sales.Sale(token, "1001");
    await sales.Confirm(token);
    return $"token {token} sold as {transaction}, confirmed";
});
await Run("payment log and receipt", () =>
{
    // IsSucessfull and Message both come from the sale step, and the amount matches the one the
    // card form posted.
    var log = Ok(payments.InsertPaymentLog(Request(new PaymentLog { PolicyNumber = "1001", Amount = 140.42m, PaymentMethod = PaymentMethodType.CreditCard, AccountNumber = "1001", IsSucessfull = transaction != null, Message = transaction, IPAddress = "127.0.0.1", Login = email, Source = "example" })));
    var stored = Ok(payments.SelectPaymentLog(Request(log.PaymentLogId)));
    // The receipt text is built from the log as read back from the store, so it shows what was
    // saved rather than what was sent.
    Ok(receipts.InsertReceiptBlob(Request(new ReceiptBlob { PaymentLogId = log.PaymentLogId, ReceiptData = Encoding.UTF8.GetBytes($"Paid {stored.Amount} on policy {stored.PolicyNumber}: {stored.Message}") })));
    var receipt = Ok(receipts.SelectReceiptBlob(Request(log.PaymentLogId)));
    return $"payment log {stored.PaymentLogId} ({stored.Amount}, {stored.Message}); receipt {receipt.BlobId}: {Encoding.UTF8.GetString(receipt.ReceiptData)}";
});
await Run("billing summary", () =>
{
    var billing = Ok(policies.GetBillingSummary(Request(1001)));
    return $"balance {billing.Balance}, {billing.AmountDue} due on {billing.DueDate:yyyy-MM-dd}";
});
await Run("documents", () =>
{
    var documents = Ok(policies.GetAttachedDocuments(Request(1001)));
    // documents[0] throws when the policy has no attached documents, and Step reports that as a
    // failure.
    byte[] first = Ok(policies.GetDocument(Request(documents[0])));
    return $"{string.Join(", ", documents.Select(d => d.Description))}; the first has {first.Length} bytes";
});
await Step("claim e-mail", async () =>
{
    await claims.sendClaimsEmail(email, account.DisplayName, Template("Claim.html"), Template("Claim.txt"));
    return $"sent to {email}";
});
// Exit code 1 means at least one step failed; 0 means all of them passed.
return failed ? 1 : 0;
