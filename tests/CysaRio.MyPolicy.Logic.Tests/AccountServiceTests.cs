/*
 * Runs AccountService against the database named by MYPOLICY_DB and a Twilio provider built on
 * StandIn.Twilio options, checking each account, reset, sign-in code and log operation by reading
 * back what it stored. Each test gets its own service through the constructor and uses random
 * e-mails, user names, phone numbers and user IDs, so rows and texts left by other tests or runs
 * do not match its lookups. Texts are checked through StandIn.Outbox for the test's phone number.
 * The ten-minute limit on codes is reached by backdating a row with raw SQL through the provider
 * field.
 */
using System.Data;
using CysaRio.Helpers.PortalLogic.Persistence;
using CysaRio.Helpers.PortalLogic.Services;
using CysaRio.MyPolicy.Logic.Entities;
using CysaRio.MyPolicy.Logic.Options;
using CysaRio.MyPolicy.Logic.Persistence;
using CysaRio.MyPolicy.Logic.Providers;
using CysaRio.MyPolicy.Logic.Services;
using CysaRio.MyPolicy.Logic.Services.Requests.Accounts;
using Microsoft.Extensions.Logging.Abstractions;

namespace CysaRio.MyPolicy.Logic.Tests;

public class AccountServiceTests
{
    /// <summary>
    /// Kept as a field, not only inside the persistence, so a test can run its own SQL with the
    /// same connection settings.
    /// </summary>
    private readonly SqlAccountProvider provider = new SqlAccountProvider(Environment.GetEnvironmentVariable("MYPOLICY_DB"));
    private readonly AccountPersistence persistence;
    private readonly AccountService service;

    public AccountServiceTests()
    {
        persistence = new AccountPersistence(provider, new NullCacheProvider());
        var twilio = new TwilioPersistence(new TwilioProvider(Microsoft.Extensions.Options.Options.Create(StandIn.Twilio)));
        service = new AccountService(persistence, NullLogger<AccountService>.Instance, twilio);
    }

    private static ServiceRequest<T> Request<T>(T data) => new ServiceRequest<T> { RequestData = data };

    /// <summary>
    /// A random e-mail and user name keep each new account unique. Callers rely on SaveAccount
    /// filling AccountId on the passed object, and on the default password "secret" for later
    /// logins.
    /// </summary>
    private Account NewAccount(string password = "secret")
    {
        var account = new Account { Email = $"{Guid.NewGuid():N}@example.com", Username = "user" + Random.Shared.Next(), Password = password, IPAddress = "127.0.0.1" };
        Assert.Empty(service.SaveAccount(Request(account)).Errors);
        return account;
    }

    [Fact]
    public void SaveAccountInsertsANewAccountThenUpdatesIt()
    {
        var account = NewAccount();
        Assert.NotEqual(0, account.AccountId);
        int id = account.AccountId;

        account.PhoneNumber = "+15555550100";
        account.BirthDate = new DateTime(1990, 5, 17);
        account.UserActive = true;
        account.Password = "chosen";
        // Saving an account that already has an AccountId updates that row: the ID stays the same,
        // and the new password "chosen" logs in.
        Assert.Empty(service.SaveAccount(Request(account)).Errors);

        var stored = service.GetAccount(Request(id)).ResponseData;
        Assert.Equal(id, account.AccountId);
        Assert.Equal(account.Username, stored.Username);
        Assert.Equal("+15555550100", stored.PhoneNumber);
        Assert.Equal(new DateTime(1990, 5, 17), stored.BirthDate);
        Assert.True(stored.UserActive);
        Assert.NotNull(service.Login(Request(new LoginData { Username = account.Email, Password = "chosen" })).ResponseData);
    }

