/*
 * Turns a single-page analysis or a crawl result into a Markdown prompt for an AI assistant: a
 * task line, a summary of the source, the issues with their fixes, and a closing list of what the
 * answer must contain. Both builders use the local helper L to pick German or English wording and
 * end with AppendExpectedAnswer. Headings and fixed text are only ever German or English, while
 * issue texts, metrics and severity labels appear in the chosen language.
 */
using System.Text;
using BravoTia.App.Models;

namespace BravoTia.App.Services;

public sealed class AiPromptGeneratorService
{
    /// <summary>
    /// Issues and metrics are written in the order the result holds them, with issues numbered from
    /// 1. A missing title or meta description is printed as the word for missing.
    /// </summary>
    public string BuildImprovementPrompt(SeoAnalysisResult result, AppLanguage language)
    {
        // UsesGermanContent decides the fixed wording; every other language gets the English
        // skeleton.
        var german = AppLocalization.UsesGermanContent(language);
        string L(string de, string en) => german ? de : en;
        var builder = new StringBuilder();

        builder.AppendLine(L("# Aufgabe", "# Task"));
        builder.AppendLine(L(
            "Du bist ein erfahrener SEO-Entwickler. Verbessere die folgende Seite so, dass alle von BravoTia gefundenen Probleme behoben werden. Ändere nur, was für SEO, Barrierefreiheit und Performance nötig ist, und erhalte Inhalt und Design.",
            "You are an experienced SEO developer. Improve the following page so that every issue BravoTia found is fixed. Change only what SEO, accessibility and performance need, and keep the content and design."));
        builder.AppendLine();
        builder.AppendLine(L("## Quelle", "## Source"));
        // Online sources are labelled URL; any other kind is labelled as a local HTML file.
        builder.AppendLine($"- {L("Quelle", "Source")}: {result.Source} ({(result.SourceKind == AnalysisSourceKind.Online ? "URL" : L("lokale HTML-Datei", "local HTML file"))})");
        builder.AppendLine($"- {L("SEO-Score", "SEO score")}: {result.Score}/100");
        builder.AppendLine($"- {L("Titel", "Title")}: {result.PageTitle ?? L("fehlt", "missing")}");
        builder.AppendLine($"- Meta Description: {result.MetaDescription ?? L("fehlt", "missing")}");
        builder.AppendLine();
        builder.AppendLine($"## {L("Gefundene Probleme", "Issues found")} ({result.Issues.Count})");
        var number = 1;
        foreach (var issue in result.Issues)
        {
            builder.AppendLine($"{number++}. [{SeverityText(issue.Severity, language)}] {issue.Category.Get(language)} - {issue.Title.Get(language)}");
            builder.AppendLine($"   {L("Befund", "Finding")}: {issue.Detail.Get(language)}");
            builder.AppendLine($"   {L("Lösung", "Fix")}: {issue.Recommendation.Get(language)}");
        }

        builder.AppendLine();
        builder.AppendLine(L("## Messwerte", "## Metrics"));
        foreach (var metric in result.Metrics)
        {
            builder.AppendLine($"- {metric.Label.Get(language)}: {metric.Value.Get(language)}");
        }

        AppendExpectedAnswer(builder, german);
        return builder.ToString();
    }

