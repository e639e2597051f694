/*
 * Parses an HTML string once with HtmlAgilityPack and reduces it to flat counts, flags and
 * strings. These cover head tags, robots directives, canonical and hreflang links, structured
 * data, headings, images, links, scripts, hidden text and wording. All work happens in the private
 * constructor, reached through FromHtml, and the get-only properties are fixed there. The optional
 * page URI decides which links count as internal and whether mixed content is checked. Static
 * helpers decode attributes, split rel tokens, resolve hrefs and extract visible text.
 */
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using HtmlAgilityPack;

namespace BravoTia.App.Services;

public sealed class HtmlDocumentFacts
{
    /// <summary>
    /// Text inside these elements is left out of visible text, so head content and inline code
    /// never count as words.
    /// </summary>
    private static readonly HashSet<string> NonVisibleElements = ["script", "style", "noscript", "template", "svg", "head", "title"];
    /// <summary>
    /// Matched exactly against link text after trimming punctuation and arrows from both ends and
    /// lowercasing.
    /// </summary>
    private static readonly HashSet<string> GenericAnchorTexts =
    [
        "mehr", "hier", "hier klicken", "klicke hier", "weiter", "weiterlesen", "mehr erfahren", "mehr lesen", "link",
        "more", "here", "click here", "read more", "learn more", "continue", "this", "details"
    ];
    /// <summary>
    /// Matched as substrings of an external link's absolute URL plus its text, so a term also hits
    /// inside longer words.
    /// </summary>
    private static readonly string[] SpamTerms =
    [
        "casino", "viagra", "cialis", "porn", "xxx", "escort", "payday", "loan", "betting", "gambling", "replica",
        "pharmacy", "essay-writing", "buy-followers", "adult"
    ];
    /// <summary>
    /// Matched as substrings of the lowercased visible body text.
    /// </summary>
    private static readonly string[] PlaceholderPhrases =
    [
        "blindtext", "platzhalter", "dummy text", "dummytext", "placeholder text", "your text here", "ihr text hier",
        "dein text hier", "sample text", "beispieltext", "test page", "testseite", "coming soon"
    ];
    /// <summary>
    /// Skipped when picking keywords and when comparing the words of the title and the first h1.
    /// </summary>
    private static readonly HashSet<string> StopWords =
    [
        "the", "and", "for", "with", "you", "your", "are", "this", "that", "from", "our", "was", "has", "have", "not",
        "der", "die", "das", "und", "für", "mit", "von", "den", "dem", "des", "ein", "eine", "einer", "ist", "sie",
        "wir", "ihr", "auf", "aus", "bei", "nicht", "auch", "oder", "wie", "sind", "zum", "zur", "sich", "dass"
    ];

    /// <summary>
    /// A word starts with a letter and may continue with letters, digits, apostrophes and hyphens.
    /// So 'e-mail' is one word, and '42' is not a word at all.
    /// </summary>
    private static readonly Regex WordRegex = new(@"\p{L}[\p{L}\p{N}'’-]*", RegexOptions.Compiled);
    private static readonly Regex WhitespaceRegex = new(@"\s+", RegexOptions.Compiled);
    /// <summary>
    /// Accepts x-default, or a 2 to 3 letter language with an optional 4 letter script and a 2
    /// letter or 3 digit region, ignoring case. 'de-DE' and 'zh-Hant-TW' pass; 'en_GB' fails.
    /// </summary>
    private static readonly Regex HreflangRegex = new(@"^(x-default|[a-z]{2,3}(-[a-z]{4})?(-([a-z]{2}|\d{3}))?)$", RegexOptions.Compiled | RegexOptions.IgnoreCase);
    /// <summary>
    /// Inline styles that hide content: display none, visibility hidden, opacity zero followed by a
    /// semicolon or the end, text-indent of -100 or less, or left/top of -1000 or less.
    /// </summary>
    private static readonly Regex HidingStyleRegex = new(
        @"display\s*:\s*none|visibility\s*:\s*hidden|opacity\s*:\s*0(\.0+)?\s*(;|$)|text-indent\s*:\s*-\d{3,}|(left|top)\s*:\s*-\d{4,}",
        RegexOptions.Compiled | RegexOptions.IgnoreCase);
    /// <summary>
    /// Captures only a bare number or a px/pt value followed by a semicolon, the end or '!'. Sizes
    /// in em or rem never match.
    /// </summary>
    private static readonly Regex TinyFontRegex = new(@"font-size\s*:\s*(?<size>\d+(\.\d+)?)\s*(px|pt)?\s*(;|$|!)", RegexOptions.Compiled | RegexOptions.IgnoreCase);

