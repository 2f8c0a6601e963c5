// Stand-in for the outside HTTPS services the Briletro code calls (Microsoft Graph drives, Azure AD
// sign-in for MSAL, SignNow, PayPal sandbox, SendGrid's mail API, the SignalZen chat API and the
// documents host documents.example), used because they can't be reached here; not their real
// code. Each answers only the calls src/ makes, with the fields src/ reads, from files under the
// state folder (layout in StandIn.cs).
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.StaticFiles;

namespace Briletro.StandIns;

internal sealed class HttpStandIns
{
    private readonly string state;
    private readonly object gate = new();

    public HttpStandIns(string state) => this.state = state;

    public async Task HandleAsync(HttpContext c)
    {
        try
        {
            string host = c.Request.Host.Host.ToLowerInvariant();
            await (host switch
            {
                "graph.microsoft.com" => Graph(c),
                "login.microsoftonline.com" => Login(c),
                "api.signnow.com" => SignNow(c),
                "api-m.sandbox.paypal.com" => PayPal(c),
                "api.sendgrid.com" => SendGrid(c),
                "api.signalzen.com" => Chat(c),
                "documents.example" => Documents(c),
                _ => Json(c, 404, new { error = "unknown host " + host })
            });
        }
        catch (BadRequest e) { await Json(c, 400, new { error = "invalid_request", message = e.Message }); }
        Console.WriteLine($"{c.Request.Method} https://{c.Request.Host}{c.Request.Path}{c.Request.QueryString} -> {c.Response.StatusCode}");
    }

