/*
 * Service-layer contract for payment logs: each call takes a ServiceRequest and returns a
 * ServiceResponse wrapping a PaymentLog, and lookups accept an int id.
 */
using CysaRio.Helpers.PortalLogic.Services;
using CysaRio.MyPolicy.Logic.Entities;
using System.Security.Cryptography;

namespace CysaRio.MyPolicy.Logic.Services
{
    public interface IPaymentLogService
    {
        ServiceResponse<PaymentLog> InsertPaymentLog(ServiceRequest<PaymentLog> request);

        ServiceResponse<PaymentLog> SelectPaymentLog(ServiceRequest<int> request);

        ServiceResponse<PaymentLog> SelectPaymentLogByThirdPartyCallID(ServiceRequest<int> request);
    }
}
