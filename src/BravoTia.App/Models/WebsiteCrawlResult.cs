/*
 * Records for a website crawl: its limits, progress reports, per-page outcomes, and totals
 * computed over the pages. A page with no Analysis is a failure and contributes a score of 0 and
 * no issues to every count.
 */
namespace BravoTia.App.Models;

public sealed record CrawlRequest(string StartUrl, int MaxPages, int MaxDepth, bool IncludeSitemap);

public sealed record CrawlProgress(string CurrentUrl, int ProcessedPages, int QueuedUrls);

public sealed record CrawledPage(string Url, int Depth, SeoAnalysisResult? Analysis, string? Error)
{
    public bool IsSuccessful => Analysis is not null;
    public int Score => Analysis?.Score ?? 0;
    public int CriticalCount => CountIssues(SeoIssueSeverity.Critical);
    public int WarningCount => CountIssues(SeoIssueSeverity.Warning);
    public int InfoCount => CountIssues(SeoIssueSeverity.Info);
    public int DiscoveredInternalLinks => Analysis?.InternalLinkUrls.Count ?? 0;

    private int CountIssues(SeoIssueSeverity severity) => Analysis?.Issues.Count(issue => issue.Severity == severity) ?? 0;
}

public sealed record WebsiteCrawlResult(
    string StartUrl,
    string Host,
    TimeSpan Duration,
    int MaxDepth,
    int MaxPages,
    IReadOnlyList<CrawledPage> Pages)
{
    public int SuccessfulPages => Pages.Count(page => page.IsSuccessful);
    public int FailedPages => Pages.Count - SuccessfulPages;
    /// <summary>
    /// Averages only the successful pages and rounds with Math.Round's default to-even rule. Scores
    /// 72 and 73 average 72.5, which is reported as 72. With no successful page the result is 0.
    /// </summary>
    public int AverageScore => SuccessfulPages == 0 ? 0 : (int)Math.Round(Pages.Where(page => page.IsSuccessful).Average(page => page.Score));
    public int CriticalCount => Pages.Sum(page => page.CriticalCount);
    public int WarningCount => Pages.Sum(page => page.WarningCount);
    public int InfoCount => Pages.Sum(page => page.InfoCount);
}
