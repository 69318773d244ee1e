// Points the Twilio package at the stand-in server (stubs/StandIn) in place of Twilio's API.
// TwilioProvider calls TwilioClient.Init with the same SID and token on each send, which keeps the
// rest client set here.
using Twilio;
using Twilio.Clients;
using Twilio.Http;

namespace CysaRio.Stubs
{
    public static class TwilioStandIn
    {
        public static void Use(string sid, string token, string standIn)
        {
            TwilioClient.Init(sid, token);
            var http = new System.Net.Http.HttpClient(new Redirect(new Uri(standIn)));
            TwilioClient.SetRestClient(new TwilioRestClient(sid, token, httpClient: new SystemNetHttpClient(http)));
        }

        private class Redirect(Uri target) : DelegatingHandler(new HttpClientHandler())
        {
            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                request.RequestUri = new UriBuilder(request.RequestUri) { Scheme = target.Scheme, Host = target.Host, Port = target.Port }.Uri;
                return base.SendAsync(request, cancellationToken);
            }
        }
    }
}
