/*
 * Data-access contract that takes a payment log as separate fields and returns raw DataTables for
 * lookups.
 */
namespace CysaRio.MyPolicy.Logic.Providers
{
    public interface IPaymentLogProvider
    {

        /// <summary>
        /// Returns the new row id; PaymentLogPersistence treats 0 as a failed insert.
        /// </summary>
        int InsertPaymentLog(
            int quoteId,
            string PolicyNumber,
            decimal Amount,
            int paymentMethod,
            string accountNumber,
            DateTimeOffset? dateProcessed,
            string token,
            string note,
            string reoccuringToken,
            int reoccuringMethodId,
            bool IsSucessfull,
            string IPAddress,
            string Login,
            string source
            );
        /// <summary>
        /// A null or empty table is read as no match.
        /// </summary>
        System.Data.DataTable SelectPaymentLog(int paymentLogId);

        System.Data.DataTable SelectPaymentLogByThirdPartyCallID(int thirdPartyCallID);

    }
}
