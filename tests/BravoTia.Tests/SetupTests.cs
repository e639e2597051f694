/*
 * Checks the setup program: command-line parsing in LaunchOptions, the texts and engine-message
 * translation in SetupLocalization, and the guards InstallerEngine.InstallAsync applies to the
 * target folder. The install tests use temporary folders and expect German error messages.
 */
using BravoTia.Setup;

namespace BravoTia.Tests;

public sealed class SetupTests
{
    [Fact]
    public void LaunchOptionsParseReadsModesFoldersAndAliases()
    {
        // No arguments mean an interactive install with no folder chosen.
        var install = LaunchOptions.Parse([]);
        Assert.Equal(SetupMode.Install, install.Mode);
        Assert.False(install.IsSilent);
        Assert.Null(install.InstallDir);

        // Switches may start with /, -- or -, and a value may follow = with its surrounding quotes
        // removed. -purge-user-data and /very-silent act as the data and silent switches.
        var uninstall = LaunchOptions.Parse(["/uninstall", "--install-dir=\"C:\\Apps\\BravoTia\"", "-purge-user-data", "/very-silent"]);
        Assert.Equal(SetupMode.Uninstall, uninstall.Mode);
        Assert.Equal("C:\\Apps\\BravoTia", uninstall.InstallDir);
        Assert.True(uninstall.RemoveUserData);
        Assert.True(uninstall.IsSilent);

        // Switch names ignore case, and a value may also come as the next argument. /removedata
        // and /Silent are further aliases.
        var separate = LaunchOptions.Parse(["/DIR", "D:\\Tools", "/removedata", "/Silent"]);
        Assert.Equal("D:\\Tools", separate.InstallDir);
        Assert.True(separate.RemoveUserData);
        Assert.True(separate.IsSilent);

        // A folder switch with nothing after it leaves the folder unset.
        Assert.Null(LaunchOptions.Parse(["/dir"]).InstallDir);
    }

    [Fact]
    public void SetupTextsComeInTheChosenLanguage()
    {
        Assert.Equal("Installieren", SetupLocalization.Text(SetupLanguage.German, "Install"));
        Assert.Equal("Install", SetupLocalization.Text(SetupLanguage.English, "Install"));
        Assert.Equal("Avinstallera BravoTia", SetupLocalization.Text(SetupLanguage.Swedish, "UninstallTitle"));
        // An unknown key comes back unchanged.
        Assert.Equal("NoSuchKey", SetupLocalization.Text(SetupLanguage.French, "NoSuchKey"));
        // Twelve distinct languages are offered.
        Assert.Equal(12, SetupLocalization.SupportedLanguages.Select(language => language.Language).Distinct().Count());
        Assert.Equal("pl-PL", SetupLocalization.CultureFor(SetupLanguage.Polish).Name);
    }

    [Fact]
    public void EngineMessagesAreTranslatedWithTheirValues()
    {
        // Engine messages are written in German, so for German they pass through unchanged.
        Assert.Equal("Installation completed.", SetupLocalization.TranslateEngineMessage(SetupLanguage.English, "Installation abgeschlossen."));
        Assert.Equal("Installation abgeschlossen.", SetupLocalization.TranslateEngineMessage(SetupLanguage.German, "Installation abgeschlossen."));
        // Values such as the process id, the quoted command and the system error text are carried
        // into the translated sentence.
        Assert.Equal(
            "BravoTia is still running and will be closed (PID 4711).",
            SetupLocalization.TranslateEngineMessage(SetupLanguage.English, "BravoTia läuft noch und wird geschlossen (PID 4711)."));
        Assert.Equal(
            "Impossible d'exécuter sc.exe stop \"BravoTia\" : Access denied",
            SetupLocalization.TranslateEngineMessage(SetupLanguage.French, "sc.exe stop \"BravoTia\" konnte nicht ausgeführt werden: Access denied"));
        // Text that matches no known message is returned as it is.
        Assert.Equal("The system cannot find the file.", SetupLocalization.TranslateEngineMessage(SetupLanguage.Italian, "The system cannot find the file."));
    }

    [Theory]
    [InlineData("   ", "Bitte einen Installationsordner auswählen.")]
    [InlineData("/", "Der Installationsordner darf kein Laufwerksstamm sein.")]
    public async Task InstallRefusesAnEmptyFolderOrADriveRoot(string folder, string message)
    {
        var error = await Assert.ThrowsAsync<InvalidOperationException>(() => InstallerEngine.InstallAsync(
            new InstallerOptions(folder, true, false, true, false),
            new Progress<string>(),
            new Progress<double>(),
            CancellationToken.None));

        Assert.Equal(message, error.Message);
    }

    [Fact]
    public async Task InstallKeepsAFolderWithOtherFilesAndClearsAnEarlierInstallation()
    {
        var other = Directory.CreateTempSubdirectory("bravotia-other-").FullName;
        var notes = Path.Combine(other, "notes.txt");
        File.WriteAllText(notes, "mine");
        // A folder holding unrelated files is refused and left untouched.
        var refused = await Assert.ThrowsAsync<InvalidOperationException>(() => Install(other));
        Assert.Equal("Der Installationsordner enthält fremde Dateien. Bitte einen leeren Ordner oder den bisherigen BravoTia-Ordner wählen.", refused.Message);
        Assert.True(File.Exists(notes));

        var earlier = Directory.CreateTempSubdirectory("bravotia-earlier-").FullName;
        // A file named like the app's executable marks the folder as an earlier installation,
        // which may be cleared.
        File.WriteAllText(Path.Combine(earlier, "BravoTia.App.exe"), "old");
        // Install then fails for lack of a payload, yet the folder is already empty, so clearing
        // happens before the payload check.
        var missingPayload = await Assert.ThrowsAsync<InvalidOperationException>(() => Install(earlier));
        Assert.Equal("Der Installations-Payload wurde nicht gefunden. Bitte Setup-Paket neu erstellen.", missingPayload.Message);
        Assert.Empty(Directory.EnumerateFileSystemEntries(earlier));
        Directory.Delete(other, recursive: true);
        // A non-recursive delete succeeds because the install emptied the folder.
        Directory.Delete(earlier);

        static Task Install(string folder) => InstallerEngine.InstallAsync(
            new InstallerOptions(folder, true, false, true, false), new Progress<string>(), new Progress<double>(), CancellationToken.None);
    }
}
