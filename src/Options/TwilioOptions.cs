/*
 * Twilio settings; each defaults to an empty string, so an unconfigured value reads as "" rather
 * than null.
 */
namespace CysaRio.MyPolicy.Logic.Options
{
    public class TwilioOptions
    {
        public string Phone { get; set; } = string.Empty;
        public string SID { get; set; } = string.Empty;
        public string Token { get; set; } = string.Empty;
    }
}
