/*
 * Contract for saving receipt bytes and fetching one receipt blob, or null.
 */
using CysaRio.MyPolicy.Logic.Entities;

namespace CysaRio.MyPolicy.Logic.Persistence
{
    public interface IReceiptBlobPersistence
    {
        int InsertReceiptBlob(ReceiptBlob receiptBlob);

        ReceiptBlob? SelectReceiptBlob(int receiptId);
    }
}
