/*
 * Serves HTTP on a free loopback port: the constructor starts an HttpListener and a background
 * loop, and Dispose stops the listener, which ends that loop. For each request the loop stores a
 * ReceivedRequest in Requests, asks the test's delegate for an Answer and writes that back,
 * gzipping it when the Answer asks for it.
 */
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Bestmix.Tests.ApiClient;

/// <summary>
/// A small HTTP server on 127.0.0.1 for the API client tests: it records each request and answers
/// with what the test gave it.
/// </summary>
public sealed class LoopbackApiServer : IDisposable
{
    public record ReceivedRequest(string Method, string Path, string Query, Dictionary<string, string> Headers, byte[] Body)
    {
        /// <summary>The body as text, unzipped first when the client marked it as gzip.</summary>
        public string BodyText => Headers.GetValueOrDefault("Content-Encoding") == "bestmixzip"
            ? new StreamReader(new GZipStream(new MemoryStream(Body), CompressionMode.Decompress)).ReadToEnd()
            : Encoding.UTF8.GetString(Body);
    }

    public record Answer(int Status, string Body, bool Gzip = false, Dictionary<string, string>? Headers = null);

    readonly HttpListener _listener = new();
    readonly Func<ReceivedRequest, Answer> _respond;
    readonly Task _loop;

    public List<ReceivedRequest> Requests { get; } = new();
    public string Url { get; }

    public LoopbackApiServer(Func<ReceivedRequest, Answer> respond)
    {
        _respond = respond;
        // Port 0 lets the OS pick a free port; the probe is stopped at once so the HttpListener
        // can bind that port.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        Url = $"http://127.0.0.1:{port}";
        _listener.Prefixes.Add(Url + "/");
        _listener.Start();
        _loop = Task.Run(Serve);
    }

    async Task Serve()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext ctx;
            // GetContextAsync throws once Dispose has stopped the listener, and returning here
            // ends the loop.
            try { ctx = await _listener.GetContextAsync(); }
            catch { return; }

            using var body = new MemoryStream();
            await ctx.Request.InputStream.CopyToAsync(body);
            var headers = ctx.Request.Headers.AllKeys.Where(k => k != null).ToDictionary(k => k!, k => ctx.Request.Headers[k]!);
            var request = new ReceivedRequest(ctx.Request.HttpMethod, ctx.Request.Url!.AbsolutePath, ctx.Request.Url.Query, headers, body.ToArray());
            // The loop runs on a pool thread while the test reads Requests, so adding is done
            // under a lock on the list.
            lock (Requests) Requests.Add(request);

            var answer = _respond(request);
            var bytes = Encoding.UTF8.GetBytes(answer.Body);
            if (answer.Gzip)
            {
                var zipped = new MemoryStream();
                // The GZipStream is disposed before ToArray so that its final block is written
                // into the buffer.
                using (var gz = new GZipStream(zipped, CompressionMode.Compress)) gz.Write(bytes);
                bytes = zipped.ToArray();
                ctx.Response.AddHeader("Content-Encoding", "gzip");
            }
            foreach (var h in answer.Headers ?? new()) ctx.Response.AddHeader(h.Key, h.Value);
            ctx.Response.StatusCode = answer.Status;
            ctx.Response.ContentType = "application/json; charset=utf-8";
            // The length is set after the optional gzip, so it matches the bytes actually written.
            ctx.Response.ContentLength64 = bytes.Length;
            await ctx.Response.OutputStream.WriteAsync(bytes);
            ctx.Response.Close();
        }
    }

    public void Dispose()
    {
        _listener.Stop();
        _listener.Close();
    }
}
