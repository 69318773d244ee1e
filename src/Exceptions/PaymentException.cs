/*
 * Payment failure exception offering the three usual Exception constructors: none, a message, or a
 * message with the wrapped cause.
 */
namespace CysaRio.MyPolicy.Logic.Exceptions
{
    public class PaymentException : Exception
    {
        public PaymentException()
        {
        }

        public PaymentException(string message)
            : base(message)
        {
        }

        public PaymentException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