    public string BuildCrawlImprovementPrompt(WebsiteCrawlResult result, AppLanguage language)
    {
        var german = AppLocalization.UsesGermanContent(language);
        string L(string de, string en) => german ? de : en;
        var builder = new StringBuilder();

        builder.AppendLine(L("# Aufgabe", "# Task"));
        builder.AppendLine(L(
            "Du bist ein erfahrener SEO-Entwickler. BravoTia hat die folgende Website gecrawlt. Behebe die wiederkehrenden Probleme in Templates und Serverkonfiguration zuerst und danach die schlechtesten Einzelseiten.",
            "You are an experienced SEO developer. BravoTia crawled the following website. Fix the recurring issues in templates and server configuration first, then the worst single pages."));
        builder.AppendLine();
        builder.AppendLine(L("## Zusammenfassung", "## Summary"));
        builder.AppendLine($"- {L("Start-URL", "Start URL")}: {result.StartUrl}");
        builder.AppendLine($"- Host: {result.Host}");
        builder.AppendLine($"- {L("Seiten", "Pages")}: {result.Pages.Count} ({result.SuccessfulPages} {L("erfolgreich", "successful")}, {result.FailedPages} {L("fehlgeschlagen", "failed")})");
        builder.AppendLine($"- {L("Durchschnittlicher SEO-Score", "Average SEO score")}: {result.AverageScore}/100");
        builder.AppendLine($"- {L("Probleme", "Issues")}: {result.CriticalCount} {SeverityText(SeoIssueSeverity.Critical, language)}, {result.WarningCount} {SeverityText(SeoIssueSeverity.Warning, language)}, {result.InfoCount} {SeverityText(SeoIssueSeverity.Info, language)}");
        builder.AppendLine();

        builder.AppendLine(L("## Problemgruppen", "## Issue groups"));
        // Issues from all successful pages are flattened together with their page URL and grouped
        // by severity plus English title. This merges the same issue across pages whatever the
        // display language. Groups are ordered by severity in enum order, Critical first, then by
        // how often they occur.
        var groups = result.Pages
            .Where(page => page.Analysis is not null)
            .SelectMany(page => page.Analysis!.Issues.Select(issue => (page.Url, Issue: issue)))
            .GroupBy(item => (item.Issue.Severity, item.Issue.Title.English))
            .OrderBy(group => group.Key.Severity)
            .ThenByDescending(group => group.Count());
        foreach (var group in groups)
        {
            // The first occurrence stands for the whole group. The count includes repeats on the
            // same page, while the examples list at most 5 distinct URLs.
            var issue = group.First().Issue;
            builder.AppendLine($"- [{SeverityText(issue.Severity, language)}] {issue.Category.Get(language)} - {issue.Title.Get(language)} ({group.Count()}x)");
            builder.AppendLine($"  {L("Lösung", "Fix")}: {issue.Recommendation.Get(language)}");
            builder.AppendLine($"  {L("Beispiele", "Examples")}: {string.Join(", ", group.Select(item => item.Url).Distinct().Take(5))}");
        }

        builder.AppendLine();
        builder.AppendLine(L("## Schlechteste Seiten", "## Worst pages"));
        // Takes up to 10 successful pages with the lowest score, breaking ties by more critical
        // issues. Each line shows the page's first issue, or a no-issues text when the list is
        // empty.
        foreach (var page in result.Pages.Where(page => page.IsSuccessful).OrderBy(page => page.Score).ThenByDescending(page => page.CriticalCount).Take(10))
        {
            var worst = page.Analysis!.Issues.FirstOrDefault();
            builder.AppendLine($"- {page.Score}/100 | {page.Url} | {worst?.Title.Get(language) ?? L("keine Probleme", "no issues")}");
        }

        // Failed pages follow under the same heading with their error text, with no limit on how
        // many.
        foreach (var page in result.Pages.Where(page => !page.IsSuccessful))
        {
            builder.AppendLine($"- {L("Fehlgeschlagen", "Failed")} | {page.Url} | {page.Error}");
        }

        AppendExpectedAnswer(builder, german);
        return builder.ToString();
    }

    /// <summary>
    /// Shared closing section for both prompts. It asks for HTML changes, server changes, and an
    /// order of work by impact.
    /// </summary>
    private static void AppendExpectedAnswer(StringBuilder builder, bool german)
    {
        builder.AppendLine();
        builder.AppendLine(german ? "## Erwartete Antwort" : "## Expected answer");
        builder.AppendLine(german
            ? "1. Konkrete Änderungen am HTML (Head, Überschriften, Inhalte, Links, Bilder, strukturierte Daten) als Code."
            : "1. Concrete changes to the HTML (head, headings, content, links, images, structured data) as code.");
        builder.AppendLine(german
            ? "2. Konkrete Änderungen am Server (Weiterleitungen, HTTP-Header, robots.txt, Sitemap, Caching)."
            : "2. Concrete changes to the server (redirects, HTTP headers, robots.txt, sitemap, caching).");
        builder.AppendLine(german
            ? "3. Die Reihenfolge der Umsetzung nach Wirkung, kritische Punkte zuerst."
            : "3. The order of the work by impact, critical points first.");
    }

    /// <summary>
    /// The enum name (Critical, Warning, Info) is used as the localization key.
    /// </summary>
    private static string SeverityText(SeoIssueSeverity severity, AppLanguage language) => AppLocalization.Text(language, severity.ToString());
}
