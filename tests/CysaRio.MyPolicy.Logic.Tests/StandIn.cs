/*
 * Holds the gateway address and Twilio credentials read from environment variables, and reads the
 * sent-mail log that the tests inspect.
 */
using System.Net.Http.Json;
using System.Text.Json;
using CysaRio.MyPolicy.Logic.Options;
using CysaRio.Stubs;

namespace CysaRio.MyPolicy.Logic.Tests;

/// <summary>
/// The stand-in server that stubs/run.sh starts, with the keys that it exports.
/// </summary>
internal static class StandIn
{
    public static readonly string Address = Environment.GetEnvironmentVariable("MYPOLICY_STANDIN");

    public static readonly TwilioOptions Twilio = new TwilioOptions
    {
        SID = Environment.GetEnvironmentVariable("MYPOLICY_TWILIO_SID"),
        Token = Environment.GetEnvironmentVariable("MYPOLICY_TWILIO_TOKEN"),
        Phone = "+15555550199"
    };

    /// <summary>
    /// A static constructor runs before the first use of any StandIn member, so TwilioStandIn.Use
    /// has been called with these credentials and Address before a test reads either.
    /// </summary>
    static StandIn()
    {
        TwilioStandIn.Use(Twilio.SID, Twilio.Token, Address);
    }

    public static JsonElement[] Outbox(string to)
    {
        // Fetches the whole outbox and keeps only messages whose "to" field matches, so callers
        // get mail for one recipient only.
        var all = new HttpClient().GetFromJsonAsync<JsonElement[]>(Address + "/outbox").Result;
        return all.Where(m => m.GetProperty("to").GetString() == to).ToArray();
    }
}
