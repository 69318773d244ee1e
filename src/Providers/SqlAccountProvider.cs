/*
 * Handles data access for customer-portal accounts: creating and updating accounts, lookups by id,
 * customer GUID or email, login credential checks, forgotten-password requests, MFA requests,
 * petitions and logs, and password changes. Every method except the forgotten-password delete
 * calls a Portal stored procedure through NewSproc; that delete runs an inline parameterised
 * DELETE. Connections are cached in the inherited Connection field. NewConnection reuses that
 * field while it still holds a connection string, and NewCommand builds a connection only when no
 * cached connection, connection or transaction is present.
 */
using System.Data;
using Microsoft.Data.SqlClient;
using CysaRio.Helpers.Data;

namespace CysaRio.MyPolicy.Logic.Providers
{
    public class SqlAccountProvider : SqlDataHelper
    {
        /// <summary>
        /// Only records the connection string; no SqlConnection is created until NewConnection or
        /// NewCommand needs one.
        /// </summary>
        public SqlAccountProvider(string connectionString)
        {
            this.ConnectionString = connectionString;
        }

        /// <summary>
        /// Creates a new sql connection using the class connection string
        /// </summary>
        public override SqlConnection NewConnection()
        {
            // A cached connection whose ConnectionString is null or empty is discarded, so it is
            // rebuilt from the stored ConnectionString instead of being handed back with nothing
            // to connect to.
            if (this.Connection != null && string.IsNullOrEmpty(this.Connection.ConnectionString))
                this.Connection = null;

            // Otherwise any cached connection is returned as it is, even if the ConnectionString
            // field has since been set to a different value.
            if (this.Connection != null)
                return this.Connection;

            // This line is reached only when nothing is cached, so the overload below always
            // builds a new connection here.
            return NewConnection(ConnectionString);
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

            // The replaced connection is not closed or disposed here. Unlike in
            // PaymentLogProvider, the ConnectionString field is left unchanged, so a later
            // NewConnection() returns this connection for as long as it stays cached.
            this.Connection = new SqlConnection(connectionString);
            return this.Connection;
        }

        /// <summary>
        /// Example: on a fresh instance, NewCommand(text, null, null) calls NewConnection(), which
        /// caches a connection built from ConnectionString and passes it on. When this.Connection
        /// is already set, or when a connection or transaction is supplied, the arguments reach the
        /// base unchanged, including a null connection.
        /// </summary>
        protected override SqlCommand NewCommand(string text, SqlConnection connection, SqlTransaction transaction)
        {
            //Ensure there is a default conneciton or a transaction involved
            if (this.Connection == null && transaction == null && connection == null)
                connection = NewConnection();

            return base.NewCommand(text, connection, transaction);
        }

        public override SqlCommand NewSproc(string text)
        {
            // Delegates straight to SqlDataHelper and adds no behaviour of its own.
            return base.NewSproc(text);
        }

        /// <summary>
        /// The arguments, password included, are forwarded unchanged; the returned int is the
        /// single value the procedure yields through ExecuteScalar&lt;int&gt;.
        /// </summary>
        public int InsertAccount(string Email, string Username, string Password, string IPAddress)
        {
            using (SqlCommand cmd = NewSproc("Portal.InsertAccount"))
            {
                AddParameter(cmd, "@Email", SqlDbType.VarChar, Email);
                AddParameter(cmd, "@Username", SqlDbType.VarChar, Username);
                AddParameter(cmd, "@Password", SqlDbType.VarChar, Password);
                AddParameter(cmd, "@IPAddress", SqlDbType.VarChar, IPAddress);

                return ExecuteScalar<int>(cmd);
            }
        }

