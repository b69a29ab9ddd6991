/*
 * Serves raw HTTP/1.1 over TCP, optionally over TLS, so tests see exact headers and byte bodies,
 * multipart included. The constructor can build a one-off self-signed certificate, then starts
 * listening on a port the operating system picks and runs an accept loop. Each connection is
 * handled on its own task: optional handshake, then request line and headers, then an optional 100
 * Continue. The body is read by Content-Length or by chunks. The request is then recorded and
 * passed to the answer function, and a single response with Connection: close is written.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace Bestmix.Tests.CustomerService;

/// <summary>A request as it reached the server: the body is kept as bytes (multipart carries a file).</summary>
public sealed record ReceivedRequest(string Method, string PathAndQuery, Dictionary<string, string> Headers, byte[] Body)
{
    /// <summary>
    /// Decodes the stored bytes as UTF-8 on each access.
    /// </summary>
    public string Text => Encoding.UTF8.GetString(Body);
}

/// <summary>
/// Any headers given are written after the fixed Content-Type, Content-Length and Connection lines.
/// </summary>
public sealed record Answer(int Status, string Body, Dictionary<string, string>? Headers = null);

/// <summary>
/// An HTTP/1.1 server on 127.0.0.1, plain or over TLS with a self-signed certificate made here,
/// that records each request and answers as told, one request per connection.
/// </summary>
public sealed class LoopbackServer : IDisposable
{
    readonly TcpListener _listener = new(IPAddress.Loopback, 0);
    readonly Func<ReceivedRequest, Answer> _answer;
    readonly X509Certificate2? _certificate;
    public ConcurrentQueue<ReceivedRequest> Requests { get; } = new();
    public int Port { get; }
    public string BaseUrl => $"{(_certificate == null ? "http" : "https")}://127.0.0.1:{Port}/";

    public LoopbackServer(Func<ReceivedRequest, Answer> answer, bool tls = false)
    {
        _answer = answer;
        if (tls)
        {
            using var key = RSA.Create(2048);
            var request = new CertificateRequest("CN=127.0.0.1", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            var names = new SubjectAlternativeNameBuilder();
            names.AddIpAddress(IPAddress.Loopback);
            request.CertificateExtensions.Add(names.Build());
            using var made = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(1));
            // Round-trips through PFX so the kept certificate has its private key attached for the
            // server handshake.
            _certificate = X509CertificateLoader.LoadPkcs12(made.Export(X509ContentType.Pfx), null);
        }
        _listener.Start();
        // The listener was created on port 0, so the real port is only known after Start.
        Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
        _ = Task.Run(Serve);
    }

    async Task Serve()
    {
        while (true)
        {
            TcpClient connection;
            try { connection = await _listener.AcceptTcpClientAsync(); }
            catch (Exception) { return; }
            _ = Task.Run(() => Handle(connection));
        }
    }

    async Task Handle(TcpClient connection)
    {
        using (connection)
        {
            Stream stream = connection.GetStream();
            if (_certificate != null)
            {
                var tls = new SslStream(stream);
                await tls.AuthenticateAsServerAsync(_certificate);
                stream = tls;
            }
            var head = await ReadLine(stream);
            var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            // Headers are read up to the blank line. The name is everything before the first colon
            // and the value is trimmed. Lookups ignore case, and a repeated header keeps its last
            // value.
            for (var line = await ReadLine(stream); line.Length > 0; line = await ReadLine(stream))
            {
                var colon = line.IndexOf(':');
                headers[line[..colon]] = line[(colon + 1)..].Trim();
            }
            // A client that sends Expect: 100-continue waits for this interim reply before it
            // sends the body.
            if (headers.TryGetValue("Expect", out var expect) && expect.Equals("100-continue", StringComparison.OrdinalIgnoreCase))
            {
                await stream.WriteAsync(Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n"));
            }
            var body = new MemoryStream();
            if (headers.TryGetValue("Content-Length", out var length))
            {
                // Content-Length is checked first; a request with neither length nor chunked
                // encoding is recorded with an empty body.
                await CopyBytes(stream, body, int.Parse(length));
            }
            else if (headers.TryGetValue("Transfer-Encoding", out var encoding) && encoding.Contains("chunked"))
            {
                // Each chunk size line is hexadecimal, with any extension after a semicolon
                // dropped. For example, 1a;x gives 26 bytes, and the CRLF after the chunk is
                // skipped. A size of 0 ends the loop, and the line after it is consumed.
                for (var size = Convert.ToInt32((await ReadLine(stream)).Split(';')[0], 16); size > 0; size = Convert.ToInt32((await ReadLine(stream)).Split(';')[0], 16))
                {
                    await CopyBytes(stream, body, size);
                    await ReadLine(stream);
                }
                await ReadLine(stream);
            }
            // The request line splits on spaces into method, then path with query.
            var parts = head.Split(' ');
            var received = new ReceivedRequest(parts[0], parts[1], headers, body.ToArray());
            Requests.Enqueue(received);
            var answer = _answer(received);
            var content = Encoding.UTF8.GetBytes(answer.Body);
            // The reason phrase is the status enum's name, so 201 gives Created. Content-Length
            // and Connection: close tell the client where the response ends.
            var response = new StringBuilder($"HTTP/1.1 {answer.Status} {(HttpStatusCode)answer.Status}\r\nContent-Type: application/json\r\nContent-Length: {content.Length}\r\nConnection: close\r\n");
            foreach (var header in answer.Headers ?? [])
            {
                response.Append($"{header.Key}: {header.Value}\r\n");
            }
            await stream.WriteAsync(Encoding.ASCII.GetBytes(response.Append("\r\n").ToString()));
            await stream.WriteAsync(content);
            await stream.FlushAsync();
        }
    }

    static async Task CopyBytes(Stream from, Stream to, int count)
    {
        var buffer = new byte[count];
        await from.ReadExactlyAsync(buffer);
        await to.WriteAsync(buffer);
    }

    static async Task<string> ReadLine(Stream stream)
    {
        var line = new List<byte>();
        var one = new byte[1];
        // Reads a byte at a time so nothing past the line end is taken from the stream. CR bytes
        // are dropped, and end of stream also ends the line.
        while (await stream.ReadAsync(one) == 1 && one[0] != '\n')
        {
            if (one[0] != '\r') line.Add(one[0]);
        }
        return Encoding.ASCII.GetString(line.ToArray());
    }

    public void Dispose() => _listener.Stop();
}
