/*
 * Keeps the chosen interface language in settings.json under the user's application data folder,
 * as a JSON object with a single Language key. LoadLanguage falls back to the detected system
 * language when the file is missing, unreadable or malformed, or holds an unknown value.
 * SaveLanguage creates the folder and overwrites the whole file.
 */
using System.IO;
using System.Text.Json;
using BravoTia.App.Models;

namespace BravoTia.App.Services;

public sealed class AppSettingsService
{
    public static string UserDataFolder => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
        "BravoTia");

    private static string SettingsPath => Path.Combine(UserDataFolder, "settings.json");

    public AppLanguage LoadLanguage()
    {
        try
        {
            var settings = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(SettingsPath));
            if (settings is not null
                && settings.TryGetValue("Language", out var saved)
                && AppLocalization.TryParseLanguage(saved, out var language))
            {
                return language;
            }
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or JsonException)
        {
            // No saved language yet: the system language is used.
        }

        return AppLocalization.DetectSystemLanguage();
    }

    public void SaveLanguage(AppLanguage language)
    {
        Directory.CreateDirectory(UserDataFolder);
        File.WriteAllText(SettingsPath, JsonSerializer.Serialize(new Dictionary<string, string> { ["Language"] = language.ToString() }));
    }
}
