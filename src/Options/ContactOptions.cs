/*
 * Settings holding To, From and Bcc values plus a postal address and phone number; every property
 * is a string that stays null unless configured.
 */
namespace CysaRio.MyPolicy.Logic.Options
{
    public class ContactOptions
    {
        public string To { get; set; }
        public string From { get; set; }
        public string Bcc { get; set; }

        public string Address { get; set; }
        public string Address2 { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string ZipCode { get; set; }
        public string PhoneNumber { get; set; }
    }
}
