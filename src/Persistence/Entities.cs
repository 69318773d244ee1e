/*
 * Data shapes for a payment vendor's JSON reply, which the sale code deserializes into
 * RequestSaleResponse. PaymentData keeps every value, amounts and dates included, as a string,
 * plus an error map and a list of Request entries.
 */
using System.Collections.Generic;

namespace CysaRio.MyPolicy.Logic.Persistence
{
    public class PaymentData
    {
        public string source { get; set; }
        public string account_token { get; set; }
        public string primoris_fee { get; set; }
        public string installment_total { get; set; }
        public string callID { get; set; }
        public string settlement_id { get; set; }
        public string payment_detail_id { get; set; }
        public string payment_date { get; set; }
        public string amount { get; set; }
        /// <summary>
        /// Starts empty so errors.Count() works when the reply has no errors key; an explicit JSON
        /// null would still replace it.
        /// </summary>
        public Dictionary<string, string> errors { get; set; } = new();
        public string payment_token { get; set; }
        public string payment_token_status { get; set; }
        public string payment_type { get; set; }
        public string account_status { get; set; }
        public string note { get; set; }
        public string payment_name { get; set; }
        public string amount_total { get; set; }
        public string installment_made { get; set; }
        public string confirmation_number { get; set; }
        public string installment_plan { get; set; }
        public Request[] requests { get; set; } = [];
        public string add_date { get; set; }
        public string retry_id { get; set; }
        public string authorization_code { get; set; }
        public string trans_id { get; set; }
    }

    public class RequestSaleResponse
    {
        /// <summary>
        /// Stays null when the reply has no data object, which the sale code checks before use.
        /// </summary>
        public PaymentData? data { get; set; }
    }

    public class Request
    {
        public string transaction_identifier { get; set; }
        public string account_number { get; set; }
        public string add_date { get; set; }
        public string customer_identifier { get; set; }
        public string user_identifier { get; set; }
    }
}
