/*
 * Reads and writes payment log records through IPaymentLogPersistence and wraps each result in a
 * ServiceResponse. Both lookups reject ids of zero or below before calling persistence, then
 * return the found record, or leave ResponseData null when none exists. InsertPaymentLog stores
 * the record and writes the new id back onto it. Persistence exceptions are logged and reported as
 * response errors rather than thrown.
 */
using CysaRio.Helpers.PortalLogic.Services;
using CysaRio.MyPolicy.Logic.Entities;
using CysaRio.MyPolicy.Logic.Persistence;
using Microsoft.Extensions.Logging;

namespace CysaRio.MyPolicy.Logic.Services;

public class PaymentLogService : IPaymentLogService
{
    private readonly ILogger<PaymentLogService> logger;
    private readonly IPaymentLogPersistence persistence;

    public PaymentLogService(ILogger<PaymentLogService> logger, IPaymentLogPersistence persistence)
    {
        this.persistence = persistence;
        this.logger = logger;
    }
    public ServiceResponse<PaymentLog?> SelectPaymentLog(ServiceRequest<int> request)
    {
        ArgumentNullException.ThrowIfNull(request, nameof(request));
        // ThrowIfNegativeOrZero throws ArgumentOutOfRangeException named paymentLogId for 0 or -1,
        // while 1 passes.
        ArgumentOutOfRangeException.ThrowIfNegativeOrZero(request.RequestData, "paymentLogId");

        var response = new ServiceResponse<PaymentLog?>();
        try
        {
            var paymentLogId = request.RequestData;
            var paymentLogResponse = persistence.SelectPaymentLog(paymentLogId);
            if(paymentLogResponse != null)
            {
                response.ResponseData = paymentLogResponse;
            }
        }
        catch (Exception ex)
        {
            logger.LogError(ex, ex.Message);
            response.AddError(ex.Message);
        }
        return response;
    }
    /// <summary>
    /// Follows the same steps as SelectPaymentLog, but is keyed by the third-party call id and
    /// rejects values of zero or below under the name thirdPartyCallID.
    /// </summary>
    public ServiceResponse<PaymentLog?> SelectPaymentLogByThirdPartyCallID(ServiceRequest<int> request)
    {
        ArgumentNullException.ThrowIfNull(request, nameof(request));
        ArgumentOutOfRangeException.ThrowIfNegativeOrZero(request.RequestData, "thirdPartyCallID");
        var response = new ServiceResponse<PaymentLog?>();
        try
        {
            var thirdPartyCallId = request.RequestData;
            var paymentLogResponse = persistence.SelectPaymentLogByThirdPartyCallID(thirdPartyCallId);
            if(paymentLogResponse != null)
            {
                response.ResponseData = paymentLogResponse;
            }
        }
        catch (Exception ex)
        {
            logger.LogError(ex, ex.Message);
            response.AddError(ex.Message);
        }
        return response;
    }
    public ServiceResponse<PaymentLog?> InsertPaymentLog(ServiceRequest<PaymentLog> request)
    {
        ArgumentNullException.ThrowIfNull(request.RequestData, nameof(PaymentLog));
        
        var response = new ServiceResponse<PaymentLog?>();
        try
        {
            var paymentLog = request.RequestData;
            // The id returned by the insert is written onto the caller's own object, which is also
            // ResponseData, so both carry the new id.
            paymentLog.PaymentLogId = persistence.InsertPaymentLog(request.RequestData);
            response.ResponseData = paymentLog;
        }
        catch (Exception ex)
        {
            logger.LogError(ex, ex.Message);
            response.AddError(ex.Message);
        }
        return response;
    }
}