        /// <summary>
        /// All fifteen parameters are bound on every call, so the procedure always receives a full
        /// account row; how it treats null strings or a null BirthDate is decided there.
        /// </summary>
        public void UpdateAccount(int AccountId, string Email, string Username, string Password, string PhoneNumber,
            DateTime? BirthDate, string DriversLicenceNumber, string ZipCode, bool UserActive, string PolicyNumber,
            string DisplayName, bool MFAEnable, string LanguagePreference, bool ReceiveEmailNotifications,
            bool ReceiveTextNotifications)
        {
            using (SqlCommand cmd = NewSproc("Portal.UpdateAccount"))
            {
                AddParameter(cmd, "@AccountId", SqlDbType.Int, AccountId);
                AddParameter(cmd, "@Email", SqlDbType.VarChar, Email);
                AddParameter(cmd, "@Username", SqlDbType.VarChar, Username);
                AddParameter(cmd, "@Password", SqlDbType.VarChar, Password);
                AddParameter(cmd, "@PhoneNumber", SqlDbType.VarChar, PhoneNumber);
                // BirthDate is nullable and is bound as SqlDbType.DateTime, not as Date or
                // DateTime2.
                AddParameter(cmd, "@BirthDate", SqlDbType.DateTime, BirthDate);
                AddParameter(cmd, "@DriversLicenceNumber", SqlDbType.VarChar, DriversLicenceNumber);
                AddParameter(cmd, "@ZipCode", SqlDbType.VarChar, ZipCode);
                AddParameter(cmd, "@UserActive", SqlDbType.Bit, UserActive);
                AddParameter(cmd, "@PolicyNumber", SqlDbType.VarChar, PolicyNumber);
                AddParameter(cmd, "@DisplayName", SqlDbType.VarChar, DisplayName);
                AddParameter(cmd, "@MFAEnable", SqlDbType.Bit, MFAEnable);
                AddParameter(cmd, "@LanguagePreference", SqlDbType.VarChar, LanguagePreference);
                AddParameter(cmd, "@ReceiveEmailNotifications", SqlDbType.Bit, ReceiveEmailNotifications);
                AddParameter(cmd, "@ReceiveTextNotifications", SqlDbType.Bit, ReceiveTextNotifications);

                ExecuteNonQuery(cmd);
            }
        }

        public DataTable SelectAccountByAccountId(int AccountId)
        {
            using (SqlCommand cmd = NewSproc("Portal.SelectAccountByAccountId"))
            {
                AddParameter(cmd, "@AccountId", SqlDbType.Int, AccountId);

                return FillTable(cmd);
            }
        }

        /// <summary>
        /// CustomerGuid arrives as a string and is bound as VarChar rather than UniqueIdentifier,
        /// so it reaches the procedure in whatever text form the caller supplies.
        /// </summary>
        public DataTable SelectAccountByCustomerGuid(String CustomerGuid)
        {
            using (SqlCommand cmd = NewSproc("Portal.SelectAccountByCustomerGuid"))
            {
                AddParameter(cmd, "@CustomerGuid", SqlDbType.VarChar, CustomerGuid);
                return FillTable(cmd);
            }
        }

        public DataTable SelectAccountByEmail(String Email)
        {
            using (SqlCommand cmd = NewSproc("Portal.SelectAccountByEmail"))
            {
                AddParameter(cmd, "@Email", SqlDbType.VarChar, Email);

                return FillTable(cmd);
            }
        }

        /// <summary>
        /// Both the email and the password go to the procedure, which decides whether any row comes
        /// back; the caller reads the outcome from the returned table.
        /// </summary>
        public DataTable GetLoginCredentials(string Email, string Password)
        {
            using (SqlCommand cmd = NewSproc("Portal.GetLoginCredentials"))
            {
                AddParameter(cmd, "@Email", SqlDbType.VarChar, Email);
                AddParameter(cmd, "@Password", SqlDbType.VarChar, Password);

                return FillTable(cmd);
            }
        }

        /// <summary>
        /// Calls the procedure named InsertForgottenPassword and returns the Guid it yields, which
        /// is the id type that SelectForgotPasswordByForgottenId and DeleteForgotPasswordPetition
        /// accept.
        /// </summary>
        public Guid InsertForgotPassword(string Email, bool IsReset, string RemoteAddress)
        {
            using (SqlCommand cmd = NewSproc("Portal.InsertForgottenPassword"))
            {
                AddParameter(cmd, "@Email", SqlDbType.VarChar, Email);
                AddParameter(cmd, "@IsReset", SqlDbType.Bit, IsReset);
                AddParameter(cmd, "@RemoteAddress", SqlDbType.VarChar, RemoteAddress);

                return ExecuteScalar<Guid>(cmd);
            }
        }
        public void DeleteForgotPasswordPetition(Guid forgottenId)
        {
            // Unlike the other methods, this one runs an inline DELETE through NewQuery. The id is
            // still bound as a UniqueIdentifier parameter rather than placed in the SQL text, and
            // an id with no matching row simply deletes nothing.
            using (SqlCommand cmd = NewQuery("DELETE FROM [Portal].[ForgottenPassword] WHERE [ForgottenId] = @ForgottenId;"))
            {
                AddParameter(cmd, "@ForgottenId", SqlDbType.UniqueIdentifier, forgottenId);

                ExecuteNonQuery(cmd);
            }
        }
        public DataTable SelectForgotPasswordByForgottenId(Guid ForgottenId)
        {
            using (SqlCommand cmd = NewSproc("Portal.SelectForgottenPasswordByForgottenId"))
            {
                AddParameter(cmd, "@ForgottenId", SqlDbType.UniqueIdentifier, ForgottenId);

                return FillTable(cmd);
            }
        }


