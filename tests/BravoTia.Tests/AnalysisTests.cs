using BravoTia.App.Models;
using BravoTia.App.Services;

namespace BravoTia.Tests;

public sealed class AnalysisTests
{
    [Fact]
    public async Task LocalFileWithKnownFaultsGetsIssuesFixesAndMetrics()
    {
        // A GUID in the name keeps parallel tests from sharing a file, and the finally block
        // deletes the file even when an assertion fails.
        var path = Path.Combine(Path.GetTempPath(), $"bravotia-{Guid.NewGuid():N}.html");
        // The page has a title but no meta description, two h1 headings, an image without alt,
        // lorem ipsum text and one relative link. Each of those faults should surface, while the
        // relative link counts as internal.
        await File.WriteAllTextAsync(path, """
            <html><head><title>Shop</title></head>
            <body><h1>Shop</h1><h1>Again</h1><img src="a.png"><p>Lorem ipsum dolor sit amet.</p>
            <a href="about.html">About us</a></body></html>
            """);
        try
        {
            var result = await new SeoAnalyzerService().AnalyzeAsync(new AnalysisRequest(AnalysisSourceKind.LocalFile, path));

            Assert.Equal(path, result.Source);
            Assert.InRange(result.Score, 0, 60);
            Assert.Equal("Shop", result.PageTitle);
            // A local file has no robots.txt to fetch, so the robots status carries a fixed label
            // rather than a fetch result.
            Assert.Equal("Lokale Datei", result.RobotsStatus.Get(AppLanguage.German));
            var titles = result.Issues.Select(issue => issue.Title.English).ToList();
            Assert.Contains("Meta description is missing", titles);
            Assert.Contains("Multiple H1 headings", titles);
            Assert.Contains("Alt text is missing", titles);
            Assert.Contains("Placeholder content detected", titles);
            // The relative link to about.html is enough to avoid the missing-internal-links issue,
            // and no sitemap issue is raised for a file.
            Assert.DoesNotContain("Internal links are missing", titles);
            Assert.DoesNotContain("Sitemap not found", titles);
            // Issues must come back already sorted by severity: the list is compared with its own
            // OrderBy, so any reordering in the output fails here.
            Assert.Equal(result.Issues.OrderBy(issue => issue.Severity).Select(issue => issue.Severity), result.Issues.Select(issue => issue.Severity));
            Assert.Equal("Meta Description fehlt", result.Issues.First(issue => issue.Title.English == "Meta description is missing").Title.Get(AppLanguage.German));
            // Heading counts are formatted as H1 / H2 / H3, so two h1 and no h2 or h3 give 2 / 0 /
            // 0.
            Assert.Contains(result.Metrics, metric => metric.Label.English == "H1 / H2 / H3" && metric.Value.English == "2 / 0 / 0");
        }
        finally
        {
            File.Delete(path);
        }
    }

    [Fact]
    public async Task OnlinePageFollowsRedirectsAndReadsRobotsSitemapAndHeaders()
    {
        // The variable is declared before the lambda so the sitemap route can call site.Url with
        // the chosen port. The route only runs when a request arrives, which is after the
        // assignment.
        LoopbackSite? site = null;
        site = new LoopbackSite(path => path switch
        {
            "/old" => new SiteResponse(302, Location: "/page"),
            "/page" => new SiteResponse(200, "<html lang=\"en\"><head><title>A page</title></head><body><h1>A page</h1></body></html>", RobotsTag: "noindex"),
            "/robots.txt" => new SiteResponse(200, "User-agent: *\nDisallow: /page\nSitemap: /sitemap.xml\n", "text/plain"),
            "/sitemap.xml" => new SiteResponse(200, $"<urlset><url><loc>{site!.Url("/other")}</loc></url></urlset>", "application/xml"),
            _ => null
        });
        using var _ = site;

        // The request starts at /old, which answers 302 to /page, and the result's Source is the
        // URL reached after the redirect.
        var result = await new SeoAnalyzerService().AnalyzeAsync(new AnalysisRequest(AnalysisSourceKind.Online, site.Url("/old")));

        Assert.Equal(site.Url("/page"), result.Source);
        // robots.txt names the sitemap by a relative path, and the result holds it resolved to an
        // absolute URL on the site.
        Assert.Equal(site.Url("/sitemap.xml"), result.SitemapUrl);
        Assert.Equal("Found", result.RobotsStatus.English);
        var titles = result.Issues.Select(issue => issue.Title.English).ToList();
        // Each expected issue maps to one trap in the route table: the 302 hop, the Disallow rule
        // for /page, the noindex X-Robots-Tag header, a sitemap that lists only /other, and plain
        // http.
        Assert.Contains("Redirect chain detected", titles);
        Assert.Contains("Temporary redirects in SEO path", titles);
        Assert.Contains("robots.txt blocks this URL", titles);
        Assert.Contains("X-Robots-Tag blocks indexing", titles);
        Assert.Contains("URL not found in sitemap", titles);
        Assert.Contains("HTTPS is missing", titles);
        // The detail of the robots issue quotes the rule line that matched.
        Assert.Contains("Disallow: /page", result.Issues.Single(issue => issue.Title.English == "robots.txt blocks this URL").Detail.English);
    }

