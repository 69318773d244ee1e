/*
 * Serves policy reads for the portal: a billing summary, the list of attached documents, and a
 * single document's bytes. Each is fetched from DiamondPersistence and wrapped in a
 * ServiceResponse. Only a null request, or a null document in GetDocument, throws. Persistence
 * errors are logged and reported through the response instead.
 */
using CysaRio.Helpers.PortalLogic.Services;
using CysaRio.Insuresoft.Entities;
using CysaRio.Insuresoft.Persistence;
using CysaRio.MyPolicy.Logic.Services.Requests;
using CysaRio.Quoting.Framework.Entities;
using CysaRio.Quoting.Framework.Services;
using Microsoft.Extensions.Logging;
using CysaRio.Helpers.Extensions;

namespace CysaRio.MyPolicy.Logic.Services
{
    public class PolicyService
    {
        private DiamondPersistence persistence;
        private ILogger<PolicyService> logger;
        private CatalogService lookupService;
        
        public PolicyService(DiamondPersistence persistence, ILogger<PolicyService> logger, CatalogService lookupService)
        {
            this.persistence = persistence;
            this.logger = logger;
            this.lookupService = lookupService;
        }

        public ServiceResponse<BillingSummary?> GetBillingSummary(ServiceRequest<int> request)
        {
            ArgumentNullException.ThrowIfNull(request, nameof(request));
            var response = new ServiceResponse<BillingSummary?>();
            try
            {
                // The int request value is passed as is with false as the second argument, and a
                // null summary from persistence is returned unchanged.
                response.ResponseData = persistence.GetBillingSummary(request.RequestData, false);
            }
            catch (Exception ex)
            {
                logger.LogError(ex, ex.Message);
                response.AddError(ex.Message);
            }
            return response;
        }

        public ServiceResponse<List<PolicyDocument>> GetAttachedDocuments(ServiceRequest<int> request)
        {
            ArgumentNullException.ThrowIfNull(request, nameof(request));
            // ResponseData starts as an empty list, so callers get an empty list rather than null
            // when there are no documents or the lookup fails.
            var response = new ServiceResponse<List<PolicyDocument>>(new List<PolicyDocument>());
            try
            {
                var data = persistence.GetDocuments(request.RequestData);
                if(!data.IsNullOrEmpty())
                {
                    response.ResponseData.AddRange(data);
                }
            }
            catch (Exception ex)
            {
                logger.LogError(ex, ex.Message);
                response.AddError(ex.Message);
            }
            return response;
        }

        public ServiceResponse<byte[]> GetDocument(ServiceRequest<PolicyDocument> request)
        {
            ArgumentNullException.ThrowIfNull(request, nameof(request));
            ArgumentNullException.ThrowIfNull(request.RequestData, nameof(request.RequestData));
            var response = new ServiceResponse<byte[]>();
            try
            {
                var policyDoc = request.RequestData;
                // A document is fetched by its policy id, image number and form number, which are
                // the fields of a PolicyDocument such as those returned by GetAttachedDocuments.
                response.ResponseData = persistence.GetDocument(policyDoc.DiamondPolicyId, policyDoc.DiamondPolicyImageNumber, policyDoc.DiamondFormNumber);
            }
            catch(Exception ex)
            {
                logger.LogError(ex, ex.Message);
                response.AddError(ex.Message);
            }
            return response;
        }
    }
}
