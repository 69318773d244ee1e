/*
 * Writes rows through PaymentLogService and ReceiptBlobService against the database named by
 * MYPOLICY_DB and reads them back, so each test checks a full insert-then-select round trip. Both
 * services use one connection string. The PaymentLogProvider is also kept as a field so a test can
 * run raw SQL on the same database. Every test inserts a new payment log rather than reusing one,
 * which keeps the tests independent of each other and of rows already present.
 */
using System.Data;
using CysaRio.Helpers.PortalLogic.Services;
using CysaRio.MyPolicy.Logic.Entities;
using CysaRio.MyPolicy.Logic.Enum;
using CysaRio.MyPolicy.Logic.Persistence;
using CysaRio.MyPolicy.Logic.Providers;
using CysaRio.MyPolicy.Logic.Services;
using Microsoft.Extensions.Logging.Abstractions;

namespace CysaRio.MyPolicy.Logic.Tests;

public class PaymentTests
{
    private static readonly string ConnectionString = Environment.GetEnvironmentVariable("MYPOLICY_DB");
    private readonly PaymentLogProvider provider = new PaymentLogProvider(ConnectionString);
    private readonly PaymentLogService payments;
    private readonly ReceiptBlobService receipts;

    public PaymentTests()
    {
        payments = new PaymentLogService(NullLogger<PaymentLogService>.Instance, new PaymentLogPersistence(provider));
        receipts = new ReceiptBlobService(NullLogger<ReceiptBlobService>.Instance, new ReceiptBlobPersistence(new ReceiptBlobProvider(ConnectionString)));
    }

    private static ServiceRequest<T> Request<T>(T data) => new ServiceRequest<T> { RequestData = data };

    private PaymentLog NewPaymentLog()
    {
        var log = new PaymentLog { PolicyNumber = "PA-1001", Amount = 140.42m, PaymentMethod = PaymentMethodType.CreditCard, AccountNumber = "4411", IsSucessfull = true, Message = "Pago recibido", IPAddress = "10.0.0.8", Login = "ana", Source = "portal", QuoteId = 12 };
        // The returned log carries the PaymentLogId that the insert assigned, and the later reads
        // and the receipt insert depend on it.
        return payments.InsertPaymentLog(Request(log)).ResponseData;
    }

    [Fact]
    public void PaymentLogIsReadBackByIdAndByThirdPartyCallId()
    {
        var log = NewPaymentLog();
        // ThirdPartyCallID is set with a direct UPDATE on portal.PaymentLog. A random positive
        // value makes it unlikely that the lookup by call id matches a row left by another run.
        int callId = Random.Shared.Next(1, int.MaxValue);
        using (var cmd = provider.NewQuery("UPDATE portal.PaymentLog SET ThirdPartyCallID = @CallId WHERE PaymentLogId = @Id"))
        {
            provider.AddParameter(cmd, "@CallId", SqlDbType.Int, callId);
            provider.AddParameter(cmd, "@Id", SqlDbType.Int, log.PaymentLogId);
            provider.ExecuteNonQuery(cmd);
        }

        var byId = payments.SelectPaymentLog(Request(log.PaymentLogId)).ResponseData;
        var byCall = payments.SelectPaymentLogByThirdPartyCallID(Request(callId)).ResponseData;

        // Comparing one tuple checks five fields in a single assertion and reports them together
        // when any of them differ.
        Assert.Equal(("PA-1001", 140.42m, PaymentMethodType.CreditCard, "Pago recibido", true), (byId.PolicyNumber, byId.Amount, byId.PaymentMethod, byId.Message, byId.IsSucessfull));
        Assert.NotNull(byId.ProcessDate);
        Assert.Equal(log.PaymentLogId, byCall.PaymentLogId);
    }

    [Fact]
    public void ReceiptIsReadBackByItsPaymentLogId()
    {
        var log = NewPaymentLog();
        // The last byte, 250, is above 127, so the round trip also shows that bytes outside the
        // signed range come back unchanged.
        var blob = receipts.InsertReceiptBlob(Request(new ReceiptBlob { PaymentLogId = log.PaymentLogId, ReceiptData = [1, 2, 3, 250] })).ResponseData;

        var stored = receipts.SelectReceiptBlob(Request(log.PaymentLogId)).ResponseData;

        Assert.Equal(blob.BlobId, stored.BlobId);
        Assert.Equal(new byte[] { 1, 2, 3, 250 }, stored.ReceiptData);
        Assert.False(stored.IsDeleted);
    }

    [Fact]
    public void IdOfZeroIsRefused()
    {
        // Zero is refused before any row is looked up, and both services throw
        // ArgumentOutOfRangeException for it rather than returning an empty response.
        Assert.Throws<ArgumentOutOfRangeException>(() => payments.SelectPaymentLog(Request(0)));
        Assert.Throws<ArgumentOutOfRangeException>(() => receipts.SelectReceiptBlob(Request(0)));
    }
}
