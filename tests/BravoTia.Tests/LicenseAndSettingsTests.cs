/*
 * Checks the language setting shared by setup and app, and LicenseService's validation, saving and
 * expiry handling. Each test gets a fresh user data folder through a UserDataFolder field, which
 * is disposed after the test. The collection attribute keeps these tests from running in parallel
 * with each other, since environment variables are process-wide. The license server address also
 * comes from an environment variable, pointed either at a stub or at a port where nothing listens.
 */
using BravoTia.App.Models;
using BravoTia.App.Services;
using BravoTia.Setup;
using BravoTia.Stubs;

namespace BravoTia.Tests;

[Collection(nameof(UserDataFolder))]
public sealed class LicenseAndSettingsTests : IDisposable
{
    private readonly UserDataFolder _userData = new();

    [Fact]
    public void SetupLanguageIsTheInstalledAppsLanguage()
    {
        // The language saved by setup is read back by the app's settings service as the matching
        // AppLanguage.
        SetupLocalization.SaveLanguage(SetupLanguage.Czech);

        Assert.Equal(AppLanguage.Czech, new AppSettingsService().LoadLanguage());
        Assert.Equal(SetupLanguage.Czech, SetupLocalization.LoadSavedOrSystemLanguage());

        // A later save from the app overrides it for later loads.
        new AppSettingsService().SaveLanguage(AppLanguage.Turkish);
        Assert.Equal(AppLanguage.Turkish, new AppSettingsService().LoadLanguage());
    }

    [Fact]
    public async Task LicenceRefusedByTheServerStaysLockedAndKeepsTheTypedFields()
    {
        using var stub = new StubServer(LoopbackSite.FreePort());
        Environment.SetEnvironmentVariable(LicenseService.LicenseServerVariable, stub.BaseUrl + "api/license/validate");
        var service = new LicenseService();

        // Spaces around the key are trimmed before it is stored.
        var state = await service.ValidateAndSaveAsync(" ABCD-1234 ", "Erika Muster", "erika@shop.example");

        Assert.False(state.IsUnlocked);
        Assert.Equal("Der Lizenzserver hat den Serial Key abgelehnt.", state.Message);
        Assert.Equal(("Erika Muster", "erika@shop.example", "ABCD-1234"), (state.CustomerName, state.CustomerEmail, state.SerialKey));
        // A refused key is still saved, locked, so the typed fields survive a reload.
        var loaded = service.LoadState();
        Assert.False(loaded.IsUnlocked);
        Assert.Equal("ABCD-1234", loaded.SerialKey);

        service.ClearSavedState();
        // After clearing, loading gives a locked state with an empty message.
        Assert.Equal(LicenseState.Locked(string.Empty), service.LoadState());
    }

    [Fact]
    public async Task UnreachableLicenceServerGivesALockedStateWithoutAnException()
    {
        // The port was free when probed and nothing listens on it, so the connection fails, and
        // the test expects a locked state rather than an exception.
        Environment.SetEnvironmentVariable(LicenseService.LicenseServerVariable, $"http://127.0.0.1:{LoopbackSite.FreePort()}/api/license/validate");

        var state = await new LicenseService().ValidateAndSaveAsync("ABCD-1234", "Erika Muster", "erika@shop.example");

        Assert.False(state.IsUnlocked);
        Assert.StartsWith("Der Lizenzserver ist nicht erreichbar", state.Message);
        Assert.Equal("Erika Muster", state.CustomerName);
    }

    [Fact]
    public void CachedLicenceIsLockedOnceItHasExpired()
    {
        Directory.CreateDirectory(AppSettingsService.UserDataFolder);
        // An unlocked cached licence whose expiry is a day in the past, written straight into
        // license.json.
        File.WriteAllText(
            Path.Combine(AppSettingsService.UserDataFolder, "license.json"),
            System.Text.Json.JsonSerializer.Serialize(new LicenseState(true, "Erika", "erika@shop.example", "ABCD-1234", string.Empty, "Shop GmbH", DateTimeOffset.Now.AddDays(-1))));

        var state = new LicenseService().LoadState();

        Assert.False(state.IsUnlocked);
        Assert.StartsWith("Die Lizenz ist am", state.Message);
    }

    public void Dispose() => _userData.Dispose();
}

/// <summary>Points the user's application data folder (XDG_CONFIG_HOME) at a fresh temporary folder.</summary>
[CollectionDefinition(nameof(UserDataFolder))]
public sealed class UserDataFolder : IDisposable
{
    /// <summary>
    /// The previous value is restored on Dispose, and a null previous value removes the variable
    /// again.
    /// </summary>
    private readonly string? _previous = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
    private readonly string _folder = Directory.CreateTempSubdirectory("bravotia-").FullName;

    public UserDataFolder() => Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _folder);

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _previous);
        Directory.Delete(_folder, recursive: true);
    }
}
