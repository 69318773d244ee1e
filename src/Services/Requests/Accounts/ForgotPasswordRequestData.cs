/*
 * Holds the email and remote address for a forgotten-password request.
 */
namespace CysaRio.MyPolicy.Logic.Services.Requests.Accounts
{
    public class ForgotPasswordRequestData
    {
        public string? Email { get; set; }

        public string? RemoteAddress { get; set; }
    }
}
