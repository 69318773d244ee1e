using System.Net.Http.Headers;
using CysaRio.MyPolicy.Logic.Options;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;

namespace CysaRio.MyPolicy.Logic.Providers
{
    /// <summary>
    /// Implements the payment gateway Payment Provider using Paycloud
    /// </summary>
    public class PaymentCloudProvider
    {
        /// <summary>
        /// Calls the payment gateway and logs every call's duration, request and response at Debug
        /// level.
        /// </summary>
        public ILogger<PaymentCloudProvider> logger;
        private readonly PaycloudOptions options;
        private readonly IHttpClientFactory httpClientFactory;

        /// <summary>
        /// Creates a new  instance of PaymentCloudProvider
        /// </summary>
        public PaymentCloudProvider(ILogger<PaymentCloudProvider> logger, IOptions<PaycloudOptions> paycloud,
            IHttpClientFactory factory)
        {
            this.logger = logger;
            this.options = paycloud.Value;
            this.httpClientFactory = factory;
        }

        /// <summary>
        /// Make a sale request
        /// </summary>
        /// <returns>Http result</returns>
        public async Task<string> Sale(string paymentToken, string account_number)
        {
            // The start time is taken before any work so that the duration logged in finally also
            // covers failed calls.
            DateTimeOffset startNow = DateTimeOffset.UtcNow;
            string request_data = String.Empty;
            string response_data = string.Empty;

            bool successful = true;

            try
            {
                //Step 2: Execute a Sale 
                string url = $"{options.Domain}/payments/sale/{paymentToken}";

                // The default request headers are cleared and set again on each call, so every
                // call sends only the Accept header.
                HttpClient clientHttp = httpClientFactory.CreateClient();
                clientHttp.DefaultRequestHeaders.Clear();
                clientHttp.DefaultRequestHeaders.Add("Accept", "application/json");

                Dictionary<string, string> keyValues = new Dictionary<string, string>();
                // The private key goes in the form body here; the logged copy of the request
                // replaces it with asterisks.
                keyValues.Add("private_key", options.PrivateKey);
                keyValues.Add("account_number", account_number);
                keyValues.Add("paymentToken", paymentToken);
                // Both identifiers are always sent as empty strings.
                keyValues.Add("customer_identifier", string.Empty);
                keyValues.Add("user_identifier", string.Empty);

                FormUrlEncodedContent content = new FormUrlEncodedContent(keyValues);

                // The log copy is built from a new dictionary, so masking the key leaves the form
                // content that is sent unchanged.
                request_data = JsonConvert.SerializeObject(new Dictionary<string, string>(keyValues) { ["private_key"] = "***" });
                HttpResponseMessage result = await clientHttp.PostAsync(url, content);
                // Any non-success status throws, which the catch below logs as unsuccessful before
                // rethrowing.
                result.EnsureSuccessStatusCode();
                response_data = await result.Content.ReadAsStringAsync();
                return response_data;
            }
            catch (Exception e)
            {
                // On failure the exception message takes the place of the response body in the
                // log, and the exception is rethrown to the caller.
                response_data = e.Message;
                successful = false;
                throw;
            }
            finally
            {
                // The duration is in whole milliseconds, truncated; for example, 1234.9 ms is
                // logged as 1234.
                int duration = (int)(DateTimeOffset.UtcNow - startNow).TotalMilliseconds;
                // amazonq-ignore-next-line
                MyLogEvent log = new MyLogEvent($"Request {(successful ? "Successful" : "Unsuccessful")}")
                    .WithProperty("Duration", duration)
                    .WithProperty("Request", request_data)
                    .WithProperty("Response", response_data);

                // The event goes through the Formatter, so the message text is only "Request
                // Successful" or "Request Unsuccessful" and the details travel as properties.
                logger.Log(LogLevel.Debug, default(EventId), log, null, MyLogEvent.Formatter);
            }
        }

        /// <summary>
        /// Looks up a payment by token with a GET request; the private key is passed in the query
        /// string.
        /// </summary>
        public async Task<string> View(string paymentToken)
        {
            DateTimeOffset startNow = DateTimeOffset.UtcNow;
            string request_data = String.Empty;
            string response_data = string.Empty;

            bool successful = true;

            try
            {
                string url = $"{options.Domain}/payments/{paymentToken}?key={options.PrivateKey}";

                HttpClient clientHttp = httpClientFactory.CreateClient();
                clientHttp.DefaultRequestHeaders.Clear();
                clientHttp.DefaultRequestHeaders.Add("Accept", "application/json");

                // No request body exists for a GET, so the logged request stays empty.
                request_data = String.Empty;

                HttpResponseMessage result = await clientHttp.GetAsync(url);
                result.EnsureSuccessStatusCode();
                response_data = await result.Content.ReadAsStringAsync();
                return response_data;
            }
            catch (Exception e)
            {
                response_data = e.Message;
                successful = false;
                throw;
            }
            finally
            {
                int duration = (int)(DateTimeOffset.UtcNow - startNow).TotalMilliseconds;
                // amazonq-ignore-next-line
                MyLogEvent log = new MyLogEvent($"Request {(successful ? "Successful" : "Unsuccessful")}")
                    .WithProperty("Duration", duration)
                    .WithProperty("Request", request_data)
                    .WithProperty("Response", response_data);

                logger.Log(LogLevel.Debug, default(EventId), log, null, MyLogEvent.Formatter);
            }
        }


