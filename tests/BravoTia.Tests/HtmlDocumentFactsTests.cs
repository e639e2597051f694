/*
 * Checks HtmlDocumentFacts.FromHtml, which reads one HTML string into counted facts about its
 * head, its links and its content. Each test feeds a page packed with edge cases and compares many
 * facts at once as tuples. The second argument is the page URL, used to resolve relative links and
 * to judge mixed content. Passing null shows how the facts come out for a page with no address.
 */
using BravoTia.App.Services;

namespace BravoTia.Tests;

public sealed class HtmlDocumentFactsTests
{
    /// <summary>
    /// An https address in a subfolder, so relative links resolve under /products/ and http
    /// resources count as mixed content.
    /// </summary>
    private static readonly Uri Page = new("https://shop.example/products/index.html");

    [Fact]
    public void HeadRulesReadTitleDescriptionCanonicalViewportAndRobots()
    {
        // The head holds an entity in a padded title, two meta descriptions differing in case, a
        // viewport that blocks zoom, and robots and googlebot directives. It also has an http
        // canonical with a fragment plus a second canonical in the body, one malformed hreflang,
        // scripts with and without defer, and JSON-LD with a trailing comma. The svg title must
        // not count as a page title.
        var facts = HtmlDocumentFacts.FromHtml("""
            <html><head>
            <meta charset="utf-8"><title> Coffee &amp; Beans </title>
            <meta name="description" content="One"><meta name="DESCRIPTION" content="Two">
            <meta name="viewport" content="width=device-width, user-scalable=no">
            <meta name="robots" content="noindex, max-snippet:0"><meta name="googlebot" content="unavailable_after: 2030-01-01">
            <link rel="canonical" href="http://shop.example/products#top">
            <link rel="alternate" hreflang="de-DE" href="/de"><link rel="alternate" hreflang="german" href="/x">
            <script src="/app.js"></script><script src="/late.js" defer></script>
            <script type="application/ld+json">{"@type": "Product",}</script>
            </head><body><svg><title>icon</title></svg><link rel="canonical" href="/second"></body></html>
            """, Page);

        // The title is entity-decoded and trimmed.
        Assert.Equal("Coffee & Beans", facts.Title);
        Assert.Equal(1, facts.TitleCount);
        Assert.True(facts.TitleInHead);
        // The first description wins, while the count matches the name without regard to case.
        Assert.Equal(("One", 2), (facts.MetaDescription, facts.MetaDescriptionCount));
        Assert.Equal("utf-8", facts.CharsetDeclaration);
        Assert.True(facts.HasViewport && facts.ViewportHasDeviceWidth && facts.ViewportDisablesZoom);
        // unavailable_after appears only in the googlebot meta, so that tag counts toward the
        // robots directives too.
        Assert.True(facts.HasRobotsNoIndex && facts.HasRobotsMaxSnippetZero && facts.HasRobotsUnavailableAfter);
        Assert.False(facts.HasRobotsNoFollow || facts.HasRobotsNone || facts.HasRobotsNoSnippet);
        // The first canonical is kept as written, fragment and all. The one in the body still
        // raises the count to 2 and makes CanonicalInHead false.
        Assert.Equal(("http://shop.example/products#top", 2), (facts.CanonicalUrl, facts.CanonicalCount));
        Assert.False(facts.CanonicalInHead);
        Assert.True(facts.CanonicalIsAbsolute && facts.CanonicalHasFragment && facts.CanonicalUsesHttp);
        // de-DE is a valid hreflang and german is not, and no x-default is present.
        Assert.Equal((2, 1, false), (facts.HreflangCount, facts.InvalidHreflangCount, facts.HreflangHasXDefault));
        // There are three script tags but a ScriptCount of 2, so the JSON-LD block is not counted.
        // Of the two external scripts, only the one without defer blocks.
        Assert.Equal((2, 1), (facts.ScriptCount, facts.BlockingHeadScriptCount));
        // Invalid JSON-LD still counts as structured data being present.
        Assert.Equal((1, 1, true), (facts.JsonLdCount, facts.InvalidJsonLdCount, facts.HasStructuredData));
        Assert.False(facts.HasOpenGraph || facts.HasTwitterCard);
    }

