/*
 * Shows a website crawl result as a localized report window. The constructor stores the result and
 * language, sets control labels through T, and fills the view once. PopulateReport builds two row
 * sets from the crawled pages. One set has a row per distinct issue (same severity, category,
 * title and recommendation). The other has a row per page. The same arrays feed the data grids and
 * the plain-text report, so both show the same figures. The copy button copies that text report to
 * the clipboard.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using BravoTia.App.Models;
using BravoTia.App.Services;

namespace BravoTia.App;

public partial class CrawlerReportWindow : Window
{
    private readonly WebsiteCrawlResult _result;
    private readonly AppLanguage _language;

    public CrawlerReportWindow(WebsiteCrawlResult result, AppLanguage language)
    {
        // InitializeComponent must run before ApplyLanguage and PopulateReport, because both set
        // properties on named XAML controls, which are not created until then.
        InitializeComponent();
        _result = result;
        _language = language;
        ApplyLanguage();
        PopulateReport();
    }

    private void CopyButton_OnClick(object sender, RoutedEventArgs e)
    {
        // Copies the text report built at construction, in the language chosen then, not the grid
        // contents.
        Clipboard.SetText(FullReportTextBox.Text);
        StatusTextBlock.Text = T("ReportCopied");
    }

    private void CloseButton_OnClick(object sender, RoutedEventArgs e)
    {
        Close();
    }

    private void ApplyLanguage()
    {
        Title = T("SeoReport");
        TitleTextBlock.Text = T("SeoReport");
        SubtitleTextBlock.Text = T("ReportSubtitle");
        OverviewTabItem.Header = T("Overview");
        IssueGroupsTabItem.Header = T("IssuesFixes");
        PagesTabItem.Header = T("Pages");
        FullReportTabItem.Header = T("FullReport");
        SummaryTitleTextBlock.Text = T("Summary");
        WorstPagesTitleTextBlock.Text = T("WorstPages");
        IssueGroupsTitleTextBlock.Text = T("GroupedIssueAnalysis");
        PagesTitleTextBlock.Text = T("DetailedAnalysisPerUrl");
        CopyButton.Content = T("CopyReport");
        CloseButton.Content = T("Close");

        // The Score and URL headers are fixed literals rather than lookups, so they read the same
        // in every language.
        WorstScoreColumn.Header = "Score";
        WorstCriticalColumn.Header = T("Critical");
        WorstWarningColumn.Header = T("Warning");
        WorstUrlColumn.Header = "URL";
        WorstTopIssueColumn.Header = T("WorstTopIssue");
        GroupSeverityColumn.Header = T("Severity");
        GroupCountColumn.Header = T("Count");
        GroupCategoryColumn.Header = T("Category");
        GroupProblemColumn.Header = T("Issue");
        GroupFindingColumn.Header = T("Analysis");
        GroupSolutionColumn.Header = T("Fix");
        GroupExamplesColumn.Header = T("Examples");
        PageDepthColumn.Header = T("Depth");
        PageScoreColumn.Header = "Score";
        PageCriticalColumn.Header = T("Critical");
        PageWarningColumn.Header = T("Warning");
        PageInfoColumn.Header = T("Info");
        PageUrlColumn.Header = "URL";
        PageTitleColumn.Header = T("TitleError");
        PageTopIssueColumn.Header = T("WorstTopIssue");
        PageSolutionColumn.Header = T("Fix");
    }

    private void PopulateReport()
    {
        SummaryTextBlock.Text = BuildSummary();
        // Both sequences are materialized once. BuildPageRows is an iterator and BuildIssueGroups
        // a deferred query, so without ToArray each grid and the full report would rebuild the
        // rows on every enumeration.
        var issueGroups = BuildIssueGroups().ToArray();
        var pageRows = BuildPageRows().ToArray();

        IssueGroupsDataGrid.ItemsSource = issueGroups;
        PagesDataGrid.ItemsSource = pageRows;
        // Only successful pages are ranked. The lowest parsed score comes first, and ties go to
        // the page with more critical issues. The grid keeps 25 rows, while the text report keeps
        // 40.
        WorstPagesDataGrid.ItemsSource = pageRows
            .Where(row => row.IsSuccessful)
            .OrderBy(row => NumericScore(row.Score))
            .ThenByDescending(row => row.Critical)
            .Take(25)
            .ToArray();

        FullReportTextBox.Text = BuildFullReport(issueGroups, pageRows);
        // The second format argument is the number of issue groups, not the total number of
        // issues.
        StatusTextBlock.Text = string.Format(T("ReportStatus"), _result.Pages.Count, issueGroups.Length);
    }

    private string BuildSummary()
    {
        var lines = new[]
        {
            $"{T("StartUrl")}: {_result.StartUrl}",
            $"{T("Host")}: {_result.Host}",
            $"{T("AverageSeoScoreLong")}: {_result.AverageScore}/100",
            $"{T("CrawledPages")}: {_result.Pages.Count}",
            $"{T("Successful")}: {_result.SuccessfulPages}",
            $"{T("Failed")}: {_result.FailedPages}",
            $"{T("Issues")}: {_result.CriticalCount} {T("CriticalLower")}, {_result.WarningCount} {T("WarningsLower")}, {_result.InfoCount} {T("InfoLower")}",
            $"{T("CrawlDepth")}: {_result.MaxDepth}",
            $"{T("PageLimit")}: {_result.MaxPages}",
            $"{T("Duration")}: {_result.Duration.TotalSeconds:N1} {T("Seconds")}"
        };

        return string.Join(Environment.NewLine, lines);
    }

    private IEnumerable<IssueGroupRow> BuildIssueGroups()
    {
        // Issues from all pages are merged by a key joining severity with the localized category,
        // title and recommendation. Detail and Penalty are not in the key, so a group shows those
        // from its first member only. Count counts occurrences, so a page reporting the same issue
        // twice adds 2. The example list holds distinct URLs, up to six. Groups sort by the
        // severity enum's integer value ascending, then by count and penalty, both descending.
        return _result.Pages
            .Where(page => page.Analysis is not null)
            .SelectMany(page => page.Analysis!.Issues.Select(issue => new { page.Url, Issue = issue }))
            .GroupBy(item => $"{item.Issue.Severity}|{item.Issue.Category.Get(_language)}|{item.Issue.Title.Get(_language)}|{item.Issue.Recommendation.Get(_language)}")
            .Select(group =>
            {
                var issue = group.First().Issue;
                return new IssueGroupRow(
                    SeverityText(issue.Severity),
                    group.Count(),
                    issue.Category.Get(_language),
                    issue.Title.Get(_language),
                    issue.Detail.Get(_language),
                    issue.Recommendation.Get(_language),
                    string.Join("; ", group.Select(item => item.Url).Distinct().Take(6)),
                    (int)issue.Severity,
                    issue.Penalty);
            })
            .OrderBy(row => row.SeverityRank)
            .ThenByDescending(row => row.Count)
            .ThenByDescending(row => row.Penalty);
    }

    private IEnumerable<PageReportRow> BuildPageRows()
    {
        foreach (var page in _result.Pages)
        {
            // The top issue is the one with the lowest severity enum value, then the highest
            // penalty. It is null when the page has no analysis or no issues.
            var worst = page.Analysis?.Issues
                .OrderBy(issue => issue.Severity)
                .ThenByDescending(issue => issue.Penalty)
                .FirstOrDefault();

            // Failed pages get "--" as their score. An error takes precedence over the page title.
            // Without a top issue, a successful page gets the NoTopIssue and NoDirectFix texts,
            // while a failed page gets its error and the CheckReachability hint.
            yield return new PageReportRow(
                page.Depth,
                page.IsSuccessful ? page.Score.ToString() : "--",
                page.CriticalCount,
                page.WarningCount,
                page.InfoCount,
                page.Url,
                page.Error ?? page.Analysis?.PageTitle ?? T("Untitled"),
                worst?.Title.Get(_language) ?? (page.IsSuccessful ? T("NoTopIssue") : page.Error ?? string.Empty),
                worst?.Recommendation.Get(_language) ?? (page.IsSuccessful ? T("NoDirectFix") : T("CheckReachability")),
                page.IsSuccessful);
        }
    }

    private string BuildFullReport(IReadOnlyList<IssueGroupRow> issueGroups, IReadOnlyList<PageReportRow> pageRows)
    {
        var builder = new StringBuilder();
        // The German variant uses fixed German headings and labels, with K/W/H counts. The other
        // variant uses T lookups and C/W/I. Both cap the output at 60 groups and 40 pages, so a
        // change to the layout has to be made in both branches.
        if (AppLocalization.UsesGermanContent(_language))
        {
            builder.AppendLine("# SEO-Crawl-Bericht");
            builder.AppendLine();
            builder.AppendLine("## Zusammenfassung");
            // The summary is rebuilt here rather than read from SummaryTextBlock, so the text
            // report does not depend on the UI state.
            builder.AppendLine(BuildSummary());
            builder.AppendLine();
            builder.AppendLine("## Wichtigste Fehlergruppen mit Lösung");
            if (issueGroups.Count == 0)
            {
                builder.AppendLine("- Keine konkreten Fehlergruppen gefunden.");
            }
            else
            {
                foreach (var group in issueGroups.Take(60))
                {
                    builder.AppendLine($"- [{group.Severity}] {group.Category} - {group.Problem} ({group.Count}x)");
                    builder.AppendLine($"  Analyse: {group.Finding}");
                    builder.AppendLine($"  Lösung: {group.Solution}");
                    builder.AppendLine($"  Beispiele: {group.ExampleUrls}");
                }
            }

            builder.AppendLine();
            builder.AppendLine("## Schlechteste Seiten");
            // This uses the same ranking as the worst-pages grid, but keeps 40 pages instead of
            // 25.
            foreach (var page in pageRows
                         .Where(row => row.IsSuccessful)
                         .OrderBy(row => NumericScore(row.Score))
                         .ThenByDescending(row => row.Critical)
                         .Take(40))
            {
                builder.AppendLine($"- Score {page.Score} | K:{page.Critical} W:{page.Warning} H:{page.Info} | {page.Url}");
                builder.AppendLine($"  Top-Problem: {page.TopIssue}");
                builder.AppendLine($"  Lösung: {page.Solution}");
            }

            return builder.ToString();
        }

        builder.AppendLine($"# {T("SeoReport")}");
        builder.AppendLine();
        builder.AppendLine($"## {T("Summary")}");
        builder.AppendLine(BuildSummary());
        builder.AppendLine();
        builder.AppendLine($"## {T("GroupedIssueAnalysis")}");
        if (issueGroups.Count == 0)
        {
            // This fallback line is a fixed English literal, not a lookup.
            builder.AppendLine("- No concrete issue groups found.");
        }
        else
        {
            foreach (var group in issueGroups.Take(60))
            {
                builder.AppendLine($"- [{group.Severity}] {group.Category} - {group.Problem} ({group.Count}x)");
                builder.AppendLine($"  {T("Analysis")}: {group.Finding}");
                builder.AppendLine($"  {T("Fix")}: {group.Solution}");
                builder.AppendLine($"  {T("Examples")}: {group.ExampleUrls}");
            }
        }

        builder.AppendLine();
        builder.AppendLine($"## {T("WorstPages")}");
        foreach (var page in pageRows
                     .Where(row => row.IsSuccessful)
                     .OrderBy(row => NumericScore(row.Score))
                     .ThenByDescending(row => row.Critical)
                     .Take(40))
        {
            builder.AppendLine($"- Score {page.Score} | C:{page.Critical} W:{page.Warning} I:{page.Info} | {page.Url}");
            builder.AppendLine($"  {T("WorstTopIssue")}: {page.TopIssue}");
            builder.AppendLine($"  {T("Fix")}: {page.Solution}");
        }

        return builder.ToString();
    }

    private string SeverityText(SeoIssueSeverity severity)
    {
        // Any severity other than Critical or Warning is labeled Info.
        return severity switch
        {
            SeoIssueSeverity.Critical => T("Critical"),
            SeoIssueSeverity.Warning => T("Warning"),
            _ => T("Info")
        };
    }

    /// <summary>
    /// Every label lookup goes through the language fixed at construction.
    /// </summary>
    private string T(string key)
    {
        return AppLocalization.Text(_language, key);
    }

    private static int NumericScore(string score)
    {
        // Scores that do not parse, such as "--" from failed pages, become 999. They therefore
        // sort after every numeric score up to 998.
        return int.TryParse(score, out var value) ? value : 999;
    }

    /// <summary>
    /// SeverityRank and Penalty exist only to order the groups. The other fields are what the grid
    /// and the text report display.
    /// </summary>
    private sealed record IssueGroupRow(
        string Severity,
        int Count,
        string Category,
        string Problem,
        string Finding,
        string Solution,
        string ExampleUrls,
        int SeverityRank,
        int Penalty);

    /// <summary>
    /// Score is kept as a string so failed pages can show "--". NumericScore parses it back for
    /// sorting, and IsSuccessful filters those pages out of the worst-page rankings.
    /// </summary>
    private sealed record PageReportRow(
        int Depth,
        string Score,
        int Critical,
        int Warning,
        int Info,
        string Url,
        string TitleOrError,
        string TopIssue,
        string Solution,
        bool IsSuccessful);
}
