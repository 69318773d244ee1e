/*
 * Moves ReceiptBlob objects through IReceiptBlobProvider. Inserts send the payment log id and the
 * bytes, then keep the returned id. Lookups turn the first row of the returned DataTable into a
 * ReceiptBlob, or give null when there is none.
 */
using CysaRio.Helpers.Data;
using CysaRio.MyPolicy.Logic.Entities;
using CysaRio.MyPolicy.Logic.Providers;
using System.Data;

namespace CysaRio.MyPolicy.Logic.Persistence
{
    public class ReceiptBlobPersistence : IReceiptBlobPersistence
    {
        private readonly IReceiptBlobProvider _receiptBlobProvider;
        public ReceiptBlobPersistence(IReceiptBlobProvider receiptBlobProvider)
        {
            _receiptBlobProvider = receiptBlobProvider;
        }

        /// <summary>
        /// Columns are copied only when IsNullOrMissing is false, so skipped nullable fields stay
        /// null and ReceiptData may stay null.
        /// </summary>
        private ReceiptBlob BuildReceiptBlob(DataRow row)
        {
            var receiptBlob = new ReceiptBlob();

            if (!row.IsNullOrMissing("BlobId")) { receiptBlob.BlobId = row.Field<int>("BlobId"); }
            if (!row.IsNullOrMissing("PaymentLogId")) { receiptBlob.PaymentLogId = row.Field<int>("PaymentLogId"); }

            if (!row.IsNullOrMissing("DateAdded")) { receiptBlob.DateAdded = row.Field<DateTimeOffset>("DateAdded"); }
            if (!row.IsNullOrMissing("LastModified")) { receiptBlob.LastModified = row.Field<DateTimeOffset>("LastModified"); }
            if (!row.IsNullOrMissing("IsDeleted")) { receiptBlob.IsDeleted = row.Field<bool>("IsDeleted"); }

            if (!row.IsNullOrMissing("ReceiptData")) { receiptBlob.ReceiptData = row.Field<byte[]>("ReceiptData"); }

            return receiptBlob;
        }

        public int InsertReceiptBlob(ReceiptBlob receiptBlob)
        {
            // A null ReceiptData is sent as an empty byte array, and the returned id is written
            // back onto the caller's object.
            receiptBlob.BlobId = _receiptBlobProvider.InsertReceiptBlob(
                receiptBlob.PaymentLogId,
                receiptBlob.ReceiptData ?? []
            );

            // Zero from the provider counts as failure and throws a plain Exception named for the
            // entity.
            if (receiptBlob.BlobId == 0)
            {
                throw new Exception("ReceiptBlob");
            }

            return receiptBlob.BlobId;
        }

        /// <summary>
        /// The argument goes to the provider as a payment log id, not a blob id, and only the first
        /// row is used.
        /// </summary>
        public ReceiptBlob? SelectReceiptBlob(int paymentLogId)
        {
            var dataTable = _receiptBlobProvider.SelectReceiptBlob(paymentLogId);
            return dataTable.IsNullOrEmpty() ? null : BuildReceiptBlob(dataTable.Rows[0]);
        }

    }
}
