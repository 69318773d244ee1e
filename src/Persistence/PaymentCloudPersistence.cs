using System.Net.Http.Json;
using System.Text.Json;
using CysaRio.MyPolicy.Logic.Options;
using CysaRio.MyPolicy.Logic.Providers;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;

namespace CysaRio.MyPolicy.Logic.Persistence
{
    /// <summary>
    /// Represents an exception that is thrown when a payment is declined.
    /// </summary>
    public class PaymentDeclinedException : Exception
    {
        public PaymentDeclinedException(string message) : base(message)
        {

        }
    }

    /// <summary>
    /// Wraps PaymentCloudProvider, turning its raw JSON into a transaction id or a
    /// PaymentDeclinedException.
    /// </summary>
    public class PaycloudPersistence
    {
        readonly PaymentCloudProvider provider;

        public PaycloudPersistence(PaymentCloudProvider provider)
        {
            this.provider = provider;
        }

        /// <summary>
        /// Process a sale with the given payment token and account number.
        /// </summary>
        /// <param name="token">The payment token</param>
        /// <param name="account_number">The account number</param>
        /// <returns>Transaction id</returns>
        public async Task<string> Sale(string token, string account_number)
        {

            string response = await provider.Sale(token, account_number);

            // A null body or missing data object gives a generic exception, not a decline.
            RequestSaleResponse? obj = JsonConvert.DeserializeObject<RequestSaleResponse>(response);
            if (obj == null || obj.data == null)
            {
                throw new Exception("Unspecified error processing payment token. Check with Vendor.");
            }

            var data = obj.data;

            string status = data.payment_token_status ?? String.Empty;

            if (status == "active")
            {
                //PayCloud is delaying the return of the validation data, so a couple tries at getting a proper response from the view method is needed.
                for (int attempts = 1; attempts <= 3; attempts++)
                {
                    // Up to three View calls a second apart; the loop exits as soon as the status
                    // leaves "active", and a third "active" reply throws.
                    string viewResponse = await provider.View(token);

                    var view = JsonConvert.DeserializeObject<RequestSaleResponse>(viewResponse);

                    // An unparsable View reply becomes an empty status, which ends the loop and is
                    // not treated as revoked.
                    status = view?.data?.payment_token_status ?? String.Empty;

                    if (status != "active") break;

                    if (attempts == 3)
                    {
                        throw new Exception("Unspecified error processing payment token. Check with Vendor.");
                    }

                    await Task.Delay(TimeSpan.FromSeconds(1));
                }
            }

            // Errors are read from the original Sale reply, not from the View replies.
            if (status == "revoked" || data.errors.Count() > 0)
            {
                if (data.errors.Count() > 0)
                {
                    // Only the first error pair is put in the message.
                    throw new PaymentDeclinedException($@"Payment was returned unprocessed from payment vendor with the following code {data.errors.First().Key}, {data.errors.First().Value}");
                } else
                {
                    throw new PaymentDeclinedException($@"Payment vender reutrned a revoked token.");
                }
            }

            // The transaction id also comes from the original Sale reply; a missing id becomes an
            // empty string.
            return data?.trans_id ?? String.Empty;
        }

        public async Task Confirm(string paymentToken)
        {
            await provider.Confirm(paymentToken);
        }
    }

}
