/*
 * Carries the account id and new password for a password change.
 */
namespace CysaRio.MyPolicy.Logic.Services.Requests.Accounts
{
    public class ChangePasswordData
    {
        public int AccountId { get; set; }
        public string? Password { get; set; }

    }
}