    [Fact]
    public void UpdateAccountWritesTheProfile()
    {
        // The account is read back first so that UpdateAccount gets every stored field, not only
        // the ones set below.
        var account = service.GetAccount(Request(NewAccount().AccountId)).ResponseData;
        account.DisplayName = "Ana Ruiz";
        account.ZipCode = "00901";
        account.MFAEnable = true;
        account.LanguagePreference = "es";
        account.ReceiveTextNotifications = true;

        Assert.Empty(service.UpdateAccount(Request(account)).Errors);

        var stored = service.SelectAccountByEmail(Request(account.Email)).ResponseData;
        // ReceiveEmailNotifications is never set, so it stays false; the tuple compares all six
        // fields in one assertion.
        Assert.Equal(("Ana Ruiz", "00901", true, "es", true, false),
            (stored.DisplayName, stored.ZipCode, stored.MFAEnable, stored.LanguagePreference, stored.ReceiveTextNotifications, stored.ReceiveEmailNotifications));
        // UpdateAccount leaves the password as it was, so the original "secret" still logs in.
        Assert.NotNull(service.Login(Request(new LoginData { Username = account.Email, Password = "secret" })).ResponseData);
    }

    [Fact]
    public void AccountIsFoundByIdEmailAndCustomerGuid()
    {
        var account = NewAccount();

        var byId = service.GetAccount(Request(account.AccountId)).ResponseData;
        var byEmail = service.SelectAccountByEmail(Request(account.Email)).ResponseData;
        // Single throws on zero or several matches, so this also proves the CustomerGuid belongs
        // to one account only.
        var byGuid = persistence.SelectAccountByCustomerGuid(byId.CustomerGuid).Single();

        Assert.Equal(account.Email, byId.Email);
        Assert.Equal(account.AccountId, byEmail.AccountId);
        Assert.Equal(account.AccountId, byGuid.AccountId);
        // An unknown e-mail gives null data rather than an error.
        Assert.Null(service.SelectAccountByEmail(Request("nobody@example.com")).ResponseData);
    }

    [Fact]
    public void LoginNeedsTheRightPassword()
    {
        var account = NewAccount();

        var good = service.Login(Request(new LoginData { Username = account.Email, Password = "secret" }));
        var wrong = service.Login(Request(new LoginData { Username = account.Email, Password = "guess" }));

        Assert.Equal(account.AccountId, good.ResponseData.AccountId);
        Assert.Null(wrong.ResponseData);
        // A wrong password is not an error, and Errors stays empty, so callers must test
        // ResponseData instead.
        Assert.Empty(wrong.Errors);
    }

    [Fact]
    public void ChangedPasswordLogsInAndTheOldOneNoLonger()
    {
        var account = NewAccount();

        Assert.Empty(service.ChangePassword(Request(new ChangePasswordData { AccountId = account.AccountId, Password = "new-secret" })).Errors);

        Assert.NotNull(service.Login(Request(new LoginData { Username = account.Email, Password = "new-secret" })).ResponseData);
        Assert.Null(service.Login(Request(new LoginData { Username = account.Email, Password = "secret" })).ResponseData);
    }

    [Fact]
    public void ForgotPasswordPetitionIsFoundThenGoneAfterItsDelete()
    {
        var id = service.SaveForgotPassword(Request(new ForgotPasswordRequestData { Email = "reset@example.com", RemoteAddress = "10.1.1.1" })).ResponseData;

        var petition = service.SelectForgotPasswordByForgottenId(Request(id)).ResponseData;
        // A new petition starts with IsReset false and keeps the address the request came from.
        Assert.Equal(("reset@example.com", false, "10.1.1.1"), (petition.Email, petition.IsReset, petition.RemoteAddress));

        Assert.Empty(service.DeleteForgottenPasswordPetition(Request(id)).Errors);
        // After the delete, the lookup returns null data, not an error.
        Assert.Null(service.SelectForgotPasswordByForgottenId(Request(id)).ResponseData);
    }