        /// <summary>
        /// The access code is an int, so leading zeros are not kept: a code written as 012345
        /// reaches the procedure as 12345.
        /// </summary>
        public int InsertMFARequest(int AccessCode, string Email, string Password)
        {
            using (SqlCommand cmd = NewSproc("Portal.InsertMFARequest"))
            {
                AddParameter(cmd, "@AccessCode", SqlDbType.Int, AccessCode);
                AddParameter(cmd, "@Email", SqlDbType.VarChar, Email);
                AddParameter(cmd, "@Password", SqlDbType.VarChar, Password);

                return ExecuteScalar<int>(cmd);
            }
        }

        public DataTable SelectMFARequestByRequestId(int RequestId)
        {
            using (SqlCommand cmd = NewSproc("Portal.SelectMFARequestByRequestId"))
            {
                AddParameter(cmd, "@RequestId", SqlDbType.Int, RequestId);

                return FillTable(cmd);
            }
        }

        /// <summary>
        /// Returns whatever rows the procedure finds for the code; any matching or expiry rules
        /// live in the procedure.
        /// </summary>
        public DataTable SelectMFARequestByAccessCode(int AccessCode)
        {
            using (SqlCommand cmd = NewSproc("Portal.SelectMFARequestByAccessCode"))
            {
                AddParameter(cmd, "@AccessCode", SqlDbType.Int, AccessCode);

                return FillTable(cmd);
            }
        }

        /// <summary>
        /// The petition code is text here, unlike the int access code of InsertMFARequest;
        /// VerifyCode takes the same user id and code pair.
        /// </summary>
        public void InsertMFAPetition(int UserId, string Code)
        {
            using (SqlCommand cmd = NewSproc("Portal.InsertMFAPetition"))
            {
                AddParameter(cmd, "@UserId", SqlDbType.Int, UserId);
                AddParameter(cmd, "@Code", SqlDbType.VarChar, Code);

                ExecuteNonQuery(cmd);
            }
        }

        /// <summary>
        /// Returns a table rather than a flag, so the caller decides success from the rows the
        /// procedure returns.
        /// </summary>
        public DataTable VerifyCode(int UserId, string Code)
        {
            using (SqlCommand cmd = NewSproc("Portal.VerifyCode"))
            {
                AddParameter(cmd, "@UserId", SqlDbType.Int, UserId);
                AddParameter(cmd, "@Code", SqlDbType.VarChar, Code);

                return FillTable(cmd);
            }
        }

        /// <summary>
        /// All four values are free text bound as VarChar; the returned int comes from
        /// ExecuteScalar&lt;int&gt;.
        /// </summary>
        public int InsertMFALog(string PolicyNumber, string CustomerName, string LogDescription, string IPAddress)
        {
            using (SqlCommand cmd = NewSproc("Portal.InsertMFALog"))
            {
                AddParameter(cmd, "@PolicyNumber", SqlDbType.VarChar, PolicyNumber);
                AddParameter(cmd, "@CustomerName", SqlDbType.VarChar, CustomerName);
                AddParameter(cmd, "@LogDescription", SqlDbType.VarChar, LogDescription);
                AddParameter(cmd, "@IPAddress", SqlDbType.VarChar, IPAddress);

                return ExecuteScalar<int>(cmd);
            }
        }

        public DataTable SelectMFALogByLogId(int LogId)
        {
            using (SqlCommand cmd = NewSproc("Portal.SelectMFALogByLogId"))
            {
                AddParameter(cmd, "@LogId", SqlDbType.Int, LogId);

                return FillTable(cmd);
            }
        }


        /// <summary>
        /// Changes only the password of the given account and passes the string through unchanged;
        /// UpdateAccount also writes a password, but together with every other column.
        /// </summary>
        public void ChangeCustomerPassword(int accountId, string password)
        {
            using (SqlCommand cmd = NewSproc("Portal.ChangeCustomerPassword"))
            {
                AddParameter(cmd, "@AccountId", SqlDbType.Int, accountId);
                AddParameter(cmd, "@Password", SqlDbType.VarChar, password);

                ExecuteNonQuery(cmd);
            }
        }
    }
}
