/*
 * Code-behind for the main window, which ties together single-page SEO analysis, a multi-page
 * website crawl and search-engine submission through IndexNow and manual portals. Click handlers
 * read the inputs, await a service, keep the newest result in a field and then re-render the grids
 * from it. Every render reads _language and _licenseState at that moment, so changing the language
 * or the license means calling the Display and Refresh methods again. The busy flags set by the
 * SetXBusy methods, the stored results and the license state all feed ApplyLicenseGate, which sets
 * the labels and enabled state of the gated buttons. For that reason each of these changes is
 * followed by a call to it.
 */
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows;
using BravoTia.App.Models;
using BravoTia.App.Services;
using Microsoft.Win32;
using MessageBox = System.Windows.MessageBox;
using MessageBoxButton = System.Windows.MessageBoxButton;
using MessageBoxImage = System.Windows.MessageBoxImage;
using Markup = System.Windows.Markup;

namespace BravoTia.App;

public partial class MainWindow
{
    /// <summary>
    /// Goes before the license button text and the gated labels while locked; the trailing space
    /// keeps the icon apart from the text.
    /// </summary>
    private const string LockIcon = "🔒 ";
    private readonly SeoAnalyzerService _analyzer = new();
    private readonly SearchEngineSubmissionService _submissionService = new();
    private readonly AiPromptGeneratorService _promptGenerator = new();
    /// <summary>
    /// Set in the constructor rather than inline because it needs _analyzer, and a field
    /// initializer cannot refer to another instance field.
    /// </summary>
    private readonly WebsiteCrawlerService _crawler;
    private readonly LicenseService _licenseService = new();
    private readonly AppSettingsService _settingsService = new();
    /// <summary>
    /// Loaded once in the constructor; the portal rows are rebuilt from this list, and
    /// OpenAllPortals walks it directly.
    /// </summary>
    private readonly IReadOnlyList<PortalLink> _portalLinks;
    /// <summary>
    /// Newest first, because each IndexNow result is inserted at index 0. The list lives only in
    /// memory for the lifetime of the window.
    /// </summary>
    private readonly List<SubmissionAttempt> _submissionAttempts = [];
    /// <summary>
    /// Placeholder value that the constructor replaces with the loaded state. After that it changes
    /// only through the license window's LicenseStateChanged event.
    /// </summary>
    private LicenseState _licenseState = LicenseState.Locked(string.Empty);
    private AppLanguage _language;
    /// <summary>
    /// Null until the first successful analysis. ApplyLicenseGate keeps the AI prompt button
    /// disabled while this is null.
    /// </summary>
    private SeoAnalysisResult? _lastResult;
    /// <summary>
    /// Null until the first successful crawl, which keeps the report and crawl-prompt buttons
    /// disabled.
    /// </summary>
    private WebsiteCrawlResult? _lastCrawlResult;
    /// <summary>
    /// The three busy flags are set only by the SetXBusy methods and are read by ApplyLicenseGate
    /// and UpdateAnalysisMode.
    /// </summary>
    private bool _isAnalyzing;
    private bool _isCrawling;
    private bool _isSubmitting;

    public MainWindow()
    {
        _crawler = new WebsiteCrawlerService(_analyzer);
        // License state and language are loaded before InitializeComponent and before the combo
        // box selection is set. When the resulting SelectionChanged reaches
        // LanguageComboBox_OnSelectionChanged, a matching option then returns early instead of
        // saving again.
        _licenseState = _licenseService.LoadState();
        _language = _settingsService.LoadLanguage();
        InitializeComponent();
        _portalLinks = _submissionService.GetPortalLinks();

        var languages = AppLocalization.SupportedLanguages
            .Select(language => new LanguageOption(language.DisplayName, language.Language))
            .ToArray();
        LanguageComboBox.ItemsSource = languages;
        // If the saved language has no option, the first language is selected instead. That
        // selection differs from _language, so the handler switches to that language and saves it.
        LanguageComboBox.SelectedItem = languages.FirstOrDefault(option => option.Language == _language)
                                        ?? languages[0];

        // Initial render. Labels come first, then the grids and the input mode, and the gate runs
        // last so it sees the final labels and state.
        ApplyLanguage();
        RefreshPortalRows();
        RefreshSubmissionRows();
        UpdateAnalysisMode();
        ApplyLicenseGate();
    }

