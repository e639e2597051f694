/*
 * Tests the IndexNow submission service against local HTTP servers. A loopback site serves key
 * files, a stub server stands in for the IndexNow endpoint, and an environment variable points the
 * service at that endpoint. The tests check the status text for each kind of key file, the
 * rejection of bad input before any request is sent, and that generated keys fit the IndexNow
 * format and differ from each other.
 */
using System.Text.RegularExpressions;
using BravoTia.App.Models;
using BravoTia.App.Services;
using BravoTia.Stubs;

namespace BravoTia.Tests;

public sealed class SubmissionTests
{
    [Fact]
    public async Task IndexNowSubmissionIsAcceptedOnlyWithTheRightKeyFile()
    {
        var service = new SearchEngineSubmissionService();
        var key = service.GenerateIndexNowKey();
        using var site = new LoopbackSite(path => path switch
        {
            "/key.txt" => new SiteResponse(200, key + "\n", "text/plain"),
            "/other-key.txt" => new SiteResponse(200, "another-key-123", "text/plain"),
            _ => null
        });
        using var stub = new StubServer(LoopbackSite.FreePort());
        // The endpoint is taken from this variable, which the Endpoint assertion below confirms.
        Environment.SetEnvironmentVariable(SearchEngineSubmissionService.IndexNowEndpointVariable, stub.BaseUrl + "indexnow");

        var accepted = await service.SubmitIndexNowAsync(site.Url("/page"), key, site.Url("/key.txt"));
        var refused = await service.SubmitIndexNowAsync(site.Url("/page"), key, site.Url("/other-key.txt"));
        var pending = await service.SubmitIndexNowAsync(site.Url("/page"), key, site.Url("/missing.txt"));

        Assert.Equal(("Accepted (200)", stub.BaseUrl + "indexnow"), (accepted.Status.English, accepted.Endpoint));
        Assert.Equal("Key not valid (403)", refused.Status.English);
        // Status text is localized, so Get with German returns the German wording of the same
        // result.
        Assert.Equal("Empfangen (202)", pending.Status.Get(AppLanguage.German));

        // A port with no listener makes the request fail, and the test expects a Failed status
        // rather than an exception.
        Environment.SetEnvironmentVariable(SearchEngineSubmissionService.IndexNowEndpointVariable, $"http://127.0.0.1:{LoopbackSite.FreePort()}/indexnow");
        var unreachable = await service.SubmitIndexNowAsync(site.Url("/page"), key, site.Url("/key.txt"));
        Assert.Equal("Failed", unreachable.Status.English);
    }

    [Theory]
    [InlineData("not a url", "abcdefgh12", "https://shop.example/k.txt", "Bitte gib eine öffentliche URL mit http:// oder https:// an.")]
    [InlineData("https://shop.example/", "short", "https://shop.example/k.txt", "Der IndexNow-Schlüssel muss 8 bis 128 Zeichen aus a-z, A-Z, 0-9 und '-' haben.")]
    [InlineData("https://shop.example/", "abc_defgh12", "https://shop.example/k.txt", "Der IndexNow-Schlüssel muss 8 bis 128 Zeichen aus a-z, A-Z, 0-9 und '-' haben.")]
    [InlineData("https://shop.example/", "abcdefgh12", "https://other.example/k.txt", "Die Schlüssel-Datei muss eine URL auf demselben Host wie die gemeldete URL sein.")]
    public async Task SubmissionChecksItsInputBeforeSending(string url, string key, string keyLocation, string message)
    {
        // Each row breaks one rule: an invalid URL, a key that is too short, an underscore in the
        // key, or a key file on another host.
        var error = await Assert.ThrowsAsync<ArgumentException>(() => new SearchEngineSubmissionService().SubmitIndexNowAsync(url, key, keyLocation));
        Assert.Equal(message, error.Message);
    }

    [Fact]
    public void GeneratedKeysHaveTheIndexNowFormatAndDiffer()
    {
        var service = new SearchEngineSubmissionService();
        var keys = Enumerable.Range(0, 5).Select(_ => service.GenerateIndexNowKey()).ToList();
        Assert.All(keys, key => Assert.Matches(new Regex("^[a-zA-Z0-9-]{8,128}$"), key));
        // Five distinct values show that repeated calls on one instance do not repeat a key.
        Assert.Equal(5, keys.Distinct().Count());
    }
}
