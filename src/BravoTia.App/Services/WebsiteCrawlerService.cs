using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using BravoTia.App.Models;

namespace BravoTia.App.Services;

/// <summary>
/// Breadth-first crawl of a single host. Each page goes through SeoAnalyzerService, and the crawl
/// is bounded by request.MaxDepth (link hops from the start page) and request.MaxPages (pages
/// recorded, failures included).
/// </summary>
public sealed class WebsiteCrawlerService
{
    /// <summary>
    /// Links whose path ends in one of these extensions are never queued, so images, scripts,
    /// archives, fonts and media are not fetched as pages. The set ignores case, so ".PNG" is
    /// skipped as well.
    /// </summary>
    private static readonly HashSet<string> AssetExtensions = new(StringComparer.OrdinalIgnoreCase)
    {
        ".jpg", ".jpeg", ".png", ".gif", ".webp", ".avif", ".svg", ".ico", ".bmp", ".tif", ".tiff",
        ".css", ".js", ".mjs", ".pdf",
        ".zip", ".rar", ".7z", ".tar", ".gz", ".tgz", ".bz2",
        ".woff", ".woff2", ".ttf", ".otf", ".eot",
        ".mp3", ".mp4", ".m4a", ".wav", ".ogg", ".flac", ".webm", ".avi", ".mov", ".mkv"
    };

    private readonly SeoAnalyzerService _analyzer;
    private readonly HttpClient _httpClient = new() { Timeout = TimeSpan.FromSeconds(20) };

    public WebsiteCrawlerService(SeoAnalyzerService analyzer)
    {
        _analyzer = analyzer;
    }

    public async Task<WebsiteCrawlResult> CrawlAsync(CrawlRequest request, IProgress<CrawlProgress> progress, CancellationToken cancellationToken)
    {
        var startUri = ParseStartUrl(request.StartUrl);
        var stopwatch = Stopwatch.StartNew();
        var host = startUri.Host;
        var pages = new List<CrawledPage>();
        var queue = new Queue<(Uri Url, int Depth)>();
        // Keys are absolute URIs with the fragment removed, compared ignoring case, so
        // "/About#team" and "/about" count as the same page.
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        // A URL is queued only if it is within depth, absolute, on the current host, not an asset
        // and not yet seen. seen.Add is checked last so rejected URLs never get marked as seen.
        // The host is read when this runs, so the start-page redirect update below applies to
        // later links.
        void Enqueue(string url, int depth)
        {
            if (depth <= request.MaxDepth
                && Uri.TryCreate(url, UriKind.Absolute, out var uri)
                && string.Equals(uri.Host, host, StringComparison.OrdinalIgnoreCase)
                && !AssetExtensions.Contains(Path.GetExtension(uri.AbsolutePath))
                && WithoutFragment(uri) is var page
                && seen.Add(page.AbsoluteUri))
            {
                queue.Enqueue((page, depth));
            }
        }

        Enqueue(startUri.AbsoluteUri, 0);
        // Failed pages also count toward MaxPages. URLs still queued when the limit is reached are
        // dropped.
        while (queue.Count > 0 && pages.Count < request.MaxPages)
        {
            var (url, depth) = queue.Dequeue();
            progress.Report(new CrawlProgress(url.AbsoluteUri, pages.Count, queue.Count));

            SeoAnalysisResult? analysis = null;
            string? error = null;
            try
            {
                analysis = await _analyzer.AnalyzeAsync(new AnalysisRequest(AnalysisSourceKind.Online, url.AbsoluteUri), cancellationToken);
                // A non-2xx status is stored as an error and the analysis is discarded, so links
                // on error pages are never followed.
                if (analysis.StatusCode is { } status && ((int)status < 200 || (int)status >= 300))
                {
                    error = $"HTTP {(int)status} {status}";
                    analysis = null;
                }
            }
            catch (Exception ex) when (ex is not OperationCanceledException || !cancellationToken.IsCancellationRequested)
            {
                error = ex.Message;
            }

            pages.Add(new CrawledPage(url.AbsoluteUri, depth, analysis, error));
            if (analysis is null)
            {
                continue;
            }

            // analysis.Source is the address the analysis ended on. Marking it seen stops a
            // redirect target from being crawled a second time under its own URL.
            var landedOn = new Uri(analysis.Source);
            seen.Add(WithoutFragment(landedOn).AbsoluteUri);
            if (depth == 0)
            {
                host = landedOn.Host;
            }

            foreach (var link in analysis.InternalLinkUrls)
            {
                Enqueue(link, depth + 1);
            }

            // Sitemap URLs enter at depth 1, so with MaxDepth 0 they are all rejected.
            if (depth == 0 && request.IncludeSitemap && analysis.SitemapUrl is not null)
            {
                foreach (var sitemapUrl in await ReadSitemapAsync(analysis.SitemapUrl, cancellationToken))
                {
                    Enqueue(sitemapUrl, 1);
                }
            }
        }

        return new WebsiteCrawlResult(startUri.AbsoluteUri, host, stopwatch.Elapsed, request.MaxDepth, request.MaxPages, pages);
    }

    private static Uri ParseStartUrl(string startUrl)
    {
        var value = startUrl?.Trim() ?? string.Empty;
        if (value.Length > 0 && !value.Contains("://", StringComparison.Ordinal))
        {
            value = "https://" + value;
        }

        if (!Uri.TryCreate(value, UriKind.Absolute, out var uri) || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
        {
            throw new ArgumentException("Bitte gib eine gültige Start-URL mit http:// oder https:// an.");
        }

        return uri;
    }

    /// <summary>
    /// Reads &lt;loc&gt; entries with a regex rather than an XML parser. An index is followed only
    /// one level deep, because children are read with followIndex false.
    /// </summary>
    private async Task<IReadOnlyList<string>> ReadSitemapAsync(string sitemapUrl, CancellationToken cancellationToken, bool followIndex = true)
    {
        try
        {
            var sitemap = await _httpClient.GetStringAsync(sitemapUrl, cancellationToken);
            // The lazy match with Singleline allows a URL to span lines. HtmlDecode turns entities
            // such as "&amp;" back into "&".
            var locations = Regex.Matches(sitemap, @"<\s*loc\s*>\s*(?<url>.*?)\s*<\s*/\s*loc\s*>", RegexOptions.IgnoreCase | RegexOptions.Singleline)
                .Select(match => WebUtility.HtmlDecode(match.Groups["url"].Value.Trim()))
                .ToList();
            if (!followIndex || !Regex.IsMatch(sitemap, @"<\s*sitemapindex\b", RegexOptions.IgnoreCase))
            {
                return locations;
            }

            var pages = new List<string>();
            foreach (var childSitemap in locations.Where(location => Uri.TryCreate(location, UriKind.Absolute, out _)))
            {
                pages.AddRange(await ReadSitemapAsync(childSitemap, cancellationToken, followIndex: false));
            }

            return pages;
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException && !cancellationToken.IsCancellationRequested)
        {
            return [];
        }
    }

    private static Uri WithoutFragment(Uri uri) => new UriBuilder(uri) { Fragment = string.Empty }.Uri;
}