    // ---------- Microsoft Graph: sites, drives and drive items kept as folders and files ----------
    private async Task Graph(HttpContext c)
    {
        string path = c.Request.Path.Value ?? "", method = c.Request.Method;
        const string itemNotFound = "itemNotFound";
        string[] seg = path.Split('/', StringSplitOptions.RemoveEmptyEntries);
        bool isContent = path.EndsWith(":/content");
        // Microsoft Graph requires a token for .../content downloads too, but this stub serves
        // them without one. Elsewhere any non-empty bearer value passes (see HasBearer).
        if (!HasBearer(c) && !(method == "GET" && isContent)) { await GraphError(c, 401, "InvalidAuthenticationToken", "Access token is empty."); return; }

        // GET /v1.0/sites/{hostname}:/sites/{name}
        if (method == "GET" && seg.Length == 5 && seg[1] == "sites" && seg[2].EndsWith(':') && seg[3] == "sites")
        {
            string hostname = seg[2].TrimEnd(':'), name = seg[4];
            // Any hostname and site name succeed here, with ids derived from MD5 hashes so the
            // same path always yields the same id. Graph, by contrast, answers 404 for a site that
            // does not exist.
            string guid = new Guid(MD5.HashData(Encoding.UTF8.GetBytes(hostname + "/" + name))).ToString();
            var site = new { id = $"{hostname},{guid},{new Guid(MD5.HashData(Encoding.UTF8.GetBytes(guid)))}", name, displayName = name, webUrl = $"https://{hostname}/sites/{name}" };
            lock (gate) WriteJson(Path.Combine(state, "sites", guid + ".json"), site);
            await Json(c, 200, site);
            return;
        }
        // GET /v1.0/sites/{siteId}/drives
        if (method == "GET" && seg.Length == 4 && seg[1] == "sites" && seg[3].Equals("drives", StringComparison.OrdinalIgnoreCase))
        {
            string guid = seg[2].Contains(',') ? seg[2].Split(',')[1] : seg[2];
            string siteFile = Path.Combine(state, "sites", SafeName(guid) + ".json");
            if (!File.Exists(siteFile)) { await GraphError(c, 404, itemNotFound, "Site not found"); return; }
            string siteUrl = JsonNode.Parse(File.ReadAllText(siteFile))!["webUrl"]!.GetValue<string>();
            var drivesDir = Directory.CreateDirectory(Path.Combine(state, "drive"));
            // Every folder under the drive directory is listed as a library of every site, whereas
            // Graph returns only the libraries of the site asked for.
            var drives = drivesDir.GetDirectories().OrderBy(d => d.Name).Select(d => new
            {
                id = d.Name, name = d.Name, driveType = "documentLibrary",
                webUrl = siteUrl + "/" + Uri.EscapeDataString(d.Name), createdDateTime = d.CreationTimeUtc.ToString("o")
            });
            await Json(c, 200, new { value = drives });
            return;
        }
        // /v1.0/drives/{driveId}/root[/children|:/{path}[:/content|:/children]]
        if (seg.Length < 4 || seg[1] != "drives" || !(seg[3] == "root" || seg[3].StartsWith("root:")))
        { await GraphError(c, 400, "invalidRequest", "Unsupported request"); return; }
        string driveId = SafeName(seg[2]);
        string rest = path[$"/{seg[0]}/drives/{seg[2]}/root".Length..];
        string op = "";
        foreach (string suffix in new[] { ":/content", ":/children" })
            if (rest.EndsWith(suffix)) { op = suffix[2..]; rest = rest[..^suffix.Length]; }
        if (rest == "/children") (op, rest) = ("children", "");
        string rel = rest.TrimStart(':').Trim('/').TrimEnd(':').Trim('/');
        string driveRoot = Path.Combine(state, "drive", driveId);
        string full = Path.GetFullPath(Path.Combine(driveRoot, rel));
        if (full != driveRoot && !full.StartsWith(driveRoot + Path.DirectorySeparatorChar))
        { await GraphError(c, 400, "invalidRequest", "Invalid path"); return; }

        if (method == "GET")
        {
            if (op == "content")
            {
                if (!File.Exists(full)) { await GraphError(c, 404, itemNotFound, "The resource could not be found."); return; }
                c.Response.ContentType = "application/octet-stream";
                // The bytes are sent straight back with 200, whereas Graph answers a GET of
                // .../content with a 302 redirect to a pre-authenticated download URL.
                await c.Response.SendFileAsync(full);
            }
            else if (op == "children")
            {
                if (!Directory.Exists(full)) { await GraphError(c, 404, itemNotFound, "The resource could not be found."); return; }
                // All children come back in one response with no @odata.nextLink, whereas Graph
                // pages large folders.
                var items = new DirectoryInfo(full).GetFileSystemInfos().OrderBy(i => i.Name)
                    .Select(i => DriveItem(driveId, Path.GetRelativePath(driveRoot, i.FullName))).ToList();
                await Json(c, 200, new Dictionary<string, object> { ["value"] = items });
            }
            else if (File.Exists(full) || Directory.Exists(full)) await Json(c, 200, DriveItem(driveId, rel));
            else await GraphError(c, 404, itemNotFound, "The resource could not be found.");
            return;
        }
        if (method == "PUT" && rel != "" && op == "content")
        {
            byte[] body;
            using (var ms = new MemoryStream()) { await c.Request.Body.CopyToAsync(ms); body = ms.ToArray(); }
            int status;
            lock (gate)
            {
                if (Directory.Exists(full)) status = 409;
                else
                {
                    status = File.Exists(full) ? 200 : 201;
                    Directory.CreateDirectory(Path.GetDirectoryName(full)!);
                    File.WriteAllBytes(full, body);
                }
            }
            if (status == 409) await GraphError(c, 409, "nameAlreadyExists", "A folder already exists at this path.");
            else await Json(c, status, DriveItem(driveId, rel));
            return;
        }
        // POST .../children with {"name": ..., "folder": {}} makes one folder in an existing parent.
        if (method == "POST" && op == "children")
        {
            var item = await JsonNode.ParseAsync(c.Request.Body) as JsonObject;
            string name = (string?)item?["name"] ?? "";
            // The @microsoft.graph.conflictBehavior property that Graph honours is ignored here,
            // so an existing name always gives 409.
            if (item?["folder"] == null || name is "" or "." or ".." || name.IndexOfAny(['/', '\\']) >= 0)
            { await GraphError(c, 400, "invalidRequest", "A folder name and facet are required."); return; }
            if (!Directory.Exists(full)) { await GraphError(c, 404, itemNotFound, "The resource could not be found."); return; }
            bool taken;
            lock (gate)
            {
                string child = Path.Combine(full, name);
                taken = File.Exists(child) || Directory.Exists(child);
                if (!taken) Directory.CreateDirectory(child);
            }
            if (taken) await GraphError(c, 409, "nameAlreadyExists", "An item with this name already exists.");
            else await Json(c, 201, DriveItem(driveId, rel == "" ? name : rel + "/" + name));
            return;
        }
        await GraphError(c, 405, "invalidRequest", "Method not allowed");
    }

