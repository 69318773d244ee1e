// Stand-in for the maker's library CysaRio.Helpers.PortalLogic.Persistence, which no registry
// serves: only the members that CysaRio.MyPolicy.Logic calls.
namespace CysaRio.Helpers.PortalLogic.Persistence
{
    public interface ICacheProvider
    {
    }

    /// <summary>
    /// Caches nothing.
    /// </summary>
    public class NullCacheProvider : ICacheProvider
    {
    }

    public abstract class AbstractPersistence
    {
        protected AbstractPersistence(ICacheProvider cache)
        {
            Cache = cache;
        }

        protected ICacheProvider Cache { get; }

        protected abstract string CacheRegion { get; }
    }
}
