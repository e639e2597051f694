/*
 * Scores one HTML page for search-engine readiness. The page comes either from an HTTP(S) URL,
 * fetched with redirects followed by hand, or from a local file decoded as UTF-8. AnalyzeAsync
 * times only the fetch or file read, hands the HTML to HtmlDocumentFacts.FromHtml, and for online
 * pages probes robots.txt and the sitemap before BuildResult runs the checks. Every check reports
 * through one local AddIssue delegate, which records a bilingual issue and subtracts its penalty
 * from a score that starts at 100 and is clamped to 0..100. The result carries the issues, sorted
 * by severity and then by penalty, plus a fixed list of bilingual metrics.
 */
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.RegularExpressions;
using BravoTia.App.Models;

namespace BravoTia.App.Services;

/// <summary>
/// Owns one HttpClient for the life of the instance. The page fetch and the robots.txt, sitemap and
/// child-sitemap requests all go through it, so its settings apply to every request the analyzer
/// makes: no automatic redirects, a 20-second timeout and fixed headers.
/// </summary>
public sealed class SeoAnalyzerService
{
    /// <summary>
    /// Shared by FetchWithRedirectsAsync and the discovery methods. Its handler does not follow
    /// redirects, so a robots.txt or sitemap URL that answers with a 301 is treated like any other
    /// non-success response: the robots status shows the 301 code and the sitemap counts as not
    /// found.
    /// </summary>
    private readonly HttpClient _httpClient;

