/*
 * Data-access contract for inserting receipt bytes and reading them back by payment log id.
 */
namespace CysaRio.MyPolicy.Logic.Providers
{
    public interface IReceiptBlobProvider
    {
        int InsertReceiptBlob(int paymentLogId, byte[] receiptData);

        System.Data.DataTable SelectReceiptBlob(int paymentLogId);
    }
}