        /// <summary>
        /// Confirms a payment by posting its token and the private key as form fields.
        /// </summary>
        public async Task<string> Confirm(string paymentToken)
        {
            DateTimeOffset startNow = DateTimeOffset.UtcNow;
            string request_data = String.Empty;
            string response_data = string.Empty;

            bool successful = true;

            try
            {
                //Step 2: Execute a confirmation 
                string url = $"{options.Domain}/payments/confirmation";

                HttpClient clientHttp = httpClientFactory.CreateClient();
                clientHttp.DefaultRequestHeaders.Clear();
                clientHttp.DefaultRequestHeaders.Add("Accept", "application/json");
                Dictionary<string, string> keyValues = new Dictionary<string, string>();
                keyValues.Add("private_key", options.PrivateKey);
                keyValues.Add("paymentToken", paymentToken);


                FormUrlEncodedContent content = new FormUrlEncodedContent(keyValues);

                // The private key is masked only in the logged copy; the content that is sent
                // keeps the real key.
                request_data = JsonConvert.SerializeObject(new Dictionary<string, string>(keyValues) { ["private_key"] = "***" });
                HttpResponseMessage result = await clientHttp.PostAsync(url, content);
                result.EnsureSuccessStatusCode();
                response_data = await result.Content.ReadAsStringAsync();
                return response_data;
            }
            catch (Exception e)
            {
                // The exception message replaces the response body in the log, and the exception
                // is rethrown after logging.
                response_data = e.Message;
                successful = false;
                throw;
            }
            finally
            {
                int duration = (int)(DateTimeOffset.UtcNow - startNow).TotalMilliseconds;
                // amazonq-ignore-next-line
                MyLogEvent log = new MyLogEvent($"Request {(successful ? "Successful" : "Unsuccessful")}")
                    .WithProperty("Duration", duration)
                    .WithProperty("Request", request_data)
                    .WithProperty("Response", response_data);

                logger.Log(LogLevel.Debug, default(EventId), log, null, MyLogEvent.Formatter);
            }
        }
    }


    /// <summary>
    /// Represents a log event with a message and custom properties for structured logging.
    /// Properties are enumerable to allow iteration for log formatting.
    /// </summary>
    class MyLogEvent : IEnumerable<KeyValuePair<string, object>>
    {
        /// <summary>
        /// Gets the main log message.
        /// </summary>
        public string Message { get; }

        /// <summary>
        /// Internal list storing custom log properties as key-value pairs.
        /// </summary>
        private List<KeyValuePair<string, object>> _properties = new List<KeyValuePair<string, object>>();

        /// <summary>
        /// Initializes a new instance of the <see cref="MyLogEvent"/> class.
        /// </summary>
        /// <param name="message">The main log message.</param>
        public MyLogEvent(string message)
        {
            Message = message;
        }

        /// <summary>
        /// Returns an enumerator that iterates through the custom log properties.
        /// Enables enumeration of properties for log formatters.
        /// </summary>
        /// <returns>Enumerator of key-value pairs representing log properties.</returns>
        public IEnumerator<KeyValuePair<string, object>> GetEnumerator()
        {
            return _properties.GetEnumerator();
        }

        /// <summary>
        /// Adds a custom property to the log event.
        /// </summary>
        /// <param name="name">The property name.</param>
        /// <param name="value">The property value.</param>
        /// <returns>The current <see cref="MyLogEvent"/> instance for chaining.</returns>
        public MyLogEvent WithProperty(string name, object value)
        {
            _properties.Add(new KeyValuePair<string, object>(name, value));
            return this;
        }

        /// <summary>
        /// Non-generic enumerator for compatibility.
        /// </summary>
        /// <returns>Enumerator of log properties.</returns>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Static formatter function used by the logging framework to extract the message from the log event.
        /// </summary>
        /// <returns>The main log message string.</returns>
        public static Func<MyLogEvent, Exception, string> Formatter { get; } = (l, e) => l.Message;
    }
}
