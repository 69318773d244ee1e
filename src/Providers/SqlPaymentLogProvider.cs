/*
 * Provides payment-log data access with the same Portal stored procedures and parameters as
 * PaymentLogProvider, but keeps a cached connection. NewConnection reuses the inherited Connection
 * while it still holds a connection string. When no connection string was given, it falls back to
 * the "Db" entry of the application configuration. NewCommand builds a connection only when no
 * cached connection, connection or transaction is present.
 */
using System.Configuration;
using System.Data;
using CysaRio.Helpers.Data;
using Microsoft.Data.SqlClient;

namespace CysaRio.MyPolicy.Logic.Providers
{
    /// <summary>
    /// Because error is false, any use of this class produces a compiler warning rather than a
    /// build error.
    /// </summary>
    [Obsolete("Should use the PayemtLogProvider or a subclassed implementation instead", error: false)]
    public class SqlPaymentLogProvider : SqlDataHelper, IPaymentLogProvider
    {

        /// <summary>
        /// Creates a new sql connection using the class connection string
        /// </summary>
        public override SqlConnection NewConnection()
        {
            // Drops a cached connection whose ConnectionString is null or empty, so it is rebuilt
            // rather than returned.
            if (this.Connection != null && string.IsNullOrEmpty(this.Connection.ConnectionString))
                this.Connection = null;

            if (this.Connection != null)
                return this.Connection;

            // The configured "Db" string is read only while ConnectionString is null or empty, and
            // it is then kept in the field, so later calls skip the lookup.
            if (string.IsNullOrEmpty(this.ConnectionString))
                this.ConnectionString = ConfigurationManager.ConnectionStrings["Db"].ConnectionString;

            return NewConnection(this.ConnectionString);
        }

        /// <summary>
        /// Crea una nueva conexion usando un connectionstring especifico
        /// </summary>
        /// <param name="connectionString">La cadene de conexion a utilizar</param>
        public override SqlConnection NewConnection(string connectionString)
        {
            //Only create a new connection if only one doesn't exists
            if (this.Connection != null && this.Connection.ConnectionString == connectionString)
                return this.Connection;

            // Replaces, without closing it, any cached connection built from a different string;
            // the ConnectionString field itself is not updated here.
            this.Connection = new SqlConnection(connectionString);
            return this.Connection;
        }

        /// <summary>
        /// Supplies the cached or newly built connection only when this.Connection, the connection
        /// argument and the transaction are all null; otherwise the arguments go to the base
        /// unchanged.
        /// </summary>
        protected override SqlCommand NewCommand(string text, SqlConnection connection, SqlTransaction transaction)
        {
            //Ensure there is a default conneciton or a transaction involved
            if (this.Connection == null && transaction == null && connection == null)
                connection = NewConnection();

            return base.NewCommand(text, connection, transaction);
        }

        /// <summary>
        /// Creates a new instance of the SqlPaymentLogProvider
        /// </summary>
        /// <param name="connectionString">The sql connection string</param>
        public SqlPaymentLogProvider(string connectionString)
        {
            // Stores the string as given; a null or empty value here makes the first
            // NewConnection() call fall back to the configured "Db" entry.
            this.ConnectionString = connectionString;
        }

        /// <summary>
        /// Binds the same fourteen named parameters as PaymentLogProvider.InsertPaymentLog, renames
        /// included, and returns the int that ExecuteScalar&lt;int&gt; yields.
        /// </summary>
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
                AddParameter(cmd, "@DateProcessed", SqlDbType.DateTimeOffset, dateProcessed);
                AddParameter(cmd, "@Token", SqlDbType.VarChar, token);
                AddParameter(cmd, "@Note", SqlDbType.NVarChar, note);
                AddParameter(cmd, "@ReoccuringToken", SqlDbType.VarChar, reoccuringToken);
                AddParameter(cmd, "@ReoccuringMethodId", SqlDbType.Int, reoccuringMethodId);
                AddParameter(cmd, "@Success", SqlDbType.Bit, IsSucessfull);
                AddParameter(cmd, "@Source", SqlDbType.VarChar, source);
                AddParameter(cmd, "@Login", SqlDbType.VarChar, Login);
                AddParameter(cmd, "@AccountNumber", SqlDbType.VarChar, accountNumber);

                return ExecuteScalar<int>(cmd);
            }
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
    }
}