    private Dictionary<string, object> DriveItem(string driveId, string rel)
    {
        rel = rel == "." ? "" : rel.Replace('\\', '/');
        string full = Path.Combine(state, "drive", driveId, rel);
        FileSystemInfo info = File.Exists(full) ? new FileInfo(full) : new DirectoryInfo(full);
        string escaped = string.Join('/', rel.Split('/').Select(Uri.EscapeDataString));
        var item = new Dictionary<string, object>
        {
            ["id"] = Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(driveId + "/" + rel)))[..16],
            ["name"] = rel == "" ? "root" : info.Name,
            ["webUrl"] = $"https://files-tenant.example/sites/DocumentCabinet/{Uri.EscapeDataString(driveId)}/{escaped}",
            ["createdDateTime"] = info.CreationTimeUtc.ToString("o"),
            ["lastModifiedDateTime"] = info.LastWriteTimeUtc.ToString("o"),
        };
        if (info is FileInfo f)
        {
            item["size"] = f.Length;
            item["file"] = new { mimeType = ContentType(f.Name) };
            // The download URL points back at this stub's token-free content route rather than at
            // a short-lived pre-authenticated link as Graph issues.
            item["@microsoft.graph.downloadUrl"] = $"https://graph.microsoft.com/v1.0/drives/{Uri.EscapeDataString(driveId)}/root:/{escaped}:/content";
        }
        else item["folder"] = new { childCount = ((DirectoryInfo)info).GetFileSystemInfos().Length };
        return item;
    }

    private static Task GraphError(HttpContext c, int status, string code, string message) =>
        Json(c, status, new { error = new { code, message } });

    // ---------- Azure AD sign-in as MSAL 4.92 asks it: instance discovery, then the token ----------
    private async Task Login(HttpContext c)
    {
        string path = c.Request.Path.Value ?? "";
        string[] seg = path.Split('/', StringSplitOptions.RemoveEmptyEntries);
        const string host = "https://login.microsoftonline.com";
        if (c.Request.Method == "GET" && path.EndsWith("/discovery/instance"))
        {
            string tenant = "common";
            if (Uri.TryCreate(c.Request.Query["authorization_endpoint"], UriKind.Absolute, out var auth) && auth.Segments.Length > 1)
                tenant = auth.Segments[1].Trim('/');
            await Json(c, 200, new Dictionary<string, object>
            {
                ["tenant_discovery_endpoint"] = $"{host}/{tenant}/v2.0/.well-known/openid-configuration",
                ["api-version"] = "1.1",
                ["metadata"] = new[] { new { preferred_network = "login.microsoftonline.com", preferred_cache = "login.windows.net",
                    aliases = new[] { "login.microsoftonline.com", "login.windows.net", "login.microsoft.com", "sts.windows.net" } } }
            });
        }
        else if (c.Request.Method == "POST" && seg.Length == 4 && path.EndsWith("/oauth2/v2.0/token"))
            await Json(c, 200, new { token_type = "Bearer", expires_in = 3599, ext_expires_in = 3599, access_token = NewToken() });
        else await Json(c, 404, new { error = "not_found" });
    }

    // ---------- SignNow: token refresh, documents, fields, embedded invites and links ----------
    private async Task SignNow(HttpContext c)
    {
        string path = c.Request.Path.Value ?? "", method = c.Request.Method;
        string[] seg = path.Split('/', StringSplitOptions.RemoveEmptyEntries);
        string docs = Path.Combine(state, "signnow", "documents");
        if (method == "POST" && path == "/oauth2/token")
        {
            var form = await Form(c);
            if (!c.Request.Headers.Authorization.ToString().StartsWith("Basic ")) { await SignNowError(c, 401, "Missing Basic authorization"); return; }
            // Any Basic credentials and any non-empty refresh token are accepted, and the new
            // tokens are only logged, never checked later; SignNow validates both.
            if (form["grant_type"] != "refresh_token" || string.IsNullOrEmpty(form["refresh_token"])) { await SignNowError(c, 400, "invalid_grant"); return; }
            string access = NewToken(), refresh = NewToken();
            lock (gate)
            {
                Directory.CreateDirectory(Path.Combine(state, "signnow"));
                File.AppendAllText(Path.Combine(state, "signnow", "tokens.log"), $"{access} {refresh}\n");
            }
            await Json(c, 200, new { access_token = access, refresh_token = refresh, token_type = "bearer", scope = "*" });
            return;
        }
        if (!HasBearer(c)) { await SignNowError(c, 401, "invalid_token"); return; }

        if (method == "POST" && path == "/document")
        {
            var form = await Form(c);
            var file = form.Files.GetFile("file");
            if (file == null) { await SignNowError(c, 400, "file is required"); return; }
            string id = Convert.ToHexString(RandomNumberGenerator.GetBytes(20)).ToLowerInvariant();
            Directory.CreateDirectory(docs);
            await using (var output = File.Create(Path.Combine(docs, id + ".pdf"))) await file.CopyToAsync(output);
            var doc = new JsonObject
            {
                ["id"] = id, ["document_name"] = Path.GetFileNameWithoutExtension(file.FileName),
                ["created"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds(), ["fields"] = new JsonArray(), ["invites"] = new JsonArray()
            };
            lock (gate) WriteJson(Path.Combine(docs, id + ".json"), doc);
            await Json(c, 200, new { id });
            return;
        }
        // PUT /document/{id}  {fields:[...]}
        if (method == "PUT" && seg.Length == 2 && seg[0] == "document")
        {
            var body = await Body(c);
            if (body?["fields"] is not JsonArray fields) throw new BadRequest("fields is required");
            if (!UpdateDoc(docs, seg[1], d => { d["fields"] = fields.DeepClone(); return true; })) { await SignNowError(c, 404, "Document not found"); return; }
            await Json(c, 200, new { id = seg[1] });
            return;
        }
        // POST /v2/documents/{id}/embedded-invites  {to:[{email, role, order, role_id}]}
        if (method == "POST" && seg.Length == 4 && seg[0] == "v2" && seg[1] == "documents" && seg[3] == "embedded-invites")
        {
            var body = await Body(c);
            if (body?["to"] is not JsonArray to || to.Count == 0) throw new BadRequest("to is required");
            var created = new JsonArray();
            string problem = null;
            bool found = UpdateDoc(docs, seg[2], d =>
            {
                var roles = d["fields"]!.AsArray().Select(f => f?["role"]?.ToString()).ToHashSet();
                foreach (var r in to)
                {
                    string role = r?["role"]?.ToString();
                    if (!roles.Contains(role)) { problem = $"Document has no fields for role {role}"; return false; }
                    var invite = new JsonObject
                    {
                        ["id"] = Convert.ToHexString(RandomNumberGenerator.GetBytes(20)).ToLowerInvariant(),
                        ["email"] = r["email"]?.ToString(), ["role"] = role, ["role_id"] = r["role_id"]?.ToString(),
                        ["order"] = r["order"]?.GetValue<int>() ?? 1, ["status"] = "pending"
                    };
                    d["invites"]!.AsArray().Add(invite);
                    created.Add(invite.DeepClone());
                }
                return true;
            });
            if (!found) await SignNowError(c, 404, "Document not found");
            else if (problem != null) await SignNowError(c, 400, problem);
            else await Json(c, 201, new { data = created });
            return;
        }
        // POST /v2/documents/{id}/embedded-invites/{inviteId}/link  {auth_method, link_expiration}
        if (method == "POST" && seg.Length == 6 && seg[0] == "v2" && seg[1] == "documents" && seg[3] == "embedded-invites" && seg[5] == "link")
        {
            string link = null;
            UpdateDoc(docs, seg[2], d =>
            {
                var invite = d["invites"]!.AsArray().FirstOrDefault(i => i?["id"]?.ToString() == seg[4]);
                if (invite == null) return false;
                link = $"https://app.signnow.com/webapp/document/{seg[2]}/invite?invite_id={seg[4]}&link_id={NewToken()[..16]}";
                invite["link"] = link;
                return true;
            });
            if (link == null) await SignNowError(c, 404, "Document or invite not found");
            else await Json(c, 201, new { data = new { link } });
            return;
        }
        await SignNowError(c, 404, "Not found");
    }

    // Loads a SignNow document record, lets change() edit it, saves it if change() returns true.
    private bool UpdateDoc(string docs, string id, Func<JsonObject, bool> change)
    {
        string file = Path.Combine(docs, SafeName(id) + ".json");
        lock (gate)
        {
            if (!File.Exists(file)) return false;
            var doc = JsonNode.Parse(File.ReadAllText(file))!.AsObject();
            if (change(doc)) WriteJson(file, doc);
            return true;
        }
    }

    private static Task SignNowError(HttpContext c, int status, string message) =>
        Json(c, status, new { errors = new[] { new { code = status, message } } });

    // ---------- PayPal: OAuth token and orders that stay CREATED ----------
    private async Task PayPal(HttpContext c)
    {
        string path = c.Request.Path.Value ?? "", auth = c.Request.Headers.Authorization.ToString();
        if (c.Request.Method == "POST" && path == "/v1/oauth2/token")
        {
            var form = await Form(c);
            // Any non-empty Basic credentials get a token, whereas PayPal checks the client id and
            // secret.
            if (!auth.StartsWith("Basic ") || auth.Length <= 6) { await Json(c, 401, new { error = "invalid_client", error_description = "Client Authentication failed" }); return; }
            if (form["grant_type"] != "client_credentials") { await Json(c, 400, new { error = "unsupported_grant_type", error_description = "Grant Type is NULL" }); return; }
            await Json(c, 200, new
            {
                scope = "https://uri.paypal.com/services/payments/payment", access_token = NewToken(), token_type = "Bearer",
                app_id = "APP-STANDIN", expires_in = 32400, nonce = DateTime.UtcNow.ToString("o") + NewToken()[..8]
            });
            return;
        }
        if (c.Request.Method == "POST" && path == "/v2/checkout/orders")
        {
            if (!HasBearer(c)) { await Json(c, 401, new { error = "invalid_token", error_description = "No token passed" }); return; }
            var body = await Body(c);
            string intent = body?["intent"]?.ToString();
            var units = body?["purchase_units"] as JsonArray;
            bool amountsOk = units != null && units.Count > 0 && units.All(u =>
                !string.IsNullOrEmpty(u?["amount"]?["currency_code"]?.ToString()) && decimal.TryParse(u?["amount"]?["value"]?.ToString(), out _));
            if ((intent != "CAPTURE" && intent != "AUTHORIZE") || !amountsOk)
            {
                await Json(c, 400, new { name = "INVALID_REQUEST", message = "Request is not well-formed, syntactically incorrect, or violates schema.",
                    details = new[] { new { issue = intent == null ? "MISSING_REQUIRED_PARAMETER" : "INVALID_PARAMETER_VALUE", field = amountsOk ? "/intent" : "/purchase_units" } } });
                return;
            }
            string id = Convert.ToHexString(RandomNumberGenerator.GetBytes(9))[..17];
            string self = $"https://{c.Request.Host}/v2/checkout/orders/{id}";
            var links = new[]
            {
                new { href = self, rel = "self", method = "GET" },
                new { href = $"https://www.sandbox.paypal.com/checkoutnow?token={id}", rel = "approve", method = "GET" },
                new { href = self, rel = "update", method = "PATCH" },
                new { href = self + "/capture", rel = "capture", method = "POST" }
            };
            var order = new { id, intent, status = "CREATED", create_time = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ"),
                application_context = body["application_context"], purchase_units = units, links };
            lock (gate) WriteJson(Path.Combine(state, "paypal", "orders", id + ".json"), order);
            // Orders never leave CREATED, unlike PayPal. No GET or capture route exists here and
            // the approve link's host is not served, so following any returned link gives 404.
            await Json(c, 201, new { id, status = "CREATED", links });
            return;
        }
        await Json(c, 404, new { name = "RESOURCE_NOT_FOUND", message = "The specified resource does not exist." });
    }

    // ---------- SendGrid mail API: POST /v3/mail/send stores the message ----------
    private async Task SendGrid(HttpContext c)
    {
        if (c.Request.Method != "POST" || c.Request.Path != "/v3/mail/send") { await SendGridError(c, 404, "Not found", null); return; }
        if (!HasBearer(c)) { await SendGridError(c, 401, "The provided authorization grant is invalid, expired, or revoked", null); return; }
        var body = await Body(c);
        var personalizations = body?["personalizations"] as JsonArray;
        string problem =
            personalizations == null || personalizations.Count == 0 ? "personalizations" :
            personalizations.Any(p => p?["to"] is not JsonArray to || to.Count == 0 || to.Any(t => string.IsNullOrEmpty(t?["email"]?.ToString()))) ? "personalizations.to" :
            string.IsNullOrEmpty(body["from"]?["email"]?.ToString()) ? "from.email" :
            body["subject"] == null && personalizations.Any(p => p?["subject"] == null) && body["template_id"] == null ? "subject" :
            (body["content"] is not JsonArray content || content.Count == 0) && body["template_id"] == null ? "content" : null;
        if (problem != null) { await SendGridError(c, 400, "The " + problem + " parameter is required.", problem); return; }
        string id = Guid.NewGuid().ToString("N")[..22];
        lock (gate)
        {
            Directory.CreateDirectory(Path.Combine(state, "mail"));
            // The message is only written to the mail folder and nothing is delivered, whereas
            // SendGrid would send it to the recipients.
            File.WriteAllText(Path.Combine(state, "mail", $"{DateTime.UtcNow:yyyyMMddHHmmssfff}-{id}.json"), body.ToJsonString(Plain));
        }
        c.Response.StatusCode = 202;
        c.Response.Headers["X-Message-Id"] = id;
    }

    private static Task SendGridError(HttpContext c, int status, string message, string field) =>
        Json(c, status, new { errors = new[] { new { message, field, help = (string)null } } });

    // ---------- SignalZen chat: messages posted to a user, read back by limit and offset ----------
    private async Task Chat(HttpContext c)
    {
        string[] seg = (c.Request.Path.Value ?? "").Split('/', StringSplitOptions.RemoveEmptyEntries);
        if (seg.Length != 4 || seg[0] != "external" || seg[1] != "users" || seg[3] != "messages") { await Json(c, 404, new { error = "Not found" }); return; }
        if (!HasBearer(c)) { await Json(c, 401, new { error = "Unauthorized" }); return; }
        string file = Path.Combine(state, "chat", SafeName(seg[2]) + ".json");
        if (c.Request.Method == "POST")
        {
            var message = (await Body(c)) as JsonObject;
            if (message == null || (message["body"] == null && message["file_url"] == null)) throw new BadRequest("body or file_url is required");
            lock (gate)
            {
                var all = File.Exists(file) ? JsonNode.Parse(File.ReadAllText(file))!.AsArray() : new JsonArray();
                message["id"] = all.Count == 0 ? 1 : all.Max(m => m!["id"]!.GetValue<int>()) + 1;
                message["created_at"] ??= DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffZ");
                message["sender_type"] ??= "user";
                foreach (string flag in new[] { "read_by_user", "read_by_operator", "auto_invitation" }) message[flag] ??= false;
                message["sender"] ??= new JsonObject();
                all.Add(message.DeepClone());
                WriteJson(file, all);
            }
            await Json(c, 201, message);
            return;
        }
        if (c.Request.Method != "GET") { await Json(c, 405, new { error = "Method not allowed" }); return; }
        if (!int.TryParse(c.Request.Query["limit"].FirstOrDefault() ?? "25", out int limit) || limit < 0 ||
            !int.TryParse(c.Request.Query["offset"].FirstOrDefault() ?? "0", out int offset) || offset < 0)
            throw new BadRequest("limit and offset must be non-negative integers");
        JsonArray messages;
        lock (gate)
        {
            if (!File.Exists(file)) messages = null;
            else messages = JsonNode.Parse(File.ReadAllText(file))!.AsArray();
        }
        if (messages == null) { await Json(c, 404, new { error = "User not found" }); return; }
        await Json(c, 200, new { limit, offset, total = messages.Count, messages = messages.Skip(offset).Take(limit) });
    }

    // ---------- documents.example: files under <state>/documents ----------
    private async Task Documents(HttpContext c)
    {
        string root = Path.GetFullPath(Path.Combine(state, "documents"));
        string full = Path.GetFullPath(Path.Combine(root, (c.Request.Path.Value ?? "").TrimStart('/')));
        if (c.Request.Method != "GET" || !full.StartsWith(root + Path.DirectorySeparatorChar) || !File.Exists(full))
        { c.Response.StatusCode = 404; return; }
        c.Response.ContentType = ContentType(full);
        await c.Response.SendFileAsync(full);
    }

    // ---------- helpers ----------
    private sealed class BadRequest(string message) : Exception(message);

    private static readonly JsonSerializerOptions Plain = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
    private static readonly JsonSerializerOptions Indented = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping, WriteIndented = true };

    private static Task Json(HttpContext c, int status, object value)
    {
        c.Response.StatusCode = status;
        c.Response.ContentType = "application/json";
        return c.Response.WriteAsync(JsonSerializer.Serialize(value, Plain));
    }

    private static void WriteJson(string file, object value)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(file)!);
        File.WriteAllText(file, JsonSerializer.Serialize(value, Indented));
    }

    private static async Task<JsonNode> Body(HttpContext c)
    {
        using var reader = new StreamReader(c.Request.Body);
        try { return JsonNode.Parse(await reader.ReadToEndAsync()); }
        catch (JsonException e) { throw new BadRequest("Body is not JSON: " + e.Message); }
    }

    private static async Task<IFormCollection> Form(HttpContext c)
    {
        if (!c.Request.HasFormContentType) throw new BadRequest("Form body expected");
        return await c.Request.ReadFormAsync();
    }

    /// <summary>
    /// Only checks that a non-empty bearer value is present, so any string passes wherever this
    /// guards a route. No token is looked up, whereas the real services reject unknown or expired
    /// tokens.
    /// </summary>
    private static bool HasBearer(HttpContext c)
    {
        string auth = c.Request.Headers.Authorization.ToString();
        return auth.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) && auth[7..].Trim().Length > 0;
    }

    private static string NewToken() => Convert.ToBase64String(RandomNumberGenerator.GetBytes(32)).TrimEnd('=').Replace('+', '-').Replace('/', '_');

    private static string SafeName(string name)
    {
        if (string.IsNullOrWhiteSpace(name) || name == "." || name == ".." || name.IndexOfAny(new[] { '/', '\\' }) >= 0) throw new BadRequest("Invalid id");
        return name;
    }

    private static string ContentType(string file) =>
        new FileExtensionContentTypeProvider().TryGetContentType(file, out var type) ? type : "application/octet-stream";
}
