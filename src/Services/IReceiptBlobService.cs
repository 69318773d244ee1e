/*
 * Service-layer contract that wraps receipt blob insert and lookup in ServiceRequest and
 * ServiceResponse types, with lookups keyed by an int.
 */
using CysaRio.Helpers.PortalLogic.Services;
using CysaRio.MyPolicy.Logic.Entities;
using System.Security.Cryptography;

namespace CysaRio.MyPolicy.Logic.Services
{
    public interface IReceiptBlobService
    {
        ServiceResponse<ReceiptBlob> InsertReceiptBlob(ServiceRequest<ReceiptBlob> request);

        ServiceResponse<ReceiptBlob> SelectReceiptBlob(ServiceRequest<int> request);
    }
}
