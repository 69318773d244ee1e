/*
 * Reads and writes payment-log rows through stored procedures in the Portal schema. Each method
 * builds a command with the inherited helpers, binds typed parameters and returns either a filled
 * DataTable or the scalar the procedure yields. Both NewConnection overloads build a fresh
 * SqlConnection on every call and overwrite the shared Connection field, and the string overload
 * also replaces ConnectionString for every later call.
 */
using System.Data;
using Microsoft.Data.SqlClient;
using CysaRio.Helpers.Data;

namespace CysaRio.MyPolicy.Logic.Providers
{
    public class PaymentLogProvider : SqlDataHelper, IPaymentLogProvider
    {
        /// <summary>
        /// Creates a new instance of the PaymentLogProvider
        /// </summary>
        /// <param name="connectionString">The sql connection string</param>
        public PaymentLogProvider(string connectionString)
        {
            this.ConnectionString = connectionString;
        }

        /// <summary>
        /// Stores the given string before delegating, so the change persists: after
        /// NewConnection("B"), a plain NewConnection() also connects with "B".
        /// </summary>
        public override SqlConnection NewConnection(string connectionString)
        {
            this.ConnectionString = connectionString;

            return NewConnection();
        }

        /// <summary>
        /// Never reuses the cached connection; whatever Connection held before is replaced, and
        /// this method does not close it.
        /// </summary>
        public override SqlConnection NewConnection()
        {
            this.Connection = new SqlConnection(this.ConnectionString);
            return this.Connection;
        }


        public DataTable SelectPaymentLog(int paymentLogId)
        {
            using (SqlCommand cmd = NewSproc("[Portal].[SelectPaymentLog]"))
            {
                AddParameter(cmd, "@PaymentLogId", SqlDbType.Int, paymentLogId);
                return FillTable(cmd);
            }
        }

        public DataTable SelectPaymentLogByThirdPartyCallID(int thirdPartyCallID)
        {
            using (SqlCommand cmd = NewSproc("[Portal].[SelectPaymentLogByThirdPartyCallID]"))
            {
                AddParameter(cmd, "@ThirdPartyCallID", SqlDbType.Int, thirdPartyCallID);
                return FillTable(cmd);
            }
        }

        public int InsertPaymentLog(int quoteId, string PolicyNumber, decimal Amount, int paymentMethod,string accountNumber,
          DateTimeOffset? dateProcessed, string token, string note, string reoccuringToken, int reoccuringMethodId,
          bool IsSucessfull, string IPAddress, string Login, string source)
        {
            using (SqlCommand cmd = NewSproc("Portal.InsertPaymentLog"))
            {
                AddParameter(cmd, "@QuoteId", SqlDbType.Int, quoteId);
                AddParameter(cmd, "@PolicyNumber", SqlDbType.VarChar, PolicyNumber);
                AddParameter(cmd, "@PaymentMethodId", SqlDbType.Int, paymentMethod);
                AddParameter(cmd, "@Amount", SqlDbType.Decimal, Amount);
                AddParameter(cmd, "@RemoteAddress", SqlDbType.VarChar, IPAddress);
                // dateProcessed is nullable and is handed to AddParameter as it is, null included.
                AddParameter(cmd, "@DateProcessed", SqlDbType.DateTimeOffset, dateProcessed);
                AddParameter(cmd, "@Token", SqlDbType.VarChar, token);
                AddParameter(cmd, "@Note", SqlDbType.NVarChar, note);
                AddParameter(cmd, "@ReoccuringToken", SqlDbType.VarChar, reoccuringToken);
                AddParameter(cmd, "@ReoccuringMethodId", SqlDbType.Int, reoccuringMethodId);
                AddParameter(cmd, "@Success", SqlDbType.Bit, IsSucessfull);
                AddParameter(cmd, "@Source", SqlDbType.VarChar, source);
                AddParameter(cmd, "@Login", SqlDbType.VarChar, Login);
                AddParameter(cmd, "@AccountNumber", SqlDbType.VarChar, accountNumber);

                // The int result comes from the inherited ExecuteScalar<int>, applied to the
                // single value the procedure returns.
                return ExecuteScalar<int>(cmd);
            }
        }
    }
}
