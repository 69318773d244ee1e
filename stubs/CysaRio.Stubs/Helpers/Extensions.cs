// Stand-in for the maker's library CysaRio.Helpers.Extensions, which no registry serves: only the
// members that CysaRio.MyPolicy.Logic calls.
namespace CysaRio.Helpers.Extensions
{
    public static class Extensions
    {
        public static bool IsNullOrEmpty<T>(this IEnumerable<T> source)
        {
            return source == null || !source.Any();
        }

        /// <summary>
        /// True for the argument exceptions that the service layer throws on purpose.
        /// </summary>
        public static bool IsServiceException(this Exception exception)
        {
            return exception is ArgumentException;
        }
    }
}
