/*
 * Forwards payment calls asynchronously to PaycloudPersistence. Sale passes a token and account
 * number and returns the result. Confirm passes a token. Neither method checks, logs or wraps
 * anything, so exceptions reach the caller.
 */
using CysaRio.Insuresoft.Persistence;
using CysaRio.MyPolicy.Logic.Persistence;

namespace CysaRio.MyPolicy.Logic.Services
{
    public class PaycloudService
    {
        private readonly PaycloudPersistence persistence;

        public PaycloudService(PaycloudPersistence persistence)
        {
            this.persistence = persistence;
        }

        public async Task<string?> Sale(string? paymentToken, string? account_number)
        {
            return await persistence.Sale(paymentToken, account_number);
        }

        public async Task Confirm(string? paymentToken)
        {
            await persistence.Confirm(paymentToken);
        }
    }
}
