// Stand-in for the SMTP server the mail code (MailKit, STARTTLS) sends through, used because no
// mail server can be reached here; not a real mail server. It speaks EHLO, STARTTLS (the
// stand-ins' certificate), AUTH PLAIN/LOGIN (any credentials), MAIL, RCPT, DATA, QUIT,
// and stores each message received as <state>/smtp/<time>-<id>.eml.
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace Briletro.StandIns;

internal sealed class SmtpStandIn
{
    private readonly string dir;
    private readonly X509Certificate2 cert;
    private TcpListener listener;

    public SmtpStandIn(string dir, X509Certificate2 cert)
    {
        this.dir = dir;
        this.cert = cert;
    }

    public int Start(int port, CancellationToken stop)
    {
        Directory.CreateDirectory(dir);
        listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        _ = Task.Run(async () =>
        {
            while (!stop.IsCancellationRequested)
            {
                TcpClient client;
                try { client = await listener.AcceptTcpClientAsync(stop); }
                catch { return; }
                _ = SessionAsync(client, stop);
            }
        });
        return ((IPEndPoint)listener.LocalEndpoint).Port;
    }

    public void Stop() => listener?.Stop();

    private async Task SessionAsync(TcpClient client, CancellationToken stop)
    {
        using (client)
        {
            try
            {
                Stream stream = client.GetStream();
                var reader = new StreamReader(stream, Encoding.Latin1);
                var writer = new StreamWriter(stream, Encoding.Latin1) { NewLine = "\r\n", AutoFlush = true };
                bool tls = false, authed = false;
                string from = null;
                var to = new List<string>();
                await writer.WriteLineAsync("220 127.0.0.1 ESMTP Briletro stand-in");
                string line;
                while ((line = await reader.ReadLineAsync(stop)) != null)
                {
                    string verb = line.Split(' ')[0].ToUpperInvariant();
                    string[] args = line.Split(' ', StringSplitOptions.RemoveEmptyEntries).Skip(1).ToArray();
                    switch (verb)
                    {
                        case "EHLO":
                            await writer.WriteLineAsync("250-127.0.0.1 greets " + string.Join(' ', args));
                            await writer.WriteLineAsync(tls ? "250 AUTH PLAIN LOGIN" : "250 STARTTLS");
                            break;
                        case "STARTTLS":
                            if (tls) { await writer.WriteLineAsync("503 5.5.1 TLS already active"); break; }
                            await writer.WriteLineAsync("220 2.0.0 Ready to start TLS");
                            var ssl = new SslStream(stream);
                            await ssl.AuthenticateAsServerAsync(cert);
                            stream = ssl;
                            reader = new StreamReader(stream, Encoding.Latin1);
                            writer = new StreamWriter(stream, Encoding.Latin1) { NewLine = "\r\n", AutoFlush = true };
                            tls = true; authed = false; from = null; to.Clear();
                            break;
                        case "AUTH":
                            if (!tls) { await writer.WriteLineAsync("530 5.7.0 Must issue a STARTTLS command first"); break; }
                            string mech = args.Length > 0 ? args[0].ToUpperInvariant() : "";
                            if (mech != "PLAIN" && mech != "LOGIN") { await writer.WriteLineAsync("504 5.5.4 Unrecognized authentication type"); break; }
                            var answers = new List<string>();
                            if (args.Length > 1) answers.Add(args[1]);
                            string[] prompts = mech == "PLAIN" ? new[] { "" } : new[] { "VXNlcm5hbWU6", "UGFzc3dvcmQ6" };
                            while (answers.Count < prompts.Length)
                            {
                                await writer.WriteLineAsync("334 " + prompts[answers.Count]);
                                answers.Add(await reader.ReadLineAsync(stop) ?? "*");
                            }
                            // Any answer that decodes as base64 counts as success, so a PLAIN
                            // reply need not hold the NUL-separated identity and password that RFC
                            // 4616 requires, and a LOGIN reply is never decoded.
                            authed = answers.All(IsBase64);
                            await writer.WriteLineAsync(authed ? "235 2.7.0 Authentication successful" : "501 5.5.2 Cannot decode response");
                            break;
                        case "MAIL":
                            if (!authed) { await writer.WriteLineAsync("530 5.7.0 Authentication required"); break; }
                            from = Address(line);
                            to.Clear();
                            await writer.WriteLineAsync("250 2.1.0 Ok");
                            break;
                        case "RCPT":
                            if (from == null) { await writer.WriteLineAsync("503 5.5.1 Need MAIL command"); break; }
                            to.Add(Address(line));
                            await writer.WriteLineAsync("250 2.1.5 Ok");
                            break;
                        case "DATA":
                            if (to.Count == 0) { await writer.WriteLineAsync("503 5.5.1 Need RCPT command"); break; }
                            await writer.WriteLineAsync("354 End data with <CR><LF>.<CR><LF>");
                            var message = new StringBuilder();
                            while ((line = await reader.ReadLineAsync(stop)) != null && line != ".")
                                message.Append(line.StartsWith('.') ? line[1..] : line).Append("\r\n");
                            string id = Guid.NewGuid().ToString("N")[..12];
                            // The message is written exactly as received, without the Received
                            // trace header that RFC 5321 has a receiving server add at the top.
                            await File.WriteAllTextAsync(Path.Combine(dir, $"{DateTime.UtcNow:yyyyMMddHHmmssfff}-{id}.eml"), message.ToString(), Encoding.Latin1);
                            from = null; to.Clear();
                            await writer.WriteLineAsync("250 2.0.0 Ok: queued as " + id);
                            break;
                        case "QUIT":
                            await writer.WriteLineAsync("221 2.0.0 Bye");
                            return;
                        default:
                            // HELO, RSET, NOOP and VRFY also end up here and get 502, whereas RFC
                            // 5321 has servers support them.
                            await writer.WriteLineAsync("502 5.5.2 Command not recognized");
                            break;
                    }
                }
            }
            catch (Exception) { /* client went away */ }
        }
    }

    private static string Address(string line)
    {
        int open = line.IndexOf('<'), close = line.IndexOf('>');
        return open >= 0 && close > open ? line[(open + 1)..close] : line[(line.IndexOf(':') + 1)..].Trim();
    }

    private static bool IsBase64(string s)
    {
        Span<byte> buffer = new byte[s.Length];
        return s != "*" && Convert.TryFromBase64String(s, buffer, out _);
    }
}
