/*
 * Maps PaymentLog objects to and from the provider's flat parameters and DataTable rows.
 * InsertPaymentLog flattens the entity, sending null strings as empty ones and enums as ints, and
 * writes the returned id back onto the caller's object. Both select methods fetch a DataTable and
 * turn its first row into a new PaymentLog through BuildPaymentLog. They return null when the
 * table is null or empty.
 */
using CysaRio.Helpers.Data;
using CysaRio.Helpers.PortalLogic.Persistence;
using CysaRio.MyPolicy.Logic.Entities;
using CysaRio.MyPolicy.Logic.Enum;
using CysaRio.MyPolicy.Logic.Providers;
using System.Data;

namespace CysaRio.MyPolicy.Logic.Persistence
{
    public class PaymentLogPersistence : AbstractPersistence, IPaymentLogPersistence
    {
        /// <summary>
        /// Set once in the constructor; every read and write goes through it.
        /// </summary>
        private IPaymentLogProvider _paymentLogProvider;
        protected override string CacheRegion
        {
            get { return "PaymentLogPersistence"; }
        }
        /// <summary>
        /// The base class receives a NullCacheProvider, and CacheRegion supplies the region name.
        /// </summary>
        public PaymentLogPersistence(IPaymentLogProvider paymentLogProvider) : base(new NullCacheProvider())
        {
            _paymentLogProvider = paymentLogProvider;
        }

        /// <summary>
        /// Each column is copied only when IsNullOrMissing is false, so absent or null columns
        /// leave the property at its default. Several names differ: Success fills IsSucessfull,
        /// RemoteAddress fills IPAddress, Note fills Message, and DateProcessed fills ProcessDate.
        /// Token, ReoccuringToken, ReoccuringMethod, DateAdded and Note are never set here.
        /// </summary>
        private PaymentLog BuildPaymentLog(DataRow row)
        {
            var paymentLog = new PaymentLog();

            if (!row.IsNullOrMissing("PaymentLogId")) { paymentLog.PaymentLogId = row.Field<int>("PaymentLogId"); }
            if (!row.IsNullOrMissing("Amount")) { paymentLog.Amount = row.Field<decimal>("Amount"); }
            if (!row.IsNullOrMissing("QuoteId")) { paymentLog.QuoteId = row.Field<int>("QuoteId"); }
            if (!row.IsNullOrMissing("PolicyNumber")) { paymentLog.PolicyNumber = row.Field<string>("PolicyNumber"); }
            if (!row.IsNullOrMissing("Success")) { paymentLog.IsSucessfull = row.Field<bool>("Success"); }
            if (!row.IsNullOrMissing("RemoteAddress")) { paymentLog.IPAddress = row.Field<string>("RemoteAddress"); }
            // The int is cast without a range check: 1 gives CreditCard, while an id with no
            // member, such as 9, gives an unnamed enum value.
            if (!row.IsNullOrMissing("PaymentMethodId")) { paymentLog.PaymentMethod = (PaymentMethodType)row.Field<int>("PaymentMethodId"); }
            if (!row.IsNullOrMissing("Source")) { paymentLog.Source = row.Field<string>("Source"); }
            if (!row.IsNullOrMissing("Login")) { paymentLog.Login = row.Field<string>("Login"); }
            if (!row.IsNullOrMissing("Note")) { paymentLog.Message = row.Field<string>("Note"); }
            if (!row.IsNullOrMissing("DateProcessed")) { paymentLog.ProcessDate = row.Field<DateTimeOffset>("DateProcessed"); }
            if (!row.IsNullOrMissing("AccountNumber")) { paymentLog.AccountNumber = row.Field<string>("AccountNumber"); }

            return paymentLog;
        }

        /// <summary>
        /// Mutates the given payment: PaymentLogId is overwritten with the provider's result before
        /// the zero check, so after a failure the object holds 0.
        /// </summary>
        public virtual int InsertPaymentLog(PaymentLog payment)
        {
            payment.PaymentLogId = _paymentLogProvider.InsertPaymentLog(
                payment.QuoteId,
                PolicyNumber: payment.PolicyNumber ?? "",
                Amount: payment.Amount,
                paymentMethod: (int) payment.PaymentMethod,
                accountNumber: payment.AccountNumber ?? "",
                dateProcessed: payment.ProcessDate,
                token: payment.Token ?? "",
                note: payment.Message ?? "",
                reoccuringToken: payment.ReoccuringToken ?? "",
                reoccuringMethodId: (int) payment.ReoccuringMethod,
                IsSucessfull: payment.IsSucessfull,
                IPAddress: payment.IPAddress ?? "",
                Login: payment.Login ?? "",
                source: payment.Source ?? ""
            );

            // A returned id of 0 is treated as a failed insert and raised as a plain Exception
            // whose message is the entity name.
            if (payment.PaymentLogId == 0)
            {
                throw new Exception("PaymentLog");
            }

            return payment.PaymentLogId;
        }

        /// <summary>
        /// Only Rows[0] is read; any further rows are ignored.
        /// </summary>
        public PaymentLog? SelectPaymentLog(int paymentId)
        {
            var paymentLog = _paymentLogProvider.SelectPaymentLog(paymentId);
            return paymentLog.IsNullOrEmpty() ? null : BuildPaymentLog(paymentLog.Rows[0]);
        }
        public PaymentLog? SelectPaymentLogByThirdPartyCallID(int thirdPartyCallID)
        {
            var paymentLog = _paymentLogProvider.SelectPaymentLogByThirdPartyCallID(thirdPartyCallID);
            return paymentLog.IsNullOrEmpty() ? null : BuildPaymentLog(paymentLog.Rows[0]);
        }
    }
}