    /// <summary>
    /// async void event handler. Every exception is caught here, because one escaping an async void
    /// method would be raised on the dispatcher.
    /// </summary>
    private async void AnalyzeButton_OnClick(object sender, System.Windows.RoutedEventArgs e)
    {
        var source = OnlineRadioButton.IsChecked == true
            ? AnalysisSourceKind.Online
            : AnalysisSourceKind.LocalFile;
        // Only the text box for the selected mode is read. Checking the input is left to the
        // analyzer, whose exceptions reach ShowError.
        var input = source == AnalysisSourceKind.Online
            ? UrlTextBox.Text
            : LocalFileTextBox.Text;

        try
        {
            SetAnalyzeBusy(true);
            // CancellationToken.None means the UI offers no way to stop a running analysis.
            _lastResult = await _analyzer.AnalyzeAsync(new AnalysisRequest(source, input), CancellationToken.None);
            DisplayAnalysisResult();
            ApplyLicenseGate();

            // Only online analyses are copied into the submission URL, since a local file path is
            // not a public URL.
            if (_lastResult.SourceKind == AnalysisSourceKind.Online)
            {
                SubmissionUrlTextBox.Text = _lastResult.Source;
            }
        }
        catch (Exception ex)
        {
            // On failure _lastResult keeps its previous value, because the assignment above never
            // completed.
            ShowError(ex.Message);
        }
        finally
        {
            SetAnalyzeBusy(false);
        }
    }

    private void BrowseFileButton_OnClick(object sender, System.Windows.RoutedEventArgs e)
    {
        // The WPF file-dialog filter uses "label|pattern" pairs. This one defines two pairs: HTML
        // files (*.html and *.htm) and all files.
        var dialog = new OpenFileDialog
        {
            Title = T("SelectHtmlFile"),
            Filter = T("HtmlFilesFilter") + "|*.html;*.htm|" + T("AllFilesFilter") + "|*.*"
        };

        if (dialog.ShowDialog(this) == true)
        {
            // Picking a file switches to local mode, so the chosen path is the one Analyze will
            // read.
            LocalRadioButton.IsChecked = true;
            LocalFileTextBox.Text = dialog.FileName;
        }
    }

    /// <summary>
    /// Every visible string is resolved at render time through T or Get(_language). A language
    /// change therefore saves the choice and redraws every view, the grids included.
    /// </summary>
    private void LanguageComboBox_OnSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
        if (LanguageComboBox.SelectedItem is not LanguageOption option)
        {
            return;
        }

        // This skips redundant saves and redraws, such as the SelectionChanged raised while the
        // constructor sets the initial selection.
        if (option.Language == _language)
        {
            return;
        }

