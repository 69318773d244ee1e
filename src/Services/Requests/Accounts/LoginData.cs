/*
 * Holds the username and password submitted for a login.
 */
namespace CysaRio.MyPolicy.Logic.Services.Requests.Accounts
{
    public class LoginData
    {
        public string? Username { get; set; }
        public string? Password { get; set; }
    }
}