    public SeoAnalyzerService()
    {
        // Automatic redirects are off so that FetchWithRedirectsAsync sees each 3xx response
        // itself and can record every hop with its status code. With them on, the hop list and the
        // temporary-redirect and HTTPS-to-HTTP checks would have nothing to inspect.
        _httpClient = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false })
        {
            // The timeout applies to each request separately, so a chain of redirects can take
            // longer than 20 seconds in total. A timeout surfaces as TaskCanceledException, which
            // the discovery methods swallow as long as the caller's own token was not cancelled.
            Timeout = TimeSpan.FromSeconds(20)
        };
        _httpClient.DefaultRequestHeaders.UserAgent.ParseAdd("BravoTia/1.0");
        // Added to the default headers, so they go out on every request from this client,
        // including the robots.txt and sitemap requests.
        _httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("text/html"));
    }

    /// <summary>
    /// Throws ArgumentException for a blank or invalid address and FileNotFoundException for a
    /// missing local file. Network errors from the page fetch propagate to the caller; only the
    /// later robots.txt and sitemap requests have their failures caught. The caller's token flows
    /// into every request and file read.
    /// </summary>
    public async Task<SeoAnalysisResult> AnalyzeAsync(AnalysisRequest request, CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(request.Address))
        {
            throw new ArgumentException("Bitte gib eine URL oder lokale HTML-Datei an.");
        }

        // Started before the fetch and stopped before parsing. LoadTime therefore covers the whole
        // redirect chain and the body download (or the file read), but not HTML parsing or the
        // robots/sitemap discovery.
        var stopwatch = Stopwatch.StartNew();
        Uri? pageUri = null;
        HttpStatusCode? statusCode = null;
        HttpFetchResult? fetch = null;
        long byteCount;
        string html;

        // Any source kind other than Online is treated as a local path. pageUri, statusCode and
        // fetch then stay null, and the checks use that to skip HTTP-only rules.
        if (request.SourceKind == AnalysisSourceKind.Online)
        {
            var initialUri = NormalizeUrl(request.Address);
            fetch = await FetchWithRedirectsAsync(initialUri, cancellationToken);

            // The final URL after all redirects, not the typed one, becomes the page URI. The
            // HTTPS check, the canonical comparison and robots/sitemap discovery all run against
            // it.
            pageUri = fetch.FinalUri;
            statusCode = fetch.StatusCode;
            html = fetch.Html;
            // ByteCount is the size after gzip/Brotli decoding, not the number of bytes sent over
            // the wire.
            byteCount = fetch.ByteCount;
        }
        else
        {
            // Strips surrounding double quotes and spaces, as in a path pasted in quoted form,
            // before the existence check.
            var path = request.Address.Trim('"', ' ');
            if (!File.Exists(path))
            {
                throw new FileNotFoundException("Die lokale HTML-Datei wurde nicht gefunden.", path);
            }

            var bytes = await File.ReadAllBytesAsync(path, cancellationToken);
            // Local files are always decoded as UTF-8, whatever charset the page declares.
            // byteCount keeps the raw file length.
            html = Encoding.UTF8.GetString(bytes);
            byteCount = bytes.Length;
        }

        // Stopping here keeps parsing and discovery out of the 2.5-second and 5-second load-time
        // thresholds checked in AddTechnicalIssues.
        stopwatch.Stop();

        // pageUri is null for local files, so FromHtml gets no base URL to work with.
        var facts = HtmlDocumentFacts.FromHtml(html, pageUri);
        // Local files get a placeholder discovery record and trigger no network request. Online
        // pages send the robots.txt and sitemap requests here, after the timer has stopped.
        var discovery = pageUri is null ? WebDiscoveryInfo.Local() : await DiscoverWebFilesAsync(pageUri, cancellationToken);

        return BuildResult(request, pageUri, statusCode, facts, discovery, stopwatch.Elapsed, byteCount, fetch);
    }

    /// <summary>
    /// Runs every checker against one shared score and issue list, then assembles the result.
    /// Example: a reachable HTTPS page missing its title (15), meta description (12) and H1 (10)
    /// scores 100 − 37 = 63 before any other penalty. Penalties are only summed, so enough issues
    /// drive the raw score below zero until the clamp caps it at 0.
    /// </summary>
    private SeoAnalysisResult BuildResult(
        AnalysisRequest request,
        Uri? pageUri,
        HttpStatusCode? statusCode,
        HtmlDocumentFacts facts,
        WebDiscoveryInfo discovery,
        TimeSpan loadTime,
        long byteCount,
        HttpFetchResult? fetch)
    {
        var score = 100;
        var issues = new List<SeoIssue>();

        // A local function so that it can write to the captured score and issues; it is passed to
        // the static checkers as a ten-parameter Action. Score changes only happen here, and each
        // recorded issue carries the penalty that was subtracted. The Penalty values of the issue
        // list therefore always add up to 100 minus the unclamped score.
        void AddIssue(
            SeoIssueSeverity severity,
            string categoryDe,
            string categoryEn,
            string titleDe,
            string titleEn,
            string detailDe,
            string detailEn,
            string recommendationDe,
            string recommendationEn,
            int penalty)
        {
            score -= penalty;
            issues.Add(new SeoIssue
            {
                Severity = severity,
                Category = new LocalizedText(categoryDe, categoryEn),
                Title = new LocalizedText(titleDe, titleEn),
                Detail = new LocalizedText(detailDe, detailEn),
                Recommendation = new LocalizedText(recommendationDe, recommendationEn),
                Penalty = penalty
            });
        }

        // Only online fetches have a status. FetchWithRedirectsAsync follows 301/302/303/307/308
        // itself, so a 3xx that reaches this check is one it does not follow, such as 304, or a
        // redirect without a Location header. Most hits will be 4xx or 5xx.
        if (statusCode is not null && ((int)statusCode < 200 || (int)statusCode >= 300))
        {
            AddIssue(
                SeoIssueSeverity.Critical,
                "Technik",
                "Technical",
                "HTTP-Status ist nicht erfolgreich",
                "HTTP status is not successful",
                $"Der Server antwortet mit {(int)statusCode} {statusCode}.",
                $"The server responds with {(int)statusCode} {statusCode}.",
                "Behebe Weiterleitungen, Fehlerseiten oder Serverprobleme, bevor die Seite indexiert werden soll.",
                "Fix redirects, error pages, or server issues before asking search engines to index the page.",
                15);
        }

        if (pageUri is not null && !string.Equals(pageUri.Scheme, Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase))
        {
            AddIssue(
                SeoIssueSeverity.Critical,
                "Sicherheit",
                "Security",
                "HTTPS fehlt",
                "HTTPS is missing",
                "Die analysierte URL verwendet kein HTTPS.",
                "The analyzed URL does not use HTTPS.",
                "Leite die Seite dauerhaft auf HTTPS um und aktualisiere interne Links sowie Canonical-URLs.",
                "Redirect the page permanently to HTTPS and update internal links plus canonical URLs.",
                8);
        }

        // The call order only decides the order in which issues are appended. The later
        // OrderBy/ThenByDescending sort is stable, so that order still breaks ties between issues
        // with equal severity and penalty.
        AddHttpResponseIssues(fetch, discovery, AddIssue);
        AddTitleIssues(facts, AddIssue);
        AddDescriptionIssues(facts, AddIssue);
        AddHeadingIssues(facts, AddIssue);
        AddImageIssues(facts, AddIssue);
        AddRobotsAndSnippetIssues(facts, fetch, AddIssue);
        AddAdvancedTechnicalIssues(facts, pageUri, fetch, discovery, AddIssue);
        AddNegativeSeoIssues(facts, AddIssue);
        AddTechnicalIssues(facts, pageUri, discovery, loadTime, byteCount, AddIssue);
        AddContentIssues(facts, AddIssue);

        // Example: penalties totalling 130 give −30, which is reported as 0.
        score = Math.Clamp(score, 0, 100);

        // Source prefers the final fetched URL; for local files it falls back to the absolute form
        // of the trimmed path, resolved against the current directory when relative. Issues are
        // sorted by the underlying value of Severity, then with the highest penalty first.
        return new SeoAnalysisResult
        {
            Source = fetch?.FinalUri.ToString() ?? pageUri?.ToString() ?? Path.GetFullPath(request.Address.Trim().Trim('"')),
            SourceKind = request.SourceKind,
            StatusCode = statusCode,
            Score = score,
            LoadTime = loadTime,
            PageSizeBytes = byteCount,
            PageTitle = facts.Title,
            MetaDescription = facts.MetaDescription,
            SitemapUrl = discovery.SitemapUrl,
            RobotsStatus = discovery.RobotsStatus,
            Issues = issues
                .OrderBy(issue => issue.Severity)
                .ThenByDescending(issue => issue.Penalty)
                .ToList(),
            Metrics = BuildMetrics(facts, statusCode, discovery, loadTime, byteCount, fetch),
            InternalLinkUrls = facts.InternalLinkUrls
        };
    }

    /// <summary>
    /// A missing or blank title adds one critical 15-point issue and returns early, so it is never
    /// also reported as short, duplicated or misplaced. Otherwise a title of 30 to 60 characters
    /// inclusive passes the length rule; 25 characters cost 6 as too short and 72 cost 6 as too
    /// long.
    /// </summary>
    private static void AddTitleIssues(
        HtmlDocumentFacts facts,
        Action<SeoIssueSeverity, string, string, string, string, string, string, string, string, int> addIssue)
    {
        if (string.IsNullOrWhiteSpace(facts.Title))
        {
            addIssue(
                SeoIssueSeverity.Critical,
                "Snippet",
                "Snippet",
                "Seitentitel fehlt",
                "Page title is missing",
                "Im HTML wurde kein <title>-Element gefunden.",
                "No <title> element was found in the HTML.",
                "Ergänze einen eindeutigen Titel mit Hauptkeyword und Nutzenversprechen.",
                "Add a unique title containing the main keyword and value proposition.",
                15);
            return;
        }

        // Checked alongside the length rules below, so a page can lose points both for duplicate
        // title tags and for the length of the extracted title.
        if (facts.TitleCount > 1)
        {
            addIssue(
                SeoIssueSeverity.Warning,
                "Snippet",
                "Snippet",
                "Mehrere Title-Tags gefunden",
                "Multiple title tags found",
                $"Im HTML wurden {facts.TitleCount} <title>-Elemente erkannt.",
                $"{facts.TitleCount} <title> elements were detected in the HTML.",
                "Lasse genau einen Title im <head> stehen, damit Suchmaschinen ein eindeutiges Signal erhalten.",
                "Keep exactly one title in the <head> so search engines receive one clear signal.",
                7);
        }

        // A title present but outside <head> is critical and costs 10, the largest title penalty
        // after a missing title.
        if (!facts.TitleInHead)
        {
            addIssue(
                SeoIssueSeverity.Critical,
                "Snippet",
                "Snippet",
                "Title liegt nicht im Head",
                "Title is not in the head",
                "Der Title wurde nicht innerhalb des <head>-Bereichs erkannt.",
                "The title was not detected inside the <head> section.",
                "Verschiebe das <title>-Element in den Head und halte den Head HTML-valide.",
                "Move the <title> element into the head and keep the head valid HTML.",
                10);
        }

        // Title cannot be blank here because of the early return above. The two length branches
        // are exclusive, so at most one of them fires.
        if (facts.Title.Length < 30)
        {
            addIssue(
                SeoIssueSeverity.Warning,
                "Snippet",
                "Snippet",
                "Seitentitel ist sehr kurz",
                "Page title is very short",
                $"Der Titel hat nur {facts.Title.Length} Zeichen.",
                $"The title has only {facts.Title.Length} characters.",
                "Ziele auf etwa 30 bis 60 Zeichen und beschreibe die Seite konkreter.",
                "Aim for about 30 to 60 characters and describe the page more specifically.",
                6);
        }
        else if (facts.Title.Length > 60)
        {
            addIssue(
                SeoIssueSeverity.Warning,
                "Snippet",
                "Snippet",
                "Seitentitel ist lang",
                "Page title is long",
                $"Der Titel hat {facts.Title.Length} Zeichen und kann in Suchergebnissen abgeschnitten werden.",
                $"The title has {facts.Title.Length} characters and may be truncated in search results.",
                "Kürze den Titel auf die wichtigste Aussage und platziere das Hauptkeyword früh.",
                "Shorten the title to the core message and place the main keyword early.",
                6);
        }

        // Only compared when an H1 text exists. An overlap of 0.2 is flagged and shown as about 20
        // % by the P0 format under the current culture; 0.25 exactly passes.
        if (!string.IsNullOrWhiteSpace(facts.FirstH1Text) && facts.TitleH1Overlap < 0.25)
        {
            addIssue(
                SeoIssueSeverity.Info,
                "Relevanz",
                "Relevance",
                "Title und H1 passen kaum zusammen",
                "Title and H1 barely align",
                $"Title und H1 teilen nur etwa {facts.TitleH1Overlap:P0} der wichtigen Wörter.",
                $"Title and H1 share only about {facts.TitleH1Overlap:P0} of important words.",
                "Formuliere Title und H1 so, dass beide dasselbe Hauptthema tragen, ohne identisch kopiert zu wirken.",
                "Adjust title and H1 so both carry the same main topic without being copied verbatim.",
                4);
        }
    }

    /// <summary>
    /// Same shape as the title checks. A missing description returns early with a critical 12-point
    /// issue. A present description passes the length rule only at 70 to 160 characters inclusive,
    /// so 65 characters cost 5 as short.
    /// </summary>
    private static void AddDescriptionIssues(
        HtmlDocumentFacts facts,
        Action<SeoIssueSeverity, string, string, string, string, string, string, string, string, int> addIssue)
    {
        if (string.IsNullOrWhiteSpace(facts.MetaDescription))
        {
            addIssue(
                SeoIssueSeverity.Critical,
                "Snippet",
                "Snippet",
                "Meta Description fehlt",
                "Meta description is missing",
                "Es wurde keine Meta Description gefunden.",
                "No meta description was found.",
                "Schreibe eine prägnante Beschreibung mit Suchintention, Nutzen und Handlungsimpuls.",
                "Write a concise description with search intent, value, and a clear reason to click.",
                12);
            return;
        }

        // Reported in addition to any length issue, so a short, duplicated description costs 7 +
        // 5.
        if (facts.MetaDescriptionCount > 1)
        {
            addIssue(
                SeoIssueSeverity.Warning,
                "Snippet",
                "Snippet",
                "Mehrere Meta Descriptions",
                "Multiple meta descriptions",
                $"Es wurden {facts.MetaDescriptionCount} Description-Tags gefunden.",
                $"{facts.MetaDescriptionCount} description tags were found.",
                "Entferne Duplikate und behalte genau eine eindeutige Meta Description im Head.",
                "Remove duplicates and keep exactly one unique meta description in the head.",
                7);
        }

        if (facts.MetaDescription.Length < 70)
        {
            addIssue(
                SeoIssueSeverity.Warning,
                "Snippet",
                "Snippet",
                "Meta Description ist kurz",
                "Meta description is short",
                $"Die Beschreibung hat {facts.MetaDescription.Length} Zeichen.",
                $"The description has {facts.MetaDescription.Length} characters.",
                "Nutze den verfügbaren Platz, um Inhalt und Nutzen klarer zu erklären.",
                "Use the available space to explain the content and benefit more clearly.",
                5);
        }
        else if (facts.MetaDescription.Length > 160)
        {
            addIssue(
                SeoIssueSeverity.Warning,
                "Snippet",
                "Snippet",
                "Meta Description ist lang",
                "Meta description is long",
                $"Die Beschreibung hat {facts.MetaDescription.Length} Zeichen.",
                $"The description has {facts.MetaDescription.Length} characters.",
                "Kürze die Description, damit die wichtigste Aussage im Suchergebnis sichtbar bleibt.",
                "Shorten the description so the most important message remains visible in search results.",
                5);
        }

        // Both strings are trimmed and compared ignoring case, so "Shop " and "shop" count as
        // identical. Only an exact repeat is caught, not a near copy.
        if (!string.IsNullOrWhiteSpace(facts.Title)
            && string.Equals(facts.Title.Trim(), facts.MetaDescription.Trim(), StringComparison.OrdinalIgnoreCase))
        {
            addIssue(
                SeoIssueSeverity.Warning,
                "Snippet",
                "Snippet",
                "Title und Description sind identisch",
                "Title and description are identical",
                "Die Meta Description wiederholt den Seitentitel exakt.",
                "The meta description repeats the page title exactly.",
                "Nutze die Description für eine eigene Kurzantwort mit Nutzen, Kontext und Klickgrund.",
                "Use the description for its own short answer with value, context, and a reason to click.",
                5);
        }
    }

    /// <summary>
    /// Zero H1 elements are critical (10) and more than one is a warning (5); the branches are
    /// exclusive. The missing-H2 rule needs more than 250 words, so 240 words with no H2 pass,
    /// while 260 words with no H2 cost 3.
    /// </summary>
    private static void AddHeadingIssues(
        HtmlDocumentFacts facts,
        Action<SeoIssueSeverity, string, string, string, string, string, string, string, string, int> addIssue)
    {
        if (facts.H1Count == 0)
        {
            addIssue(
                SeoIssueSeverity.Critical,
                "Struktur",
                "Structure",
                "H1-Überschrift fehlt",
                "H1 heading is missing",
                "Die Seite hat keine H1.",
                "The page has no H1.",
                "Füge genau eine klare H1 hinzu, die Thema und Suchintention der Seite trägt.",
                "Add one clear H1 that reflects the page topic and search intent.",
                10);
        }
        else if (facts.H1Count > 1)
        {
            addIssue(
                SeoIssueSeverity.Warning,
                "Struktur",
                "Structure",
                "Mehrere H1-Überschriften",
                "Multiple H1 headings",
                $"Die Seite enthält {facts.H1Count} H1-Elemente.",
                $"The page contains {facts.H1Count} H1 elements.",
                "Reduziere die Hauptüberschrift auf eine H1 und nutze H2/H3 für Unterabschnitte.",
                "Reduce the main heading to one H1 and use H2/H3 for subsections.",
                5);
        }

        if (facts.H2Count == 0 && facts.WordCount > 250)
        {
            addIssue(
                SeoIssueSeverity.Info,
                "Struktur",
                "Structure",
                "Unterüberschriften fehlen",
                "Subheadings are missing",
                "Bei längeren Inhalten wurden keine H2-Abschnitte erkannt.",
                "No H2 sections were detected for longer content.",
                "Gliedere den Inhalt mit H2-Überschriften, damit Nutzer und Suchmaschinen die Seite schneller verstehen.",
                "Structure the content with H2 headings so users and search engines can understand it faster.",
                3);
        }

        // A flat 3 points however many skips are counted; the count only appears in the message.
        if (facts.HeadingOrderSkipCount > 0)
        {
            addIssue(
                SeoIssueSeverity.Info,
                "Struktur",
                "Structure",
                "Überschriften-Hierarchie springt",
                "Heading hierarchy skips levels",
                $"{facts.HeadingOrderSkipCount} Überschriften springen um mehr als eine Ebene.",
                $"{facts.HeadingOrderSkipCount} headings skip more than one level.",
                "Ordne Überschriften logisch: H1, dann H2, darunter H3. Nutze keine Überschrift nur wegen ihrer Optik.",
                "Order headings logically: H1, then H2, then H3. Do not choose heading levels only for visual styling.",
                3);
        }
    }

    /// <summary>
    /// Pages without images return immediately, so none of the image checks can fire on them.
    /// </summary>
    private static void AddImageIssues(
        HtmlDocumentFacts facts,
        Action<SeoIssueSeverity, string, string, string, string, string, string, string, string, int> addIssue)
    {
        if (facts.ImageCount == 0)
        {
            return;
        }

        // The penalty grows with the count but is capped: 1 missing alt costs 4, 5 cost 8, and 7
        // or more cost the maximum of 10.
        if (facts.MissingAltImageCount > 0)
        {
            addIssue(
                SeoIssueSeverity.Warning,
                "Bilder",
                "Images",
                "Alt-Texte fehlen",
                "Alt text is missing",
                $"{facts.MissingAltImageCount} von {facts.ImageCount} Bildern haben kein Alt-Attribut.",
                $"{facts.MissingAltImageCount} of {facts.ImageCount} images have no alt attribute.",
                "Beschreibe relevante Bilder kurz und natürlich; dekorative Bilder können ein leeres Alt-Attribut behalten.",
                "Describe relevant images briefly and naturally; decorative images may keep an empty alt attribute.",
                Math.Min(10, 3 + facts.MissingAltImageCount));
        }

        // Fires only when every image has an empty alt. If even one image lacks the attribute
        // entirely, EmptyAltImageCount is below ImageCount and this issue is skipped, while the
        // missing-alt issue above still fires.
        if (facts.EmptyAltImageCount > 0 && facts.EmptyAltImageCount == facts.ImageCount)
        {
            addIssue(
                SeoIssueSeverity.Warning,
                "Bilder",
                "Images",
                "Alle Alt-Texte sind leer",
                "All alt texts are empty",
                "Alle Bilder haben leere Alt-Attribute.",
                "All images have empty alt attributes.",
                "Prüfe, welche Bilder Inhalt tragen, und gib diesen Bildern beschreibende Alt-Texte.",
                "Review which images carry meaning and add descriptive alt text to those images.",
                6);
        }

        // A flat 3 points regardless of how many long alt texts were counted.
        if (facts.LongAltImageCount > 0)
        {
            addIssue(
                SeoIssueSeverity.Info,
                "Bilder",
                "Images",
                "Alt-Texte sind sehr lang",
                "Alt text is very long",
                $"{facts.LongAltImageCount} Bilder haben Alt-Texte über 125 Zeichen.",
                $"{facts.LongAltImageCount} images have alt text over 125 characters.",
                "Kürze Alt-Texte auf eine natürliche Bildbeschreibung und vermeide Keyword-Listen.",
                "Shorten alt text to a natural image description and avoid keyword lists.",
                3);
        }

        if (facts.MissingImageSourceCount > 0)
        {
            addIssue(
                SeoIssueSeverity.Warning,
                "Bilder",
                "Images",
                "Bildquellen fehlen",
                "Image sources are missing",
                $"{facts.MissingImageSourceCount} img-Tags haben keine verwertbare src.",
                $"{facts.MissingImageSourceCount} img tags have no usable src.",
                "Entferne kaputte Bild-Tags oder setze gültige Quellen, damit keine leeren Medien geladen werden.",
                "Remove broken image tags or add valid sources so empty media is not loaded.",
                5);
        }

        // Filed under Performance rather than Images, since missing dimensions affect layout
        // shifts; flat 3 points.
        if (facts.MissingImageDimensionsCount > 0)
        {
            addIssue(
                SeoIssueSeverity.Info,
                "Performance",
                "Performance",
                "Bildabmessungen fehlen",
                "Image dimensions are missing",
                $"{facts.MissingImageDimensionsCount} Bilder haben kein width/height.",
                $"{facts.MissingImageDimensionsCount} images have no width/height.",
                "Setze width und height oder CSS-aspect-ratio, um Layoutverschiebungen zu reduzieren.",
                "Set width and height or CSS aspect-ratio to reduce layout shifts.",
                3);
        }
    }

    /// <summary>
    /// Applies only to online fetches and returns at once for local files. That includes the
    /// robots.txt block check, which therefore never runs without a fetch.
    /// </summary>
    private static void AddHttpResponseIssues(
        HttpFetchResult? fetch,
        WebDiscoveryInfo discovery,
        Action<SeoIssueSeverity, string, string, string, string, string, string, string, string, int> addIssue)
    {
        if (fetch is null)
        {
            return;
        }

        // A null ContentType is printed as "unbekannt"/"unknown" in the message.
        if (!fetch.IsHtmlResponse)
        {
            addIssue(
                SeoIssueSeverity.Warning,
                "Technik",
                "Technical",
                "Content-Type ist nicht HTML",
                "Content type is not HTML",
                "Der Server liefert '" + (fetch.ContentType ?? "unbekannt") + "'.",
                "The server returns '" + (fetch.ContentType ?? "unknown") + "'.",
                "Prüfe, ob die URL wirklich eine HTML-Seite ist oder ob der Server den falschen Content-Type sendet.",
                "Check whether this URL is really an HTML page or whether the server sends the wrong content type.",
                7);
        }

        if (fetch.Redirects.Count > 0)
        {
            // The chain lists only the status code of each hop, e.g. "301 -> 307" for two hops.
            var chain = string.Join(" -> ", fetch.Redirects.Select(hop => $"{(int)hop.StatusCode}"));
            // The penalty is 2 per hop, capped at 6: one hop costs 2, two cost 4, and three or
            // more cost 6.
            addIssue(
                SeoIssueSeverity.Info,
                "Weiterleitungen",
                "Redirects",
                "Weiterleitungskette erkannt",
                "Redirect chain detected",
                $"Die Anfrage wurde {fetch.Redirects.Count}x weitergeleitet: {chain}.",
                $"The request was redirected {fetch.Redirects.Count} times: {chain}.",
                "Halte Weiterleitungen kurz und verlinke intern direkt auf die finale Canonical-URL.",
                "Keep redirects short and link internally to the final canonical URL directly.",
                Math.Min(6, fetch.Redirects.Count * 2));
        }

        // More than three hops adds a separate 8-point warning on top of the capped chain penalty,
        // so four hops cost 6 + 8 = 14 before the temporary-redirect check.
        if (fetch.Redirects.Count > 3)
        {
            addIssue(
                SeoIssueSeverity.Warning,
                "Weiterleitungen",
                "Redirects",
                "Zu viele Weiterleitungen",
                "Too many redirects",
                $"Die URL benötigt {fetch.Redirects.Count} Weiterleitungsschritte.",
                $"The URL needs {fetch.Redirects.Count} redirect hops.",
                "Reduziere die Kette auf maximal einen permanenten Redirect.",
                "Reduce the chain to at most one permanent redirect.",
                8);
        }

        // A single 302, 303 or 307 anywhere in the chain triggers it; the penalty stays 6 however
        // many temporary hops there are.
        if (fetch.Redirects.Any(hop => !hop.IsPermanent))
        {
            addIssue(
                SeoIssueSeverity.Warning,
                "Weiterleitungen",
                "Redirects",
                "Temporäre Redirects im SEO-Pfad",
                "Temporary redirects in SEO path",
                "Mindestens ein Redirect nutzt 302, 303 oder 307.",
                "At least one redirect uses 302, 303, or 307.",
                "Nutze 301 oder 308, wenn die Ziel-URL dauerhaft die bevorzugte Version ist.",
                "Use 301 or 308 when the target URL is the permanently preferred version.",
                6);
        }

        // Compares only the scheme of the start and final URLs, so an intermediate HTTP hop that
        // ends on HTTPS again does not trigger it.
        if (fetch.InitialUri.Scheme == Uri.UriSchemeHttps && fetch.FinalUri.Scheme == Uri.UriSchemeHttp)
        {
            addIssue(
                SeoIssueSeverity.Critical,
                "Sicherheit",
                "Security",
                "HTTPS leitet auf HTTP",
                "HTTPS redirects to HTTP",
                "Die sichere Start-URL endet auf einer unsicheren HTTP-URL.",
                "The secure start URL ends on an insecure HTTP URL.",
                "Korrigiere die Redirect-Regeln, damit alle Varianten final auf HTTPS zeigen.",
                "Correct redirect rules so all variants end on HTTPS.",
                12);
        }

        // ByteCount is the decoded size, and any Content-Encoding value makes IsCompressed true,
        // which skips this check. An uncompressed 150,000-byte response costs 4; exactly 100,000
        // bytes does not.
        if (!fetch.IsCompressed && fetch.ByteCount > 100_000)
        {
            addIssue(
                SeoIssueSeverity.Info,
                "Performance",
                "Performance",
                "Kompression nicht erkannt",
                "Compression not detected",
                "Die Antwort enthält keinen Content-Encoding-Hinweis und ist größer als 100 KB.",
                "The response has no Content-Encoding hint and is larger than 100 KB.",
                "Aktiviere Brotli oder Gzip für HTML, CSS und JavaScript.",
                "Enable Brotli or Gzip for HTML, CSS, and JavaScript.",
                4);
        }

        // Only checked for final HTTPS URLs; plain HTTP pages are already penalized by the HTTPS
        // check in BuildResult.
        if (fetch.FinalUri.Scheme == Uri.UriSchemeHttps && !fetch.HasStrictTransportSecurity)
        {
            addIssue(
                SeoIssueSeverity.Info,
                "Sicherheit",
                "Security",
                "HSTS fehlt",
                "HSTS is missing",
                "Der Strict-Transport-Security-Header wurde nicht erkannt.",
                "The Strict-Transport-Security header was not detected.",
                "Aktiviere HSTS nach Prüfung aller HTTPS-Subdomains, um HTTPS dauerhaft abzusichern.",
                "Enable HSTS after checking all HTTPS subdomains to harden HTTPS permanently.",
                2);
        }

        if (!fetch.HasCacheControl)
        {
            addIssue(
                SeoIssueSeverity.Info,
                "Performance",
                "Performance",
                "Cache-Control fehlt",
                "Cache-Control is missing",
                "Der HTML-Response enthält keinen Cache-Control-Header.",
                "The HTML response has no Cache-Control header.",
                "Setze eine passende Cache-Strategie für HTML und statische Ressourcen.",
                "Set an appropriate cache strategy for HTML and static assets.",
                2);
        }

        // Costs 20, the largest single penalty in the checks, shared with the meta noindex, robots
        // none and X-Robots-Tag noindex issues. BlockingRobotsRule carries the winning rule text,
        // e.g. "Disallow: /shop".
        if (discovery.CurrentUrlBlockedByRobots)
        {
            addIssue(
                SeoIssueSeverity.Critical,
                "Indexierung",
                "Indexing",
                "robots.txt blockiert diese URL",
                "robots.txt blocks this URL",
                "Die Regel '" + discovery.BlockingRobotsRule + "' verhindert das Crawling.",
                "The rule '" + discovery.BlockingRobotsRule + "' prevents crawling.",
                "Erlaube diese URL in robots.txt, wenn sie in Suchmaschinen erscheinen soll. Für Entfernung aus dem Index nutze noindex statt robots.txt-Blockade.",
                "Allow this URL in robots.txt if it should appear in search. To remove it from the index, use noindex instead of a robots.txt block.",
                20);
        }
    }

    /// <summary>
    /// Combines meta robots facts with the X-Robots-Tag header. Meta noindex itself is scored in
    /// AddTechnicalIssues, so a page with both meta noindex and header noindex loses 20 twice.
    /// </summary>
    private static void AddRobotsAndSnippetIssues(
        HtmlDocumentFacts facts,
        HttpFetchResult? fetch,
        Action<SeoIssueSeverity, string, string, string, string, string, string, string, string, int> addIssue)
    {
        // Scored independently of HasRobotsNoIndex, which AddTechnicalIssues checks separately.
        if (facts.HasRobotsNone)
        {
            addIssue(
                SeoIssueSeverity.Critical,
                "Indexierung",
                "Indexing",
                "Robots 'none' ist aktiv",
                "Robots 'none' is active",
                "'none' entspricht noindex und nofollow.",
                "'none' is equivalent to noindex and nofollow.",
                "Entferne diese Anweisung, wenn die Seite ranken und Links weitergeben soll.",
                "Remove this directive if the page should rank and pass link signals.",
                20);
        }

        if (facts.HasRobotsNoFollow)
        {
            addIssue(
                SeoIssueSeverity.Warning,
                "Crawling",
                "Crawling",
                "Seitenweites nofollow",
                "Page-wide nofollow",
                "Die Robots-Anweisung verhindert das Folgen aller Links auf der Seite.",
                "The robots directive prevents following all links on the page.",
                "Nutze nofollow gezielt auf einzelnen Links statt seitenweit, sofern keine bewusste Sperre gewollt ist.",
                "Use nofollow on individual links instead of page-wide unless this block is intentional.",
                8);
        }

        // Either directive triggers the same single issue, so a page with both loses 7 only once.
        if (facts.HasRobotsNoSnippet || facts.HasRobotsMaxSnippetZero)
        {
            addIssue(
                SeoIssueSeverity.Warning,
                "Snippet",
                "Snippet",
                "Snippet wird unterdrückt",
                "Snippet is suppressed",
                "Robots-Anweisungen verhindern oder begrenzen den Textauszug in Suchergebnissen.",
                "Robots directives prevent or limit the text snippet in search results.",
                "Entferne nosnippet oder max-snippet:0, wenn ein überzeugendes Suchergebnis-Snippet erscheinen soll.",
                "Remove nosnippet or max-snippet:0 if a compelling search result snippet should appear.",
                7);
        }

        // Either noimageindex or max-image-preview:none yields one 4-point issue.
        if (facts.HasRobotsNoImageIndex || facts.HasRobotsMaxImagePreviewNone)
        {
            addIssue(
                SeoIssueSeverity.Info,
                "Bilder",
                "Images",
                "Bildvorschau ist eingeschränkt",
                "Image preview is restricted",
                "Robots-Anweisungen begrenzen Bildindexierung oder Bildvorschauen.",
                "Robots directives limit image indexing or image previews.",
                "Entferne noimageindex oder max-image-preview:none, wenn Bilder Traffic aus Bildersuche und Discover unterstützen sollen.",
                "Remove noimageindex or max-image-preview:none if images should support traffic from image search and Discover.",
                4);
        }

        if (facts.HasRobotsUnavailableAfter)
        {
            addIssue(
                SeoIssueSeverity.Critical,
                "Indexierung",
                "Indexing",
                "Ablaufdatum für Indexierung gesetzt",
                "Indexing expiry date is set",
                "Die Seite enthält unavailable_after.",
                "The page contains unavailable_after.",
                "Entferne diese Direktive, wenn die Seite dauerhaft indexiert bleiben soll.",
                "Remove this directive if the page should remain indexed permanently.",
                12);
        }

        if (facts.DataNoSnippetCount > 0)
        {
            addIssue(
                SeoIssueSeverity.Info,
                "Snippet",
                "Snippet",
                "data-nosnippet gefunden",
                "data-nosnippet found",
                $"{facts.DataNoSnippetCount} HTML-Bereiche sind vom Snippet ausgeschlossen.",
                $"{facts.DataNoSnippetCount} HTML sections are excluded from snippets.",
                "Prüfe, ob diese Bereiche wirklich nicht in Suchergebnis-Snippets erscheinen sollen.",
                "Check whether these sections should really be excluded from search result snippets.",
                2);
        }

        // HeaderHasRobotsDirective returns false when there is no fetch or the header is blank, so
        // local files never reach this. A header carrying both "noindex" and "none" still adds
        // only one issue.
        if (HeaderHasRobotsDirective(fetch, "noindex") || HeaderHasRobotsDirective(fetch, "none"))
        {
            addIssue(
                SeoIssueSeverity.Critical,
                "Indexierung",
                "Indexing",
                "X-Robots-Tag blockiert Indexierung",
                "X-Robots-Tag blocks indexing",
                "Der HTTP-Header enthält: " + fetch?.XRobotsTag,
                "The HTTP header contains: " + fetch?.XRobotsTag,
                "Entferne noindex/none aus dem X-Robots-Tag, wenn diese URL in Suchmaschinen erscheinen soll.",
                "Remove noindex/none from X-Robots-Tag if this URL should appear in search engines.",
                20);
        }

        // Scored separately from meta nosnippet, so nosnippet in both the meta tag and the header
        // costs 7 + 7.
        if (HeaderHasRobotsDirective(fetch, "nosnippet"))
        {
            addIssue(
                SeoIssueSeverity.Warning,
                "Snippet",
                "Snippet",
                "X-Robots-Tag unterdrückt Snippet",
                "X-Robots-Tag suppresses snippet",
                "Der HTTP-Header enthält: " + fetch?.XRobotsTag,
                "The HTTP header contains: " + fetch?.XRobotsTag,
                "Entferne nosnippet aus dem Header, wenn Google/Bing ein Textsnippet bilden dürfen.",
                "Remove nosnippet from the header if Google/Bing may generate a text snippet.",
                7);
        }
    }

    /// <summary>
    /// Each block is independent, so several rules can fire for one element. A relative canonical
    /// that also has a fragment loses 6 + 6, for example.
    /// </summary>
    private static void AddAdvancedTechnicalIssues(
        HtmlDocumentFacts facts,
        Uri? pageUri,
        HttpFetchResult? fetch,
        WebDiscoveryInfo discovery,
        Action<SeoIssueSeverity, string, string, string, string, string, string, string, string, int> addIssue)
    {
        // Needs a fetch, so local files never get this. A charset in either the Content-Type
        // header or the HTML declaration is enough to pass.
        if (fetch is not null
            && string.IsNullOrWhiteSpace(fetch.Charset)
            && string.IsNullOrWhiteSpace(facts.CharsetDeclaration))
        {
            addIssue(
                SeoIssueSeverity.Info,
                "Technik",
                "Technical",
                "Zeichensatz nicht deklariert",
                "Charset is not declared",
                "Weder HTTP-Header noch HTML-Meta deklarieren einen Zeichensatz.",
                "Neither HTTP headers nor HTML meta tags declare a charset.",
                "Deklariere UTF-8 per Content-Type-Header oder <meta charset=\"utf-8\">.",
                "Declare UTF-8 via Content-Type header or <meta charset=\"utf-8\">.",
                3);
        }

        // Duplicate canonicals are critical (12) and can combine with the not-in-head issue below.
        if (facts.CanonicalCount > 1)
        {
            addIssue(
                SeoIssueSeverity.Critical,
                "Indexierung",
                "Indexing",
                "Mehrere Canonical-Links",
                "Multiple canonical links",
                $"Es wurden {facts.CanonicalCount} Canonical-Links gefunden.",
                $"{facts.CanonicalCount} canonical links were found.",
                "Lasse genau einen Canonical im Head stehen, der auf die bevorzugte URL zeigt.",
                "Keep exactly one canonical in the head pointing to the preferred URL.",
                12);
        }

        // Guarded by the count so that a page without any canonical is not reported as misplaced;
        // missing canonicals are scored in AddTechnicalIssues.
        if (facts.CanonicalCount > 0 && !facts.CanonicalInHead)
        {
            addIssue(
                SeoIssueSeverity.Critical,
                "Indexierung",
                "Indexing",
                "Canonical liegt nicht im Head",
                "Canonical is not in the head",
                "Der Canonical-Link wurde außerhalb des Head-Bereichs erkannt.",
                "The canonical link was detected outside the head section.",
                "Verschiebe rel=\"canonical\" in den <head>; außerhalb des Head kann das Signal ignoriert werden.",
                "Move rel=\"canonical\" into the <head>; outside the head the signal may be ignored.",
                10);
        }

        // Only non-blank canonicals reach the relative check. Relative ones also fail the absolute
        // TryCreate below, so they are never compared with the final URL.
        if (!string.IsNullOrWhiteSpace(facts.CanonicalUrl) && !facts.CanonicalIsAbsolute)
        {
            addIssue(
                SeoIssueSeverity.Warning,
                "Indexierung",
                "Indexing",
                "Canonical ist relativ",
                "Canonical is relative",
                "Canonical: " + facts.CanonicalUrl,
                "Canonical: " + facts.CanonicalUrl,
                "Nutze eine absolute Canonical-URL inklusive Protokoll und Host.",
                "Use an absolute canonical URL including protocol and host.",
                6);
        }

        if (facts.CanonicalHasFragment)
        {
            addIssue(
                SeoIssueSeverity.Warning,
                "Indexierung",
                "Indexing",
                "Canonical enthält Fragment",
                "Canonical contains fragment",
                "Canonical: " + facts.CanonicalUrl,
                "Canonical: " + facts.CanonicalUrl,
                "Entferne #fragmente aus Canonical-URLs; setze die vollständige Seiten-URL ohne Fragment.",
                "Remove #fragments from canonical URLs; set the full page URL without fragment.",
                6);
        }

        // Not tied to the page's own scheme, so an HTTP canonical is flagged even on a page served
        // over HTTP.
        if (facts.CanonicalUsesHttp)
        {
            addIssue(
                SeoIssueSeverity.Warning,
                "Indexierung",
                "Indexing",
                "Canonical zeigt auf HTTP",
                "Canonical points to HTTP",
                "Canonical: " + facts.CanonicalUrl,
                "Canonical: " + facts.CanonicalUrl,
                "Setze die Canonical-URL auf die HTTPS-Version.",
                "Set the canonical URL to the HTTPS version.",
                6);
        }

        if (pageUri is not null && Uri.TryCreate(facts.CanonicalUrl, UriKind.Absolute, out var canonicalUri)
            && !CanonicalMatchesFinalUrl(canonicalUri, pageUri))
        {
            addIssue(
                SeoIssueSeverity.Info,
                "Indexierung",
                "Indexing",
                "Canonical weicht von finaler URL ab",
                "Canonical differs from final URL",
                $"Final: {pageUri} | Canonical: {canonicalUri}",
                $"Final: {pageUri} | Canonical: {canonicalUri}",
                "Prüfe, ob diese Seite bewusst auf eine andere URL kanonisiert. Falls nicht, setze Canonical auf die finale URL.",
                "Check whether this page intentionally canonicalizes to another URL. If not, set canonical to the final URL.",
                5);
        }

        if (!string.IsNullOrWhiteSpace(fetch?.LinkCanonicalHeader)
            && !string.IsNullOrWhiteSpace(facts.CanonicalUrl)
            && !fetch.LinkCanonicalHeader.Equals(facts.CanonicalUrl, StringComparison.OrdinalIgnoreCase))
        {
            addIssue(
                SeoIssueSeverity.Warning,
                "Indexierung",
                "Indexing",
                "Canonical-Header widerspricht HTML",
                "Canonical header conflicts with HTML",
                "Header: " + fetch.LinkCanonicalHeader + " | HTML: " + facts.CanonicalUrl,
                "Header: " + fetch.LinkCanonicalHeader + " | HTML: " + facts.CanonicalUrl,
                "Nutze entweder Header oder HTML konsistent. Unterschiedliche Canonicals schwächen das Signal.",
                "Use header or HTML consistently. Conflicting canonicals weaken the signal.",
                8);
        }

        // Only checked when a viewport exists. A missing viewport is AddTechnicalIssues' 8-point
        // issue, so the two never fire together.
        if (facts.HasViewport && !facts.ViewportHasDeviceWidth)
        {
            addIssue(
                SeoIssueSeverity.Warning,
                "Mobile",
                "Mobile",
                "Viewport ist unvollständig",
                "Viewport is incomplete",
                "Viewport: " + facts.ViewportContent,
                "Viewport: " + facts.ViewportContent,
                "Nutze content=\"width=device-width, initial-scale=1\" als mobile Basis.",
                "Use content=\"width=device-width, initial-scale=1\" as a mobile baseline.",
                5);
        }

        if (facts.ViewportDisablesZoom)
        {
            addIssue(
                SeoIssueSeverity.Warning,
                "Mobile",
                "Mobile",
                "Zoom wird eingeschränkt",
                "Zoom is restricted",
                "Viewport: " + facts.ViewportContent,
                "Viewport: " + facts.ViewportContent,
                "Entferne user-scalable=no oder maximum-scale=1, damit Nutzer barrierefrei zoomen können.",
                "Remove user-scalable=no or maximum-scale=1 so users can zoom accessibly.",
                5);
        }

        // A flat 7 points however many meta refresh tags are counted.
        if (facts.MetaRefreshCount > 0)
        {
            addIssue(
                SeoIssueSeverity.Warning,
                "Weiterleitungen",
                "Redirects",
                "Meta Refresh erkannt",
                "Meta refresh detected",
                $"{facts.MetaRefreshCount} Meta-Refresh-Anweisung(en) gefunden.",
                $"{facts.MetaRefreshCount} meta refresh directive(s) found.",
                "Ersetze Meta Refresh durch serverseitige 301/308-Redirects oder entferne automatische Weiterleitungen.",
                "Replace meta refresh with server-side 301/308 redirects or remove automatic redirects.",
                7);
        }

        // The message shows the invalid count against the total JSON-LD block count; BuildMetrics
        // derives the valid count from the same two numbers.
        if (facts.InvalidJsonLdCount > 0)
        {
            addIssue(
                SeoIssueSeverity.Warning,
                "Rich Results",
                "Rich results",
                "JSON-LD ist ungültig",
                "JSON-LD is invalid",
                $"{facts.InvalidJsonLdCount} von {facts.JsonLdCount} JSON-LD-Blöcken konnten nicht geparst werden.",
                $"{facts.InvalidJsonLdCount} of {facts.JsonLdCount} JSON-LD blocks could not be parsed.",
                "Validiere strukturierte Daten und behebe JSON-Syntaxfehler, bevor Rich-Result-Signale erwartet werden.",
                "Validate structured data and fix JSON syntax errors before expecting rich result signals.",
                7);
        }

        // Completeness is only checked when Open Graph data exists. A page without any gets the
        // separate "missing" issue in AddTechnicalIssues, so the two issues exclude each other.
        if (facts.HasOpenGraph)
        {
            if (!facts.HasOgTitle || !facts.HasOgDescription || !facts.HasOgImage || !facts.HasOgUrl)
            {
                addIssue(
                    SeoIssueSeverity.Info,
                    "Social",
                    "Social",
                    "Open Graph ist unvollständig",
                    "Open Graph is incomplete",
                    "Mindestens eines von og:title, og:description, og:image oder og:url fehlt.",
                    "At least one of og:title, og:description, og:image, or og:url is missing.",
                    "Ergänze die vollständigen Open-Graph-Basistags für saubere Link-Vorschauen.",
                    "Add the complete baseline Open Graph tags for clean link previews.",
                    3);
            }
        }

        // Applies to every page, local files included, and costs 2 whenever twitter:card is
        // absent.
        if (!facts.HasTwitterCard)
        {
            addIssue(
                SeoIssueSeverity.Info,
                "Social",
                "Social",
                "Twitter/X Card fehlt",
                "Twitter/X card is missing",
                "Es wurde kein twitter:card-Tag erkannt.",
                "No twitter:card tag was detected.",
                "Ergänze twitter:card, twitter:title, twitter:description und twitter:image, wenn Social-Sharing wichtig ist.",
                "Add twitter:card, twitter:title, twitter:description, and twitter:image if social sharing matters.",
                2);
        }

        if (facts.InvalidHreflangCount > 0)
        {
            addIssue(
                SeoIssueSeverity.Warning,
                "International",
                "International",
                "Ungültige hreflang-Werte",
                "Invalid hreflang values",
                $"{facts.InvalidHreflangCount} hreflang-Werte wirken ungültig.",
                $"{facts.InvalidHreflangCount} hreflang values look invalid.",
                "Nutze Sprachcodes wie de, en, de-DE oder x-default und verweise auf gültige Alternates.",
                "Use language codes like de, en, de-DE, or x-default and point to valid alternates.",
                5);
        }

        // Needs at least two hreflang entries, so a single entry without x-default passes.
        if (facts.HreflangCount > 1 && !facts.HreflangHasXDefault)
        {
            addIssue(
                SeoIssueSeverity.Info,
                "International",
                "International",
                "x-default fehlt",
                "x-default is missing",
                "Mehrere hreflang-Alternativen wurden gefunden, aber kein x-default.",
                "Multiple hreflang alternatives were found, but no x-default.",
                "Ergänze x-default für Sprach-/Länderauswahlseiten oder globale Fallbacks.",
                "Add x-default for language/country selectors or global fallbacks.",
                2);
        }

        // Not tied to the page scheme, so HTTP resources are counted against HTTP pages as well.
        if (facts.MixedContentResourceCount > 0)
        {
            addIssue(
                SeoIssueSeverity.Warning,
                "Sicherheit",
                "Security",
                "Mixed Content erkannt",
                "Mixed content detected",
                $"{facts.MixedContentResourceCount} Ressourcen werden über HTTP referenziert.",
                $"{facts.MixedContentResourceCount} resources are referenced via HTTP.",
                "Stelle alle Bilder, Skripte, Styles und Medien auf HTTPS um.",
                "Move all images, scripts, styles, and media to HTTPS.",
                8);
        }

        if (facts.BlockingHeadScriptCount > 0)
        {
            addIssue(
                SeoIssueSeverity.Info,
                "Performance",
                "Performance",
                "Render-blockierende Skripte",
                "Render-blocking scripts",
                $"{facts.BlockingHeadScriptCount} externe Skripte im Head laden ohne async/defer.",
                $"{facts.BlockingHeadScriptCount} external scripts in the head load without async/defer.",
                "Verschiebe nicht kritische Skripte oder lade sie mit defer/async.",
                "Move non-critical scripts or load them with defer/async.",
                4);
        }

        // Either threshold alone triggers the same 4-point issue: 31 scripts with few stylesheets,
        // or 13 stylesheets with few scripts.
        if (facts.ScriptCount > 30 || facts.StylesheetCount > 12)
        {
            addIssue(
                SeoIssueSeverity.Info,
                "Performance",
                "Performance",
                "Viele CSS-/JS-Ressourcen",
                "Many CSS/JS resources",
                $"Skripte: {facts.ScriptCount}, Stylesheets: {facts.StylesheetCount}.",
                $"Scripts: {facts.ScriptCount}, stylesheets: {facts.StylesheetCount}.",
                "Bündle, entferne oder verzögere nicht benötigte Ressourcen und prüfe kritisches CSS.",
                "Bundle, remove, or delay unnecessary resources and review critical CSS.",
                4);
        }

        // Thresholds are more than 150,000 inline script bytes or more than 80,000 inline style
        // bytes. FormatBytes renders 200,000 bytes as about "195.3 KB".
        if (facts.InlineScriptBytes > 150_000 || facts.InlineStyleBytes > 80_000)
        {
            addIssue(
                SeoIssueSeverity.Info,
                "Performance",
                "Performance",
                "Große Inline-Blöcke",
                "Large inline blocks",
                $"Inline-JS: {FormatBytes(facts.InlineScriptBytes)}, Inline-CSS: {FormatBytes(facts.InlineStyleBytes)}.",
                $"Inline JS: {FormatBytes(facts.InlineScriptBytes)}, inline CSS: {FormatBytes(facts.InlineStyleBytes)}.",
                "Lagere große Blöcke aus, minifiziere sie oder lade nur kritische Teile inline.",
                "Move large blocks out, minify them, or inline only critical parts.",
                4);
        }

        if (facts.IframeCount > 0)
        {
            addIssue(
                SeoIssueSeverity.Info,
                "Inhalt",
                "Content",
                "Iframes erkannt",
                "Iframes detected",
                $"{facts.IframeCount} iframe-Element(e) gefunden.",
                $"{facts.IframeCount} iframe element(s) found.",
                "Stelle sicher, dass wichtige SEO-Inhalte nicht ausschließlich in iframes liegen.",
                "Make sure important SEO content is not only inside iframes.",
                2);
        }

        // SitemapChecked becomes true only after the sitemap itself was fetched successfully, so
        // an unreachable sitemap never produces a "not in sitemap" issue.
        if (discovery.SitemapChecked && !discovery.SitemapContainsCurrentUrl)
        {
            addIssue(
                SeoIssueSeverity.Info,
                "Indexierung",
                "Indexing",
                "URL nicht in Sitemap gefunden",
                "URL not found in sitemap",
                "Die aktuelle URL wurde in der gefundenen Sitemap nicht entdeckt.",
                "The current URL was not found in the discovered sitemap.",
                "Nimm kanonische, indexierbare URLs in die XML-Sitemap auf.",
                "Include canonical, indexable URLs in the XML sitemap.",
                4);
        }

        // Any non-blank keywords meta tag costs 2, whatever its content.
        if (!string.IsNullOrWhiteSpace(facts.MetaKeywords))
        {
            addIssue(
                SeoIssueSeverity.Info,
                "Relevanz",
                "Relevance",
                "Meta Keywords vorhanden",
                "Meta keywords present",
                "Das veraltete keywords-Meta-Tag ist gesetzt.",
                "The outdated keywords meta tag is set.",
                "Verlasse dich nicht auf Meta Keywords. Entferne Keyword-Listen, besonders wenn sie spamartig wirken.",
                "Do not rely on meta keywords. Remove keyword lists, especially if they look spammy.",
                2);
        }
    }

    private static void AddNegativeSeoIssues(
        HtmlDocumentFacts facts,
        Action<SeoIssueSeverity, string, string, string, string, string, string, string, string, int> addIssue)
    {
        // Either hidden words or hidden links trigger it, at 18 points. HiddenElementCount only
        // appears in the message, so hidden elements without words or links are not penalized.
        if (facts.HiddenTextWordCount > 0 || facts.HiddenLinkCount > 0)
        {
            addIssue(
                SeoIssueSeverity.Critical,
                "Spam-Signale",
                "Spam signals",
                "Versteckte Texte oder Links",
                "Hidden text or links",
                $"Versteckte Elemente: {facts.HiddenElementCount}, versteckte Wörter: {facts.HiddenTextWordCount}, versteckte Links: {facts.HiddenLinkCount}.",
                $"Hidden elements: {facts.HiddenElementCount}, hidden words: {facts.HiddenTextWordCount}, hidden links: {facts.HiddenLinkCount}.",
                "Entferne manipulative versteckte Inhalte. Behalte nur technisch notwendige, barrierefreie Elemente wie geprüfte Screenreader-Texte.",
                "Remove manipulative hidden content. Keep only technically necessary, accessible elements such as verified screen-reader text.",
                18);
        }

        // A flat 8 points however many tiny-text elements were counted.
        if (facts.TinyTextElementCount > 0)
        {
            addIssue(
                SeoIssueSeverity.Warning,
                "Spam-Signale",
                "Spam signals",
                "Extrem kleine Texte",
                "Extremely small text",
                $"{facts.TinyTextElementCount} Elemente nutzen sehr kleine Schriftgrößen.",
                $"{facts.TinyTextElementCount} elements use extremely small font sizes.",
                "Prüfe diese Stellen auf versteckte Keywords oder Links und ersetze sie durch sichtbare, hilfreiche Inhalte.",
                "Check these areas for hidden keywords or links and replace them with visible, helpful content.",
                8);
        }

        // KeywordStuffingEvidence is inserted verbatim between fixed text and a closing period.
        if (facts.HasKeywordStuffingRisk)
        {
            addIssue(
                SeoIssueSeverity.Warning,
                "Spam-Signale",
                "Spam signals",
                "Keyword-Stuffing-Risiko",
                "Keyword stuffing risk",
                "Auffällige Wiederholungen: " + facts.KeywordStuffingEvidence + ".",
                "Noticeable repetitions: " + facts.KeywordStuffingEvidence + ".",
                "Reduziere Wiederholungen, nutze Synonyme und beantworte konkrete Nutzerfragen statt Keyword-Listen zu bauen.",
                "Reduce repetition, use synonyms, and answer concrete user questions instead of building keyword lists.",
                10);
        }

        // Critical, at 15 points, regardless of how many suspicious links were found.
        if (facts.SuspiciousOutboundLinkCount > 0)
        {
            addIssue(
                SeoIssueSeverity.Critical,
                "Spam-Signale",
                "Spam signals",
                "Verdächtige ausgehende Links",
                "Suspicious outbound links",
                $"{facts.SuspiciousOutboundLinkCount} externe Links enthalten typische Spam-/Risiko-Begriffe.",
                $"{facts.SuspiciousOutboundLinkCount} external links contain typical spam/risk terms.",
                "Prüfe diese Links manuell, entferne kompromittierte Einträge und setze sponsored/nofollow für bezahlte oder nicht redaktionelle Links.",
                "Review these links manually, remove compromised entries, and use sponsored/nofollow for paid or non-editorial links.",
                15);
        }

        // Both counts must be positive, so a page with no internal links is left to
        // AddContentIssues. With 4 internal links, 13 external ones are flagged (13 > 12), but 12
        // are not.
        if (facts.ExternalLinkCount > 0 && facts.InternalLinkCount > 0 && facts.ExternalLinkCount > facts.InternalLinkCount * 3)
        {
            addIssue(
                SeoIssueSeverity.Warning,
                "Links",
                "Links",
                "Sehr hoher Anteil externer Links",
                "Very high share of external links",
                $"Extern: {facts.ExternalLinkCount}, intern: {facts.InternalLinkCount}.",
                $"External: {facts.ExternalLinkCount}, internal: {facts.InternalLinkCount}.",
                "Prüfe, ob ausgehende Links redaktionell sinnvoll sind und stärke interne Verlinkung zu relevanten Seiten.",
                "Check whether outbound links are editorially useful and strengthen internal links to relevant pages.",
                6);
        }

        if (facts.InternalNofollowLinkCount > 0)
        {
            addIssue(
                SeoIssueSeverity.Info,
                "Links",
                "Links",
                "Interne Links mit nofollow",
                "Internal links with nofollow",
                $"{facts.InternalNofollowLinkCount} interne Links sind nofollow.",
                $"{facts.InternalNofollowLinkCount} internal links are nofollow.",
                "Entferne nofollow von normalen internen Navigations- und Kontextlinks, damit Crawling-Signale sauber fließen.",
                "Remove nofollow from normal internal navigation and contextual links so crawl signals can flow cleanly.",
                4);
        }

        // JavaScript links and empty href values share one 4-point issue.
        if (facts.JavaScriptLinkCount > 0 || facts.EmptyHrefCount > 0)
        {
            addIssue(
                SeoIssueSeverity.Info,
                "Links",
                "Links",
                "Nicht crawlbare Linkziele",
                "Non-crawlable link targets",
                $"JavaScript-Links: {facts.JavaScriptLinkCount}, leere href-Werte: {facts.EmptyHrefCount}.",
                $"JavaScript links: {facts.JavaScriptLinkCount}, empty href values: {facts.EmptyHrefCount}.",
                "Nutze echte <a href=\"...\">-Links für wichtige interne Ziele.",
                "Use real <a href=\"...\"> links for important internal targets.",
                4);
        }

        if (facts.BrokenFragmentLinkCount > 0)
        {
            addIssue(
                SeoIssueSeverity.Info,
                "Links",
                "Links",
                "Kaputte Sprungmarken",
                "Broken fragment links",
                $"{facts.BrokenFragmentLinkCount} #-Links zeigen auf nicht gefundene IDs.",
                $"{facts.BrokenFragmentLinkCount} # links point to missing IDs.",
                "Korrigiere Ziel-IDs oder entferne kaputte Sprungmarken.",
                "Correct target IDs or remove broken fragment links.",
                3);
        }

        if (facts.GenericAnchorCount > 0)
        {
            addIssue(
                SeoIssueSeverity.Info,
                "Links",
                "Links",
                "Generische Ankertexte",
                "Generic anchor text",
                $"{facts.GenericAnchorCount} Links nutzen Texte wie 'mehr' oder 'click here'.",
                $"{facts.GenericAnchorCount} links use text like 'more' or 'click here'.",
                "Ersetze generische Anker durch beschreibende Linktexte mit Ziel und Kontext.",
                "Replace generic anchors with descriptive link text that names the destination and context.",
                3);
        }

        if (facts.ExternalTargetBlankWithoutNoopenerCount > 0)
        {
            addIssue(
                SeoIssueSeverity.Info,
                "Sicherheit",
                "Security",
                "Externe _blank-Links ohne Schutz",
                "External _blank links without protection",
                $"{facts.ExternalTargetBlankWithoutNoopenerCount} externe Links öffnen neue Tabs ohne noopener/noreferrer.",
                $"{facts.ExternalTargetBlankWithoutNoopenerCount} external links open new tabs without noopener/noreferrer.",
                "Ergänze rel=\"noopener noreferrer\" bei target=\"_blank\".",
                "Add rel=\"noopener noreferrer\" for target=\"_blank\".",
                2);
        }

        // Lorem ipsum and other placeholder hints share one 9-point issue.
        if (facts.HasLoremIpsum || facts.HasPlaceholderContent)
        {
            addIssue(
                SeoIssueSeverity.Warning,
                "Inhalt",
                "Content",
                "Platzhalter-Inhalt erkannt",
                "Placeholder content detected",
                "Die Seite enthält Hinweise auf Blindtext, Test- oder Platzhalterinhalte.",
                "The page contains hints of dummy, test, or placeholder content.",
                "Ersetze Platzhalter durch einzigartige, hilfreiche Inhalte vor Veröffentlichung oder Indexierung.",
                "Replace placeholders with unique, helpful content before publishing or indexing.",
                9);
        }

        // More than 250 links in total is flagged; 250 exactly passes.
        if (facts.LinkCount > 250)
        {
            addIssue(
                SeoIssueSeverity.Info,
                "Links",
                "Links",
                "Sehr viele Links",
                "Very many links",
                $"Die Seite enthält {facts.LinkCount} Links.",
                $"The page contains {facts.LinkCount} links.",
                "Prüfe Navigation, Filter und Footer-Listen. Wichtige Links sollten priorisiert und verständlich gruppiert sein.",
                "Review navigation, filters, and footer lists. Important links should be prioritized and grouped clearly.",
                4);
        }
    }

    /// <summary>
    /// Basic indexing, mobile, language and performance checks. For local files, loadTime is the
    /// file read and byteCount the raw file size.
    /// </summary>
    private static void AddTechnicalIssues(
        HtmlDocumentFacts facts,
        Uri? pageUri,
        WebDiscoveryInfo discovery,
        TimeSpan loadTime,
        long byteCount,
        Action<SeoIssueSeverity, string, string, string, string, string, string, string, string, int> addIssue)
    {
        // Meta noindex costs 20 here; the header form is scored separately in
        // AddRobotsAndSnippetIssues.
        if (facts.HasRobotsNoIndex)
        {
            addIssue(
                SeoIssueSeverity.Critical,
                "Indexierung",
                "Indexing",
                "Noindex ist aktiv",
                "Noindex is active",
                "Die Seite enthält eine Robots-Anweisung mit noindex.",
                "The page contains a robots directive with noindex.",
                "Entferne noindex nur, wenn die Seite tatsächlich in Suchmaschinen erscheinen soll.",
                "Remove noindex only if this page is supposed to appear in search engines.",
                20);
        }

        if (!facts.HasViewport)
        {
            addIssue(
                SeoIssueSeverity.Critical,
                "Mobile",
                "Mobile",
                "Viewport-Meta-Tag fehlt",
                "Viewport meta tag is missing",
                "Ohne Viewport-Tag kann die Seite mobil schlecht dargestellt werden.",
                "Without a viewport tag, the page may render poorly on mobile devices.",
                "Ergänze <meta name=\"viewport\" content=\"width=device-width, initial-scale=1\">.",
                "Add <meta name=\"viewport\" content=\"width=device-width, initial-scale=1\">.",
                8);
        }

        // Blank or missing canonicals cost 5. Misplaced or duplicate ones are scored in
        // AddAdvancedTechnicalIssues.
        if (string.IsNullOrWhiteSpace(facts.CanonicalUrl))
        {
            addIssue(
                SeoIssueSeverity.Warning,
                "Indexierung",
                "Indexing",
                "Canonical-Link fehlt",
                "Canonical link is missing",
                "Es wurde kein rel=\"canonical\" gefunden.",
                "No rel=\"canonical\" link was found.",
                "Setze eine Canonical-URL, um Duplikate und Parameter-Varianten klar zu steuern.",
                "Set a canonical URL to control duplicates and parameter variants clearly.",
                5);
        }

        if (string.IsNullOrWhiteSpace(facts.HtmlLanguage))
        {
            addIssue(
                SeoIssueSeverity.Warning,
                "International",
                "International",
                "HTML-Sprache fehlt",
                "HTML language is missing",
                "Das html-Element hat kein lang-Attribut.",
                "The html element has no lang attribute.",
                "Setze z. B. lang=\"de\" oder lang=\"en\" passend zur Seitensprache.",
                "Set lang=\"de\" or lang=\"en\" depending on the page language.",
                4);
        }

        if (!facts.HasStructuredData)
        {
            addIssue(
                SeoIssueSeverity.Info,
                "Rich Results",
                "Rich results",
                "Strukturierte Daten fehlen",
                "Structured data is missing",
                "Es wurden keine JSON-LD- oder Microdata-Hinweise gefunden.",
                "No JSON-LD or microdata hints were found.",
                "Prüfe, ob Schema.org-Markup für Organisation, Produkt, Artikel, FAQ oder Breadcrumbs sinnvoll ist.",
                "Check whether Schema.org markup for organization, product, article, FAQ, or breadcrumbs is useful.",
                4);
        }

        if (!facts.HasOpenGraph)
        {
            addIssue(
                SeoIssueSeverity.Info,
                "Social",
                "Social",
                "Open-Graph-Daten fehlen",
                "Open Graph data is missing",
                "Für soziale Vorschauen wurden keine og:-Meta-Daten erkannt.",
                "No og: metadata was detected for social previews.",
                "Ergänze og:title, og:description und og:image für bessere Link-Vorschauen.",
                "Add og:title, og:description, and og:image for better link previews.",
                3);
        }

        // Limited to online pages. For local files discovery is the Local placeholder, with
        // SitemapUrl null and RobotsFound false, so these two issues would otherwise always fire.
        if (pageUri is not null && string.IsNullOrWhiteSpace(discovery.SitemapUrl))
        {
            addIssue(
                SeoIssueSeverity.Info,
                "Indexierung",
                "Indexing",
                "Sitemap nicht gefunden",
                "Sitemap not found",
                "Weder robots.txt noch /sitemap.xml haben eine Sitemap geliefert.",
                "Neither robots.txt nor /sitemap.xml revealed a sitemap.",
                "Erstelle eine XML-Sitemap und verlinke sie in robots.txt sowie in den Webmaster-Tools.",
                "Create an XML sitemap and link it from robots.txt plus webmaster tools.",
                5);
        }

        if (pageUri is not null && !discovery.RobotsFound)
        {
            addIssue(
                SeoIssueSeverity.Info,
                "Indexierung",
                "Indexing",
                "robots.txt nicht gefunden",
                "robots.txt not found",
                "Unter /robots.txt wurde keine erreichbare Datei gefunden.",
                "No reachable /robots.txt file was found.",
                "Lege eine robots.txt an und verweise dort auf die Sitemap.",
                "Add a robots.txt file and reference the sitemap there.",
                3);
        }

        // The branches are exclusive and the thresholds strict: 3.1 s costs 6, 5.4 s costs 12, and
        // exactly 5.0 s still counts as moderate.
        if (loadTime.TotalSeconds > 5)
        {
            addIssue(
                SeoIssueSeverity.Critical,
                "Performance",
                "Performance",
                "Ladezeit ist hoch",
                "Load time is high",
                $"Der HTML-Abruf dauerte {loadTime.TotalSeconds:N1} Sekunden.",
                $"The HTML request took {loadTime.TotalSeconds:N1} seconds.",
                "Prüfe Hosting, Server-Caching, Weiterleitungen und blockierende Backend-Prozesse.",
                "Review hosting, server caching, redirects, and blocking backend work.",
                12);
        }
        else if (loadTime.TotalSeconds > 2.5)
        {
            addIssue(
                SeoIssueSeverity.Warning,
                "Performance",
                "Performance",
                "Ladezeit ist mäßig",
                "Load time is moderate",
                $"Der HTML-Abruf dauerte {loadTime.TotalSeconds:N1} Sekunden.",
                $"The HTML request took {loadTime.TotalSeconds:N1} seconds.",
                "Optimiere Caching, Kompression und Serverantwortzeit.",
                "Optimize caching, compression, and server response time.",
                6);
        }

        // Exclusive bands: 1,500,000 bytes costs 5 and is shown by FormatBytes as about "1.4 MB";
        // anything over 2,000,000 costs 10 instead.
        if (byteCount > 2_000_000)
        {
            addIssue(
                SeoIssueSeverity.Warning,
                "Performance",
                "Performance",
                "HTML ist sehr groß",
                "HTML is very large",
                "Die HTML-Datei ist " + FormatBytes(byteCount) + " groß.",
                "The HTML file is " + FormatBytes(byteCount) + ".",
                "Reduziere Markup, Inline-Daten und nicht benötigte Skripte im HTML.",
                "Reduce markup, inline data, and unnecessary scripts in the HTML.",
                10);
        }
        else if (byteCount > 1_000_000)
        {
            addIssue(
                SeoIssueSeverity.Info,
                "Performance",
                "Performance",
                "HTML ist groß",
                "HTML is large",
                "Die HTML-Datei ist " + FormatBytes(byteCount) + " groß.",
                "The HTML file is " + FormatBytes(byteCount) + ".",
                "Prüfe, ob große Inline-Blöcke ausgelagert oder gekürzt werden können.",
                "Check whether large inline blocks can be moved out or reduced.",
                5);
        }
    }

    private static void AddContentIssues(
        HtmlDocumentFacts facts,
        Action<SeoIssueSeverity, string, string, string, string, string, string, string, string, int> addIssue)
    {
        // Word count bands: under 150 costs 8 as a warning, 150 to 299 costs 5 as info, and 300 or
        // more passes. A 200-word page with no H2 is penalized here, but not by the heading rule,
        // which needs more than 250 words.
        if (facts.WordCount < 150)
        {
            addIssue(
                SeoIssueSeverity.Warning,
                "Inhalt",
                "Content",
                "Sehr wenig sichtbarer Text",
                "Very little visible text",
                $"Es wurden nur etwa {facts.WordCount} Wörter erkannt.",
                $"Only about {facts.WordCount} words were detected.",
                "Ergänze hilfreiche, einzigartige Inhalte, die die Suchintention vollständig beantworten.",
                "Add helpful, unique content that fully answers the search intent.",
                8);
        }
        else if (facts.WordCount < 300)
        {
            addIssue(
                SeoIssueSeverity.Info,
                "Inhalt",
                "Content",
                "Inhalt ist knapp",
                "Content is thin",
                $"Es wurden etwa {facts.WordCount} Wörter erkannt.",
                $"About {facts.WordCount} words were detected.",
                "Prüfe, ob wichtige Fragen, Beispiele oder interne Verweise fehlen.",
                "Check whether important questions, examples, or internal references are missing.",
                5);
        }

        // Zero internal links costs 5. The external-link ratio rule skips this case, so the page
        // is not penalized twice for it.
        if (facts.InternalLinkCount == 0)
        {
            addIssue(
                SeoIssueSeverity.Warning,
                "Links",
                "Links",
                "Interne Links fehlen",
                "Internal links are missing",
                "Es wurden keine internen Links erkannt.",
                "No internal links were detected.",
                "Verlinke relevante Unterseiten mit beschreibenden Ankertexten.",
                "Link relevant internal pages with descriptive anchor text.",
                5);
        }

        if (facts.EmptyAnchorCount > 0)
        {
            addIssue(
                SeoIssueSeverity.Info,
                "Links",
                "Links",
                "Leere Linktexte erkannt",
                "Empty anchor text detected",
                $"{facts.EmptyAnchorCount} Links haben keinen sichtbaren Text.",
                $"{facts.EmptyAnchorCount} links have no visible text.",
                "Gib Bild- oder Icon-Links ein aussagekräftiges aria-label oder sichtbaren Text.",
                "Give image or icon links a meaningful aria-label or visible text.",
                4);
        }
    }

    /// <summary>
    /// Builds a fixed list in a set order that is the same for every page. Local files show
    /// placeholders such as "Local file", "0" and "Not available". The valid JSON-LD count is total
    /// minus invalid, floored at 0 by Math.Max.
    /// </summary>
    private static IReadOnlyList<SeoMetric> BuildMetrics(
        HtmlDocumentFacts facts,
        HttpStatusCode? statusCode,
        WebDiscoveryInfo discovery,
        TimeSpan loadTime,
        long byteCount,
        HttpFetchResult? fetch)
    {
        return
        [
            Metric("HTTP-Status", "HTTP status", statusCode is null ? "Lokale Datei" : $"{(int)statusCode} {statusCode}", statusCode is null ? "Local file" : $"{(int)statusCode} {statusCode}"),
            Metric("Finale URL", "Final URL", fetch?.FinalUri.ToString() ?? "Lokale Datei", fetch?.FinalUri.ToString() ?? "Local file"),
            Metric("Weiterleitungen", "Redirects", fetch?.Redirects.Count.ToString(CultureInfo.CurrentCulture) ?? "0", fetch?.Redirects.Count.ToString(CultureInfo.CurrentCulture) ?? "0"),
            Metric("Content-Type", "Content type", fetch?.ContentType ?? "Nicht verfügbar", fetch?.ContentType ?? "Not available"),
            Metric("X-Robots-Tag", "X-Robots-Tag", fetch?.XRobotsTag ?? "Nicht gesetzt", fetch?.XRobotsTag ?? "Not set"),
            Metric("Ladezeit", "Load time", $"{loadTime.TotalSeconds:N2} s", $"{loadTime.TotalSeconds:N2} s"),
            Metric("HTML-Größe", "HTML size", FormatBytes(byteCount), FormatBytes(byteCount)),
            Metric("Titel", "Title", facts.Title ?? "Fehlt", facts.Title ?? "Missing"),
            Metric("Title-Tags", "Title tags", facts.TitleCount.ToString(CultureInfo.CurrentCulture), facts.TitleCount.ToString(CultureInfo.CurrentCulture)),
            Metric("Title-Länge", "Title length", facts.Title?.Length.ToString(CultureInfo.CurrentCulture) ?? "0", facts.Title?.Length.ToString(CultureInfo.CurrentCulture) ?? "0"),
            Metric("Meta Description", "Meta description", facts.MetaDescription ?? "Fehlt", facts.MetaDescription ?? "Missing"),
            Metric("Description-Tags", "Description tags", facts.MetaDescriptionCount.ToString(CultureInfo.CurrentCulture), facts.MetaDescriptionCount.ToString(CultureInfo.CurrentCulture)),
            Metric("Description-Länge", "Description length", facts.MetaDescription?.Length.ToString(CultureInfo.CurrentCulture) ?? "0", facts.MetaDescription?.Length.ToString(CultureInfo.CurrentCulture) ?? "0"),
            Metric("H1 / H2 / H3", "H1 / H2 / H3", $"{facts.H1Count} / {facts.H2Count} / {facts.H3Count}", $"{facts.H1Count} / {facts.H2Count} / {facts.H3Count}"),
            Metric("Title-H1-Overlap", "Title-H1 overlap", $"{facts.TitleH1Overlap:P0}", $"{facts.TitleH1Overlap:P0}"),
            Metric("Wörter", "Words", facts.WordCount.ToString(CultureInfo.CurrentCulture), facts.WordCount.ToString(CultureInfo.CurrentCulture)),
            Metric("Top-Keyword-Dichte", "Top keyword density", $"{facts.TopKeywordDensity:P1}", $"{facts.TopKeywordDensity:P1}"),
            Metric("Bilder ohne Alt-Attribut", "Images without alt attribute", $"{facts.MissingAltImageCount} / {facts.ImageCount}", $"{facts.MissingAltImageCount} / {facts.ImageCount}"),
            Metric("Bilder ohne Maße", "Images without dimensions", facts.MissingImageDimensionsCount.ToString(CultureInfo.CurrentCulture), facts.MissingImageDimensionsCount.ToString(CultureInfo.CurrentCulture)),
            Metric("Interne / externe Links", "Internal / external links", $"{facts.InternalLinkCount} / {facts.ExternalLinkCount}", $"{facts.InternalLinkCount} / {facts.ExternalLinkCount}"),
            Metric("Nofollow / Sponsored", "Nofollow / sponsored", $"{facts.NofollowLinkCount} / {facts.SponsoredLinkCount}", $"{facts.NofollowLinkCount} / {facts.SponsoredLinkCount}"),
            Metric("Kaputte Sprungmarken", "Broken fragments", facts.BrokenFragmentLinkCount.ToString(CultureInfo.CurrentCulture), facts.BrokenFragmentLinkCount.ToString(CultureInfo.CurrentCulture)),
            Metric("Canonical", "Canonical", facts.CanonicalUrl ?? "Fehlt", facts.CanonicalUrl ?? "Missing"),
            Metric("Canonical-Tags", "Canonical tags", facts.CanonicalCount.ToString(CultureInfo.CurrentCulture), facts.CanonicalCount.ToString(CultureInfo.CurrentCulture)),
            Metric("HTML-Sprache", "HTML language", facts.HtmlLanguage ?? "Fehlt", facts.HtmlLanguage ?? "Missing"),
            Metric("Viewport", "Viewport", facts.HasViewport ? "Vorhanden" : "Fehlt", facts.HasViewport ? "Present" : "Missing"),
            Metric("Noindex", "Noindex", facts.HasRobotsNoIndex ? "Aktiv" : "Nein", facts.HasRobotsNoIndex ? "Active" : "No"),
            Metric("JSON-LD gültig/ungültig", "JSON-LD valid/invalid", $"{Math.Max(0, facts.JsonLdCount - facts.InvalidJsonLdCount)} / {facts.InvalidJsonLdCount}", $"{Math.Max(0, facts.JsonLdCount - facts.InvalidJsonLdCount)} / {facts.InvalidJsonLdCount}"),
            Metric("Strukturierte Daten", "Structured data", facts.HasStructuredData ? "Vorhanden" : "Nicht erkannt", facts.HasStructuredData ? "Present" : "Not detected"),
            Metric("Mixed Content", "Mixed content", facts.MixedContentResourceCount.ToString(CultureInfo.CurrentCulture), facts.MixedContentResourceCount.ToString(CultureInfo.CurrentCulture)),
            Metric("Skripte / Stylesheets", "Scripts / stylesheets", $"{facts.ScriptCount} / {facts.StylesheetCount}", $"{facts.ScriptCount} / {facts.StylesheetCount}"),
            Metric("Versteckte Wörter / Links", "Hidden words / links", $"{facts.HiddenTextWordCount} / {facts.HiddenLinkCount}", $"{facts.HiddenTextWordCount} / {facts.HiddenLinkCount}"),
            Metric("robots.txt", "robots.txt", discovery.RobotsStatus.German, discovery.RobotsStatus.English),
            Metric("robots.txt blockiert URL", "robots.txt blocks URL", discovery.CurrentUrlBlockedByRobots ? "Ja" : "Nein", discovery.CurrentUrlBlockedByRobots ? "Yes" : "No"),
            Metric("Sitemap", "Sitemap", discovery.SitemapUrl ?? "Nicht gefunden", discovery.SitemapUrl ?? "Not found"),
            Metric("URL in Sitemap", "URL in sitemap", discovery.SitemapChecked ? (discovery.SitemapContainsCurrentUrl ? "Ja" : "Nein") : "Nicht geprüft", discovery.SitemapChecked ? (discovery.SitemapContainsCurrentUrl ? "Yes" : "No") : "Not checked")
        ];
    }

    /// <summary>
    /// Pairs a German and an English label with matching values so the UI can switch language
    /// without re-running the analysis.
    /// </summary>
    private static SeoMetric Metric(string labelDe, string labelEn, string valueDe, string valueEn) =>
        new()
        {
            Label = new LocalizedText(labelDe, labelEn),
            Value = new LocalizedText(valueDe, valueEn)
        };

    private async Task<WebDiscoveryInfo> DiscoverWebFilesAsync(Uri pageUri, CancellationToken cancellationToken)
    {
        var siteRoot = new Uri(pageUri.GetLeftPart(UriPartial.Authority));
        var robotsUri = new Uri(siteRoot, "/robots.txt");
        var sitemapUri = new Uri(siteRoot, "/sitemap.xml");
        var robotsFound = false;
        string? sitemap = null;
        var robotsText = string.Empty;
        // A starting value only; every path that returns normally replaces it with "Found", the
        // response status, or "Not reachable".
        var robotsStatus = new LocalizedText("Nicht gefunden", "Not found");

        try
        {
            using var robotsResponse = await _httpClient.GetAsync(robotsUri, cancellationToken);
            if (robotsResponse.IsSuccessStatusCode)
            {
                robotsFound = true;
                robotsText = await robotsResponse.Content.ReadAsStringAsync(cancellationToken);
                sitemap = Uri.TryCreate(robotsUri, ExtractSitemapUrl(robotsText), out var robotsSitemap) ? robotsSitemap.ToString() : null;
                robotsStatus = new LocalizedText("Gefunden", "Found");
            }
            else
            {
                // Shows the numeric code followed by the enum name, e.g. "404 NotFound". Redirects
                // land here too, because the client does not follow them.
                robotsStatus = new LocalizedText($"{(int)robotsResponse.StatusCode} {robotsResponse.StatusCode}", $"{(int)robotsResponse.StatusCode} {robotsResponse.StatusCode}");
            }
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException && !cancellationToken.IsCancellationRequested)
        {
            // Reached for network errors and timeouts. The filter lets the exception propagate
            // when the caller's own token was cancelled, so a user cancellation still aborts the
            // whole analysis.
            robotsStatus = new LocalizedText("Nicht erreichbar", "Not reachable");
        }

        // The /sitemap.xml probe runs only when robots.txt supplied no usable Sitemap line. A
        // success answer just records the URL; the body is downloaded again below.
        if (string.IsNullOrWhiteSpace(sitemap))
        {
            try
            {
                using var sitemapResponse = await _httpClient.GetAsync(sitemapUri, cancellationToken);
                if (sitemapResponse.IsSuccessStatusCode)
                {
                    sitemap = sitemapUri.ToString();
                }
            }
            catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException && !cancellationToken.IsCancellationRequested)
            {
                // A missing sitemap is reported as an SEO issue by the analyzer.
            }
        }

        // Works on whatever robots text was read. A missing or unreachable robots.txt leaves the
        // text empty, which counts as not blocked.
        var robotsRule = EvaluateRobotsRule(robotsText, pageUri);
        var sitemapChecked = false;
        var sitemapContainsCurrentUrl = false;

        if (!string.IsNullOrWhiteSpace(sitemap))
        {
            try
            {
                // A second request for the chosen sitemap. A redirect or error answer leaves
                // sitemapChecked false, which suppresses the "URL not in sitemap" issue.
                using var sitemapResponse = await _httpClient.GetAsync(sitemap, cancellationToken);
                if (sitemapResponse.IsSuccessStatusCode)
                {
                    sitemapChecked = true;
                    var sitemapText = await sitemapResponse.Content.ReadAsStringAsync(cancellationToken);
                    // The page URL is first searched among the sitemap's own loc entries. Only
                    // when none matches is the file treated as a possible index, and
                    // SitemapIndexContainsUrlAsync returns false at once unless a sitemapindex tag
                    // is present.
                    sitemapContainsCurrentUrl = SitemapContainsUrl(sitemapText, pageUri)
                        || await SitemapIndexContainsUrlAsync(sitemapText, pageUri, cancellationToken);
                }
            }
            catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException && !cancellationToken.IsCancellationRequested)
            {
            }
        }

        return new WebDiscoveryInfo(
            robotsFound,
            robotsStatus,
            sitemap,
            robotsRule.IsBlocked,
            robotsRule.Rule,
            sitemapChecked,
            sitemapContainsCurrentUrl);
    }

    /// <summary>
    /// Sends at most 11 requests (attempts 0 to 10). If every one of them is a followable redirect,
    /// it throws, so up to 10 redirect hops can end in a returned page. Only the final non-redirect
    /// body is read. Each redirect response is disposed at the end of its iteration without reading
    /// its body, thanks to ResponseHeadersRead.
    /// </summary>
    private async Task<HttpFetchResult> FetchWithRedirectsAsync(Uri initialUri, CancellationToken cancellationToken)
    {
        var redirects = new List<RedirectHop>();
        var currentUri = initialUri;

        for (var attempt = 0; attempt <= 10; attempt++)
        {
            using var request = new HttpRequestMessage(HttpMethod.Get, currentUri);
            // Asks only for gzip and Brotli because ReadContentAsync decodes exactly those two;
            // the handler is left without automatic decompression.
            request.Headers.AcceptEncoding.ParseAdd("gzip, br");
            using var response = await _httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancellationToken);

            // A redirect status without a Location header is not followed. Its body is returned as
            // the final page, and its 3xx status later raises the non-success issue.
            if (IsRedirectStatus(response.StatusCode) && response.Headers.Location is not null)
            {
                var nextUri = response.Headers.Location.IsAbsoluteUri
                    ? response.Headers.Location
                    : new Uri(currentUri, response.Headers.Location);

                // Records source, target, status and whether the hop was a 301/308 for the chain,
                // hop-count and temporary-redirect checks.
                redirects.Add(new RedirectHop(currentUri, nextUri, response.StatusCode, IsPermanentRedirect(response.StatusCode)));
                currentUri = nextUri;
                continue;
            }

            var (html, byteCount) = await ReadContentAsync(response.Content, cancellationToken);
            return CreateFetchResult(initialUri, currentUri, response, html, byteCount, redirects);
        }

        throw new InvalidOperationException("Zu viele Weiterleitungen. Die Analyse wurde nach 10 Redirects abgebrochen.");
    }

    /// <summary>
    /// Copies out everything the checks need from the response, so nothing downstream depends on
    /// the disposed response. The charset has its quotes trimmed, so "\"utf-8\"" becomes utf-8.
    /// IsCompressed is true for any Content-Encoding value, including ones ReadContentAsync does
    /// not decode. The redirect list is copied with ToList.
    /// </summary>
    private static HttpFetchResult CreateFetchResult(
        Uri initialUri,
        Uri finalUri,
        HttpResponseMessage response,
        string html,
        long byteCount,
        IReadOnlyList<RedirectHop> redirects)
    {
        return new HttpFetchResult
        {
            InitialUri = initialUri,
            FinalUri = finalUri,
            StatusCode = response.StatusCode,
            Html = html,
            ByteCount = byteCount,
            ContentType = response.Content.Headers.ContentType?.MediaType,
            Charset = response.Content.Headers.ContentType?.CharSet?.Trim('"'),
            IsCompressed = response.Content.Headers.ContentEncoding.Any(),
            HasCacheControl = response.Headers.CacheControl is not null,
            HasStrictTransportSecurity = response.Headers.TryGetValues("Strict-Transport-Security", out _),
            XRobotsTag = GetHeaderValue(response, "X-Robots-Tag"),
            LinkCanonicalHeader = ExtractCanonicalFromLinkHeader(response),
            Redirects = redirects.ToList()
        };
    }

    private static string? ExtractSitemapUrl(string robotsText)
    {
        var lines = robotsText.Split(["\r\n", "\n"], StringSplitOptions.None);
        foreach (var line in lines)
        {
            var match = Regex.Match(line, @"^\s*Sitemap\s*:\s*(?<url>\S+)\s*$", RegexOptions.IgnoreCase);
            if (match.Success)
            {
                return match.Groups["url"].Value.Trim();
            }
        }

        return null;
    }

    private static bool SitemapContainsUrl(string sitemapText, Uri pageUri)
    {
        var target = NormalizeForComparison(pageUri);
        var matches = Regex.Matches(sitemapText, @"<\s*loc\s*>\s*(?<url>.*?)\s*<\s*/\s*loc\s*>", RegexOptions.IgnoreCase | RegexOptions.Singleline);

        foreach (Match match in matches)
        {
            var raw = WebUtility.HtmlDecode(match.Groups["url"].Value.Trim());
            if (Uri.TryCreate(raw, UriKind.Absolute, out var sitemapUri)
                && NormalizeForComparison(sitemapUri).Equals(target, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
        }

        return false;
    }

    private async Task<bool> SitemapIndexContainsUrlAsync(string sitemapText, Uri pageUri, CancellationToken cancellationToken)
    {
        // Requires a sitemapindex tag and returns false without any request otherwise, so a plain
        // URL set is never mistaken for an index.
        if (!Regex.IsMatch(sitemapText, @"<\s*sitemapindex\b", RegexOptions.IgnoreCase))
        {
            return false;
        }

        // Goes one level deep. Children are fetched one after another, and the first hit returns
        // true. A child that is itself an index is searched only for direct loc matches, not
        // expanded further.
        foreach (Match match in Regex.Matches(sitemapText, @"<\s*loc\s*>\s*(?<url>.*?)\s*<\s*/\s*loc\s*>", RegexOptions.IgnoreCase | RegexOptions.Singleline))
        {
            // Child entries that are not absolute URIs are skipped without a request.
            if (!Uri.TryCreate(WebUtility.HtmlDecode(match.Groups["url"].Value.Trim()), UriKind.Absolute, out var childSitemapUri))
            {
                continue;
            }

            try
            {
                using var childResponse = await _httpClient.GetAsync(childSitemapUri, cancellationToken);
                // Non-success answers, redirects included, are skipped like failures, and the
                // search moves on to the next child.
                if (childResponse.IsSuccessStatusCode
                    && SitemapContainsUrl(await childResponse.Content.ReadAsStringAsync(cancellationToken), pageUri))
                {
                    return true;
                }
            }
            catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException && !cancellationToken.IsCancellationRequested)
            {
            }
        }

        return false;
    }

    /// <summary>
    /// Evaluates robots.txt the longest-match way over all rules from groups that name "*",
    /// googlebot or bingbot; rules of those groups are merged rather than picking one group.
    /// Example: "Disallow: /shop" (length 5) and "Allow: /shop/public" (length 12) both match
    /// "/shop/public/a", and Allow wins, so the page is not blocked.
    /// </summary>
    private static RobotsRuleResult EvaluateRobotsRule(string robotsText, Uri pageUri)
    {
        if (string.IsNullOrWhiteSpace(robotsText))
        {
            return new RobotsRuleResult(false, string.Empty);
        }

        var currentUserAgents = new List<string>();
        var bestRule = string.Empty;
        // Starts at -1 so that any matching rule wins over the initial state, even one with
        // effective length 0 such as "Disallow: *".
        var bestLength = -1;
        var bestIsDisallow = false;
        var relevantGroup = false;
        var groupHasRules = false;
        var path = string.IsNullOrWhiteSpace(pageUri.PathAndQuery) ? "/" : pageUri.PathAndQuery;

        foreach (var rawLine in robotsText.Split(["\r\n", "\n"], StringSplitOptions.None))
        {
            // Everything after '#' is dropped before parsing, then blank lines are skipped.
            var line = rawLine.Split('#')[0].Trim();
            if (string.IsNullOrWhiteSpace(line))
            {
                continue;
            }

            // Lines without a colon are ignored entirely and do not end a group.
            var separator = line.IndexOf(':');
            if (separator < 0)
            {
                continue;
            }

            var key = line[..separator].Trim();
            var value = line[(separator + 1)..].Trim();

            if (key.Equals("user-agent", StringComparison.OrdinalIgnoreCase))
            {
                // A user-agent line starts a new group when it follows rule lines, or when the
                // agents collected so far include no relevant one. Otherwise consecutive
                // user-agent lines pile up into one group.
                if (groupHasRules || (!relevantGroup && currentUserAgents.Count > 0))
                {
                    currentUserAgents.Clear();
                    groupHasRules = false;
                }

                currentUserAgents.Add(value);
                // A group is relevant if any of its agents is exactly "*", "googlebot" or
                // "bingbot", ignoring case, so "Googlebot-Image" alone does not make it relevant.
                relevantGroup = currentUserAgents.Any(agent =>
                    agent.Equals("*", StringComparison.OrdinalIgnoreCase)
                    || agent.Equals("googlebot", StringComparison.OrdinalIgnoreCase)
                    || agent.Equals("bingbot", StringComparison.OrdinalIgnoreCase));
                continue;
            }

            // Any non-user-agent line with a colon marks the group as having rules, including
            // Sitemap or Crawl-delay lines, so a user-agent line after them begins a new group.
            groupHasRules = true;

            // Rules under an irrelevant group, or before any user-agent line, are skipped.
            if (!relevantGroup)
            {
                continue;
            }

            if (!key.Equals("allow", StringComparison.OrdinalIgnoreCase)
                && !key.Equals("disallow", StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            // An empty value is skipped, so a bare "Disallow:" never blocks anything.
            if (string.IsNullOrWhiteSpace(value) || !RobotsPatternMatches(value, path))
            {
                continue;
            }

            var effectiveLength = value.Replace("*", string.Empty, StringComparison.Ordinal).Replace("$", string.Empty, StringComparison.Ordinal).Length;
            if (effectiveLength > bestLength || (effectiveLength == bestLength && key.Equals("allow", StringComparison.OrdinalIgnoreCase)))
            {
                bestLength = effectiveLength;
                bestIsDisallow = key.Equals("disallow", StringComparison.OrdinalIgnoreCase);
                bestRule = $"{key}: {value}";
            }
        }

        // With no matching rule the result is not blocked, with an empty rule text.
        return new RobotsRuleResult(bestIsDisallow, bestRule);
    }

    private static bool RobotsPatternMatches(string pattern, string path)
    {
        var escaped = Regex.Escape(pattern)
            .Replace("\\*", ".*", StringComparison.Ordinal)
            .Replace("\\$", "$", StringComparison.Ordinal);

        return Regex.IsMatch(path, "^" + escaped, RegexOptions.IgnoreCase);
    }

    /// <summary>
    /// Returns false without a fetch or with a blank header, which keeps local files out of every
    /// X-Robots-Tag check.
    /// </summary>
    private static bool HeaderHasRobotsDirective(HttpFetchResult? fetch, string directive)
    {
        if (string.IsNullOrWhiteSpace(fetch?.XRobotsTag))
        {
            return false;
        }

        // Splits on commas and semicolons; GetHeaderValue already joined repeated headers with ",
        // ". A part with a colon keeps only the text after its last colon, so "googlebot: noindex"
        // counts as "noindex".
        return fetch.XRobotsTag
            .Split(',', ';')
            .Select(part => part.Contains(':', StringComparison.Ordinal) ? part[(part.LastIndexOf(':') + 1)..].Trim() : part.Trim())
            .Any(part => part.Equals(directive, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Treats two URLs as the same after normalization, ignoring case, so a fragment, a default
    /// port or a trailing slash never causes a mismatch.
    /// </summary>
    private static bool CanonicalMatchesFinalUrl(Uri canonicalUri, Uri pageUri)
    {
        return NormalizeForComparison(canonicalUri).Equals(NormalizeForComparison(pageUri), StringComparison.OrdinalIgnoreCase);
    }

    private static string NormalizeForComparison(Uri uri)
    {
        var builder = new UriBuilder(uri)
        {
            Fragment = string.Empty
        };

        if ((builder.Scheme == Uri.UriSchemeHttps && builder.Port == 443)
            || (builder.Scheme == Uri.UriSchemeHttp && builder.Port == 80))
        {
            // Setting -1 makes UriBuilder omit the port, so explicit and implied default ports
            // produce the same string.
            builder.Port = -1;
        }

        return builder.Uri.AbsoluteUri.TrimEnd('/');
    }

    /// <summary>
    /// Only 301, 302, 303, 307 and 308 are followed; other 3xx codes such as 300 or 304 are
    /// returned as the final response.
    /// </summary>
    private static bool IsRedirectStatus(HttpStatusCode statusCode) =>
        statusCode is HttpStatusCode.MovedPermanently
            or HttpStatusCode.Redirect
            or HttpStatusCode.RedirectMethod
            or HttpStatusCode.TemporaryRedirect
            or HttpStatusCode.PermanentRedirect;

    /// <summary>
    /// Only 301 and 308 count as permanent; 302, 303 and 307 hops raise the temporary-redirect
    /// issue.
    /// </summary>
    private static bool IsPermanentRedirect(HttpStatusCode statusCode) =>
        statusCode is HttpStatusCode.MovedPermanently or HttpStatusCode.PermanentRedirect;

    /// <summary>
    /// Looks in the response headers first, then in the content headers. Repeated values are joined
    /// with ", ", which HeaderHasRobotsDirective splits again.
    /// </summary>
    private static string? GetHeaderValue(HttpResponseMessage response, string headerName)
    {
        if (response.Headers.TryGetValues(headerName, out var responseValues))
        {
            return string.Join(", ", responseValues);
        }

        if (response.Content.Headers.TryGetValues(headerName, out var contentValues))
        {
            return string.Join(", ", contentValues);
        }

        return null;
    }

    private static string? ExtractCanonicalFromLinkHeader(HttpResponseMessage response)
    {
        if (!response.Headers.TryGetValues("Link", out var links))
        {
            return null;
        }

        foreach (var link in links)
        {
            var match = Regex.Match(link, @"<(?<url>[^>]+)>\s*;\s*rel\s*=\s*[""']?canonical[""']?", RegexOptions.IgnoreCase);
            if (match.Success)
            {
                return match.Groups["url"].Value.Trim();
            }
        }

        return null;
    }

    private static async Task<(string Html, long ByteCount)> ReadContentAsync(HttpContent content, CancellationToken cancellationToken)
    {
        var encoded = await content.ReadAsStreamAsync(cancellationToken);
        // Only the last listed coding is undone; it is the one applied last. Codings other than
        // gzip and br, or no coding, pass the raw bytes through.
        await using Stream decoded = content.Headers.ContentEncoding.LastOrDefault()?.ToLowerInvariant() switch
        {
            "gzip" => new GZipStream(encoded, CompressionMode.Decompress),
            "br" => new BrotliStream(encoded, CompressionMode.Decompress),
            _ => encoded
        };
        using var buffer = new MemoryStream();
        // The whole decoded body is buffered in memory before decoding to text.
        await decoded.CopyToAsync(buffer, cancellationToken);
        var bytes = buffer.ToArray();
        var charset = content.Headers.ContentType?.CharSet?.Trim('"');
        var encoding = TryGetEncoding(charset);
        // The byte count is the decoded length, which the size and compression checks rely on.
        return (encoding.GetString(bytes), bytes.LongLength);
    }

    /// <summary>
    /// No charset means UTF-8. "iso-8859-1" and "latin1" map straight to Latin1. Any other name
    /// goes to Encoding.GetEncoding, and names it rejects with ArgumentException fall back to
    /// UTF-8.
    /// </summary>
    private static Encoding TryGetEncoding(string? charset)
    {
        if (string.IsNullOrWhiteSpace(charset))
        {
            return Encoding.UTF8;
        }

        if (charset.Equals("iso-8859-1", StringComparison.OrdinalIgnoreCase)
            || charset.Equals("latin1", StringComparison.OrdinalIgnoreCase))
        {
            return Encoding.Latin1;
        }

        try
        {
            return Encoding.GetEncoding(charset);
        }
        catch (ArgumentException)
        {
            return Encoding.UTF8;
        }
    }

    private static Uri NormalizeUrl(string input)
    {
        var value = input.Trim();
        if (!value.StartsWith("http://", StringComparison.OrdinalIgnoreCase)
            && !value.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
        {
            value = "https://" + value;
        }

        // The scheme check rejects anything that does not parse as an absolute HTTP or HTTPS URL
        // and throws ArgumentException with a German message.
        if (!Uri.TryCreate(value, UriKind.Absolute, out var uri) || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
        {
            throw new ArgumentException("Bitte gib eine gültige HTTP- oder HTTPS-URL an.");
        }

        return uri;
    }

    /// <summary>
    /// Divides by 1024 until the value is below 1024 or the unit reaches GB, then formats with one
    /// decimal in the current culture. 512 bytes give "512.0 B" and 1,500,000 bytes give about "1.4
    /// MB".
    /// </summary>
    private static string FormatBytes(long bytes)
    {
        string[] units = ["B", "KB", "MB", "GB"];
        double value = bytes;
        var unitIndex = 0;

        while (value >= 1024 && unitIndex < units.Length - 1)
        {
            value /= 1024;
            unitIndex++;
        }

        return $"{value:N1} {units[unitIndex]}";
    }

    /// <summary>
    /// Carries the discovery results into the checks and metrics. BlockingRobotsRule holds the
    /// winning rule text even when that rule is an Allow; the issue shows it only when
    /// CurrentUrlBlockedByRobots is true.
    /// </summary>
    private sealed record WebDiscoveryInfo(
        bool RobotsFound,
        LocalizedText RobotsStatus,
        string? SitemapUrl,
        bool CurrentUrlBlockedByRobots,
        string BlockingRobotsRule,
        bool SitemapChecked,
        bool SitemapContainsCurrentUrl)
    {
        /// <summary>
        /// The record for local files: nothing found, blocked or checked, with "Lokale
        /// Datei"/"Local file" as the robots status shown in the metrics.
        /// </summary>
        public static WebDiscoveryInfo Local() => new(false, new LocalizedText("Lokale Datei", "Local file"), null, false, string.Empty, false, false);
    }

    /// <summary>
    /// IsBlocked is true only when the most specific matching rule is a Disallow; Rule is its "key:
    /// value" text, or empty when nothing matched.
    /// </summary>
    private sealed record RobotsRuleResult(bool IsBlocked, string Rule);
}
