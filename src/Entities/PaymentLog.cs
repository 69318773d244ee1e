/*
 * Record of one payment attempt, written and read back by PaymentLogPersistence, which maps
 * several properties to differently named columns.
 */
using CysaRio.MyPolicy.Logic.Enum;

namespace CysaRio.MyPolicy.Logic.Entities
{
    public class PaymentLog
    {
        public int PaymentLogId { get; set; }
        public DateTimeOffset DateAdded { get; set; }
        public string PolicyNumber { get; set; }
        public decimal Amount { get; set; }
        /// <summary>
        /// Defaults to Unspecified (0) and is stored as its int value, so CreditCard goes to the
        /// provider as 1.
        /// </summary>
        public PaymentMethodType PaymentMethod { get; set; }
        public string AccountNumber { get; set; }
        public bool IsSucessfull { get; set; }
        public string Message { get; set; }
        public string IPAddress { get; set; }
        public string Login { get; set; }
        public string Source { get; set; }
        public int QuoteId { get; set; }
        /// <summary>
        /// Sent as an int alongside PaymentMethod on insert, but never filled in when a row is read
        /// back.
        /// </summary>
        public PaymentMethodType ReoccuringMethod { get; set; }
        public string Token { get; set; }
        public string ReoccuringToken { get; set; }
        public DateTimeOffset? ProcessDate { get; set; }
        /// <summary>
        /// BuildPaymentLog puts the Note column into Message, not into this property.
        /// </summary>
        public string Note { get; set; }
    }
}
