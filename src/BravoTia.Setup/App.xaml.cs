/*
 * Starts the setup program by parsing the command-line arguments. For an uninstall it first
 * settles the target folder, then relaunches elevated or as a temporary copy when needed, passing
 * on its exit code. Silent runs install or uninstall without a UI and end with exit code 0 or 1.
 * Otherwise the main window takes over with the parsed options.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace BravoTia.Setup;

public partial class App : Application
{
    protected override async void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);

        var options = LaunchOptions.Parse(e.Args);

        if (options.Mode == SetupMode.Uninstall)
        {
            // The folder comes from the argument, then the registered location, then the default.
            // Storing it back in options hands the same path to any relaunched copy.
            var targetDir = options.InstallDir ?? InstallerEngine.TryGetRegisteredInstallLocation() ?? InstallerEngine.GetDefaultInstallDir();
            options = options with { InstallDir = targetDir };

            if (InstallerEngine.RequiresElevationForUninstall(targetDir))
            {
                Shutdown(await InstallerEngine.RelaunchElevatedAsync(options));
                return;
            }

            // This is skipped when TempRun is set, so a copy started as the temporary uninstaller
            // does not relaunch again.
            if (!options.TempRun && InstallerEngine.IsCurrentProcessInside(targetDir))
            {
                Shutdown(await InstallerEngine.RelaunchTemporaryUninstallerAsync(options));
                return;
            }
        }

        if (options.IsSilent)
        {
            // Only the explicit Shutdown call below ends this windowless run, and it carries the
            // setup result as the exit code.
            ShutdownMode = ShutdownMode.OnExplicitShutdown;
            Shutdown(await RunSilentSetupAsync(options));
            return;
        }

        var window = new MainWindow(options);
        MainWindow = window;
        window.Show();
    }

    private static async Task<int> RunSilentSetupAsync(LaunchOptions options)
    {
        try
        {
            var log = new SilentProgress<string>();
            var progress = new SilentProgress<double>();

            if (options.Mode == SetupMode.Uninstall)
            {
                await InstallerEngine.UninstallAsync(new UninstallerOptions(
                        options.InstallDir ?? InstallerEngine.TryGetRegisteredInstallLocation() ?? InstallerEngine.GetDefaultInstallDir(),
                        options.RemoveUserData,
                        options.TempRun),
                    log,
                    progress,
                    CancellationToken.None);
            }
            else
            {
                // A silent install always creates desktop and Start menu shortcuts, skips Quick
                // Launch, and launches the app afterwards.
                await InstallerEngine.InstallAsync(new InstallerOptions(
                        options.InstallDir ?? InstallerEngine.TryGetRegisteredInstallLocation() ?? InstallerEngine.GetDefaultInstallDir(),
                        CreateDesktopShortcut: true,
                        CreateQuickLaunchShortcut: false,
                        CreateStartMenuShortcuts: true,
                        LaunchAfterInstall: true),
                    log,
                    progress,
                    CancellationToken.None);
            }

            return 0;
        }
        catch
        {
            return 1;
        }
    }

    private sealed class SilentProgress<T> : IProgress<T>
    {
        public void Report(T value)
        {
        }
    }
}
