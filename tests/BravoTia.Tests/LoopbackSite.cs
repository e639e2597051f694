using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace BravoTia.Tests;

/// <summary>
/// The defaults give an HTML page with no redirect and no robots header.
/// </summary>
internal sealed record SiteResponse(int Status, string Body = "", string ContentType = "text/html; charset=utf-8", string? Location = null, string? RobotsTag = null);

/// <summary>A small web site on 127.0.0.1 that answers each path from a table, gzipped when asked; unknown paths get 404.</summary>
internal sealed class LoopbackSite : IDisposable
{
    private readonly HttpListener _listener = new();
    private readonly Func<string, SiteResponse?> _route;

    public LoopbackSite(Func<string, SiteResponse?> route)
    {
        _route = route;
        // The port is picked before the prefix is registered, so Url can build full addresses.
        Port = FreePort();
        _listener.Prefixes.Add($"http://127.0.0.1:{Port}/");
        _listener.Start();
        // Requests are served on the thread pool, so the constructor returns with the site already
        // listening.
        _ = Task.Run(ServeAsync);
    }

    public int Port { get; }

    public string Url(string path) => $"http://127.0.0.1:{Port}{path}";

    public static int FreePort()
    {
        // Binding to port 0 lets the OS choose an unused port, which is read back and released for
        // the caller.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    private async Task ServeAsync()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                // Closing the listener in Dispose makes this pending wait throw, which ends the
                // loop.
                context = await _listener.GetContextAsync();
            }
            catch (Exception ex) when (ex is HttpListenerException or ObjectDisposedException)
            {
                return;
            }

            // A route may have side effects, such as cancelling a token, before its response is
            // written.
            var answer = _route(context.Request.Url!.PathAndQuery) ?? new SiteResponse(404, "not found", "text/plain");
            var bytes = Encoding.UTF8.GetBytes(answer.Body);
            context.Response.StatusCode = answer.Status;
            context.Response.ContentType = answer.ContentType;
            if (answer.Location is not null) context.Response.RedirectLocation = answer.Location;
            if (answer.RobotsTag is not null) context.Response.Headers["X-Robots-Tag"] = answer.RobotsTag;
            if (context.Request.Headers["Accept-Encoding"]?.Contains("gzip") == true)
            {
                using var packed = new MemoryStream();
                // The gzip stream is disposed in its own using block so that its final data is
                // flushed into packed before ToArray reads it.
                using (var gzip = new GZipStream(packed, CompressionLevel.Fastest)) gzip.Write(bytes);
                bytes = packed.ToArray();
                context.Response.Headers["Content-Encoding"] = "gzip";
            }
            await context.Response.OutputStream.WriteAsync(bytes);
            // Closing the response sends it and frees the connection for the next request.
            context.Response.Close();
        }
    }

    public void Dispose() => _listener.Close();
}
