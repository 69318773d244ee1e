// Stand-in for the maker's libraries CysaRio.Quoting.Framework.Entities and .Services, which no
// registry serves: only the members that CysaRio.MyPolicy.Logic uses.
namespace CysaRio.Quoting.Framework.Entities
{
    public class PolicyDocument
    {
        public int DiamondPolicyId { get; set; }
        public int DiamondPolicyImageNumber { get; set; }
        public int DiamondFormNumber { get; set; }
        public string Description { get; set; }
    }
}

namespace CysaRio.Quoting.Framework.Services
{
    /// <summary>
    /// PolicyService only keeps it.
    /// </summary>
    public class CatalogService
    {
    }
}
