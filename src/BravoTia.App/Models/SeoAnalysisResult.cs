/*
 * Result records for one page analysis: score, timing, page facts, localized issues and metrics,
 * and the internal links found. Severity order matters elsewhere, because sorting by it puts
 * Critical first.
 */
using System.Net;

namespace BravoTia.App.Models;

public enum SeoIssueSeverity
{
    Critical,
    Warning,
    Info,
}

public sealed record SeoIssue
{
    public required SeoIssueSeverity Severity { get; init; }
    public required LocalizedText Category { get; init; }
    public required LocalizedText Title { get; init; }
    public required LocalizedText Detail { get; init; }
    public required LocalizedText Recommendation { get; init; }
    public required int Penalty { get; init; }
}

public sealed record SeoMetric
{
    public required LocalizedText Label { get; init; }
    public required LocalizedText Value { get; init; }
}

public sealed record SeoAnalysisResult
{
    public required string Source { get; init; }
    public required AnalysisSourceKind SourceKind { get; init; }
    public HttpStatusCode? StatusCode { get; init; }
    public required int Score { get; init; }
    public required TimeSpan LoadTime { get; init; }
    public required long PageSizeBytes { get; init; }
    public string? PageTitle { get; init; }
    public string? MetaDescription { get; init; }
    public string? SitemapUrl { get; init; }
    public required LocalizedText RobotsStatus { get; init; }
    public required IReadOnlyList<SeoIssue> Issues { get; init; }
    public required IReadOnlyList<SeoMetric> Metrics { get; init; }
    /// <summary>
    /// Defaults to an empty list, so callers can count links without a null check.
    /// </summary>
    public IReadOnlyList<string> InternalLinkUrls { get; init; } = [];
    /// <summary>
    /// Set to local time when the record is created unless a value is given.
    /// </summary>
    public DateTimeOffset AnalyzedAt { get; init; } = DateTimeOffset.Now;
}
