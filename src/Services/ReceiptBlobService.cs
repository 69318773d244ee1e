/*
 * Wraps receipt-blob persistence in ServiceResponse objects. Argument checks throw to the caller
 * before any work starts, while persistence failures are logged and turned into response errors
 * instead of exceptions.
 */
using CysaRio.Helpers.PortalLogic.Services;
using CysaRio.MyPolicy.Logic.Entities;
using CysaRio.MyPolicy.Logic.Persistence;
using Microsoft.Extensions.Logging;

namespace CysaRio.MyPolicy.Logic.Services
{
    public class ReceiptBlobService : IReceiptBlobService
    {
        private readonly ILogger<ReceiptBlobService> _logger;
        private readonly IReceiptBlobPersistence _persistence;

        public ReceiptBlobService(ILogger<ReceiptBlobService> logger, IReceiptBlobPersistence persistence)
        {
            _logger = logger;
            _persistence = persistence;
        }

        /// <inheritdoc/>
        public ServiceResponse<ReceiptBlob> InsertReceiptBlob(ServiceRequest<ReceiptBlob> request)
        {
            // Throws before the try block, so a missing blob reaches the caller as an
            // ArgumentNullException named ReceiptBlob rather than as a response error.
            ArgumentNullException.ThrowIfNull(request.RequestData, nameof(ReceiptBlob));

            ServiceResponse<ReceiptBlob> response = new ServiceResponse<ReceiptBlob>();
            try
            {
                ReceiptBlob blob = request.RequestData;

                // The new id is written back onto the caller's own blob object, which is then
                // returned as ResponseData.
                blob.BlobId = _persistence.InsertReceiptBlob(request.RequestData);
                response.ResponseData = blob;
            }
            catch (Exception e)
            {
                _logger.LogError(e, e.Message);
                response.AddError(e.Message);
            }

            return response;
        }

        /// <inheritdoc/>
        public ServiceResponse<ReceiptBlob> SelectReceiptBlob(ServiceRequest<int> request)
        {
            ArgumentNullException.ThrowIfNull(request, nameof(request));
            // Ids of zero or below, such as 0 or -3, throw ArgumentOutOfRangeException outside the
            // try block.
            ArgumentOutOfRangeException.ThrowIfNegativeOrZero(request.RequestData, "receiptBlobId");

            ServiceResponse<ReceiptBlob> response = new ServiceResponse<ReceiptBlob>();
            try
            {
                int receiptBlobId = request.RequestData;
                ReceiptBlob? blob = _persistence.SelectReceiptBlob(receiptBlobId);

                // When nothing is found, the response carries neither data nor an error, so
                // callers have to check ResponseData for null.
                if (blob != null)
                {
                    response.ResponseData = blob;
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e, e.Message);
                response.AddError(e.Message);
            }

            return response;
        }
    }
}
