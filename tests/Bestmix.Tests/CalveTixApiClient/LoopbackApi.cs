/*
 * Provides a throwaway HTTP endpoint on the loopback address for the API client tests. The
 * constructor picks a free port, registers it as the listener prefix, starts listening and leaves
 * the accept loop running in the background. Each request is read into a SeenRequest, queued, and
 * then answered with the status and body the supplied function returns for it. The request is
 * queued before its answer is written. A test that has seen its call return can therefore read the
 * request from Requests.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Bestmix.Tests.CalveTixApiClient;

/// <summary>A request as it reached the listener.</summary>
public sealed record SeenRequest(string Method, string PathAndQuery, string? Authorization, string? ContentType, string Body);

/// <summary>An HTTP listener on 127.0.0.1 that records each request and answers with the given status and body.</summary>
public sealed class LoopbackApi : IDisposable
{
    readonly HttpListener _listener = new();
    readonly Func<SeenRequest, (int Status, string Body)> _answer;
    public ConcurrentQueue<SeenRequest> Requests { get; } = new();
    public string BaseUrl { get; }

    public LoopbackApi(Func<SeenRequest, (int Status, string Body)> answer)
    {
        _answer = answer;
        BaseUrl = $"http://127.0.0.1:{FreePort()}/";
        _listener.Prefixes.Add(BaseUrl);
        _listener.Start();
        _ = Task.Run(Serve);
    }

    public LoopbackApi(int status, string body) : this(_ => (status, body)) { }

    public static int FreePort()
    {
        // Binding to port 0 lets the operating system choose an unused port; the probe is stopped
        // so the port can be bound by the caller.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    async Task Serve()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext context;
            // Once Dispose closes the listener, the pending GetContextAsync throws, and that ends
            // the loop.
            try { context = await _listener.GetContextAsync(); }
            catch (Exception) { return; }
            // Each request is handled on its own task, so concurrent client calls, as in the
            // rate-limit test, are served side by side.
            _ = Task.Run(async () =>
            {
                using var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8);
                var seen = new SeenRequest(context.Request.HttpMethod, context.Request.Url!.PathAndQuery,
                    context.Request.Headers["Authorization"], context.Request.ContentType, await reader.ReadToEndAsync());
                Requests.Enqueue(seen);
                var (status, body) = _answer(seen);
                var bytes = Encoding.UTF8.GetBytes(body);
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json";
                context.Response.ContentLength64 = bytes.Length;
                await context.Response.OutputStream.WriteAsync(bytes);
                context.Response.Close();
            });
        }
    }

    public void Dispose() => _listener.Close();
}
