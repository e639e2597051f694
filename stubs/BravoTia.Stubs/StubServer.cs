// Stand-in for two outside services that cannot be had here, on 127.0.0.1 only:
// - the IndexNow endpoint (GET /indexnow?url=&key=&keyLocation=), which does the endpoint's real checks:
//   400 when a parameter is missing, 422 when the URL is not on keyLocation's host or the key is malformed,
//   then it fetches keyLocation: 200 when the file holds exactly the key, 403 when it holds another, 202 when it can't be fetched;
// - the vendor's licence server (POST /api/license/validate), which always refuses.
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace BravoTia.Stubs;

public sealed class StubServer : IDisposable
{
    private static readonly Regex KeyFormat = new("^[a-zA-Z0-9-]{8,128}$");
    private readonly HttpListener _listener = new();
    private readonly HttpClient _httpClient = new() { Timeout = TimeSpan.FromSeconds(10) };

    public StubServer(int port)
    {
        BaseUrl = $"http://127.0.0.1:{port}/";
        _listener.Prefixes.Add(BaseUrl);
        _listener.Start();
        _ = Task.Run(ServeAsync);
    }

    public string BaseUrl { get; }

    public void Dispose() => _listener.Close();

    private async Task ServeAsync()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = await _listener.GetContextAsync();
            }
            catch (Exception ex) when (ex is HttpListenerException or ObjectDisposedException)
            {
                return;
            }

            _ = Task.Run(() => AnswerAsync(context));
        }
    }

    private async Task AnswerAsync(HttpListenerContext context)
    {
        var (status, body) = context.Request.Url!.AbsolutePath switch
        {
            "/indexnow" => (await IndexNowAsync(context.Request), string.Empty),
            "/api/license/validate" => (403, JsonSerializer.Serialize(new
            {
                valid = false,
                message = "Der Lizenzserver hat den Serial Key abgelehnt."
            })),
            _ => (404, string.Empty)
        };

        var bytes = Encoding.UTF8.GetBytes(body);
        context.Response.StatusCode = status;
        context.Response.ContentType = "application/json; charset=utf-8";
        await context.Response.OutputStream.WriteAsync(bytes);
        context.Response.Close();
    }

    /// <summary>
    /// Only the query string is read, so a POST with a JSON URL list gets 400 here, though the real
    /// IndexNow endpoint accepts one. This stub also never answers 429.
    /// </summary>
    private async Task<int> IndexNowAsync(HttpListenerRequest request)
    {
        var url = request.QueryString["url"];
        var key = request.QueryString["key"];
        var keyLocation = request.QueryString["keyLocation"];
        if (string.IsNullOrEmpty(url) || string.IsNullOrEmpty(key) || string.IsNullOrEmpty(keyLocation))
        {
            return 400;
        }

        if (!Uri.TryCreate(url, UriKind.Absolute, out var pageUri)
            || !Uri.TryCreate(keyLocation, UriKind.Absolute, out var keyUri)
            || !string.Equals(pageUri.Host, keyUri.Host, StringComparison.OrdinalIgnoreCase)
            || !KeyFormat.IsMatch(key))
        {
            return 422;
        }

        try
        {
            var fileContent = await _httpClient.GetStringAsync(keyUri);
            return fileContent.Trim() == key ? 200 : 403;
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException)
        {
            return 202;
        }
    }
}
