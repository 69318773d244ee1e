/*
 * Pairs an account phone number, which defaults to empty, with an optional MFA request.
 */
using CysaRio.MyPolicy.Logic.Entities;

namespace CysaRio.MyPolicy.Logic.Services.Requests.Accounts
{
    public class MFARequestData
    {
        public string AccountPhoneNumber { get; set; } = string.Empty;
        public MFARequest? mfaRequest { get; set; }
    }
}