    private HtmlDocumentFacts(string html, Uri? pageUri)
    {
        var document = new HtmlDocument();
        document.LoadHtml(html);
        var root = document.DocumentNode;
        // All elements are collected once, and every later query filters this list. Document order
        // is kept, which matters for first-match values such as Title, FirstH1Text and
        // CanonicalUrl.
        var elements = root.Descendants().Where(node => node.NodeType == HtmlNodeType.Element).ToList();
        List<HtmlNode> All(string name) => elements.Where(node => node.Name == name).ToList();
        var metas = All("meta");
        var links = All("link");
        // Anchors without an href attribute are dropped here and never reach any link count.
        var anchors = All("a").Where(anchor => Attribute(anchor, "href") is not null).ToList();
        // Returns the trimmed content of the first meta whose given attribute equals value,
        // ignoring case. If that meta has no content attribute, the result is null even when a
        // later meta has one.
        string? MetaContent(string attribute, string value) => metas
            .Where(meta => string.Equals(Attribute(meta, attribute)?.Trim(), value, StringComparison.OrdinalIgnoreCase))
            .Select(meta => Attribute(meta, "content")?.Trim())
            .FirstOrDefault();
        var hasHead = elements.Any(node => node.Name == "head");
        // When a head element exists, only its descendants count. Without one, anything not under
        // body counts as head.
        bool InHead(HtmlNode node) => hasHead ? HasAncestor(node, "head") : !HasAncestor(node, "body");

        // Titles nested in svg label graphics, not the page, so they are excluded.
        var titles = All("title").Where(title => !HasAncestor(title, "svg")).ToList();
        TitleCount = titles.Count;
        Title = titles.Count == 0 ? null : CleanText(titles[0].InnerText);
        TitleInHead = titles.Count > 0 && InHead(titles[0]);

        var descriptions = metas.Where(meta => string.Equals(Attribute(meta, "name")?.Trim(), "description", StringComparison.OrdinalIgnoreCase)).ToList();
        MetaDescriptionCount = descriptions.Count;
        MetaDescription = descriptions.Select(meta => Attribute(meta, "content")?.Trim()).FirstOrDefault();
        MetaKeywords = MetaContent("name", "keywords");
        HtmlLanguage = NullIfBlank(Attribute(All("html").FirstOrDefault(), "lang"));
        // A meta charset attribute wins. Otherwise the http-equiv content-type value is searched,
        // so 'text/html; charset=utf-8' gives 'utf-8'. An empty match becomes null through
        // NullIfBlank.
        CharsetDeclaration = metas.Select(meta => NullIfBlank(Attribute(meta, "charset"))).FirstOrDefault(value => value is not null)
            ?? NullIfBlank(Regex.Match(MetaContent("http-equiv", "content-type") ?? string.Empty, @"charset\s*=\s*(?<charset>[\w-]+)", RegexOptions.IgnoreCase)
                .Groups["charset"].Value);
        MetaRefreshCount = metas.Count(meta => string.Equals(Attribute(meta, "http-equiv")?.Trim(), "refresh", StringComparison.OrdinalIgnoreCase));

        ViewportContent = MetaContent("name", "viewport");
        HasViewport = ViewportContent is not null;
        // Spaces are removed and case is lowered before matching, so 'width = device-width' is
        // still found.
        var viewport = (ViewportContent ?? string.Empty).Replace(" ", string.Empty, StringComparison.Ordinal).ToLowerInvariant();
        ViewportHasDeviceWidth = viewport.Contains("width=device-width", StringComparison.Ordinal);
        // Zoom counts as disabled for user-scalable=no or 0, or for maximum-scale exactly 1 or
        // 1.0. 'maximum-scale=1.5' and '10' do not match, because a comma or the end must follow.
        ViewportDisablesZoom = Regex.IsMatch(viewport, @"user-scalable=(no|0)|maximum-scale=1(\.0*)?(,|$)");

        // Directives from the generic robots meta and two crawler-specific metas go into one set
        // after removing spaces and lowercasing. So 'max-snippet: 0' becomes 'max-snippet:0', and
        // a noindex in any of them sets the flag.
        var directives = metas
            .Where(meta => Attribute(meta, "name")?.Trim().ToLowerInvariant() is "robots" or "googlebot" or "bingbot")
            .SelectMany(meta => (Attribute(meta, "content") ?? string.Empty).Split(','))
            .Select(part => part.Replace(" ", string.Empty, StringComparison.Ordinal).ToLowerInvariant())
            .ToHashSet();
        HasRobotsNoIndex = directives.Contains("noindex");
        HasRobotsNoFollow = directives.Contains("nofollow");
        HasRobotsNone = directives.Contains("none");
        HasRobotsNoSnippet = directives.Contains("nosnippet");
        HasRobotsMaxSnippetZero = directives.Contains("max-snippet:0");
        HasRobotsNoImageIndex = directives.Contains("noimageindex");
        HasRobotsMaxImagePreviewNone = directives.Contains("max-image-preview:none");
        HasRobotsUnavailableAfter = directives.Any(directive => directive.StartsWith("unavailable_after", StringComparison.Ordinal));
        DataNoSnippetCount = elements.Count(node => node.Attributes.Contains("data-nosnippet"));

        // rel is split on spaces, so rel='canonical nofollow' still counts.
        var canonicals = links.Where(link => HasToken(Attribute(link, "rel"), "canonical")).ToList();
        CanonicalCount = canonicals.Count;
        CanonicalUrl = NullIfBlank(canonicals.Select(link => Attribute(link, "href")?.Trim()).FirstOrDefault());
        // True only when every canonical link sits in the head; a single one in body makes it
        // false.
        CanonicalInHead = canonicals.Count > 0 && canonicals.All(InHead);
        CanonicalIsAbsolute = CanonicalUrl is not null && IsHttpUrl(CanonicalUrl);
        CanonicalHasFragment = CanonicalUrl?.Contains('#') == true;
        CanonicalUsesHttp = CanonicalUrl?.StartsWith("http://", StringComparison.OrdinalIgnoreCase) == true;

        // Only alternate links that carry an hreflang attribute are taken. Values are trimmed but
        // keep their case.
        var hreflangs = links
            .Where(link => HasToken(Attribute(link, "rel"), "alternate") && Attribute(link, "hreflang") is not null)
            .Select(link => Attribute(link, "hreflang")!.Trim())
            .ToList();
        HreflangCount = hreflangs.Count;
        HreflangHasXDefault = hreflangs.Contains("x-default", StringComparer.OrdinalIgnoreCase);
        InvalidHreflangCount = hreflangs.Count(value => !HreflangRegex.IsMatch(value));

        // Any meta whose property starts with 'og:' counts, even when the specific tags checked
        // below are absent.
        HasOpenGraph = metas.Any(meta => Attribute(meta, "property")?.Trim().StartsWith("og:", StringComparison.OrdinalIgnoreCase) == true);
        HasOgTitle = MetaContent("property", "og:title") is not null;
        HasOgDescription = MetaContent("property", "og:description") is not null;
        HasOgImage = MetaContent("property", "og:image") is not null;
        HasOgUrl = MetaContent("property", "og:url") is not null;
        // Accepted under either a name or a property attribute.
        HasTwitterCard = MetaContent("name", "twitter:card") is not null || MetaContent("property", "twitter:card") is not null;

        var jsonLd = All("script").Where(script => string.Equals(Attribute(script, "type")?.Trim(), "application/ld+json", StringComparison.OrdinalIgnoreCase)).ToList();
        JsonLdCount = jsonLd.Count;
        InvalidJsonLdCount = jsonLd.Count(script => !IsValidJson(script.InnerHtml));
        // Microdata or RDFa attributes on any element also count as structured data, even when
        // there is no JSON-LD.
        HasStructuredData = JsonLdCount > 0 || elements.Any(node => node.Attributes.Contains("itemscope") || node.Attributes.Contains("itemtype") || node.Attributes.Contains("typeof"));

        var headings = elements.Where(node => node.Name is "h1" or "h2" or "h3" or "h4" or "h5" or "h6").ToList();
        H1Count = headings.Count(node => node.Name == "h1");
        H2Count = headings.Count(node => node.Name == "h2");
        H3Count = headings.Count(node => node.Name == "h3");
        FirstH1Text = headings.Where(node => node.Name == "h1").Select(node => CleanText(node.InnerText)).FirstOrDefault();
        // Heading levels are read from the second character of the tag name, and each neighbouring
        // pair is compared. A skip is a step down by more than one level. For h1,h3,h2,h4 the
        // pairs (1,3) and (2,4) are skips and (3,2) is not, giving 2.
        HeadingOrderSkipCount = headings
            .Select(node => node.Name[1] - '0')
            .Zip(headings.Skip(1).Select(node => node.Name[1] - '0'), (previous, current) => current > previous + 1)
            .Count(skip => skip);
        TitleH1Overlap = Overlap(Title, FirstH1Text);

        var images = All("img");
        ImageCount = images.Count;
        // Three separate counts follow: alt absent, alt present but blank, and alt longer than 125
        // characters after trimming.
        MissingAltImageCount = images.Count(image => Attribute(image, "alt") is null);
        EmptyAltImageCount = images.Count(image => Attribute(image, "alt") is { } alt && string.IsNullOrWhiteSpace(alt));
        LongAltImageCount = images.Count(image => Attribute(image, "alt")?.Trim().Length > 125);
        MissingImageSourceCount = images.Count(image => string.IsNullOrWhiteSpace(Attribute(image, "src")) && string.IsNullOrWhiteSpace(Attribute(image, "srcset")));
        // An image avoids this count only when it has both a width and a height attribute.
        MissingImageDimensionsCount = images.Count(image => Attribute(image, "width") is null || Attribute(image, "height") is null);

        // Possible fragment targets: every id, plus the name attribute of anchors, compared
        // case-sensitively.
        var ids = elements
            .SelectMany(node => new[] { Attribute(node, "id"), node.Name == "a" ? Attribute(node, "name") : null })
            .Where(id => !string.IsNullOrEmpty(id))
            .ToHashSet(StringComparer.Ordinal);
        var hiddenElements = elements.Where(IsHiddenByStyle).ToList();
        var internalLinks = new List<string>();
        // Each anchor is classified in order. The first three cases leave the loop early, so
        // empty, javascript: and in-page fragment links never count as internal or external and
        // skip the text checks.
        foreach (var anchor in anchors)
        {
            var href = Attribute(anchor, "href")!.Trim();
            var rel = Attribute(anchor, "rel");
            var text = CleanText(anchor.InnerText);
            LinkCount++;

            // A bare '#' counts as an empty href, not as a fragment link.
            if (href.Length == 0 || href == "#")
            {
                EmptyHrefCount++;
                continue;
            }

            if (href.StartsWith("javascript:", StringComparison.OrdinalIgnoreCase))
            {
                JavaScriptLinkCount++;
                continue;
            }

            if (href.StartsWith('#'))
            {
                // '#top' is unescaped to 'top' and counts as broken only when no id or anchor name
                // equals it.
                BrokenFragmentLinkCount += ids.Contains(Uri.UnescapeDataString(href[1..])) ? 0 : 1;
                continue;
            }

            // An anchor is empty only when it has no text, no aria-label, no title and no image
            // with a non-blank alt.
            if (text.Length == 0
                && string.IsNullOrWhiteSpace(Attribute(anchor, "aria-label"))
                && string.IsNullOrWhiteSpace(Attribute(anchor, "title"))
                && !anchor.Descendants("img").Any(image => !string.IsNullOrWhiteSpace(Attribute(image, "alt"))))
            {
                EmptyAnchorCount++;
            }

            // 'Read more »' trims to 'read more' and counts as generic.
            if (GenericAnchorTexts.Contains(text.Trim('.', '!', '›', '»', '>', ' ').ToLowerInvariant()))
            {
                GenericAnchorCount++;
            }

            NofollowLinkCount += HasToken(rel, "nofollow") ? 1 : 0;
            SponsoredLinkCount += HasToken(rel, "sponsored") ? 1 : 0;

            // When an href cannot be resolved and there is no page URI, a relative href without a
            // colon still counts as internal. It is not collected, because it has no absolute URL.
            // Other schemes such as mailto count as neither internal nor external.
            if (!TryResolve(href, pageUri, out var target))
            {
                if (!IsHttpUrl(href) && !href.Contains(':', StringComparison.Ordinal) && pageUri is null)
                {
                    InternalLinkCount++;
                    InternalNofollowLinkCount += HasToken(rel, "nofollow") ? 1 : 0;
                }

                continue;
            }

            // A host that matches case-insensitively is internal regardless of scheme or port. Any
            // other host, including a subdomain, counts as external.
            if (pageUri is not null && string.Equals(target.Host, pageUri.Host, StringComparison.OrdinalIgnoreCase))
            {
                InternalLinkCount++;
                InternalNofollowLinkCount += HasToken(rel, "nofollow") ? 1 : 0;
                // The fragment is cleared so that '/a#x' and '/a#y' collapse to one URL after the
                // Distinct below.
                internalLinks.Add(new UriBuilder(target) { Fragment = string.Empty }.Uri.AbsoluteUri);
                continue;
            }

            ExternalLinkCount++;
            if (string.Equals(Attribute(anchor, "target")?.Trim(), "_blank", StringComparison.OrdinalIgnoreCase)
                && !HasToken(rel, "noopener") && !HasToken(rel, "noreferrer"))
            {
                ExternalTargetBlankWithoutNoopenerCount++;
            }

            var linkText = (target.AbsoluteUri + " " + text).ToLowerInvariant();
            if (SpamTerms.Any(term => linkText.Contains(term, StringComparison.Ordinal)))
            {
                SuspiciousOutboundLinkCount++;
            }
        }

        // Duplicates are removed with ordinal, case-sensitive comparison.
        InternalLinkUrls = internalLinks.Distinct(StringComparer.Ordinal).ToList();

        // JSON-LD blocks are left out of the script count and the inline script size.
        var scripts = All("script").Where(script => !jsonLd.Contains(script)).ToList();
        // Only scripts with a src are counted here; inline scripts are measured in bytes instead.
        ScriptCount = scripts.Count(script => !string.IsNullOrWhiteSpace(Attribute(script, "src")));
        StylesheetCount = links.Count(link => HasToken(Attribute(link, "rel"), "stylesheet"));
        // Sizes are UTF-8 byte counts of the inner HTML.
        InlineScriptBytes = scripts.Where(script => string.IsNullOrWhiteSpace(Attribute(script, "src"))).Sum(script => (long)Encoding.UTF8.GetByteCount(script.InnerHtml));
        InlineStyleBytes = All("style").Sum(style => (long)Encoding.UTF8.GetByteCount(style.InnerHtml));
        // A blocking head script has a src, sits inside a head element, and has no async, no defer
        // and no type=module.
        BlockingHeadScriptCount = scripts.Count(script =>
            !string.IsNullOrWhiteSpace(Attribute(script, "src"))
            && HasAncestor(script, "head")
            && !script.Attributes.Contains("async")
            && !script.Attributes.Contains("defer")
            && !string.Equals(Attribute(script, "type")?.Trim(), "module", StringComparison.OrdinalIgnoreCase));
        IframeCount = All("iframe").Count;

        // Checked only for HTTPS pages, so local files and HTTP pages keep 0.
        if (pageUri?.Scheme == Uri.UriSchemeHttps)
        {
            // Stylesheet links are judged by href, all other listed elements by src.
            MixedContentResourceCount = elements
                .Where(node => node.Name is "img" or "script" or "iframe" or "source" or "video" or "audio" or "embed"
                    || (node.Name == "link" && HasToken(Attribute(node, "rel"), "stylesheet")))
                .Select(node => Attribute(node, node.Name == "link" ? "href" : "src")?.Trim())
                .Count(url => url?.StartsWith("http://", StringComparison.OrdinalIgnoreCase) == true);
        }

        HiddenElementCount = hiddenElements.Count;
        // Only the outermost hidden elements are summed, so text in a hidden element nested inside
        // another hidden one is not counted twice.
        HiddenTextWordCount = hiddenElements
            .Where(node => !hiddenElements.Any(other => other != node && IsAncestor(other, node)))
            .Sum(node => CountWords(VisibleText(node)));
        // An anchor counts when it is hidden itself or sits inside a hidden element.
        HiddenLinkCount = anchors.Count(anchor => hiddenElements.Any(hidden => hidden == anchor || IsAncestor(hidden, anchor)));
        // Inline text under 4 px or pt counts only when the element has text. 'font-size:2px' on a
        // span with words counts; 'font-size:0.8em' does not match at all.
        TinyTextElementCount = elements.Count(node =>
            TinyFontRegex.Match(Attribute(node, "style") ?? string.Empty) is { Success: true } match
            && double.Parse(match.Groups["size"].Value, System.Globalization.CultureInfo.InvariantCulture) < 4
            && CleanText(node.InnerText).Length > 0);

        // Falls back to the whole document when there is no body element.
        var bodyText = VisibleText(elements.FirstOrDefault(node => node.Name == "body") ?? root);
        var words = WordRegex.Matches(bodyText).Select(match => match.Value.ToLowerInvariant()).ToList();
        WordCount = words.Count;
        // Keyword candidates have at least 4 characters and are not stop words; they are ordered
        // by frequency, highest first.
        var keywords = words
            .Where(word => word.Length >= 4 && !StopWords.Contains(word))
            .GroupBy(word => word)
            .Select(group => (Word: group.Key, Count: group.Count()))
            .OrderByDescending(group => group.Count)
            .ToList();
        // Gives 0 when there are no words or no candidates. Otherwise it is the top count divided
        // by all words, so 12 of 400 gives 0.03.
        TopKeywordDensity = WordCount == 0 || keywords.Count == 0 ? 0 : (double)keywords[0].Count / WordCount;
        // A keyword counts as stuffing when it appears at least 10 times and in more than 5% of
        // all words. With 300 words, 16 hits (5.3%) qualify but 15 (exactly 5%) do not. At most 5
        // are listed, in the form 'word (16x)'.
        var stuffed = keywords.Where(keyword => keyword.Count >= 10 && (double)keyword.Count / WordCount > 0.05).Take(5).ToList();
        HasKeywordStuffingRisk = stuffed.Count > 0;
        KeywordStuffingEvidence = string.Join(", ", stuffed.Select(keyword => $"{keyword.Word} ({keyword.Count}x)"));

        var lowerText = bodyText.ToLowerInvariant();
        HasLoremIpsum = lowerText.Contains("lorem ipsum", StringComparison.Ordinal);
        HasPlaceholderContent = PlaceholderPhrases.Any(phrase => lowerText.Contains(phrase, StringComparison.Ordinal));
    }

