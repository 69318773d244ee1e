/*
 * Portal branding settings: domain, logo, contact email, and company and product names, each null
 * unless configured.
 */
namespace CysaRio.MyPolicy.Logic.Options
{
    public class PortalOptions
    {
        public string Domain { get; set; }

        public string Logo { get; set; }

        public string Email { get; set; }

        public string CompanyName { get; set; }

        public string ProductName { get; set; }
    }
}
