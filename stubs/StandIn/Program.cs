// A stand-in server for the outside services that the library reaches and that can't be had here:
// Twilio's SMS API, SendGrid's mail API and the Paycloud payment gateway. stubs/run.sh starts it on
// 127.0.0.1 with the keys that it exports; it checks what it is sent against them, keeps each
// message that it accepted for GET /outbox, and prints it. Nothing is paid: a Paycloud token exists
// only once the caller's own POST /paycloud/payments/token has made it.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

var builder = WebApplication.CreateBuilder(args);
builder.Logging.ClearProviders();
var app = builder.Build();

string twilioSid = Environment.GetEnvironmentVariable("MYPOLICY_TWILIO_SID");
string twilioToken = Environment.GetEnvironmentVariable("MYPOLICY_TWILIO_TOKEN");
string sendgridKey = Environment.GetEnvironmentVariable("MYPOLICY_SENDGRID_KEY");
string paycloudKey = Environment.GetEnvironmentVariable("MYPOLICY_PAYCLOUD_KEY");

var outbox = new ConcurrentQueue<Message>();
var tokens = new ConcurrentDictionary<string, Payment>();

void Keep(Message message)
{
    outbox.Enqueue(message);
    Console.WriteLine($"{message.Service}: {message.From} -> {message.To}: {message.Subject ?? message.Text}");
}

string NewId(string prefix) => prefix + Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();

app.MapGet("/outbox", () => outbox.ToArray());

// Twilio: a text message.
app.MapPost("/2010-04-01/Accounts/{sid}/Messages.json", async (string sid, HttpRequest request) =>
{
    static IResult Error(int code, string message, int status) =>
        Results.Json(new { code, message, status, more_info = "" }, statusCode: status);

    string expected = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes($"{twilioSid}:{twilioToken}"));
    if (sid != twilioSid || request.Headers.Authorization != expected)
        return Error(20003, "Authentication Error - invalid username", 401);

    var form = await request.ReadFormAsync();
    string to = form["To"], from = form["From"], body = form["Body"];
    // The From number is never checked here, while Twilio refuses a sender that is not a
    // messaging-capable number of the account.
    if (to == null || !Regex.IsMatch(to, @"^\+[1-9][0-9]{6,14}$"))
        return Error(21211, $"The 'To' number {to} is not a valid phone number.", 400);
    if (string.IsNullOrEmpty(body))
        return Error(21602, "Message body is required.", 400);

    Keep(new Message("twilio", to, from, null, body, null));
    return Results.Json(new { sid = NewId("SM"), account_sid = sid, to, from, body, status = "queued", num_segments = "1" }, statusCode: 201);
});

// SendGrid: an e-mail.
app.MapPost("/v3/mail/send", async (HttpRequest request) =>
{
    if (request.Headers.Authorization != "Bearer " + sendgridKey)
        return Results.Json(new { errors = new[] { new { message = "The provided authorization grant is invalid, expired, or revoked" } } }, statusCode: 401);

    JsonNode mail = await JsonNode.ParseAsync(request.Body);
    var to = mail?["personalizations"]?.AsArray().SelectMany(p => p?["to"]?.AsArray() ?? []).Select(t => (string)t?["email"]).ToList() ?? [];
    string from = (string)mail?["from"]?["email"];
    string subject = (string)mail?["subject"] ?? (string)mail?["personalizations"]?[0]?["subject"];
    var content = mail?["content"]?.AsArray().ToDictionary(c => (string)c?["type"], c => (string)c?["value"]) ?? [];

    // Only these four fields are checked. SendGrid also accepts a message that names a template_id
    // in place of subject and content, which this route refuses.
    string missing = to.Count == 0 ? "personalizations.to" : string.IsNullOrEmpty(from) ? "from"
        : string.IsNullOrEmpty(subject) ? "subject" : content.Count == 0 ? "content" : null;
    if (missing != null)
        return Results.Json(new { errors = new[] { new { message = $"The {missing} field is required.", field = missing } } }, statusCode: 400);

    Keep(new Message("sendgrid", string.Join(", ", to), from, subject, content.GetValueOrDefault("text/plain"), content.GetValueOrDefault("text/html")));
    return Results.StatusCode(202);
});

// Paycloud: the card form makes a token; a sale, a view and a confirmation use it.
IResult Data(object data) => Results.Json(new { data });
IResult Refused(string code, string message) => Data(new { errors = new Dictionary<string, string> { [code] = message } });
object View(string token, Payment p) => new
{
    payment_token = token, payment_token_status = p.Status, account_number = p.AccountNumber, amount = p.Amount,
    trans_id = p.TransId, errors = new Dictionary<string, string>()
};

app.MapPost("/paycloud/payments/token", async (HttpRequest request) =>
{
    var form = await request.ReadFormAsync();
    string token = NewId("tok_");
    string status = Luhn(form["card_number"]) ? "pending" : "revoked";
    var payment = tokens[token] = new Payment(form["account_number"], form["amount"]) { Status = status };
    return Data(View(token, payment));
});

app.MapPost("/paycloud/payments/sale/{token}", async (string token, HttpRequest request) =>
{
    var form = await request.ReadFormAsync();
    if (form["private_key"] != paycloudKey)
        return Refused("401", "Invalid private key.");
    if (!tokens.TryGetValue(token, out Payment payment))
        return Refused("404", "Unknown payment token.");
    lock (payment)
    {
        if (form["account_number"] != payment.AccountNumber)
            return Refused("422", "The account number does not match the payment token.");
        if (payment.Status == "revoked")
            return Data(View(token, payment));
        if (payment.TransId != null)
            return Refused("409", "The payment token was already used.");
        payment.TransId = NewId("tr_");
        payment.Status = "active";
        // Like the gateway, a view shows the sale settled only some moments later.
        _ = Task.Delay(500).ContinueWith(_ => { lock (payment) if (payment.Status == "active") payment.Status = "settled"; });
        return Data(View(token, payment));
    }
});

app.MapGet("/paycloud/payments/{token}", (string token, string key) =>
    key != paycloudKey ? Refused("401", "Invalid private key.")
    : tokens.TryGetValue(token, out Payment payment) ? Data(View(token, payment))
    : Refused("404", "Unknown payment token."));

app.MapPost("/paycloud/payments/confirmation", async (HttpRequest request) =>
{
    var form = await request.ReadFormAsync();
    if (form["private_key"] != paycloudKey)
        return Refused("401", "Invalid private key.");
    if (!tokens.TryGetValue(form["paymentToken"].ToString(), out Payment payment))
        return Refused("404", "Unknown payment token.");
    payment.Status = "confirmed";
    return Data(View(form["paymentToken"], payment));
});

app.Run();

static bool Luhn(string number)
{
    if (string.IsNullOrEmpty(number) || number.Length < 12 || !number.All(char.IsAsciiDigit))
        return false;
    int sum = 0;
    for (int i = 0; i < number.Length; i++)
    {
        int digit = number[number.Length - 1 - i] - '0';
        if (i % 2 == 1)
            digit = digit * 2 > 9 ? digit * 2 - 9 : digit * 2;
        sum += digit;
    }
    return sum % 10 == 0;
}

record Message(string Service, string To, string From, string Subject, string Text, string Html);

record Payment(string AccountNumber, string Amount)
{
    public string Status { get; set; }
    public string TransId { get; set; }
}
