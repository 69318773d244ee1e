/*
 * Holds the domain name and email address for an activation email.
 */
namespace CysaRio.MyPolicy.Logic.Services.Requests
{
    public class SendActivationEmailData
    {
        public string? DomainName { get; set; }

        public string? Email { get; set; }
    }
}
