// Stand-in for the outside voucher provider's HTTP service (VocuherApiUrl), which can't be had here.
// It answers the calls that CategoriesController makes: POST get_token, the catalogue lists and
// POST voucher_request. Settings come from settings.json and the catalogue from catalogue.json,
// both beside this file (or in the folder given as the first argument); nothing is canned.
using System.Collections.Concurrent;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

string dir = FindDataDir(args);
JObject settings = JObject.Parse(File.ReadAllText(Path.Combine(dir, "settings.json")));
string host = (string)settings["Host"] ?? "127.0.0.1";
int port = (int?)settings["Port"] ?? 8093;
string user = (string)settings["TokenUserName"];
string password = (string)settings["TokenPassword"];
int lifetime = (int?)settings["TokenExpiryInSeconds"] ?? 3600;
string logPath = Path.GetFullPath(Path.Combine(dir, (string)settings["RequestLog"] ?? "../../.run/voucher_requests.log"));
string cataloguePath = Path.Combine(dir, "catalogue.json");
if (string.IsNullOrEmpty(user) || password == null) throw new InvalidOperationException("settings.json needs TokenUserName and TokenPassword");

// token (without braces) -> expiry time, UTC
var tokens = new ConcurrentDictionary<string, DateTime>();
var logLock = new object();
int requestSeq = File.Exists(logPath) ? File.ReadLines(logPath).Count() : 0;

// Each list path and the catalogue.json member it serves.
var lists = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
{
    ["get_category_list"] = "categories",
    ["get_brand_list"] = "brands",
    ["get_product_list"] = "products",
    ["get_relation/brand_product"] = "brand_product",
    ["get_relation/category_product"] = "category_product",
};

var listener = new HttpListener();
listener.Prefixes.Add($"http://{host}:{port}/");
if (host == "127.0.0.1") listener.Prefixes.Add($"http://localhost:{port}/");
listener.Start();
Console.WriteLine($"VoucherApi stand-in listening on http://{host}:{port}/ (data from {dir}, requests logged to {logPath})");
while (true)
{
    var ctx = await listener.GetContextAsync();
    _ = Task.Run(() => Handle(ctx));
}

void Handle(HttpListenerContext ctx)
{
    var req = ctx.Request;
    // Repeated slashes count as one; the query string is not used.
    string raw = req.RawUrl ?? "/";
    int q = raw.IndexOf('?');
    if (q >= 0) raw = raw.Substring(0, q);
    string path = Regex.Replace(Uri.UnescapeDataString(raw), "/{2,}", "/").Trim('/');
    int status;
    try
    {
        (status, JObject body) = Route(req, path);
        Send(ctx, status, body);
    }
    catch (Exception ex)
    {
        status = 500;
        Send(ctx, status, Error("internal error: " + ex.Message));
    }
    Console.WriteLine($"{DateTime.Now:HH:mm:ss} {req.HttpMethod} {req.RawUrl} -> {status}");
}

(int, JObject) Route(HttpListenerRequest req, string path)
{
    if (path.Equals("get_token", StringComparison.OrdinalIgnoreCase))
        return req.HttpMethod == "POST" ? GetToken(req) : (405, Error("use POST for get_token"));
    if (lists.TryGetValue(path, out string member))
    {
        if (req.HttpMethod != "GET") return (405, Error($"use GET for {path}"));
        string authError = CheckToken(req);
        if (authError != null) return (401, Error(authError));
        var catalogue = JObject.Parse(File.ReadAllText(cataloguePath));
        return (200, new JObject { ["status"] = "success", ["data"] = catalogue[member] as JArray ?? new JArray() });
    }
    if (path.Equals("voucher_request", StringComparison.OrdinalIgnoreCase))
    {
        if (req.HttpMethod != "POST") return (405, Error("use POST for voucher_request"));
        string authError = CheckToken(req);
        if (authError != null) return (401, Error(authError));
        return VoucherRequest(ReadBody(req));
    }
    return (404, Error($"no such endpoint: /{path}"));
}

// One form field whose name is the user name and whose value is the password.
(int, JObject) GetToken(HttpListenerRequest req)
{
    var form = new Dictionary<string, string>();
    foreach (var pair in ReadBody(req).Split('&', StringSplitOptions.RemoveEmptyEntries))
    {
        var kv = pair.Split('=', 2);
        form[Decode(kv[0])] = kv.Length > 1 ? Decode(kv[1]) : "";
    }
    if (!form.TryGetValue(user, out string given) || given != password)
        return (401, Error("invalid credentials"));
    foreach (var old in tokens.Where(t => t.Value < DateTime.UtcNow).Select(t => t.Key).ToList()) tokens.TryRemove(old, out _);
    string token = Guid.NewGuid().ToString("N");
    var expires = DateTime.UtcNow.AddSeconds(lifetime);
    tokens[token] = expires;
    // The token is handed out wrapped in braces, as the controllers expect (they strip them).
    return (200, new JObject
    {
        ["token"] = "{" + token + "}",
        ["expires_in"] = lifetime,
        ["expires_at"] = expires.ToString("yyyy-MM-ddTHH:mm:ssZ"),
    });
}

