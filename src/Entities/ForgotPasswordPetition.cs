/*
 * Password-reset request record keyed by a Guid, holding the email, a reset flag, the time added
 * and the remote address.
 */
namespace CysaRio.MyPolicy.Logic.Entities
{
    public class ForgotPasswordPetition
    {
        public Guid ForgottenId { get; set; }
        public string Email { get; set; }
        public bool IsReset { get; set; }
        public DateTimeOffset DateAdded { get; set; }
        public string RemoteAddress { get; set; }
    }
}