    public string? Title { get; }
    public int TitleCount { get; }
    public bool TitleInHead { get; }
    public string? MetaDescription { get; }
    public int MetaDescriptionCount { get; }
    public string? MetaKeywords { get; }
    public string? HtmlLanguage { get; }
    public string? CharsetDeclaration { get; }
    public int MetaRefreshCount { get; }
    public bool HasViewport { get; }
    public string? ViewportContent { get; }
    public bool ViewportHasDeviceWidth { get; }
    public bool ViewportDisablesZoom { get; }
    public bool HasRobotsNoIndex { get; }
    public bool HasRobotsNoFollow { get; }
    public bool HasRobotsNone { get; }
    public bool HasRobotsNoSnippet { get; }
    public bool HasRobotsMaxSnippetZero { get; }
    public bool HasRobotsNoImageIndex { get; }
    public bool HasRobotsMaxImagePreviewNone { get; }
    public bool HasRobotsUnavailableAfter { get; }
    public int DataNoSnippetCount { get; }
    public string? CanonicalUrl { get; }
    public int CanonicalCount { get; }
    public bool CanonicalInHead { get; }
    public bool CanonicalIsAbsolute { get; }
    public bool CanonicalHasFragment { get; }
    public bool CanonicalUsesHttp { get; }
    public int HreflangCount { get; }
    public bool HreflangHasXDefault { get; }
    public int InvalidHreflangCount { get; }
    public bool HasOpenGraph { get; }
    public bool HasOgTitle { get; }
    public bool HasOgDescription { get; }
    public bool HasOgImage { get; }
    public bool HasOgUrl { get; }
    public bool HasTwitterCard { get; }
    public int JsonLdCount { get; }
    public int InvalidJsonLdCount { get; }
    public bool HasStructuredData { get; }
    public int H1Count { get; }
    public int H2Count { get; }
    public int H3Count { get; }
    public string? FirstH1Text { get; }
    public int HeadingOrderSkipCount { get; }
    public double TitleH1Overlap { get; }
    public int ImageCount { get; }
    public int MissingAltImageCount { get; }
    public int EmptyAltImageCount { get; }
    public int LongAltImageCount { get; }
    public int MissingImageSourceCount { get; }
    public int MissingImageDimensionsCount { get; }
    public int LinkCount { get; }
    public int InternalLinkCount { get; }
    public int ExternalLinkCount { get; }
    public IReadOnlyList<string> InternalLinkUrls { get; }
    public int NofollowLinkCount { get; }
    public int SponsoredLinkCount { get; }
    public int InternalNofollowLinkCount { get; }
    public int EmptyAnchorCount { get; }
    public int GenericAnchorCount { get; }
    public int JavaScriptLinkCount { get; }
    public int EmptyHrefCount { get; }
    public int BrokenFragmentLinkCount { get; }
    public int ExternalTargetBlankWithoutNoopenerCount { get; }
    public int SuspiciousOutboundLinkCount { get; }
    public int ScriptCount { get; }
    public int StylesheetCount { get; }
    public long InlineScriptBytes { get; }
    public long InlineStyleBytes { get; }
    public int BlockingHeadScriptCount { get; }
    public int IframeCount { get; }
    public int MixedContentResourceCount { get; }
    public int HiddenElementCount { get; }
    public int HiddenTextWordCount { get; }
    public int HiddenLinkCount { get; }
    public int TinyTextElementCount { get; }
    public int WordCount { get; }
    public double TopKeywordDensity { get; }
    public bool HasKeywordStuffingRisk { get; }
    public string KeywordStuffingEvidence { get; }
    public bool HasLoremIpsum { get; }
    public bool HasPlaceholderContent { get; }

