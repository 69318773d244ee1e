/*
 * Exception type for payment-cloud failures, with a parameterless constructor and one that wraps
 * an inner exception.
 */
namespace CysaRio.MyPolicy.Logic.Exceptions
{
    public class PaycloudException : Exception
    {
        public int StatusCode { get; }
        public PaycloudException() { }

        public PaycloudException(string message, Exception innerException)
            : base(message, innerException) { }
    }
}
