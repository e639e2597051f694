/*
 * Checks the prompt texts AiPromptGeneratorService builds from a single analysis and from a crawl.
 * The results come from real analyses of small HTML snippets written to temporary files by the
 * AnalyzeAsync helper. The prompts therefore hold the issues the analyzer actually reports.
 */
using BravoTia.App.Models;
using BravoTia.App.Services;

namespace BravoTia.Tests;

public sealed class PromptTests
{
    private static async Task<SeoAnalysisResult> AnalyzeAsync(string html)
    {
        var path = Path.Combine(Path.GetTempPath(), $"bravotia-{Guid.NewGuid():N}.html");
        await File.WriteAllTextAsync(path, html);
        try
        {
            return await new SeoAnalyzerService().AnalyzeAsync(new AnalysisRequest(AnalysisSourceKind.LocalFile, path));
        }
        finally
        {
            File.Delete(path);
        }
    }

    [Fact]
    public async Task AnalysisPromptHoldsIssuesAndFixesInTheChosenLanguage()
    {
        // A page with a title and an h1 but no meta description, so the critical
        // missing-description issue appears together with its solution text.
        var result = await AnalyzeAsync("<html><head><title>Coffee</title></head><body><h1>Coffee</h1></body></html>");
        var generator = new AiPromptGeneratorService();

        var german = generator.BuildImprovementPrompt(result, AppLanguage.German);
        Assert.StartsWith("# Aufgabe", german);
        Assert.Contains("[Kritisch] Snippet - Meta Description fehlt", german);
        Assert.Contains("Lösung: Schreibe eine prägnante Beschreibung mit Suchintention, Nutzen und Handlungsimpuls.", german);
        Assert.Contains($"{result.Score}/100", german);
        Assert.Contains("## Erwartete Antwort", german);

        // French gets English section headings but French severity labels and issue titles, as the
        // expected strings show.
        var french = generator.BuildImprovementPrompt(result, AppLanguage.French);
        Assert.StartsWith("# Task", french);
        Assert.Contains("[Critique] Extrait - Meta description manquante", french);
        Assert.Contains("## Expected answer", french);
    }

    [Fact]
    public async Task CrawlPromptNamesTheWorstPage()
    {
        var good = await AnalyzeAsync("<html lang=\"en\"><head><title>A well described coffee shop page</title></head><body><h1>Coffee shop</h1><a href=\"/a\">Menu</a></body></html>");
        // A bare paragraph scores lower than the good page, which makes it the worst page.
        var bad = await AnalyzeAsync("<p>x</p>");
        // Three pages, one of which failed and carries no analysis.
        var crawl = new WebsiteCrawlResult("https://shop.example/", "shop.example", TimeSpan.FromSeconds(3), 2, 10,
        [
            new CrawledPage("https://shop.example/", 0, good, null),
            new CrawledPage("https://shop.example/empty", 1, bad, null),
            new CrawledPage("https://shop.example/down", 1, null, "HTTP 500 InternalServerError")
        ]);

        var prompt = new AiPromptGeneratorService().BuildCrawlImprovementPrompt(crawl, AppLanguage.English);

        var worstPages = prompt[prompt.IndexOf("## Worst pages", StringComparison.Ordinal)..];
        // The worst-pages section opens with the lowest-scored page and its first issue.
        Assert.StartsWith($"## Worst pages{Environment.NewLine}- {bad.Score}/100 | https://shop.example/empty | {bad.Issues[0].Title.English}", worstPages);
        // A failed page is listed with Failed in place of a score, followed by its error text.
        Assert.Contains("- Failed | https://shop.example/down | HTTP 500 InternalServerError", worstPages);
        // An issue shared by both analyzed pages is shown with its count, (2x).
        Assert.Contains("(2x)", prompt);
        Assert.Contains($"Average SEO score: {crawl.AverageScore}/100", prompt);
    }
}
