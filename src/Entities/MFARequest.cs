/*
 * Groups an integer access code with the email, password, request id and time it was added.
 */
namespace CysaRio.MyPolicy.Logic.Entities
{
    public class MFARequest
    {
        public int RequestId { get; set; }
        public DateTimeOffset DateAdded { get; set; }
        public int AccessCode { get; set; }
        public string Email { get; set; }
        public string Password { get; set; }
    }
}