    [Fact]
    public void LinkRulesSortInternalExternalAndNonCrawlableLinks()
    {
        var facts = HtmlDocumentFacts.FromHtml("""
            <body><h2 id="top">Top</h2>
            <a href="/cart#x">Cart</a><a href="details.html" rel="nofollow">click here</a>
            <a href="https://SHOP.example/about">About</a>
            <a href="https://other.example/" target="_blank">Partner</a>
            <a href="https://best-casino.example/" rel="noopener sponsored" target="_blank">Win</a>
            <a href="javascript:void(0)">Menu</a><a href="">Empty</a><a href="#top">Up</a><a href="#gone">Down</a>
            <a href="mailto:info@shop.example"><img src="mail.png"></a>
            </body>
            """, Page);

        Assert.Equal(10, facts.LinkCount);
        // The host is compared without regard to case, so SHOP.example is internal. javascript:,
        // empty, fragment-only and mailto links are neither internal nor external.
        Assert.Equal((3, 2), (facts.InternalLinkCount, facts.ExternalLinkCount));
        // Internal URLs are resolved against the page and lose their fragment: details.html
        // becomes /products/details.html and /cart#x becomes /cart.
        Assert.Equal(
            ["https://shop.example/cart", "https://shop.example/products/details.html", "https://shop.example/about"],
            facts.InternalLinkUrls);
        Assert.Equal((1, 1, 1), (facts.NofollowLinkCount, facts.InternalNofollowLinkCount, facts.SponsoredLinkCount));
        // #top matches the h2 id and is fine, while #gone has no target and counts as broken.
        Assert.Equal((1, 1, 1), (facts.JavaScriptLinkCount, facts.EmptyHrefCount, facts.BrokenFragmentLinkCount));
        // "click here" is the generic anchor. Only the partner link has target _blank without
        // noopener, and the sponsored link is the suspicious outbound one.
        Assert.Equal((1, 1, 1), (facts.GenericAnchorCount, facts.ExternalTargetBlankWithoutNoopenerCount, facts.SuspiciousOutboundLinkCount));
        // The mailto anchor holds only an image, so it has no text.
        Assert.Equal(1, facts.EmptyAnchorCount);

        // Without a page URL, a relative link counts as internal and an absolute one as external,
        // and no internal URLs are resolved.
        var local = HtmlDocumentFacts.FromHtml("<a href=\"about.html\">About</a><a href=\"https://shop.example/\">Shop</a>", null);
        Assert.Equal((1, 1), (local.InternalLinkCount, local.ExternalLinkCount));
        Assert.Empty(local.InternalLinkUrls);
    }

    [Fact]
    public void ContentRulesCountWordsHeadingsImagesAndSpamSignals()
    {
        // Twelve repeats of three words, 36 words in all.
        var stuffed = string.Join(" ", Enumerable.Repeat("cheap shoes online", 12));
        var facts = HtmlDocumentFacts.FromHtml($"""
            <html lang="en"><head><style>body {"{"} color: red {"}"}</style></head>
            <body><h1>Cheap shoes</h1><h3>Skipped level</h3><h4>Fine</h4>
            <p>{stuffed}</p><script>var words = "not counted at all";</script>
            <div style="display: none">hidden words here <a href="/secret">link</a></div>
            <span style="font-size:1px">tiny</span>
            <img src="http://cdn.example/a.png" alt="" width="10" height="10"><img alt="photo">
            <iframe src="https://video.example/"></iframe><p>Dummy text follows.</p>
            </body></html>
            """, Page);

        Assert.Equal("en", facts.HtmlLanguage);
        Assert.Equal((1, 0, 1, 1), (facts.H1Count, facts.H2Count, facts.H3Count, facts.HeadingOrderSkipCount));
        Assert.Equal("Cheap shoes", facts.FirstH1Text);
        Assert.Equal(0, facts.TitleH1Overlap);
        // Words by element: 2 in the h1, 2 in the h3, 1 in the h4, 36 stuffed, 4 in the hidden div
        // with its link, 1 tiny and 3 in the dummy paragraph. Hidden and tiny text count, while
        // script and style text do not.
        Assert.Equal(2 + 2 + 1 + 36 + 4 + 1 + 3, facts.WordCount);
        Assert.True(facts.HasKeywordStuffingRisk);
        // cheap appears 12 times in the paragraph and once in the h1, counted without regard to
        // case, giving 13.
        Assert.Contains("cheap (13x)", facts.KeywordStuffingEvidence);
        Assert.Equal((1, 4, 1), (facts.HiddenElementCount, facts.HiddenTextWordCount, facts.HiddenLinkCount));
        Assert.Equal(1, facts.TinyTextElementCount);
        // alt="" counts as empty rather than missing, and the second image lacks both src and size
        // attributes.
        Assert.Equal((2, 0, 1, 1, 1), (facts.ImageCount, facts.MissingAltImageCount, facts.EmptyAltImageCount, facts.MissingImageSourceCount, facts.MissingImageDimensionsCount));
        Assert.Equal((1, 1), (facts.MixedContentResourceCount, facts.IframeCount));
        Assert.True(facts.HasPlaceholderContent);
        Assert.False(facts.HasLoremIpsum);
        Assert.True(facts.InlineStyleBytes > 0 && facts.InlineScriptBytes > 0);

        // The same http image on an http page is not mixed content.
        Assert.Equal(0, HtmlDocumentFacts.FromHtml("<img src=\"http://cdn.example/a.png\">", new Uri("http://shop.example/")).MixedContentResourceCount);
        // The overlap is shared words over all distinct words: red is the one shared word among
        // red, shoes and boots, giving 1/3 to two decimals. With no title, as above, the overlap
        // is 0.
        Assert.Equal(1d / 3, HtmlDocumentFacts.FromHtml("<title>Red shoes</title><h1>Red boots</h1>", null).TitleH1Overlap, 2);
    }
}
