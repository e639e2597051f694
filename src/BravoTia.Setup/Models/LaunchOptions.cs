/*
 * Turns raw command-line arguments into a LaunchOptions record. Each flag is matched after
 * trimming and stripping leading dashes or slashes, ignoring case, so several spellings of one
 * switch are accepted.
 */
namespace BravoTia.Setup;

public sealed record LaunchOptions(
    SetupMode Mode,
    string? InstallDir,
    bool TempRun,
    bool Quiet,
    bool Silent,
    bool VerySilent,
    bool SuppressMessageBoxes,
    bool NoRestart,
    bool RemoveUserData)
{
    public bool IsSilent => Quiet || Silent || VerySilent;

    public static LaunchOptions Parse(string[] args)
    {
        // An uninstall flag anywhere in the arguments selects Uninstall; otherwise Install.
        var mode = HasOption(args, "uninstall")
            ? SetupMode.Uninstall
            : SetupMode.Install;

        return new LaunchOptions(
            mode,
            ReadValue(args, "install-dir") ?? ReadValue(args, "dir"),
            HasOption(args, "temp-run"),
            HasOption(args, "quiet"),
            HasOption(args, "silent"),
            HasOption(args, "verysilent") || HasOption(args, "very-silent"),
            HasOption(args, "suppressmsgboxes") || HasOption(args, "suppress-msgboxes"),
            HasOption(args, "norestart") || HasOption(args, "no-restart"),
            HasOption(args, "remove-user-data") ||
                HasOption(args, "removedata") ||
                HasOption(args, "purge-user-data"));
    }

    private static bool HasOption(string[] args, string name) =>
        args.Any(arg => NormalizeOption(arg).Equals(name, StringComparison.OrdinalIgnoreCase));

    private static string? ReadValue(string[] args, string name)
    {
        for (var index = 0; index < args.Length; index++)
        {
            var normalized = NormalizeOption(args[index]);
            if (normalized.StartsWith(name + "=", StringComparison.OrdinalIgnoreCase))
            {
                // Example: "--dir=Apps" normalizes to "dir=Apps" and yields "Apps"; surrounding
                // quotes are trimmed.
                return normalized[(name.Length + 1)..].Trim('"');
            }

            if (normalized.Equals(name, StringComparison.OrdinalIgnoreCase) &&
                index < args.Length - 1)
            {
                // The next argument is returned as given, untrimmed, even if it looks like another
                // option.
                return args[index + 1];
            }
        }

        return null;
    }

    /// <summary>
    /// "--quiet", "/quiet" and "-quiet" all normalize to "quiet".
    /// </summary>
    private static string NormalizeOption(string arg) =>
        arg.Trim().TrimStart('-', '/');
}
