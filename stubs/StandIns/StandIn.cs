// Stand-in for the outside services the Briletro code calls by their real https addresses:
// Microsoft Graph drives, Azure AD sign-in (MSAL), SignNow, PayPal sandbox, SendGrid's mail API,
// the SignalZen chat API, the documents host documents.example, and an SMTP server. They can't
// be reached here, so this program answers for them from files under a state folder. It is
// written from what the callers in src/ need; it is not the services' real code.
//
// Parts (all bound to 127.0.0.1):
//   - HTTP CONNECT proxy on port 18080: tunnels CONNECT to the hosts below into the HTTPS listener.
//   - HTTPS listener (Kestrel, a free port) answering by Host header, with standins.crt/.key.
//   - SMTP on port 2525: EHLO, STARTTLS, AUTH PLAIN/LOGIN (any credentials), MAIL, RCPT, DATA.
// Clients use HTTPS_PROXY=http://127.0.0.1:18080, NO_PROXY=localhost,127.0.0.1 and
// SSL_CERT_FILE=<path of standins.crt>.
//
// State folder layout:
//   drive/<driveId>/<path...>           Graph drive items (folders and files); drives = subfolders
//   sites/<siteGuid>.json               Graph sites looked up by hostname:/sites/<name>
//   signnow/documents/<id>.pdf|.json    uploaded document and its record (name, fields, invites)
//   signnow/tokens.log                  issued access/refresh tokens, one pair a line
//   paypal/orders/<id>.json             created orders (status CREATED)
//   mail/<time>-<id>.json               each /v3/mail/send request body
//   smtp/<time>-<id>.eml                each SMTP message, raw
//   chat/<userId>.json                  messages posted to a chat user (JSON array)
//   documents/<path...>                 files the documents host serves
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;

namespace Briletro.StandIns;

public sealed class StandIn : IAsyncDisposable
{
    public static readonly string[] Hosts =
    {
        "graph.microsoft.com", "login.microsoftonline.com", "api.signnow.com", "api-m.sandbox.paypal.com",
        "api.sendgrid.com", "api.signalzen.com", "documents.example"
    };

    public static string CertificatePath => Path.Combine(AppContext.BaseDirectory, "standins.crt");
    public static string KeyPath => Path.Combine(AppContext.BaseDirectory, "standins.key");

    public string StateDir { get; private set; }
    public int ProxyPort { get; private set; }
    public int HttpsPort { get; private set; }
    public int SmtpPort { get; private set; }

    private WebApplication app;
    private TcpListener proxy;
    private SmtpStandIn smtp;
    private readonly CancellationTokenSource stop = new();

    public static async Task Main(string[] args)
    {
        string state = args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "briletro-standins");
        await using var standIn = await StartAsync(state);
        Console.WriteLine($"Stand-ins up: proxy 127.0.0.1:{standIn.ProxyPort}, https 127.0.0.1:{standIn.HttpsPort}, " +
                          $"smtp 127.0.0.1:{standIn.SmtpPort}, state {standIn.StateDir}, certificate {CertificatePath}");
        var done = new TaskCompletionSource();
        Console.CancelKeyPress += (_, e) => { e.Cancel = true; done.TrySetResult(); };
        using var term = PosixSignalRegistration.Create(PosixSignal.SIGTERM, c => { c.Cancel = true; done.TrySetResult(); });
        await done.Task;
    }

    internal static X509Certificate2 LoadCertificate()
    {
        using var pem = X509Certificate2.CreateFromPemFile(CertificatePath, KeyPath);
        return X509CertificateLoader.LoadPkcs12(pem.Export(X509ContentType.Pkcs12), null);
    }

    /// <summary>Starts the proxy, the HTTPS listener and the SMTP server; dispose to stop all three.</summary>
    public static async Task<StandIn> StartAsync(string stateDir)
    {
        var s = new StandIn { StateDir = Path.GetFullPath(stateDir) };
        Directory.CreateDirectory(s.StateDir);
        var cert = LoadCertificate();

        var builder = WebApplication.CreateEmptyBuilder(new WebApplicationOptions { ContentRootPath = s.StateDir });
        builder.WebHost.UseKestrelCore();
        builder.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Loopback, 0, l => l.UseHttps(cert)));
        s.app = builder.Build();
        var services = new HttpStandIns(s.StateDir);
        s.app.Run(services.HandleAsync);
        await s.app.StartAsync();
        var address = s.app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();
        s.HttpsPort = new Uri(address).Port;

        s.proxy = new TcpListener(IPAddress.Loopback, 18080);
        s.proxy.Start();
        s.ProxyPort = ((IPEndPoint)s.proxy.LocalEndpoint).Port;
        _ = s.AcceptProxyAsync();

        s.smtp = new SmtpStandIn(Path.Combine(s.StateDir, "smtp"), cert);
        s.SmtpPort = s.smtp.Start(2525, s.stop.Token);
        return s;
    }

    private async Task AcceptProxyAsync()
    {
        while (!stop.IsCancellationRequested)
        {
            TcpClient client;
            try { client = await proxy.AcceptTcpClientAsync(stop.Token); }
            catch { return; }
            _ = TunnelAsync(client);
        }
    }

    // Reads "CONNECT host:443 HTTP/1.1" and its headers, then pipes bytes to the HTTPS listener.
    private async Task TunnelAsync(TcpClient client)
    {
        using (client)
        {
            try
            {
                var down = client.GetStream();
                var head = new StringBuilder();
                var one = new byte[1];
                while (!head.ToString().EndsWith("\r\n\r\n") && head.Length < 8192)
                {
                    if (await down.ReadAsync(one, stop.Token) == 0) return;
                    head.Append((char)one[0]);
                }
                string[] first = head.ToString().Split("\r\n")[0].Split(' ');
                string host = first.Length == 3 ? first[1].Split(':')[0].ToLowerInvariant() : "";
                string answer = first[0] != "CONNECT" ? "405 Method Not Allowed"
                    : Hosts.Contains(host) ? "200 Connection Established" : "502 Bad Gateway";
                await down.WriteAsync(Encoding.ASCII.GetBytes($"HTTP/1.1 {answer}\r\n\r\n"), stop.Token);
                if (!answer.StartsWith("200")) return;

                using var upstream = new TcpClient();
                await upstream.ConnectAsync(IPAddress.Loopback, HttpsPort, stop.Token);
                var up = upstream.GetStream();
                await Task.WhenAny(down.CopyToAsync(up, stop.Token), up.CopyToAsync(down, stop.Token));
            }
            catch (Exception) { /* the client or the listener went away */ }
        }
    }

    public async ValueTask DisposeAsync()
    {
        stop.Cancel();
        proxy?.Stop();
        smtp?.Stop();
        if (app != null) { await app.StopAsync(); await app.DisposeAsync(); }
    }
}