    public static HtmlDocumentFacts FromHtml(string html, Uri? pageUri) => new(html, pageUri);

    private static string? Attribute(HtmlNode? node, string name)
    {
        // Attribute values are HTML-decoded, so '&amp;' in an href reaches the checks as '&'.
        // Returns null when the node or the attribute is missing.
        var value = node?.Attributes[name]?.Value;
        return value is null ? null : WebUtility.HtmlDecode(value);
    }

    private static string? NullIfBlank(string? value) => string.IsNullOrWhiteSpace(value) ? null : value.Trim();

    /// <summary>
    /// Splits on spaces only and compares tokens ignoring case; null input gives false.
    /// </summary>
    private static bool HasToken(string? value, string token) =>
        value?.Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Contains(token, StringComparer.OrdinalIgnoreCase) == true;

    private static bool HasAncestor(HtmlNode node, string name) => node.Ancestors(name).Any();

    private static bool IsAncestor(HtmlNode ancestor, HtmlNode node) => node.Ancestors().Contains(ancestor);

    /// <summary>
    /// Only absolute URIs with the http or https scheme qualify.
    /// </summary>
    private static bool IsHttpUrl(string value) =>
        Uri.TryCreate(value, UriKind.Absolute, out var uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);

    /// <summary>
    /// Absolute http(s) hrefs are used as they are. Other hrefs are resolved against the page URI
    /// only when they contain no colon, which keeps mailto:, tel: and similar schemes out.
    /// Otherwise target is null and the method returns false.
    /// </summary>
    private static bool TryResolve(string href, Uri? pageUri, out Uri target)
    {
        if (IsHttpUrl(href))
        {
            target = new Uri(href);
            return true;
        }

        if (pageUri is not null && !href.Contains(':', StringComparison.Ordinal) && Uri.TryCreate(pageUri, href, out var resolved))
        {
            target = resolved;
            return true;
        }

        target = null!;
        return false;
    }

