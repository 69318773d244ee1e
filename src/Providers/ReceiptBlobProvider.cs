using System.Data;
using Microsoft.Data.SqlClient;
using CysaRio.Helpers.Data;

namespace CysaRio.MyPolicy.Logic.Providers
{
    /// <summary>
    /// Stores and reads receipt binaries linked to payment logs through stored procedures.
    /// </summary>
    public class ReceiptBlobProvider : SqlDataHelper, IReceiptBlobProvider
    {
        /// <summary>
        /// Creates a new instance of the ReceiptBlobProvider
        /// </summary>
        /// <param name="connectionString">The sql connection string</param>
        public ReceiptBlobProvider(string connectionString)
        {
            this.ConnectionString = connectionString;
        }

        /// <summary>
        /// Inserts a receipt-blob into the collection
        /// </summary>
        ///<param name="paymentLogId">the paymentLogId of the receipt blob to insert </param>
        /// <param name="receiptData">the recipet data of the recipet-blob to insert </param>
        /// <returns>The generated BlobId</returns>
        public int InsertReceiptBlob(int paymentLogId, byte[] receiptData)
        {
            using (SqlCommand cmd = NewSproc("[Portal].[InsertReceiptBlob]"))
            {
                AddParameter(cmd, "@PaymentLogId", SqlDbType.Int, paymentLogId);
                // Receipt bytes are sent as VarBinary with no size limit set here.
                AddParameter(cmd, "@ReceiptData", SqlDbType.VarBinary, receiptData);

                return ExecuteScalar<int>(cmd);
            }
        }

        /// <summary>
        /// Gets a Receipt using on the paymentLogId
        /// </summary>
        /// <param name="paymentLogId">The paymentLogId of the receipt-blob to find</param>
        public DataTable SelectReceiptBlob(int paymentLogId)
        {
            using (SqlCommand cmd = NewSproc("[Portal].[SelectReceiptByPaymentLogId]"))
            {
                AddParameter(cmd, "@PaymentLogId", SqlDbType.Int, paymentLogId);
                return FillTable(cmd);
            }
        }

        /// <summary>
        /// Crea una nueva conexion usando un connectionstring especifico
        /// </summary>
        /// <param name="connectionString">La cadene de conexion a utilizar</param>
        public override SqlConnection NewConnection(string connectionString)
        {
            // The given connection string replaces the instance's own for every later connection.
            this.ConnectionString = connectionString;

            return NewConnection();
        }


        /// <summary>
        /// Creates a new sql connection using the class connection string
        /// </summary>
        public override SqlConnection NewConnection()
        {
            // Always creates a new connection; the previous reference is dropped without being
            // closed here.
            this.Connection = new SqlConnection(this.ConnectionString);
            return this.Connection;
        }
    }
}
