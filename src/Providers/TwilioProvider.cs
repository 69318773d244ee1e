/*
 * Sends SMS messages through the Twilio library, using the account id, token and sender number
 * read from options at construction.
 */
using CysaRio.MyPolicy.Logic.Options;
using Microsoft.Extensions.Options;

namespace CysaRio.MyPolicy.Logic.Providers;

public class TwilioProvider
{
    private string accountSID { get; set; }
    private string authToken { get; set; }
    private string SMSNumber { get; set; }

    public TwilioProvider(IOptions<TwilioOptions> twilio)
    {
        var _twilio = twilio.Value;
        this.accountSID = _twilio.SID;
        this.authToken = _twilio.Token;
        this.SMSNumber = _twilio.Phone;
    }


    public void SendTextMessage(string phoneNumber, string message)
    {
        // Init sets the library's shared client credentials on every call. Create then sends
        // synchronously, and the phone numbers are passed as given, with no format check here.
        Twilio.TwilioClient.Init(accountSID, authToken);

        Twilio.Rest.Api.V2010.Account.MessageResource.Create(
            body: message,
            from: new Twilio.Types.PhoneNumber(this.SMSNumber),
            to: new Twilio.Types.PhoneNumber(phoneNumber)
        );
    }
}
