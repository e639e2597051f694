/*
 * Installs, uninstalls and relaunches a Windows desktop app from one setup executable that carries
 * the app as an embedded zip. InstallAsync runs on a worker thread: it validates the target
 * folder, picks a per-user or per-machine scope from elevation and path, and stops running app
 * processes. It then replaces the folder with the extracted payload and copies the running setup
 * exe beside it, and writes shortcuts and an uninstall registry entry that point back at that
 * copy. UninstallAsync reverses this and also clears startup values, class keys, scheduled tasks,
 * services and the app's own registry keys in both HKLM and HKCU. The relaunch helpers restart the
 * setup elevated or as a temp-folder copy with rebuilt uninstall arguments, and the class keeps no
 * mutable state.
 */
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace BravoTia.Setup;

internal static class InstallerEngine
{
    private const string AppName = "BravoTia";
    private const string Publisher = "ZalbeDex IT - Jan Beispiel";
    private const string UrlInfoAbout = "https://vendor.example";
    private const string AppExeName = "BravoTia.App.exe";
    private const string InstalledSetupExeName = "BravoTia.Setup.exe";
    /// <summary>
    /// Manifest resource name of the embedded zip that ExtractPayload unpacks; the install fails
    /// with an InvalidOperationException if no resource of this name is in the assembly.
    /// </summary>
    private const string PayloadResourceName = "BravoTia.Setup.Payload.BravoTiaPayload.zip";
    private const string StableProductId = "ZalbeDexIT.BravoTia";
    private const string LegacyProductId = "BravoTia";
    private const string UninstallRegistryRoot = @"Software\Microsoft\Windows\CurrentVersion\Uninstall";
    /// <summary>
    /// The uninstall key is the only one written, under HKLM or HKCU depending on scope; the legacy
    /// path below is only read and deleted, never written.
    /// </summary>
    private const string UninstallRegistryPath = $@"{UninstallRegistryRoot}\{StableProductId}";
    private const string LegacyUninstallRegistryPath = $@"{UninstallRegistryRoot}\{LegacyProductId}";
    /// <summary>
    /// Both this path and LegacyAppRegistryPath are only deleted here, in both hives, by
    /// RemoveOwnRegistryKeys during uninstall.
    /// </summary>
    private const string VendorRegistryPath = @"Software\ZalbeDex IT\BravoTia";
    private const string LegacyAppRegistryPath = @"Software\BravoTia";
    /// <summary>
    /// Subkey names under Software\Classes that RemoveFileAndProtocolAssociations deletes as whole
    /// trees in HKLM and HKCU.
    /// </summary>
    private static readonly string[] FileAndProtocolAssociationKeys =
    [
        ".bravotia",
        AppName,
        "BravoTia.File",
        "BravoTia.Url",
        "bravotia"
    ];
    /// <summary>
    /// Value names deleted from the Run key of both hives; missing values are ignored.
    /// </summary>
    private static readonly string[] StartupValueNames = [AppName, "BravoTia.App"];

    /// <summary>
    /// Takes the informational version and drops any build metadata after '+', so "1.2.3+abc"
    /// becomes "1.2.3"; without that attribute it falls back to the assembly version's first three
    /// parts, then to "1.0.0". Written as DisplayVersion of the uninstall entry.
    /// </summary>
    public static string ProductVersion =>
        Assembly.GetExecutingAssembly()
            .GetCustomAttribute<AssemblyInformationalVersionAttribute>()
            ?.InformationalVersion
            .Split('+', StringSplitOptions.None)[0]
            ?? Assembly.GetExecutingAssembly().GetName().Version?.ToString(3)
            ?? "1.0.0";

