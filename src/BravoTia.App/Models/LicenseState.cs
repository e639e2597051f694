/*
 * License status record. Locked builds a locked state that carries only a message, with empty
 * customer fields and no dates.
 */
namespace BravoTia.App.Models;

public sealed record LicenseState(
    bool IsUnlocked,
    string CustomerName,
    string CustomerEmail,
    string SerialKey,
    string Message,
    string? LicensedTo = null,
    DateTimeOffset? ValidUntil = null,
    DateTimeOffset? MaintenanceUntil = null)
{
    public static LicenseState Locked(string message) => new(false, string.Empty, string.Empty, string.Empty, message);
}
