/*
 * Log entry for multi-factor activity that ties a description and caller IP to a policy number, a
 * customer name and a time.
 */
namespace CysaRio.MyPolicy.Logic.Entities
{
    public class MFALogs
    {
        public int LogId { get; set; }
        public string PolicyNumber { get; set; }
        public string CustomerName { get; set; }
        public string LogDescription { get; set; }
        public DateTimeOffset DateAdded { get; set; }
        public string IPAddress { get; set; }

    }
}