    [Fact]
    public void SignInCodeRequestIsStoredAndTexted()
    {
        var request = new MFARequest { AccessCode = Random.Shared.Next(100000, 999999), Email = "ana@example.com", Password = "secret" };
        string phone = "+1787" + Random.Shared.Next(1000000, 9999999);

        var response = service.InsertMFARequest(Request(new MFARequestData { AccountPhoneNumber = phone, mfaRequest = request }));

        Assert.Empty(response.Errors);
        // InsertMFARequest filled RequestId on the request object, and both lookups use it.
        var byId = persistence.SelectMFARequestByRequestId(request.RequestId).Single();
        Assert.Equal((request.AccessCode, "ana@example.com"), (byId.AccessCode, byId.Email));
        Assert.Equal(request.RequestId, persistence.SelectMFARequestByAccessCode(request.AccessCode).Single().RequestId);
        var sms = Assert.Single(StandIn.Outbox(phone));
        Assert.Equal($"MyPolicy Authentication Code: {request.AccessCode}", sms.GetProperty("text").GetString());
        // +15555550199 is the same sender number that example/Program.cs sets as the Twilio Phone.
        Assert.Equal("+15555550199", sms.GetProperty("from").GetString());
    }

    [Fact]
    public void BadPhoneNumberIsAnErrorAndTheRequestStaysStored()
    {
        var request = new MFARequest { AccessCode = 123456, Email = "ana@example.com", Password = "secret" };

        var response = service.InsertMFARequest(Request(new MFARequestData { AccountPhoneNumber = "not a phone", mfaRequest = request }));

        Assert.Single(response.Errors);
        Assert.NotNull(persistence.SelectMFARequestByRequestId(request.RequestId));
    }

    [Fact]
    public void OneTimePasscodeIsTexted()
    {
        // The +1939 prefix keeps these numbers apart from the +1787 ones of the sign-in test, so
        // each outbox query sees only its own test's texts.
        string phone = "+1939" + Random.Shared.Next(1000000, 9999999);

        // Only AccessCode is set on the request, and it appears in the text checked below.
        service.SendSMSMessage(Request(new MFARequestData { AccountPhoneNumber = phone, mfaRequest = new MFARequest { AccessCode = 550123 } }));

        var sms = Assert.Single(StandIn.Outbox(phone));
        // StartsWith is used because the text goes on after the code.
        Assert.StartsWith("Your One Time passcode for the Example Coverage customer portal is: 550123.", sms.GetProperty("text").GetString());
    }

    [Fact]
    public void CodeVerifiesOnlyWhenItMatchesAndIsYoungerThanTenMinutes()
    {
        // A random user ID keeps petitions from other runs out of VerifyCode's match.
        int userId = Random.Shared.Next(1, int.MaxValue);
        service.InsertMFAPetition(Request(new MFAPetition { UserId = userId, Code = "482913" }));

        Assert.Equal("482913", service.VerifyCode(Request(new MFAPetition { UserId = userId, Code = "482913" })).ResponseData.Code);
        Assert.Null(service.VerifyCode(Request(new MFAPetition { UserId = userId, Code = "000000" })).ResponseData);

        // Moving DateAdded 11 minutes back puts the petition past the ten-minute limit. The
        // statement is PostgreSQL syntax (now() - interval), run through the provider as a text
        // query with its named parameter.
        using (var cmd = provider.NewQuery("UPDATE portal.MFAPetition SET DateAdded = now() - interval '11 minutes' WHERE UserId = @UserId"))
        {
            provider.AddParameter(cmd, "@UserId", SqlDbType.Int, userId);
            provider.ExecuteNonQuery(cmd);
        }
        // The same correct code now gives null, so the petition's age alone decides the result.
        Assert.Null(service.VerifyCode(Request(new MFAPetition { UserId = userId, Code = "482913" })).ResponseData);
    }

    [Fact]
    public void SignInLogEntryIsReadBack()
    {
        var log = new MFALogs { PolicyNumber = "PA-1001", CustomerName = "Ana Ruiz", LogDescription = "Code verified", IPAddress = "10.0.0.8" };
        // InsertMFALog fills LogId on the log object it is given.
        persistence.InsertMFALog(log);

        var stored = persistence.SelectMFALogByLogId(log.LogId).Single();
        Assert.Equal(("PA-1001", "Ana Ruiz", "Code verified", "10.0.0.8"), (stored.PolicyNumber, stored.CustomerName, stored.LogDescription, stored.IPAddress));
        // DateAdded is set by the store, not by the caller, so it only has to fall within the last
        // minute.
        Assert.True(stored.DateAdded > DateTimeOffset.UtcNow.AddMinutes(-1));
    }
}