    /// <summary>
    /// Elevated processes default to Program Files, others to LocalAppData\Programs;
    /// DetermineInstallScope treats the second location as per-user, so the default folder and the
    /// chosen scope agree.
    /// </summary>
    public static string GetDefaultInstallDir()
    {
        if (IsProcessElevated())
        {
            return Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles),
                AppName);
        }

        return Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "Programs",
            AppName);
    }

    /// <summary>
    /// Searches HKLM before HKCU and the current key before the legacy one, returning the first
    /// non-blank InstallLocation; null when no entry exists or none can be read.
    /// </summary>
    public static string? TryGetRegisteredInstallLocation()
    {
        foreach (var scope in new[] { InstallScope.PerMachine, InstallScope.PerUser })
        {
            foreach (var path in new[] { UninstallRegistryPath, LegacyUninstallRegistryPath })
            {
                using var key = OpenRegistrySubKey(scope, path, writable: false);
                if (key?.GetValue("InstallLocation") is string location && !string.IsNullOrWhiteSpace(location))
                {
                    return location;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Compares the running exe path with the directory using the same prefix rule as
    /// IsPathInsideDirectory; false when the process path is unknown.
    /// </summary>
    public static bool IsCurrentProcessInside(string directory)
    {
        var processPath = Environment.ProcessPath;
        return processPath is not null && IsPathInsideDirectory(processPath, directory);
    }

    /// <summary>
    /// A non-elevated process needs elevation when an HKLM uninstall entry names this exact folder
    /// or when the folder lies under either Program Files root; an already elevated process never
    /// does.
    /// </summary>
    public static bool RequiresElevationForUninstall(string installDir)
    {
        if (IsProcessElevated())
        {
            return false;
        }

        return HasMachineWideUninstallEntry(installDir) ||
               IsPathInsideDirectory(installDir, Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles)) ||
               IsPathInsideDirectory(installDir, Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86));
    }

    /// <summary>
    /// Verb "runas" with shell execute asks Windows for elevation; if the prompt is refused,
    /// Process.Start throws. Only a silent run waits and passes through the child's exit code;
    /// otherwise 0 is returned as soon as the child has started.
    /// </summary>
    public static async Task<int> RelaunchElevatedAsync(LaunchOptions options)
    {
        var setupPath = Environment.ProcessPath
                        ?? throw new InvalidOperationException("Setup-Pfad konnte nicht ermittelt werden.");
        var args = BuildUninstallArguments(options);
        var startInfo = new ProcessStartInfo
        {
            FileName = setupPath,
            Arguments = BuildArguments(args),
            UseShellExecute = true,
            Verb = "runas"
        };

        var process = Process.Start(startInfo)
                      ?? throw new InvalidOperationException("Erhöhte Deinstallation konnte nicht gestartet werden.");
        if (!options.IsSilent)
        {
            return 0;
        }

        await process.WaitForExitAsync();
        return process.ExitCode;
    }

    public static async Task<int> RelaunchTemporaryUninstallerAsync(LaunchOptions options)
    {
        var setupPath = Environment.ProcessPath
                        ?? throw new InvalidOperationException("Setup-Pfad konnte nicht ermittelt werden.");
        // A fresh GUID folder per run keeps concurrent or leftover copies apart; the copy keeps
        // the installed setup's file name.
        var tempSetupDir = Path.Combine(Path.GetTempPath(), $"BravoTia-Uninstall-{Guid.NewGuid():N}");
        Directory.CreateDirectory(tempSetupDir);
        var tempSetupPath = Path.Combine(tempSetupDir, InstalledSetupExeName);
        File.Copy(setupPath, tempSetupPath, overwrite: true);

        // The copy gets /temp-run added to the rebuilt uninstall arguments, while the caller's
        // other options are kept unchanged through the record 'with' copy.
        var args = BuildUninstallArguments(options with { TempRun = true });
        var startInfo = new ProcessStartInfo
        {
            FileName = tempSetupPath,
            Arguments = BuildArguments(args),
            UseShellExecute = true
        };

        var process = Process.Start(startInfo)
                      ?? throw new InvalidOperationException("Temporäre Deinstallation konnte nicht gestartet werden.");
        if (!options.IsSilent)
        {
            return 0;
        }

        await process.WaitForExitAsync();
        return process.ExitCode;
    }

    /// <summary>
    /// The cancellation token is only handed to Task.Run, so it prevents the work from starting but
    /// the steps inside do not check it.
    /// </summary>
    public static async Task InstallAsync(
        InstallerOptions options,
        IProgress<string> log,
        IProgress<double> progress,
        CancellationToken cancellationToken)
    {
        await Task.Run(() =>
        {
            // Rejects blank paths and drive roots before anything is deleted, because the folder
            // is later removed recursively.
            ValidateInstallDirectory(options.InstallDir);
            var installScope = DetermineInstallScope(options.InstallDir);
            progress.Report(0.05);
            log.Report("Prüfe laufende BravoTia-Instanzen.");
            // Running app processes are stopped before the folder is deleted so their files are
            // not locked; a process that cannot be closed aborts the install.
            StopBravoTiaProcesses(log);

            progress.Report(0.16);
            log.Report("Bereite Installationsordner vor.");
            if (Directory.Exists(options.InstallDir))
            {
                // An existing folder is only wiped when it already contains the app exe or is
                // empty; any other content stops the install rather than being deleted.
                if (!File.Exists(Path.Combine(options.InstallDir, AppExeName))
                    && Directory.EnumerateFileSystemEntries(options.InstallDir).Any())
                {
                    throw new InvalidOperationException("Der Installationsordner enthält fremde Dateien. Bitte einen leeren Ordner oder den bisherigen BravoTia-Ordner wählen.");
                }

                DeleteDirectory(options.InstallDir);
            }
            Directory.CreateDirectory(options.InstallDir);

            progress.Report(0.34);
            log.Report("Entpacke BravoTia inklusive .NET/WPF-Laufzeit.");
            ExtractPayload(options.InstallDir);

            progress.Report(0.64);
            log.Report("Installiere Deinstallationsroutine.");
            // Must come before CreateShortcuts and WriteUninstallEntry, because the uninstall
            // shortcut and registry commands point at this copied setup exe.
            CopySelfToInstallDirectory(options.InstallDir);

            progress.Report(0.74);
            log.Report("Erstelle Desktop-, Schnellstart- und Startmenü-Verknüpfungen.");
            CreateShortcuts(options, installScope);

            progress.Report(0.86);
            log.Report("Registriere Deinstallation in Windows.");
            // Runs last so EstimatedSize measures the folder after both the payload and the setup
            // copy are in place.
            WriteUninstallEntry(options, installScope);

            progress.Report(1);
            log.Report("Installation abgeschlossen.");
        }, cancellationToken);
    }

    public static async Task UninstallAsync(
        UninstallerOptions options,
        IProgress<string> log,
        IProgress<double> progress,
        CancellationToken cancellationToken)
    {
        await Task.Run(() =>
        {
            // Every cleanup step runs before the program folder is deleted, and only the process
            // stop, the folder deletions and the registry entry removal can throw; shortcut,
            // integration and registry cleanups swallow access errors.
            ValidateInstallDirectory(options.InstallDir);

            progress.Report(0.12);
            log.Report("Schließe laufende BravoTia-Instanzen.");
            StopBravoTiaProcesses(log);

            progress.Report(0.32);
            log.Report("Entferne Verknüpfungen.");
            RemoveShortcuts();

            progress.Report(0.44);
            log.Report("Entferne Windows-Integrationen.");
            RemoveWindowsIntegrations(log);

            progress.Report(0.56);
            log.Report("Entferne Windows-Deinstallationseintrag.");
            DeleteUninstallEntries();

            progress.Report(0.74);
            log.Report("Entferne Programmdateien.");
            DeleteDirectory(options.InstallDir);

            // User data under roaming and local AppData is removed only on request; the folders
            // are deleted with DeleteDirectory, so a locked file there fails the uninstall.
            if (options.RemoveUserData)
            {
                progress.Report(0.88);
                log.Report("Entferne lokale Benutzerdaten und Lizenzcache.");
                DeleteDirectory(Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    AppName));
                DeleteDirectory(Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    AppName));
            }

            progress.Report(1);
            log.Report("Deinstallation abgeschlossen.");
            // The scheduled command deletes the running exe and its whole folder, so TempRun must
            // only be set when the process runs from a folder that may be removed entirely.
            if (options.TempRun)
            {
                ScheduleTemporarySelfDelete();
            }
        }, cancellationToken);
    }

    public static void StartInstalledApp(string installDir)
    {
        var appPath = Path.Combine(installDir, AppExeName);
        Process.Start(new ProcessStartInfo
        {
            FileName = appPath,
            WorkingDirectory = installDir,
            UseShellExecute = true
        });
    }

    /// <summary>
    /// Writes the resource stream to a uniquely named temp zip, extracts it over installDir with
    /// overwrite, and removes the temp zip in finally even when extraction fails.
    /// </summary>
    private static void ExtractPayload(string installDir)
    {
        var assembly = Assembly.GetExecutingAssembly();
        using var payload = assembly.GetManifestResourceStream(PayloadResourceName)
                            ?? throw new InvalidOperationException("Der Installations-Payload wurde nicht gefunden. Bitte Setup-Paket neu erstellen.");

        var tempPayload = Path.Combine(Path.GetTempPath(), $"BravoTiaPayload-{Guid.NewGuid():N}.zip");
        try
        {
            using (var output = File.Create(tempPayload))
            {
                payload.CopyTo(output);
            }

            ZipFile.ExtractToDirectory(tempPayload, installDir, overwriteFiles: true);
        }
        finally
        {
            if (File.Exists(tempPayload))
            {
                File.Delete(tempPayload);
            }
        }
    }

    private static void CopySelfToInstallDirectory(string installDir)
    {
        var processPath = Environment.ProcessPath
                          ?? throw new InvalidOperationException("Setup-Pfad konnte nicht ermittelt werden.");
        var target = Path.Combine(installDir, InstalledSetupExeName);
        File.Copy(processPath, target, overwrite: true);
    }

    /// <summary>
    /// The shortcut icon is taken from the app exe itself; desktop and Start menu locations follow
    /// the scope, while Quick Launch is always under the user's roaming AppData.
    /// </summary>
    private static void CreateShortcuts(InstallerOptions options, InstallScope installScope)
    {
        var exePath = Path.Combine(options.InstallDir, AppExeName);
        var iconPath = Path.Combine(options.InstallDir, AppExeName);

        if (options.CreateDesktopShortcut)
        {
            CreateShortcut(
                Path.Combine(GetDesktopDirectory(installScope), $"{AppName}.lnk"),
                exePath,
                options.InstallDir,
                iconPath,
                "BravoTia starten");
        }

        if (options.CreateQuickLaunchShortcut)
        {
            var quickLaunchDir = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                @"Microsoft\Internet Explorer\Quick Launch");
            Directory.CreateDirectory(quickLaunchDir);
            CreateShortcut(
                Path.Combine(quickLaunchDir, $"{AppName}.lnk"),
                exePath,
                options.InstallDir,
                iconPath,
                "BravoTia starten");
        }

        if (options.CreateStartMenuShortcuts)
        {
            var shortcutDir = GetStartMenuFolder(installScope);
            Directory.CreateDirectory(shortcutDir);
            CreateShortcut(
                Path.Combine(shortcutDir, $"{AppName}.lnk"),
                exePath,
                options.InstallDir,
                iconPath,
                "BravoTia starten");
            // The uninstall shortcut starts the copied setup exe with /uninstall, matching the
            // UninstallString written to the registry.
            CreateShortcut(
                Path.Combine(shortcutDir, $"Uninstall {AppName}.lnk"),
                Path.Combine(options.InstallDir, InstalledSetupExeName),
                options.InstallDir,
                iconPath,
                "Uninstall BravoTia",
                "/uninstall");
        }
    }

    /// <summary>
    /// Removes shortcuts from both per-user and public locations whatever scope was used at
    /// install, and deletes both Start menu app folders entirely; locked or protected items are
    /// skipped.
    /// </summary>
    private static void RemoveShortcuts()
    {
        var desktopShortcut = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory),
            $"{AppName}.lnk");
        var publicDesktopShortcut = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonDesktopDirectory),
            $"{AppName}.lnk");
        var quickLaunchShortcut = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            @"Microsoft\Internet Explorer\Quick Launch",
            $"{AppName}.lnk");
        var userStartMenuFolder = GetStartMenuFolder(InstallScope.PerUser);
        var machineStartMenuFolder = GetStartMenuFolder(InstallScope.PerMachine);

        TryDeleteFile(desktopShortcut);
        TryDeleteFile(publicDesktopShortcut);
        TryDeleteFile(quickLaunchShortcut);
        TryDeleteDirectory(userStartMenuFolder);
        TryDeleteDirectory(machineStartMenuFolder);
    }

    /// <summary>
    /// Creates or opens the stable uninstall key in the preferred scope, falling back to HKCU, then
    /// deletes any legacy entry so only one entry remains in both hives.
    /// </summary>
    private static void WriteUninstallEntry(InstallerOptions options, InstallScope preferredScope)
    {
        using var key = CreateUninstallRegistryKey(preferredScope)
                        ?? throw new InvalidOperationException("Windows-Deinstallationseintrag konnte nicht erstellt werden.");
        var uninstallCommand = $"\"{Path.Combine(options.InstallDir, InstalledSetupExeName)}\" /uninstall";
        var quietUninstallCommand = $"{uninstallCommand} /silent";

        key.SetValue("DisplayName", AppName);
        key.SetValue("DisplayVersion", ProductVersion);
        key.SetValue("Publisher", Publisher);
        key.SetValue("InstallLocation", options.InstallDir);
        key.SetValue("DisplayIcon", Path.Combine(options.InstallDir, AppExeName));
        key.SetValue("UninstallString", uninstallCommand);
        key.SetValue("QuietUninstallString", quietUninstallCommand);
        key.SetValue("URLInfoAbout", UrlInfoAbout);
        // InstallDate is the local date as yyyyMMdd, e.g. 20240131 style digits; NoModify and
        // NoRepair are DWORD 1 so Windows shows only an uninstall action.
        key.SetValue("InstallDate", DateTime.Now.ToString("yyyyMMdd"));
        key.SetValue("NoModify", 1, RegistryValueKind.DWord);
        key.SetValue("NoRepair", 1, RegistryValueKind.DWord);
        key.SetValue("EstimatedSize", GetDirectorySizeInKb(options.InstallDir), RegistryValueKind.DWord);
        DeleteLegacyUninstallEntry();
    }

    /// <summary>
    /// Matches processes named like the app or its exe, case-insensitively, and skips the own
    /// process id.
    /// </summary>
    private static void StopBravoTiaProcesses(IProgress<string> log)
    {
        var currentId = Environment.ProcessId;
        var candidates = Process.GetProcesses()
            .Where(process =>
                process.Id != currentId &&
                (string.Equals(process.ProcessName, "BravoTia.App", StringComparison.OrdinalIgnoreCase) ||
                 string.Equals(process.ProcessName, AppName, StringComparison.OrdinalIgnoreCase)))
            .ToArray();

        foreach (var process in candidates)
        {
            try
            {
                log.Report($"BravoTia läuft noch und wird geschlossen (PID {process.Id}).");
                // Processes with a main window are first asked to close and get five seconds; the
                // others, and any that do not exit in time, have their whole process tree killed.
                if (process.MainWindowHandle != IntPtr.Zero)
                {
                    process.CloseMainWindow();
                    if (process.WaitForExit(5000))
                    {
                        continue;
                    }
                }

                process.Kill(entireProcessTree: true);
                process.WaitForExit(5000);
            }
            catch (Exception ex)
            {
                // Any failure while closing a process is rethrown as InvalidOperationException,
                // which stops the remaining candidates and the calling install or uninstall.
                throw new InvalidOperationException($"BravoTia konnte nicht geschlossen werden: {ex.Message}", ex);
            }
            finally
            {
                process.Dispose();
            }
        }
    }

    /// <summary>
    /// Builds a .lnk through the WScript.Shell COM object by late binding: CreateShortcut returns a
    /// shortcut object whose properties are set and then saved with Save, which writes the file.
    /// </summary>
    private static void CreateShortcut(
        string shortcutPath,
        string targetPath,
        string workingDirectory,
        string iconPath,
        string description,
        string arguments = "")
    {
        Directory.CreateDirectory(Path.GetDirectoryName(shortcutPath)!);

        var shellType = Type.GetTypeFromProgID("WScript.Shell")
                        ?? throw new InvalidOperationException("Windows Script Host ist nicht verfügbar.");
        var shell = Activator.CreateInstance(shellType)
                    ?? throw new InvalidOperationException("Windows Script Host konnte nicht gestartet werden.");
        object? shortcut = null;

        try
        {
            shortcut = shellType.InvokeMember(
                "CreateShortcut",
                BindingFlags.InvokeMethod,
                null,
                shell,
                [shortcutPath]);
            var shortcutType = shortcut!.GetType();

            shortcutType.InvokeMember("TargetPath", BindingFlags.SetProperty, null, shortcut, [targetPath]);
            shortcutType.InvokeMember("WorkingDirectory", BindingFlags.SetProperty, null, shortcut, [workingDirectory]);
            shortcutType.InvokeMember("IconLocation", BindingFlags.SetProperty, null, shortcut, [iconPath]);
            shortcutType.InvokeMember("Description", BindingFlags.SetProperty, null, shortcut, [description]);
            // Arguments are only set when non-blank, so app shortcuts carry none and the uninstall
            // shortcut carries /uninstall.
            if (!string.IsNullOrWhiteSpace(arguments))
            {
                shortcutType.InvokeMember("Arguments", BindingFlags.SetProperty, null, shortcut, [arguments]);
            }
            shortcutType.InvokeMember("Save", BindingFlags.InvokeMethod, null, shortcut, null);
        }
        finally
        {
            // Both COM objects are released in finally, shortcut before shell, so they are freed
            // even when a property call throws.
            ReleaseComObject(shortcut);
            ReleaseComObject(shell);
        }
    }

    private static string GetDesktopDirectory(InstallScope installScope)
    {
        return Environment.GetFolderPath(installScope == InstallScope.PerMachine
            ? Environment.SpecialFolder.CommonDesktopDirectory
            : Environment.SpecialFolder.DesktopDirectory);
    }

    /// <summary>
    /// Returns the app's own subfolder under the Start menu Programs folder, which RemoveShortcuts
    /// deletes as a whole.
    /// </summary>
    private static string GetStartMenuFolder(InstallScope installScope)
    {
        return Path.Combine(
            Environment.GetFolderPath(installScope == InstallScope.PerMachine
                ? Environment.SpecialFolder.CommonStartMenu
                : Environment.SpecialFolder.StartMenu),
            "Programs",
            AppName);
    }

    /// <summary>
    /// PerUser maps to HKCU and the user's desktop and Start menu; PerMachine maps to HKLM and the
    /// common desktop and Start menu.
    /// </summary>
    private enum InstallScope
    {
        PerUser,
        PerMachine
    }

    /// <summary>
    /// A non-elevated process is always per-user; an elevated one is per-user only when the folder
    /// lies under LocalAppData\Programs, otherwise per-machine.
    /// </summary>
    private static InstallScope DetermineInstallScope(string installDir)
    {
        if (!IsProcessElevated() || IsPathInsideDirectory(installDir, GetPerUserProgramRoot()))
        {
            return InstallScope.PerUser;
        }

        return InstallScope.PerMachine;
    }

    /// <summary>
    /// Looks only in HKLM, checking the current and legacy entries, and requires InstallLocation to
    /// equal installDir after normalization.
    /// </summary>
    private static bool HasMachineWideUninstallEntry(string installDir)
    {
        foreach (var path in new[] { UninstallRegistryPath, LegacyUninstallRegistryPath })
        {
            using var key = OpenRegistrySubKey(InstallScope.PerMachine, path, writable: false);
            if (key?.GetValue("InstallLocation") is string location && PathsEqual(location, installDir))
            {
                return true;
            }
        }

        return false;
    }

    private static string GetPerUserProgramRoot()
    {
        return Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "Programs");
    }

    /// <summary>
    /// Tests membership of the Administrators role on the current token; any exception is treated
    /// as not elevated.
    /// </summary>
    private static bool IsProcessElevated()
    {
        try
        {
            using var identity = System.Security.Principal.WindowsIdentity.GetCurrent();
            var principal = new System.Security.Principal.WindowsPrincipal(identity);
            return principal.IsInRole(System.Security.Principal.WindowsBuiltInRole.Administrator);
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// A 64-bit process uses the 64-bit registry view; a 32-bit one uses the default view of its
    /// process.
    /// </summary>
    private static RegistryView GetRegistryView()
    {
        return Environment.Is64BitProcess ? RegistryView.Registry64 : RegistryView.Default;
    }

    /// <summary>
    /// Returns null both when the key does not exist and when access fails with security,
    /// authorization or IO errors; the caller owns and disposes the returned key.
    /// </summary>
    private static RegistryKey? OpenRegistrySubKey(InstallScope scope, string subKeyPath, bool writable)
    {
        try
        {
            using var root = RegistryKey.OpenBaseKey(GetRegistryHive(scope), GetRegistryView());
            return root.OpenSubKey(subKeyPath, writable);
        }
        catch (Exception ex) when (ex is System.Security.SecurityException or UnauthorizedAccessException or IOException)
        {
            return null;
        }
    }

    /// <summary>
    /// Machine-wide registration is tried only for PerMachine; access errors there fall through to
    /// HKCU, while errors in the HKCU attempt propagate.
    /// </summary>
    private static RegistryKey? CreateUninstallRegistryKey(InstallScope preferredScope)
    {
        if (preferredScope == InstallScope.PerMachine)
        {
            try
            {
                return CreateRegistrySubKey(InstallScope.PerMachine, UninstallRegistryPath);
            }
            catch (Exception ex) when (ex is System.Security.SecurityException or UnauthorizedAccessException or IOException)
            {
                // Fall back to HKCU below when machine-wide registration is blocked.
            }
        }

        return CreateRegistrySubKey(InstallScope.PerUser, UninstallRegistryPath);
    }

    private static RegistryKey CreateRegistrySubKey(InstallScope scope, string subKeyPath)
    {
        using var root = RegistryKey.OpenBaseKey(GetRegistryHive(scope), GetRegistryView());
        return root.CreateSubKey(subKeyPath, writable: true);
    }

    private static RegistryHive GetRegistryHive(InstallScope scope)
    {
        return scope == InstallScope.PerMachine ? RegistryHive.LocalMachine : RegistryHive.CurrentUser;
    }

    /// <summary>
    /// Deletes the current and legacy uninstall entries in both hives, ignoring missing or
    /// inaccessible keys.
    /// </summary>
    private static void DeleteUninstallEntries()
    {
        foreach (var scope in new[] { InstallScope.PerMachine, InstallScope.PerUser })
        {
            DeleteRegistrySubKeyTree(scope, UninstallRegistryPath);
            DeleteRegistrySubKeyTree(scope, LegacyUninstallRegistryPath);
        }
    }

    private static void DeleteLegacyUninstallEntry()
    {
        foreach (var scope in new[] { InstallScope.PerMachine, InstallScope.PerUser })
        {
            DeleteRegistrySubKeyTree(scope, LegacyUninstallRegistryPath);
        }
    }

    /// <summary>
    /// Each helper here swallows its own failures, so one protected entry does not stop the others
    /// or the uninstall.
    /// </summary>
    private static void RemoveWindowsIntegrations(IProgress<string> log)
    {
        RemoveStartupEntries();
        RemoveFileAndProtocolAssociations();
        RemoveScheduledTasks(log);
        RemoveServices(log);
        RemoveOwnRegistryKeys();

        TryDeleteFile(Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.Startup),
            $"{AppName}.lnk"));
        TryDeleteFile(Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonStartup),
            $"{AppName}.lnk"));
    }

    /// <summary>
    /// The Run key is opened writable in each hive; when it cannot be opened, that hive is skipped.
    /// </summary>
    private static void RemoveStartupEntries()
    {
        foreach (var scope in new[] { InstallScope.PerMachine, InstallScope.PerUser })
        {
            using var runKey = OpenRegistrySubKey(scope, @"Software\Microsoft\Windows\CurrentVersion\Run", writable: true);
            if (runKey is null)
            {
                continue;
            }

            foreach (var valueName in StartupValueNames)
            {
                try
                {
                    runKey.DeleteValue(valueName, throwOnMissingValue: false);
                }
                catch (Exception ex) when (ex is System.Security.SecurityException or UnauthorizedAccessException or IOException)
                {
                    // Cleanup should continue even if one startup entry is protected.
                }
            }
        }
    }

    private static void RemoveFileAndProtocolAssociations()
    {
        foreach (var scope in new[] { InstallScope.PerMachine, InstallScope.PerUser })
        {
            foreach (var associationKey in FileAndProtocolAssociationKeys)
            {
                DeleteRegistrySubKeyTree(scope, $@"Software\Classes\{associationKey}");
            }
        }
    }

    private static void RemoveOwnRegistryKeys()
    {
        foreach (var scope in new[] { InstallScope.PerMachine, InstallScope.PerUser })
        {
            DeleteRegistrySubKeyTree(scope, VendorRegistryPath);
            DeleteRegistrySubKeyTree(scope, LegacyAppRegistryPath);
        }
    }

    /// <summary>
    /// Tries both the plain and the backslash-prefixed task names; exit codes are not checked, so a
    /// missing task produces no log entry.
    /// </summary>
    private static void RemoveScheduledTasks(IProgress<string> log)
    {
        foreach (var taskName in new[] { AppName, $"{AppName} Update", $@"\{AppName}", $@"\{AppName}\Update" })
        {
            TryRunHidden("schtasks.exe", $"/Delete /TN \"{taskName}\" /F", log);
        }
    }

    /// <summary>
    /// Each service is stopped before it is deleted; results of sc.exe are not checked.
    /// </summary>
    private static void RemoveServices(IProgress<string> log)
    {
        foreach (var serviceName in new[] { AppName, $"{AppName}Update" })
        {
            TryRunHidden("sc.exe", $"stop \"{serviceName}\"", log);
            TryRunHidden("sc.exe", $"delete \"{serviceName}\"", log);
        }
    }

    /// <summary>
    /// Waits up to five seconds for the tool to finish; only a failure to start the tool is logged,
    /// while its exit code is ignored.
    /// </summary>
    private static void TryRunHidden(string fileName, string arguments, IProgress<string> log)
    {
        try
        {
            using var process = Process.Start(new ProcessStartInfo
            {
                FileName = fileName,
                Arguments = arguments,
                CreateNoWindow = true,
                WindowStyle = ProcessWindowStyle.Hidden,
                UseShellExecute = false,
                RedirectStandardError = true,
                RedirectStandardOutput = true
            });
            process?.WaitForExit(5000);
        }
        catch (Exception ex) when (ex is InvalidOperationException or System.ComponentModel.Win32Exception)
        {
            log.Report($"{fileName} {arguments} konnte nicht ausgeführt werden: {ex.Message}");
        }
    }

    /// <summary>
    /// A missing subkey is not an error, and security, authorization and IO errors are ignored.
    /// </summary>
    private static void DeleteRegistrySubKeyTree(InstallScope scope, string subKeyPath)
    {
        try
        {
            using var root = RegistryKey.OpenBaseKey(GetRegistryHive(scope), GetRegistryView());
            root.DeleteSubKeyTree(subKeyPath, throwOnMissingSubKey: false);
        }
        catch (Exception ex) when (ex is System.Security.SecurityException or UnauthorizedAccessException or IOException)
        {
            // Silent migration/removal should not fail because an old legacy key is inaccessible.
        }
    }

    private static void ValidateInstallDirectory(string installDir)
    {
        if (string.IsNullOrWhiteSpace(installDir))
        {
            throw new InvalidOperationException("Bitte einen Installationsordner auswählen.");
        }

        // Normalizes before comparing, so "D:\Apps\..\" resolves to "D:\", matches its own root
        // once trailing separators are trimmed from both, and is rejected.
        var fullPath = Path.GetFullPath(installDir);
        var root = Path.GetPathRoot(fullPath);
        if (string.Equals(
                fullPath.TrimEnd(Path.DirectorySeparatorChar),
                root?.TrimEnd(Path.DirectorySeparatorChar),
                StringComparison.OrdinalIgnoreCase))
        {
            throw new InvalidOperationException("Der Installationsordner darf kein Laufwerksstamm sein.");
        }
    }

    private static bool IsPathInsideDirectory(string path, string directory)
    {
        if (string.IsNullOrWhiteSpace(path) || string.IsNullOrWhiteSpace(directory))
        {
            return false;
        }

        // Both sides end with exactly one separator before the prefix test, so "C:\Program
        // Files\X" is inside "C:\Program Files" but "C:\Program FilesX" is not; an equal path also
        // counts as inside.
        var normalizedPath = Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
        var normalizedDirectory = Path.GetFullPath(directory).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
        return normalizedPath.StartsWith(normalizedDirectory, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Equality after full-path normalization, trailing-separator trimming and case-insensitive
    /// comparison.
    /// </summary>
    private static bool PathsEqual(string left, string right)
    {
        return string.Equals(
            Path.GetFullPath(left).TrimEnd(Path.DirectorySeparatorChar),
            Path.GetFullPath(right).TrimEnd(Path.DirectorySeparatorChar),
            StringComparison.OrdinalIgnoreCase);
    }

    private static int GetDirectorySizeInKb(string directory)
    {
        if (!Directory.Exists(directory))
        {
            return 0;
        }

        var bytes = Directory.EnumerateFiles(directory, "*", SearchOption.AllDirectories)
            .Sum(file => new FileInfo(file).Length);
        // Rounds up to whole kilobytes with a minimum of 1, so 1500 bytes gives 2 and an empty
        // folder gives 1; a missing folder gives 0.
        return Math.Max(1, (int)Math.Ceiling(bytes / 1024d));
    }

    /// <summary>
    /// Recursive delete; a missing folder is a no-op, but locked or protected files throw.
    /// </summary>
    private static void DeleteDirectory(string directory)
    {
        if (Directory.Exists(directory))
        {
            Directory.Delete(directory, recursive: true);
        }
    }

    private static void DeleteFile(string path)
    {
        if (File.Exists(path))
        {
            File.Delete(path);
        }
    }

    /// <summary>
    /// Like DeleteDirectory but ignores authorization and IO errors.
    /// </summary>
    private static void TryDeleteDirectory(string directory)
    {
        try
        {
            DeleteDirectory(directory);
        }
        catch (Exception ex) when (ex is UnauthorizedAccessException or IOException)
        {
            // Uninstall cleanup should continue even if a file is locked.
        }
    }

    private static void TryDeleteFile(string path)
    {
        try
        {
            DeleteFile(path);
        }
        catch (Exception ex) when (ex is UnauthorizedAccessException or IOException)
        {
            // Uninstall cleanup should continue even if a file is locked.
        }
    }

    /// <summary>
    /// Starts a hidden cmd that waits two seconds so this process can exit and release its exe,
    /// then deletes the exe and its folder; nothing is scheduled when the path or folder is
    /// unknown.
    /// </summary>
    private static void ScheduleTemporarySelfDelete()
    {
        var processPath = Environment.ProcessPath;
        if (string.IsNullOrWhiteSpace(processPath))
        {
            return;
        }

        var directory = Path.GetDirectoryName(processPath);
        if (string.IsNullOrWhiteSpace(directory))
        {
            return;
        }

        Process.Start(new ProcessStartInfo
        {
            FileName = "cmd.exe",
            Arguments =
                $"/c timeout /t 2 /nobreak > nul & del /f /q \"{processPath}\" & rmdir /s /q \"{directory}\"",
            CreateNoWindow = true,
            WindowStyle = ProcessWindowStyle.Hidden,
            UseShellExecute = false
        });
    }

    /// <summary>
    /// Produces e.g. /uninstall /temp-run /install-dir "C:\Program Files\App" /quiet
    /// /remove-user-data; a null InstallDir falls back to the default folder for the current
    /// elevation.
    /// </summary>
    private static List<string> BuildUninstallArguments(LaunchOptions options)
    {
        var arguments = new List<string> { "/uninstall" };
        if (options.TempRun)
        {
            arguments.Add("/temp-run");
        }

        arguments.Add("/install-dir");
        arguments.Add(options.InstallDir ?? GetDefaultInstallDir());
        if (options.IsSilent)
        {
            arguments.Add("/quiet");
        }

        if (options.RemoveUserData)
        {
            arguments.Add("/remove-user-data");
        }

        return arguments;
    }

    private static string BuildArguments(IEnumerable<string> args)
    {
        return string.Join(" ", args.Select(QuoteArgument));
    }

    /// <summary>
    /// Wraps an argument in double quotes only when it contains a space; other arguments pass
    /// through unchanged.
    /// </summary>
    private static string QuoteArgument(string arg)
    {
        if (!arg.Contains(' '))
        {
            return arg;
        }

        return $"\"{arg}\"";
    }

    /// <summary>
    /// Null-safe; only real COM objects are released, with their reference count dropped fully.
    /// </summary>
    private static void ReleaseComObject(object? value)
    {
        if (value is not null && Marshal.IsComObject(value))
        {
            Marshal.FinalReleaseComObject(value);
        }
    }
}
