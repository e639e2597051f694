/*
 * Runs WebsiteCrawlerService against a loopback site to check which pages a crawl visits, in what
 * order and at what depth. It also checks how failed pages and sitemap entries are treated, and
 * how progress, cancellation and bad start URLs behave. Each crawl wraps a fresh
 * SeoAnalyzerService. Progress goes to SynchronousProgress, which appends to a list at once, so
 * the reports can be counted right after the await.
 */
using BravoTia.App.Models;
using BravoTia.App.Services;

namespace BravoTia.Tests;

public sealed class CrawlerTests
{
    /// <summary>
    /// Builds a minimal page whose anchors use each link both as href and as text.
    /// </summary>
    private static string Page(params string[] links) =>
        "<html><head><title>Page</title></head><body>" + string.Concat(links.Select(link => $"<a href=\"{link}\">{link}</a>")) + "</body></html>";

    [Fact]
    public async Task CrawlStaysOnTheHostWithinItsLimitsAndKeepsFailedPages()
    {
        LoopbackSite? site = null;
        // The traps: the start redirects to /home, and /home links to a fragment, two assets with
        // a mixed-case extension, an external host and a page that answers 500. robots.txt points
        // to a sitemap index whose child lists /home again, /from-sitemap and a foreign host.
        site = new LoopbackSite(path => path switch
        {
            "/" => new SiteResponse(301, Location: site!.Url("/home")),
            "/home" => new SiteResponse(200, Page("/a", "/b#part", "/style.css", "/photo.JPG", "https://external.example/", "/broken")),
            "/a" => new SiteResponse(200, Page("/home", "/deep1")),
            "/b" => new SiteResponse(200, Page("/a")),
            "/deep1" => new SiteResponse(200, Page("/deep2")),
            "/deep2" or "/from-sitemap" => new SiteResponse(200, Page()),
            "/broken" => new SiteResponse(500, "error"),
            "/robots.txt" => new SiteResponse(200, $"Sitemap: {site!.Url("/sitemap.xml")}", "text/plain"),
            "/sitemap.xml" => new SiteResponse(200, $"<sitemapindex><sitemap><loc>{site!.Url("/pages.xml")}</loc></sitemap></sitemapindex>", "application/xml"),
            "/pages.xml" => new SiteResponse(200, $"<urlset><url><loc>{site!.Url("/home")}</loc></url><url><loc>{site!.Url("/from-sitemap")}</loc></url><url><loc>https://other.example/x</loc></url></urlset>", "application/xml"),
            _ => null
        });
        using var _ = site;
        var reports = new List<CrawlProgress>();
        var crawler = new WebsiteCrawlerService(new SeoAnalyzerService());

        // As the assertions show, the second argument caps the page count and the third the depth.
        var result = await crawler.CrawlAsync(new CrawlRequest(site.Url("/"), 10, 2, true), new SynchronousProgress(reports), CancellationToken.None);

        Assert.Equal("127.0.0.1", result.Host);
        // The expected order is breadth first: the start at depth 0, then /home's crawlable links
        // and the sitemap page at 1, then /deep1 at 2, while /deep2 at depth 3 is past the limit.
        // The start keeps its requested path / although /home served it, and the sitemap's /home
        // is not crawled again.
        Assert.Equal(
            ["/:0", "/a:1", "/b:1", "/broken:1", "/from-sitemap:1", "/deep1:2"],
            result.Pages.Select(page => $"{new Uri(page.Url).AbsolutePath}:{page.Depth}"));
        // The 500 page stays in the result as a failure, with the status as its error text and no
        // analysis.
        var failed = Assert.Single(result.Pages, page => !page.IsSuccessful);
        Assert.Equal(("HTTP 500 InternalServerError", null), (failed.Error, failed.Analysis));
        Assert.Equal((5, 1), (result.SuccessfulPages, result.FailedPages));
        // Five equals the home page's internal links with the two asset files included, though
        // only three of them are crawled.
        Assert.Equal(5, result.Pages[0].DiscoveredInternalLinks);
        // The average is rounded and taken over successful pages only, so the failed page does not
        // lower it.
        Assert.Equal((int)Math.Round(result.Pages.Where(page => page.IsSuccessful).Average(page => page.Score)), result.AverageScore);
        Assert.Equal(result.Pages.Sum(page => page.CriticalCount), result.CriticalCount);
        // Six pages give six reports, and the first carries the start URL and two zeros.
        Assert.Equal(6, reports.Count);
        Assert.Equal(new CrawlProgress(site.Url("/"), 0, 0), reports[0]);

        // A cap of 2 pages ends the crawl after two pages, even with a depth limit of 5.
        var limited = await crawler.CrawlAsync(new CrawlRequest(site.Url("/"), 2, 5, false), new SynchronousProgress([]), CancellationToken.None);
        Assert.Equal(2, limited.Pages.Count);
    }

    [Fact]
    public async Task CancellingWhileTheCrawlerReadsTheSitemapCancelsTheCrawl()
    {
        using var cancel = new CancellationTokenSource();
        var sitemapReads = 0;
        using var site = new LoopbackSite(path => path switch
        {
            "/" => new SiteResponse(200, Page()),
            "/sitemap.xml" when ++sitemapReads == 3 => AnalysisTests.CancelThen(cancel, new SiteResponse(200, "<urlset></urlset>", "application/xml")),
            "/sitemap.xml" => new SiteResponse(200, "<urlset></urlset>", "application/xml"),
            _ => null
        });

        await Assert.ThrowsAnyAsync<OperationCanceledException>(() =>
            new WebsiteCrawlerService(new SeoAnalyzerService()).CrawlAsync(new CrawlRequest(site.Url("/"), 5, 1, true), new SynchronousProgress([]), cancel.Token));
    }

    /// <summary>
    /// An empty string and an ftp URL both fail the http/https check with the same message.
    /// </summary>
    [Theory]
    [InlineData("")]
    [InlineData("ftp://files.example/")]
    public async Task InvalidStartUrlGivesTheCrawlersMessage(string startUrl)
    {
        var error = await Assert.ThrowsAsync<ArgumentException>(() =>
            new WebsiteCrawlerService(new SeoAnalyzerService()).CrawlAsync(new CrawlRequest(startUrl, 5, 1, true), new SynchronousProgress([]), CancellationToken.None));
        Assert.Equal("Bitte gib eine gültige Start-URL mit http:// oder https:// an.", error.Message);
    }

    /// <summary>
    /// Unlike Progress&lt;T&gt;, which posts to a captured context or the thread pool, this adds
    /// each report at once, so the list is complete when CrawlAsync returns.
    /// </summary>
    private sealed class SynchronousProgress(List<CrawlProgress> reports) : IProgress<CrawlProgress>
    {
        public void Report(CrawlProgress value) => reports.Add(value);
    }
}
