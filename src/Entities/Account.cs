/*
 * Plain data holder for a portal user: identity and login fields, contact and policy details,
 * driver's licence and zip code, MFA and activity flags, and language and notification choices. It
 * has no logic, so nothing here checks that ConfirmPassword matches Password or that any field is
 * set.
 */
namespace CysaRio.MyPolicy.Logic.Entities
{
    public class Account
    {
        public int AccountId { get; set; }
        public string Email { get; set; }

        public string Username { get; set; }
        public string Password { get; set; }
        public string ConfirmPassword { get; set; }

        public string PhoneNumber { get; set; }
        public string PolicyNumber { get; set; }

        public DateTime? BirthDate { get; set; }
        public string DriversLicenceNumber { get; set; }
        public string ZipCode { get; set; }
        public string UserID { get; set; }
        public bool UserActive { get; set; }
        public string DisplayName { get; set; }
        public bool MFAEnable { get; set; }
        public string IPAddress { get; set; }
        public string CustomerGuid { get; set; }

        public string LanguagePreference { get; set; }

        public bool ReceiveTextNotifications { get; set; }
        public bool ReceiveEmailNotifications { get; set; }

    }
}