    [Fact]
    public async Task LargePageComesCompressedAndIsFoundThroughASitemapIndex()
    {
        LoopbackSite? site = null;
        // The body carries a comment of 120,000 characters, and LoopbackSite gzips it when the
        // request asks for gzip. A page size above 120,000 can only hold for the decompressed
        // body, since a run of one repeated character gzips far smaller.
        site = new LoopbackSite(path => path switch
        {
            "/page" => new SiteResponse(200, $"<html><head><title>A large page</title></head><body><h1>Large</h1><!--{new string('x', 120_000)}--></body></html>"),
            "/sitemap.xml" => new SiteResponse(200, $"<sitemapindex><sitemap><loc>{site!.Url("/posts.xml")}</loc></sitemap><sitemap><loc>{site!.Url("/pages.xml")}</loc></sitemap></sitemapindex>", "application/xml"),
            "/posts.xml" => new SiteResponse(200, $"<urlset><url><loc>{site!.Url("/post")}</loc></url></urlset>", "application/xml"),
            "/pages.xml" => new SiteResponse(200, $"<urlset><url><loc>{site!.Url("/page")}</loc></url></urlset>", "application/xml"),
            _ => null
        });
        using var _ = site;

        var result = await new SeoAnalyzerService().AnalyzeAsync(new AnalysisRequest(AnalysisSourceKind.Online, site.Url("/page")));

        Assert.Equal("A large page", result.PageTitle);
        Assert.True(result.PageSizeBytes > 120_000);
        var titles = result.Issues.Select(issue => issue.Title.English).ToList();
        Assert.DoesNotContain("Compression not detected", titles);
        Assert.DoesNotContain("URL not found in sitemap", titles);
        Assert.Contains(result.Metrics, metric => metric.Label.English == "URL in sitemap" && metric.Value.English == "Yes");
    }

    [Fact]
    public async Task CancellingWhileRobotsTxtIsFetchedCancelsTheAnalysis()
    {
        // The robots.txt route cancels the token on the server side before answering, so
        // cancellation arrives while the analyzer awaits that fetch. ThrowsAnyAsync also accepts
        // TaskCanceledException, which derives from OperationCanceledException.
        using var cancel = new CancellationTokenSource();
        using var site = new LoopbackSite(path => path switch
        {
            "/page" => new SiteResponse(200, "<html><head><title>A page</title></head><body><h1>A page</h1></body></html>"),
            "/robots.txt" => CancelThen(cancel, new SiteResponse(200, "User-agent: *\n", "text/plain")),
            _ => null
        });

        await Assert.ThrowsAnyAsync<OperationCanceledException>(() =>
            new SeoAnalyzerService().AnalyzeAsync(new AnalysisRequest(AnalysisSourceKind.Online, site.Url("/page")), cancel.Token));
    }

    /// <summary>
    /// Runs inside a route lambda: it cancels the token as a side effect and then returns the given
    /// response. CrawlerTests reuses it.
    /// </summary>
    internal static SiteResponse CancelThen(CancellationTokenSource cancel, SiteResponse response)
    {
        cancel.Cancel();
        return response;
    }

    [Fact]
    public async Task EmptyAddressAndMissingFileGiveTheAnalyzersMessages()
    {
        var analyzer = new SeoAnalyzerService();
        // A whitespace-only address counts as empty and is refused with an ArgumentException.
        var empty = await Assert.ThrowsAsync<ArgumentException>(() => analyzer.AnalyzeAsync(new AnalysisRequest(AnalysisSourceKind.Online, " ")));
        Assert.Equal("Bitte gib eine URL oder lokale HTML-Datei an.", empty.Message);
        // A missing local path gives FileNotFoundException with the analyzer's own German message
        // in place of the runtime's.
        var missing = await Assert.ThrowsAsync<FileNotFoundException>(() => analyzer.AnalyzeAsync(new AnalysisRequest(AnalysisSourceKind.LocalFile, "/no/such/page.html")));
        Assert.Equal("Die lokale HTML-Datei wurde nicht gefunden.", missing.Message);
    }

    [Fact]
    public void LocalizedTextUsesGermanEnglishOrTheCatalog()
    {
        // Spanish and Italian are not stored in the text, so their results come from a catalog
        // keyed on the stored text. The Italian case shows the number 12 carried over into the
        // translated sentence.
        var text = new LocalizedText("Bilder", "Images");
        Assert.Equal("Bilder", text.Get(AppLanguage.German));
        Assert.Equal("Images", text.Get(AppLanguage.English));
        Assert.Equal("Imágenes", text.Get(AppLanguage.Spanish));
        // The expected Polish result is the English text exactly as given.
        Assert.Equal("Sprawdź i zostaw", new LocalizedText("x", "Sprawdź i zostaw").Get(AppLanguage.Polish));
        Assert.Equal("Il titolo ha solo 12 caratteri.", new LocalizedText("Der Titel hat nur 12 Zeichen.", "The title has only 12 characters.").Get(AppLanguage.Italian));
    }
}
