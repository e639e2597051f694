using System.IO;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using BravoTia.App.Models;

namespace BravoTia.App.Services;

public sealed class LicenseService
{
    public const string LicenseServerVariable = "BRAVOTIA_LICENSE_SERVER";
    private const string DefaultLicenseServer = "https://vendor.example/api/license/validate";

    private readonly HttpClient _httpClient = new() { Timeout = TimeSpan.FromSeconds(20) };

    private static string CachePath => Path.Combine(AppSettingsService.UserDataFolder, "license.json");

    public async Task<LicenseState> ValidateAndSaveAsync(string serialKey, string customerName, string customerEmail, CancellationToken cancellationToken = default)
    {
        var typed = new LicenseState(false, customerName.Trim(), customerEmail.Trim(), serialKey.Trim(), string.Empty);
        var server = Environment.GetEnvironmentVariable(LicenseServerVariable) is { Length: > 0 } configured
            ? configured
            : DefaultLicenseServer;

        LicenseAnswer? answer;
        bool accepted;
        try
        {
            using var response = await _httpClient.PostAsJsonAsync(
                server,
                new { typed.SerialKey, typed.CustomerName, typed.CustomerEmail, Product = "BravoTia" },
                cancellationToken);
            answer = await response.Content.ReadFromJsonAsync<LicenseAnswer>(cancellationToken);
            accepted = response.IsSuccessStatusCode && answer?.Valid == true;
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException && !cancellationToken.IsCancellationRequested)
        {
            return typed with { Message = $"Der Lizenzserver ist nicht erreichbar: {ex.Message}" };
        }
        catch (JsonException)
        {
            return typed with { Message = "Der Lizenzserver hat keine gültige Antwort geliefert." };
        }

        var state = WithExpiry(typed with
        {
            IsUnlocked = accepted,
            Message = answer?.Message ?? (accepted ? string.Empty : "Die Lizenz wurde vom Lizenzserver abgelehnt."),
            LicensedTo = answer?.LicensedTo,
            ValidUntil = answer?.ValidUntil,
            MaintenanceUntil = answer?.MaintenanceUntil
        });
        Directory.CreateDirectory(AppSettingsService.UserDataFolder);
        await File.WriteAllTextAsync(CachePath, JsonSerializer.Serialize(state), cancellationToken);
        return state;
    }

    public LicenseState LoadState()
    {
        try
        {
            if (JsonSerializer.Deserialize<LicenseState>(File.ReadAllText(CachePath)) is { } state)
            {
                return WithExpiry(state);
            }
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or JsonException)
        {
            // No cached licence: the app starts locked.
        }

        return LicenseState.Locked(string.Empty);
    }

    public void ClearSavedState()
    {
        if (File.Exists(CachePath))
        {
            File.Delete(CachePath);
        }
    }

    private static LicenseState WithExpiry(LicenseState state) =>
        state.IsUnlocked && state.ValidUntil < DateTimeOffset.Now
            ? state with { IsUnlocked = false, Message = $"Die Lizenz ist am {state.ValidUntil:d} abgelaufen." }
            : state;

    private sealed record LicenseAnswer(bool Valid, string? Message, string? LicensedTo, DateTimeOffset? ValidUntil, DateTimeOffset? MaintenanceUntil);
}
