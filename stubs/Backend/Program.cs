// Stand-in for the plug-in's backend, the Terminal API: the routes that TerminalApiClient calls,
// over HTTPS on loopback port 4461 with a self-signed certificate made at start, basic
// authentication, and an in-memory store seeded from a JSON file.
// Usage: Backend --seed FILE --user NAME --password PASS [--logs FILE]
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

var options = new Dictionary<string, string>();
for (var i = 0; i + 1 < args.Length; i += 2)
    options[args[i].TrimStart('-')] = args[i + 1];
var seed = JsonNode.Parse(File.ReadAllText(options["seed"]));
var expectedAuth = "Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes(options["user"] + ":" + options["password"]));
var logFile = options.GetValueOrDefault("logs");

var store = new object();
var payments = new List<JsonObject>();
var notifications = seed["notifications"]?.AsObject().ToDictionary(
    n => n.Key, n => n.Value.AsArray().Select(m => m.DeepClone().AsObject()).ToList()) ?? new();
var nextKey = 1;

using var rsa = RSA.Create(2048);
var request = new CertificateRequest("CN=localhost", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
var certificate = X509CertificateLoader.LoadPkcs12(
    request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1)).Export(X509ContentType.Pfx), null);

var builder = WebApplication.CreateBuilder();
builder.Logging.SetMinimumLevel(LogLevel.Warning);
builder.WebHost.ConfigureKestrel(k => k.ListenLocalhost(4461, l => l.UseHttps(certificate)));
var app = builder.Build();

app.Use(async (context, next) =>
{
    if (context.Request.Headers.Authorization.ToString() != expectedAuth)
    {
        context.Response.StatusCode = 401;
        return;
    }
    await next();
});

string Now() => DateTimeOffset.Now.ToString("o");
IResult Locked(Func<IResult> work) { lock (store) { return work(); } }
JsonObject Embedded(string name, IEnumerable<JsonNode> items) =>
    new() { ["_embedded"] = new JsonObject { [name] = new JsonArray(items.Select(i => i.DeepClone()).ToArray()) } };
int Number(JsonNode node) => node is JsonValue v && v.TryGetValue<string>(out var s) ? int.Parse(s) : node?.GetValue<int>() ?? 0;
string Text(JsonNode node) => node is JsonValue v && v.TryGetValue<string>(out var s) ? s : node?.ToJsonString();
bool ForTerminal(JsonObject p, HttpRequest r) => p["term_id"].GetValue<int>().ToString() == r.Query["terminal_id"];

app.MapGet("/terminals/heartbeat", () => Results.Json(new JsonObject()));
app.MapGet("/terminals/config", () => Results.Json(seed["config"]));

app.MapPost("/terminals/logs", async (HttpRequest r) =>
{
    var body = await JsonNode.ParseAsync(r.Body);
    var line = $"[terminal {r.Query["terminal_id"]}][{body["level"]}] {body["content"]}";
    lock (store)
    {
        if (logFile == null) Console.WriteLine(line);
        else File.AppendAllText(logFile, line + Environment.NewLine);
    }
    return Results.Json(new JsonObject());
});

app.MapGet("/terminals/employees/{employee}/notifications", (string employee) => Locked(() =>
    Results.Json(Embedded("messages", notifications.GetValueOrDefault(employee) ?? new()))));

app.MapDelete("/terminals/employees/{employee}/notifications/{id}", (string employee, string id) => Locked(() =>
    notifications.GetValueOrDefault(employee)?.RemoveAll(m => Text(m["id"]) == id) > 0 ? Results.NoContent() : Results.NotFound()));

app.MapGet("/terminals/payments", (HttpRequest r) => Locked(() =>
    Results.Json(Embedded("payments", payments.Where(p => ForTerminal(p, r))))));

app.MapPost("/terminals/payments", async (HttpRequest r) =>
{
    var body = (await JsonNode.ParseAsync(r.Body)).AsObject();
    return Locked(() =>
    {
        var payment = new JsonObject
        {
            ["key"] = (nextKey++).ToString(),
            ["sellemex_payment_id"] = Number(body["sellemex_payment_id"]),
            ["sellemex_ticket_id"] = Text(body["sellemex_ticket_id"]),
            ["table_id"] = Number(body["table_id"]),
            ["employee_id"] = Number(body["employee_id"]),
            ["tender_id"] = Number(body["tender_id"]),
            ["term_id"] = Number(body["term_id"]),
            ["requested_amount"] = Number(body["requested_amount"]),
            ["requested_tip"] = Number(body["requested_tip"]),
            ["status"] = Text(body["status"]) ?? "NEW",
            ["created_at"] = Now(),
            ["modified_at"] = Now(),
            ["approved_amount"] = 0,
            ["approved_tip"] = 0,
            ["display_id"] = Text(body["display_id"]),
            ["error_message"] = Text(body["error_message"]) ?? "",
        };
        payments.Add(payment);
        return Results.Json(payment);
    });
});

// The plug-in sends status, error_message and sellemex_payment_id; whoever plays the card
// terminal also sends approved_amount and approved_tip.
app.MapMethods("/terminals/payments/{key}", new[] { "PATCH" }, async (string key, HttpRequest r) =>
{
    var body = (await JsonNode.ParseAsync(r.Body)).AsObject();
    return Locked(() =>
    {
        var payment = payments.FirstOrDefault(p => Text(p["key"]) == key);
        if (payment == null) return Results.NotFound();
        if (body["status"] != null) payment["status"] = Text(body["status"]);
        if (body["error_message"] != null) payment["error_message"] = Text(body["error_message"]);
        if (body["sellemex_payment_id"] != null) payment["sellemex_payment_id"] = Number(body["sellemex_payment_id"]);
        if (body["approved_amount"] != null) payment["approved_amount"] = Number(body["approved_amount"]);
        if (body["approved_tip"] != null) payment["approved_tip"] = Number(body["approved_tip"]);
        payment["modified_at"] = Now();
        return Results.Json(payment);
    });
});

app.MapDelete("/terminals/payments/{key}", (string key) => Locked(() =>
    payments.RemoveAll(p => Text(p["key"]) == key) > 0 ? Results.NoContent() : Results.NotFound()));

app.MapPost("/terminals/lockpayments", (HttpRequest r) => Locked(() =>
{
    foreach (var payment in payments.Where(p => ForTerminal(p, r)))
    {
        var status = Text(payment["status"]);
        if (status == "APPROVED" || status == "NOT_APPROVED")
        {
            payment["status"] = status + "_LOCKED";
            payment["modified_at"] = Now();
        }
    }
    return Results.Json(new JsonObject());
}));

Console.WriteLine("Terminal API stand-in listening on https://localhost:4461");
app.Run();