        _language = option.Language;
        _settingsService.SaveLanguage(_language);
        ApplyLanguage();
        DisplayAnalysisResult();
        DisplayCrawlResult();
        RefreshPortalRows();
        RefreshSubmissionRows();
        ApplyLicenseGate();
    }

    private void AnalysisMode_OnChecked(object sender, System.Windows.RoutedEventArgs e)
    {
        UpdateAnalysisMode();
    }

    /// <summary>
    /// The license check comes first and may open the license dialog. Only an unlocked user then
    /// gets the "run analysis first" message.
    /// </summary>
    private void OpenAiPromptButton_OnClick(object sender, System.Windows.RoutedEventArgs e)
    {
        if (!EnsureUnlocked())
        {
            return;
        }

        if (_lastResult is null)
        {
            ShowError(T("RunAnalysisFirst"));
            return;
        }

        var prompt = _promptGenerator.BuildImprovementPrompt(_lastResult, _language);
        var promptWindow = new AiPromptWindow(prompt, _language)
        {
            Owner = this
        };
        // Show is not modal, so several prompt windows can be open beside the main window.
        promptWindow.Show();
    }

    private async void StartCrawlerButton_OnClick(object sender, System.Windows.RoutedEventArgs e)
    {
        // The page limit must parse as an integer of at least 1, and the depth as an integer of at
        // least 0. Anything else is rejected before the crawl starts.
        if (!int.TryParse(CrawlerMaxPagesTextBox.Text, out var maxPages) || maxPages < 1)
        {
            ShowError(T("ValidMaxPages"));
            return;
        }

        if (!int.TryParse(CrawlerMaxDepthTextBox.Text, out var maxDepth) || maxDepth < 0)
        {
            ShowError(T("ValidMaxDepth"));
            return;
        }

        try
        {
            SetCrawlerBusy(true);
            CrawlerStatusTextBlock.Text = T("CrawlerStarting");
            // Progress<T> captures the UI SynchronizationContext when it is created here, so
            // UpdateCrawlProgress runs on the UI thread and may touch controls.
            var progress = new Progress<CrawlProgress>(UpdateCrawlProgress);
            _lastCrawlResult = await _crawler.CrawlAsync(
                new CrawlRequest(
                    CrawlerStartUrlTextBox.Text,
                    maxPages,
                    maxDepth,
                    CrawlerIncludeSitemapCheckBox.IsChecked == true),
                progress,
                CancellationToken.None);
            // After a successful crawl the grid and summaries are redrawn. The gate is re-run so
            // the report and prompt buttons see the new non-null result.
            DisplayCrawlResult();
            ApplyLicenseGate();
        }
        catch (Exception ex)
        {
            ShowError(ex.Message);
        }
        finally
        {
            SetCrawlerBusy(false);
        }
    }

    private void OpenCrawlReportButton_OnClick(object sender, System.Windows.RoutedEventArgs e)
    {
        if (!EnsureUnlocked())
        {
            return;
        }

        if (_lastCrawlResult is null)
        {
            ShowError(T("RunCrawlFirst"));
            return;
        }

        var reportWindow = new CrawlerReportWindow(_lastCrawlResult, _language)
        {
            Owner = this
        };
        reportWindow.Show();
    }

    private void OpenCrawlPromptButton_OnClick(object sender, System.Windows.RoutedEventArgs e)
    {
        if (!EnsureUnlocked())
        {
            return;
        }

        if (_lastCrawlResult is null)
        {
            ShowError(T("RunCrawlFirst"));
            return;
        }

        var prompt = _promptGenerator.BuildCrawlImprovementPrompt(_lastCrawlResult, _language);
        var promptWindow = new AiPromptWindow(prompt, _language)
        {
            Owner = this
        };
        promptWindow.Show();
    }

    /// <summary>
    /// Replaces every occurrence of the old key in the key-file URL, so a URL ending in "old.txt"
    /// becomes "new.txt". When there was no previous key the replace is skipped, since
    /// String.Replace throws on an empty oldValue.
    /// </summary>
    private void GenerateKeyButton_OnClick(object sender, System.Windows.RoutedEventArgs e)
    {
        var previousKey = IndexNowKeyTextBox.Text.Trim();
        IndexNowKeyTextBox.Text = _submissionService.GenerateIndexNowKey();
        if (previousKey.Length > 0)
        {
            KeyLocationTextBox.Text = KeyLocationTextBox.Text.Replace(previousKey, IndexNowKeyTextBox.Text);
        }

        // Builds a default key-file URL only when the field is still blank, for example on the
        // first generation.
        FillDefaultKeyLocation();
    }

    private async void SubmitIndexNowButton_OnClick(object sender, System.Windows.RoutedEventArgs e)
    {
        if (!EnsureUnlocked())
        {
            return;
        }

        try
        {
            // Runs before submitting so a blank key-file URL is filled from the submission URL and
            // key.
            FillDefaultKeyLocation();
            SetSubmissionBusy(true);
            var result = await _submissionService.SubmitIndexNowAsync(
                SubmissionUrlTextBox.Text,
                IndexNowKeyTextBox.Text,
                KeyLocationTextBox.Text);
            // Only returned results are recorded. A thrown exception shows a message box and adds
            // no row.
            _submissionAttempts.Insert(0, result);
            RefreshSubmissionRows();
        }
        catch (Exception ex)
        {
            ShowError(ex.Message);
        }
        finally
        {
            SetSubmissionBusy(false);
        }
    }

    /// <summary>
    /// A portal can also be opened by double-clicking the grid, which ApplyLicenseGate does not
    /// disable. This EnsureUnlocked check is what guards that path.
    /// </summary>
    private void OpenSelectedPortalButton_OnClick(object sender, System.Windows.RoutedEventArgs e)
    {
        if (!EnsureUnlocked())
        {
            return;
        }

        if (PortalDataGrid.SelectedItem is PortalRow row)
        {
            // ActualUrl is used because the visible Url column holds masked text while locked.
            _submissionService.OpenUrl(row.ActualUrl);
        }
    }

    private void OpenAllPortalsButton_OnClick(object sender, System.Windows.RoutedEventArgs e)
    {
        if (!EnsureUnlocked())
        {
            return;
        }

        // Opens every portal in the list one after another, with no selection needed.
        foreach (var portal in _portalLinks)
        {
            _submissionService.OpenUrl(portal.Url);
        }
    }

    private void PortalDataGrid_OnMouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        // MouseButtonEventArgs derives from RoutedEventArgs, so the button handler can be reused
        // together with its license check.
        OpenSelectedPortalButton_OnClick(sender, e);
    }

    private void LicenseInfoButton_OnClick(object sender, System.Windows.RoutedEventArgs e)
    {
        ShowLicenseWindow();
    }

    /// <summary>
    /// The culture is set first so dates and numbers formatted afterwards use the new language. The
    /// method ends with ApplyLicenseGate because the gate rewrites several labels set here with the
    /// lock prefix; without that final call the lock icons would disappear after a language change.
    /// </summary>
    private void ApplyLanguage()
    {
        ApplyCulture();

        Title = T("WindowTitle");
        AppSubtitleTextBlock.Text = T("AppSubtitle");
        LanguageLabelTextBlock.Text = T("Language");
        LicenseInfoButton.Content = T("InfoLicense");

        AnalysisTabItem.Header = T("Analysis");
        CrawlerTabItem.Header = T("WebsiteCrawler");
        SubmissionTabItem.Header = T("SearchEngines");

        AnalyzeTitleTextBlock.Text = T("CheckWebsite");
        AnalyzeHintTextBlock.Text = T("AnalyzeHint");
        OnlineRadioButton.Content = T("Online");
        LocalRadioButton.Content = T("Local");
        UrlLabelTextBlock.Text = T("Url");
        FileLabelTextBlock.Text = T("LocalHtmlFile");
        BrowseFileButton.Content = T("Browse");
        AnalyzeButton.Content = T("RunAnalysis");
        OpenAiPromptButton.Content = T("OpenAiPrompt");
        WhatIsCheckedTitleTextBlock.Text = T("Checks");
        WhatIsCheckedTextBlock.Text = T("ChecksDescription");
        ScoreCaptionTextBlock.Text = T("SeoScore");
        IssuesTitleTextBlock.Text = T("Improvements");
        MetricsTitleTextBlock.Text = T("Metrics");
        SeverityColumn.Header = T("Severity");
        CategoryColumn.Header = T("Category");
        TitleColumn.Header = T("Issue");
        DetailColumn.Header = T("Detail");
        RecommendationColumn.Header = T("FixImprovement");
        MetricColumn.Header = T("Metric");
        ValueColumn.Header = T("Value");

        CrawlerTitleTextBlock.Text = T("CrawlWebsite");
        CrawlerHintTextBlock.Text = T("CrawlerHint");
        CrawlerStartUrlLabelTextBlock.Text = T("StartUrl");
        CrawlerMaxPagesLabelTextBlock.Text = T("MaxPages");
        CrawlerMaxDepthLabelTextBlock.Text = T("MaxDepth");
        CrawlerIncludeSitemapCheckBox.Content = T("IncludeSitemap");
        StartCrawlerButton.Content = T("StartCrawler");
        OpenCrawlReportButton.Content = T("Report");
        OpenCrawlPromptButton.Content = T("OpenWebsiteAiPrompt");
        CrawlerRulesTitleTextBlock.Text = T("CrawlerRules");
        CrawlerRulesTextBlock.Text = T("CrawlerRulesText");
        CrawlerScoreCaptionTextBlock.Text = T("AvgSeoScore");
        CrawlerResultsTitleTextBlock.Text = T("FoundPages");
        CrawlerDepthColumn.Header = T("Depth");
        CrawlerScoreColumn.Header = T("Score");
        CrawlerCriticalColumn.Header = T("Critical");
        CrawlerWarningColumn.Header = T("Warning");
        CrawlerInfoColumn.Header = T("Info");
        CrawlerLinksColumn.Header = T("Links");
        CrawlerUrlColumn.Header = T("Url");
        CrawlerTitleColumn.Header = T("TitleError");

        // Placeholders are shown only when there is no crawl result. Otherwise DisplayCrawlResult
        // owns these texts.
        if (_lastCrawlResult is null)
        {
            CrawlerSourceTextBlock.Text = T("NoCrawlYet");
            CrawlerMetaTextBlock.Text = string.Empty;
            CrawlerPagesSummaryTextBlock.Text = T("PagesDash");
            CrawlerIssuesSummaryTextBlock.Text = T("IssuesDash");
            CrawlerStatusTextBlock.Text = string.Empty;
        }

        SubmissionTitleTextBlock.Text = T("SearchEngineSubmission");
        SubmissionHintTextBlock.Text = T("SubmissionHint");
        SubmissionUrlLabelTextBlock.Text = T("PublicUrl");
        IndexKeyLabelTextBlock.Text = T("IndexNowKey");
        GenerateKeyButton.Content = T("Generate");
        KeyLocationLabelTextBlock.Text = T("KeyFileUrl");
        KeyLocationHintTextBlock.Text = T("KeyLocationHint");
        SubmitIndexNowButton.Content = T("SubmitViaIndexNow");
        ManualTitleTextBlock.Text = T("ManualPortals");
        OpenSelectedPortalButton.Content = T("OpenSelectedPortal");
        OpenAllPortalsButton.Content = T("OpenAllPortals");
        PortalListTitleTextBlock.Text = T("OfficialRoutes");
        SubmissionResultsTitleTextBlock.Text = T("Submissions");

        PortalNameColumn.Header = T("Portal");
        PortalDescriptionColumn.Header = T("Description");
        PortalUrlColumn.Header = T("Url");
        SubmissionEngineColumn.Header = T("Service");
        SubmissionStatusColumn.Header = T("Status");
        SubmissionMessageColumn.Header = T("Message");
        SubmissionEndpointColumn.Header = T("Endpoint");

        // Placeholders for the empty analysis state; the "robots.txt" and "Sitemap" prefixes are
        // literal and not translated.
        if (_lastResult is null)
        {
            ResultSourceTextBlock.Text = T("NoAnalysisYet");
            RobotsSummaryTextBlock.Text = "robots.txt: --";
            SitemapSummaryTextBlock.Text = "Sitemap: --";
        }

        ApplyLicenseGate();
    }

    /// <summary>
    /// With no result, only the score and the two grids are cleared. The source and summary
    /// placeholders are set by ApplyLanguage.
    /// </summary>
    private void DisplayAnalysisResult()
    {
        if (_lastResult is null)
        {
            ScoreTextBlock.Text = "--";
            IssuesDataGrid.ItemsSource = Array.Empty<IssueRow>();
            MetricsDataGrid.ItemsSource = Array.Empty<MetricRow>();
            return;
        }

        // The score is colored by ScoreBrush, for example 84 gets the middle brush.
        ScoreTextBlock.Text = _lastResult.Score.ToString();
        ScoreTextBlock.Foreground = ScoreBrush(_lastResult.Score);
        ResultSourceTextBlock.Text = _lastResult.Source;
        // The "g" format and N2 use the current culture set by ApplyCulture. A load time of 1.234
        // s shows with two decimals, and the size goes through FormatBytes.
        ResultMetaTextBlock.Text = $"{T("Analyzed")}: {_lastResult.AnalyzedAt.LocalDateTime:g} | " +
                                   $"{T("Load")}: {_lastResult.LoadTime.TotalSeconds:N2} s | " +
                                   $"{T("Html")}: {FormatBytes(_lastResult.PageSizeBytes)}";
        RobotsSummaryTextBlock.Text = "robots.txt: " + _lastResult.RobotsStatus.Get(_language);
        SitemapSummaryTextBlock.Text = "Sitemap: " + (_lastResult.SitemapUrl ?? T("NotFound"));

        // An empty issue list still shows a single synthetic "OK" row, so the grid is never blank
        // after an analysis. Its recommendation is masked like the real ones while locked.
        var issueRows = _lastResult.Issues.Count == 0
            ? new[]
            {
                new IssueRow(
                    "OK",
                    T("Overall"),
                    T("NoUrgentIssues"),
                    T("BaselineGood"),
                    MaskPremiumText(T("MonitorFurther")))
            }
            : _lastResult.Issues.Select(issue => new IssueRow(
                SeverityText(issue.Severity),
                issue.Category.Get(_language),
                issue.Title.Get(_language),
                issue.Detail.Get(_language),
                MaskPremiumText(issue.Recommendation.Get(_language)))).ToArray();

        IssuesDataGrid.ItemsSource = issueRows;
        MetricsDataGrid.ItemsSource = _lastResult.Metrics
            .Select(metric => new MetricRow(metric.Label.Get(_language), metric.Value.Get(_language)))
            .ToArray();
    }

    /// <summary>
    /// Rows are sorted with successful pages first, then lowest score first, then most critical
    /// issues first. For example, successful pages A (score 70, 1 critical) and B (score 70, 3
    /// critical) plus failed page C come out as B, A, C.
    /// </summary>
    private void DisplayCrawlResult()
    {
        if (_lastCrawlResult is null)
        {
            CrawlerScoreTextBlock.Text = "--";
            CrawlerResultsDataGrid.ItemsSource = Array.Empty<CrawlPageRow>();
            return;
        }

        CrawlerScoreTextBlock.Text = _lastCrawlResult.AverageScore.ToString();
        CrawlerScoreTextBlock.Foreground = ScoreBrush(_lastCrawlResult.AverageScore);
        CrawlerSourceTextBlock.Text = _lastCrawlResult.StartUrl;
        CrawlerMetaTextBlock.Text = $"{T("Host")}: {_lastCrawlResult.Host} | " +
                                    $"{T("Duration")}: {_lastCrawlResult.Duration.TotalSeconds:N1} s | " +
                                    $"{T("Depth")}: {_lastCrawlResult.MaxDepth} | " +
                                    $"{T("Limit")}: {_lastCrawlResult.MaxPages}";
        CrawlerPagesSummaryTextBlock.Text = $"{T("Pages")}: {_lastCrawlResult.SuccessfulPages} {T("Successful")}, {_lastCrawlResult.FailedPages} {T("Failed")}";
        CrawlerIssuesSummaryTextBlock.Text = $"{T("Issues")}: {_lastCrawlResult.CriticalCount} {T("CriticalLower")}, {_lastCrawlResult.WarningCount} {T("WarningsLower")}, {_lastCrawlResult.InfoCount} {T("InfoLower")}";
        CrawlerStatusTextBlock.Text = T("CrawlCompleted");
        CrawlerResultsDataGrid.ItemsSource = _lastCrawlResult.Pages
            .OrderBy(page => page.IsSuccessful ? 0 : 1)
            .ThenBy(page => page.Score)
            .ThenByDescending(page => page.CriticalCount)
            .Select(page => new CrawlPageRow(
                page.Depth,
                page.IsSuccessful ? page.Score.ToString() : "--",
                page.CriticalCount,
                page.WarningCount,
                page.InfoCount,
                page.DiscoveredInternalLinks,
                page.Url,
                _licenseState.IsUnlocked
                    ? page.Error ?? page.Analysis?.PageTitle ?? T("Untitled")
                    : T("LockedValue")))
            .ToArray();
    }

    /// <summary>
    /// Called through Progress&lt;T&gt; on the UI thread for each report the crawler sends. It
    /// overwrites the status line until DisplayCrawlResult sets the completed text.
    /// </summary>
    private void UpdateCrawlProgress(CrawlProgress progress)
    {
        CrawlerStatusTextBlock.Text = $"{T("Analyzing")}: {progress.CurrentUrl} | {T("Processed")}: {progress.ProcessedPages} | {T("Queued")}: {progress.QueuedUrls}";
    }

    private void RefreshPortalRows()
    {
        PortalDataGrid.ItemsSource = _portalLinks
            .Select(portal => new PortalRow(
                portal.Name.Get(_language),
                portal.Description.Get(_language),
                _licenseState.IsUnlocked ? portal.Url : T("LockedValue"),
                portal.Url))
            .ToArray();
    }

    private void RefreshSubmissionRows()
    {
        SubmissionResultsDataGrid.ItemsSource = _submissionAttempts
            .Select(attempt => new SubmissionRow(
                attempt.Engine.Get(_language),
                attempt.Status.Get(_language),
                attempt.Message.Get(_language),
                attempt.Endpoint))
            .ToArray();
    }

    private void UpdateAnalysisMode()
    {
        // Returns early while any of these controls is still null, which can happen when a Checked
        // event fires during InitializeComponent before they are created.
        if (UrlTextBox is null || LocalFileTextBox is null || BrowseFileButton is null)
        {
            return;
        }

        var online = OnlineRadioButton.IsChecked == true;
        UrlTextBox.IsEnabled = online;
        LocalFileTextBox.IsEnabled = !online;
        // Same rule as SetAnalyzeBusy: Browse is enabled only in local mode and while no analysis
        // is running.
        BrowseFileButton.IsEnabled = !online && !_isAnalyzing;
    }

    private void FillDefaultKeyLocation()
    {
        // Fills the field only when it is blank, a key exists and the submission URL parses as
        // absolute.
        if (!string.IsNullOrWhiteSpace(KeyLocationTextBox.Text) ||
            string.IsNullOrWhiteSpace(IndexNowKeyTextBox.Text) ||
            !Uri.TryCreate(SubmissionUrlTextBox.Text.Trim(), UriKind.Absolute, out var uri))
        {
            return;
        }

        // GetLeftPart(Authority) keeps the scheme, host and any non-default port but drops the
        // path. A page URL with key "k1" becomes that origin followed by "/k1.txt".
        KeyLocationTextBox.Text = $"{uri.GetLeftPart(UriPartial.Authority)}/{IndexNowKeyTextBox.Text.Trim()}.txt";
    }

    /// <summary>
    /// Each SetXBusy method ends with ApplyLicenseGate, because the enabled state of the gated
    /// buttons depends on the busy flags.
    /// </summary>
    private void SetAnalyzeBusy(bool isBusy)
    {
        _isAnalyzing = isBusy;
        AnalyzeButton.IsEnabled = !isBusy;
        BrowseFileButton.IsEnabled = !isBusy && LocalRadioButton.IsChecked == true;
        AnalyzeProgressBar.Visibility = isBusy ? Visibility.Visible : Visibility.Hidden;
        ApplyLicenseGate();
    }

    /// <summary>
    /// Submission busy also disables both portal buttons through the gate, not just the IndexNow
    /// button.
    /// </summary>
    private void SetSubmissionBusy(bool isBusy)
    {
        _isSubmitting = isBusy;
        GenerateKeyButton.IsEnabled = !isBusy;
        SubmissionProgressBar.Visibility = isBusy ? Visibility.Visible : Visibility.Hidden;
        ApplyLicenseGate();
    }

    private void SetCrawlerBusy(bool isBusy)
    {
        _isCrawling = isBusy;
        StartCrawlerButton.IsEnabled = !isBusy;
        CrawlerStartUrlTextBox.IsEnabled = !isBusy;
        CrawlerMaxPagesTextBox.IsEnabled = !isBusy;
        CrawlerMaxDepthTextBox.IsEnabled = !isBusy;
        CrawlerIncludeSitemapCheckBox.IsEnabled = !isBusy;
        CrawlerProgressBar.Visibility = isBusy ? Visibility.Visible : Visibility.Hidden;
        ApplyLicenseGate();
    }

    /// <summary>
    /// Runs after every change to the license state, a busy flag or a stored result. When locked,
    /// each gated button gets the lock prefix, is disabled and gets a tooltip. When unlocked, a
    /// button is enabled only if its own operation is idle and, for the report and prompt buttons,
    /// a result exists.
    /// </summary>
    private void ApplyLicenseGate()
    {
        bool unlocked = _licenseState.IsUnlocked;
        LicenseInfoButton.Content = unlocked ? T("LicenseUnlockedButton") : LockIcon + T("LicenseLockedButton");
        LicenseInfoButton.ToolTip = unlocked ? T("LicenseStatusUnlocked") : T("LicenseRequired");

        OpenAiPromptButton.Content = LockedLabel(T("OpenAiPrompt"));
        OpenCrawlReportButton.Content = LockedLabel(T("Report"));
        OpenCrawlPromptButton.Content = LockedLabel(T("OpenWebsiteAiPrompt"));
        SubmitIndexNowButton.Content = LockedLabel(T("SubmitViaIndexNow"));
        OpenSelectedPortalButton.Content = LockedLabel(T("OpenSelectedPortal"));
        OpenAllPortalsButton.Content = LockedLabel(T("OpenAllPortals"));
        CrawlerTitleColumn.Header = LockedLabel(T("TitleError"));
        PortalUrlColumn.Header = LockedLabel(T("Url"));
        RecommendationColumn.Header = LockedLabel(T("FixImprovement"));

        OpenAiPromptButton.IsEnabled = !_isAnalyzing && unlocked && _lastResult is not null;
        OpenCrawlReportButton.IsEnabled = !_isCrawling && unlocked && _lastCrawlResult is not null;
        OpenCrawlPromptButton.IsEnabled = !_isCrawling && unlocked && _lastCrawlResult is not null;
        SubmitIndexNowButton.IsEnabled = !_isSubmitting && unlocked;
        OpenSelectedPortalButton.IsEnabled = !_isSubmitting && unlocked;
        OpenAllPortalsButton.IsEnabled = !_isSubmitting && unlocked;

        SetLicenseToolTip(OpenAiPromptButton, unlocked);
        SetLicenseToolTip(OpenCrawlReportButton, unlocked);
        SetLicenseToolTip(OpenCrawlPromptButton, unlocked);
        SetLicenseToolTip(SubmitIndexNowButton, unlocked);
        SetLicenseToolTip(OpenSelectedPortalButton, unlocked);
        SetLicenseToolTip(OpenAllPortalsButton, unlocked);
    }

    /// <summary>
    /// If the license is locked, opens the modal license window and then returns the possibly
    /// updated state. A user who unlocks inside the dialog continues with the same click.
    /// </summary>
    private bool EnsureUnlocked()
    {
        if (_licenseState.IsUnlocked)
        {
            return true;
        }

        ShowLicenseWindow();
        return _licenseState.IsUnlocked;
    }

    /// <summary>
    /// ShowDialog blocks until the window closes. The handler updates the state and redraws every
    /// view that masks content, so an unlocked state reveals the masked text at once.
    /// </summary>
    private void ShowLicenseWindow()
    {
        var window = new LicenseInfoWindow(_licenseService, _licenseState, _language)
        {
            Owner = this
        };
        window.LicenseStateChanged += (_, state) =>
        {
            _licenseState = state;
            ApplyLicenseGate();
            DisplayAnalysisResult();
            DisplayCrawlResult();
            RefreshPortalRows();
            RefreshSubmissionRows();
        };
        window.ShowDialog();
    }

    /// <summary>
    /// While locked, LockedLabel prefixes the lock icon, for example "Report" becomes "🔒 Report".
    /// </summary>
    private string LockedLabel(string text)
    {
        return _licenseState.IsUnlocked ? text : LockIcon + text;
    }

    /// <summary>
    /// While locked, MaskPremiumText replaces the whole text with the locked placeholder.
    /// </summary>
    private string MaskPremiumText(string text)
    {
        return _licenseState.IsUnlocked ? text : T("LockedValue");
    }

    private void SetLicenseToolTip(System.Windows.Controls.Button button, bool unlocked)
    {
        // A null tooltip removes the hint once the license is unlocked.
        button.ToolTip = unlocked ? null : T("LicenseRequired");
    }

    private string SeverityText(SeoIssueSeverity severity)
    {
        // Any severity other than Critical or Warning is shown as Info.
        return severity switch
        {
            SeoIssueSeverity.Critical => T("Critical"),
            SeoIssueSeverity.Warning => T("Warning"),
            _ => T("Info")
        };
    }

    private static System.Windows.Media.Brush ScoreBrush(int score)
    {
        // Three bands: 85 and above, 65 to 84, and below 65. A new brush is created on every call.
        return score switch
        {
            >= 85 => new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(16, 185, 129)),
            >= 65 => new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(245, 158, 11)),
            _ => new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(239, 68, 68))
        };
    }

    /// <summary>
    /// Divides by 1024 until the value is under 1024 or the GB unit is reached. For example, 1536
    /// bytes gives 1.5 KB and 5 GB of bytes stays in GB, while negative values stay in B. N1 uses
    /// the current culture's decimal separator.
    /// </summary>
    private static string FormatBytes(long bytes)
    {
        string[] units = ["B", "KB", "MB", "GB"];
        double size = bytes;
        var index = 0;
        while (size >= 1024 && index < units.Length - 1)
        {
            size /= 1024;
            index++;
        }

        return $"{size:N1} {units[index]}";
    }

    private void ShowError(string message)
    {
        // All errors use the same fixed caption and a warning icon.
        MessageBox.Show(this, message, "BravoTia", MessageBoxButton.OK, MessageBoxImage.Warning);
    }

    private string T(string key)
    {
        // Every UI string lookup goes through here with the current _language, so the text follows
        // the language at the time of the call.
        return AppLocalization.Text(_language, key);
    }

    private void ApplyCulture()
    {
        var culture = AppLocalization.CultureFor(_language);
        CultureInfo.CurrentCulture = culture;
        CultureInfo.CurrentUICulture = culture;
        System.Threading.Thread.CurrentThread.CurrentCulture = culture;
        System.Threading.Thread.CurrentThread.CurrentUICulture = culture;
        // The window's Language drives WPF's own formatting in bindings, separate from
        // CultureInfo.
        Language = Markup.XmlLanguage.GetLanguage(culture.IetfLanguageTag);
        // Mirrors the whole window layout for right-to-left languages.
        FlowDirection = AppLocalization.IsRightToLeft(_language)
            ? System.Windows.FlowDirection.RightToLeft
            : System.Windows.FlowDirection.LeftToRight;
    }

    private sealed record LanguageOption(string Label, AppLanguage Language)
    {
        /// <summary>
        /// Returns Label so the combo box shows the language name without a display template.
        /// </summary>
        public override string ToString()
        {
            return Label;
        }
    }

    /// <summary>
    /// IssueRow and the other row records hold strings that are already localized and masked, so
    /// the grids need no converters; they are rebuilt on every render.
    /// </summary>
    private sealed record IssueRow(string Severity, string Category, string Title, string Detail, string Recommendation);

    private sealed record MetricRow(string Label, string Value);

    /// <summary>
    /// Url is the text shown in the grid (masked while locked), and ActualUrl is the address that
    /// is opened.
    /// </summary>
    private sealed record PortalRow(string Name, string Description, string Url, string ActualUrl);

    private sealed record SubmissionRow(string Engine, string Status, string Message, string Endpoint);

    /// <summary>
    /// Score is a string so failed pages can show "--". TitleOrError holds the error, the page
    /// title or the locked placeholder.
    /// </summary>
    private sealed record CrawlPageRow(
        int Depth,
        string Score,
        int Critical,
        int Warning,
        int Info,
        int Links,
        string Url,
        string TitleOrError);
}
