/*
 * Contract for storing a payment log and loading one by its id or by a third-party call id.
 */
using CysaRio.MyPolicy.Logic.Entities;

namespace CysaRio.MyPolicy.Logic.Persistence
{
    public interface IPaymentLogPersistence
    {
        int InsertPaymentLog(PaymentLog payment);

        PaymentLog SelectPaymentLog(int paymentId);
        PaymentLog SelectPaymentLogByThirdPartyCallID(int thirdPartyCallID);
    }
}