    /// <summary>
    /// Script-like elements are skipped, since styling them hides no visible text.
    /// </summary>
    private static bool IsHiddenByStyle(HtmlNode node) =>
        node.Name is not ("script" or "style" or "template" or "noscript")
        && HidingStyleRegex.IsMatch(Attribute(node, "style") ?? string.Empty);

    /// <summary>
    /// Decodes entities, collapses each whitespace run to one space, and trims.
    /// </summary>
    private static string CleanText(string text) => WhitespaceRegex.Replace(WebUtility.HtmlDecode(text), " ").Trim();

    /// <summary>
    /// Collects decoded text nodes that are not inside a NonVisibleElements tag. A space is added
    /// after each, so text from neighbouring elements does not merge into one word.
    /// </summary>
    private static string VisibleText(HtmlNode node)
    {
        var builder = new StringBuilder();
        foreach (var textNode in node.DescendantsAndSelf().OfType<HtmlTextNode>())
        {
            if (!textNode.Ancestors().Any(ancestor => NonVisibleElements.Contains(ancestor.Name)))
            {
                builder.Append(WebUtility.HtmlDecode(textNode.Text)).Append(' ');
            }
        }

        return CleanText(builder.ToString());
    }

    private static int CountWords(string text) => WordRegex.Matches(text).Count;

    /// <summary>
    /// Ratio of shared important words to all important words in the two texts. 'Blue Shoes Shop'
    /// and 'Blue Shoes' share 2 of 3 words, giving 0.67. Two texts with no such words give 0.
    /// </summary>
    private static double Overlap(string? title, string? heading)
    {
        static HashSet<string> ImportantWords(string? text) => WordRegex.Matches(text ?? string.Empty)
            .Select(match => match.Value.ToLowerInvariant())
            .Where(word => word.Length >= 3 && !StopWords.Contains(word))
            .ToHashSet();

        var titleWords = ImportantWords(title);
        var headingWords = ImportantWords(heading);
        var union = titleWords.Union(headingWords).Count();
        return union == 0 ? 0 : (double)titleWords.Intersect(headingWords).Count() / union;
    }

    /// <summary>
    /// The trimmed text must parse as JSON; the parsed document is disposed right away.
    /// </summary>
    private static bool IsValidJson(string text)
    {
        try
        {
            using var _ = JsonDocument.Parse(text.Trim());
            return true;
        }
        catch (JsonException)
        {
            return false;
        }
    }
}
