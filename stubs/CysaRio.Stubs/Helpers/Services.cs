// Stand-in for the maker's library CysaRio.Helpers.PortalLogic.Services, which no registry serves:
// only the members that CysaRio.MyPolicy.Logic calls.
namespace CysaRio.Helpers.PortalLogic.Services
{
    public class ServiceRequest<T>
    {
        public T RequestData { get; set; }
    }

    public class ServiceResponse
    {
        public List<string> Errors { get; } = new List<string>();

        public void AddError(string error)
        {
            Errors.Add(error);
        }
    }

    public class ServiceResponse<T> : ServiceResponse
    {
        public ServiceResponse()
        {
        }

        public ServiceResponse(T responseData)
        {
            ResponseData = responseData;
        }

        public T ResponseData { get; set; }
    }
}
