/*
 * Pairs a numeric user id with an issued code and the time it was added.
 */
namespace CysaRio.MyPolicy.Logic.Entities
{
    public class MFAPetition
    {
        public int UserId { get; set; }
        public string Code { get; set; }
        public DateTimeOffset DateAdded { get; set; }
    }
}
