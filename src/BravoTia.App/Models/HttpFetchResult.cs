/*
 * Describes one HTTP fetch: the requested and final URI, the status, the body text and its size,
 * selected response headers, and each redirect hop in order.
 */
using System.Net;

namespace BravoTia.App.Models;

public sealed record RedirectHop(Uri From, Uri To, HttpStatusCode StatusCode, bool IsPermanent);

public sealed record HttpFetchResult
{
    public required Uri InitialUri { get; init; }
    public required Uri FinalUri { get; init; }
    public required HttpStatusCode StatusCode { get; init; }
    public required string Html { get; init; }
    public required long ByteCount { get; init; }
    public string? ContentType { get; init; }
    public string? Charset { get; init; }
    public bool IsCompressed { get; init; }
    public bool HasCacheControl { get; init; }
    public bool HasStrictTransportSecurity { get; init; }
    public string? XRobotsTag { get; init; }
    public string? LinkCanonicalHeader { get; init; }
    public required IReadOnlyList<RedirectHop> Redirects { get; init; }

    /// <summary>
    /// Compares the whole ContentType with the two HTML media types, ignoring case. A value that
    /// still carries parameters such as '; charset=...' does not match, and null gives false.
    /// </summary>
    public bool IsHtmlResponse =>
        ContentType is not null
        && (ContentType.Equals("text/html", StringComparison.OrdinalIgnoreCase)
            || ContentType.Equals("application/xhtml+xml", StringComparison.OrdinalIgnoreCase));
}