// Accepts "Bearer <token>" (list calls) or the raw token (voucher_request), with or without braces.
string CheckToken(HttpListenerRequest req)
{
    string header = req.Headers["Authorization"];
    if (string.IsNullOrWhiteSpace(header)) return "missing Authorization header";
    string token = header.Trim();
    if (token.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase)) token = token.Substring(7).Trim();
    token = token.Trim('{', '}');
    if (!tokens.TryGetValue(token, out DateTime expires)) return "invalid token";
    if (expires < DateTime.UtcNow) { tokens.TryRemove(token, out _); return "token expired"; }
    return null;
}

// Records the request and answers with the order it made of it: a reference derived from the
// input, the product looked up in the catalogue, and one voucher code per unit of quantity.
(int, JObject) VoucherRequest(string text)
{
    JObject input;
    try { input = JObject.Parse(text); }
    catch (JsonException ex) { return Record(text, 400, Error("request body is not a JSON object: " + ex.Message)); }

    var problems = new List<string>();
    string productId = ((string)input["product_id"] ?? "").Trim();
    if (productId == "") problems.Add("product_id is required");
    if (!int.TryParse((string)input["quantity"], out int quantity) || quantity < 1 || quantity > 100)
        problems.Add("quantity must be a whole number from 1 to 100");
    if (problems.Count > 0) return Record(text, 422, Error(string.Join("; ", problems)));

    var catalogue = JObject.Parse(File.ReadAllText(cataloguePath));
    var product = (catalogue["products"] as JArray ?? new JArray()).OfType<JObject>().FirstOrDefault(p =>
        (string)p["id"] == productId || (string)p["external_product_id"] == productId || (string)p["sku"] == productId);

    int seq = Interlocked.Increment(ref requestSeq);
    string hash = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(text)));
    string reference = $"VR{DateTime.UtcNow:yyyyMMdd}-{seq:D5}-{hash.Substring(0, 8)}";
    var vouchers = new JArray();
    for (int i = 1; i <= quantity; i++)
        vouchers.Add(new JObject
        {
            ["voucher_code"] = $"{hash.Substring(8 + (i % 8) * 4, 4)}-{seq:D4}-{i:D3}",
            ["denomination"] = input["denomination"],
            ["validity"] = input["validity"],
        });
    var data = new JObject
    {
        ["order_reference"] = reference,
        ["order_status"] = "processed",
        ["product_id"] = productId,
        ["product_found"] = product != null,
        ["product_name"] = product?["name"] ?? input["ItemName"],
        ["brand_name"] = product?["brandName"] ?? input["brand_name"],
        ["quantity"] = quantity,
        ["denomination"] = input["denomination"],
        ["total"] = input["total"],
        ["validity"] = input["validity"],
        ["email"] = input["email"],
        ["mobile_number"] = input["mobile_number"],
        ["vouchers"] = vouchers,
    };
    return Record(text, 200, new JObject { ["status"] = "success", ["message"] = "voucher request accepted", ["data"] = data });
}

(int, JObject) Record(string request, int status, JObject answer)
{
    var line = new JObject
    {
        ["received_at"] = DateTime.UtcNow.ToString("o"),
        ["status"] = status,
        ["request"] = request,
        ["answer"] = answer,
    };
    lock (logLock)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(logPath));
        File.AppendAllText(logPath, line.ToString(Formatting.None) + "\n");
    }
    return (status, answer);
}

static JObject Error(string message) => new JObject { ["status"] = "error", ["message"] = message };

static string Decode(string s) => Uri.UnescapeDataString(s.Replace('+', ' '));

static string ReadBody(HttpListenerRequest req)
{
    using var reader = new StreamReader(req.InputStream, req.ContentEncoding ?? Encoding.UTF8);
    return reader.ReadToEnd();
}

static void Send(HttpListenerContext ctx, int status, JObject body)
{
    byte[] bytes = Encoding.UTF8.GetBytes(body.ToString(Formatting.None));
    ctx.Response.StatusCode = status;
    ctx.Response.ContentType = "application/json; charset=utf-8";
    ctx.Response.ContentLength64 = bytes.Length;
    ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
    ctx.Response.Close();
}

// The folder with settings.json and catalogue.json: the first argument, else the first folder
// holding both, walking up from the program's own folder (bin/Debug/net10.0) or the current one.
static string FindDataDir(string[] args)
{
    if (args.Length > 0) return Path.GetFullPath(args[0]);
    foreach (var start in new[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory(), Path.Combine(Directory.GetCurrentDirectory(), "stubs", "VoucherApi") })
        for (var d = new DirectoryInfo(start); d != null; d = d.Parent)
            if (File.Exists(Path.Combine(d.FullName, "settings.json")) && File.Exists(Path.Combine(d.FullName, "catalogue.json")))
                return d.FullName;
    throw new FileNotFoundException("settings.json and catalogue.json not found; pass their folder as the first argument");
}
