/*
 * Stored receipt bytes linked to a payment log; the nullable date and delete fields stay null when
 * their columns are absent.
 */
namespace CysaRio.MyPolicy.Logic.Entities
{
    public class ReceiptBlob
    {
        public int BlobId { get; set; }
        public int PaymentLogId { get; set; }


        public DateTimeOffset? DateAdded { get; set; }
        public DateTimeOffset? LastModified { get; set; }
        public bool? IsDeleted { get; set; }

        public byte[] ReceiptData { get; set; }
    }
}
