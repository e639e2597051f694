/*
 * Plain record holding the choices an install run applies.
 */
namespace BravoTia.Setup;

public sealed record InstallerOptions(
    string InstallDir,
    bool CreateDesktopShortcut,
    bool CreateQuickLaunchShortcut,
    bool CreateStartMenuShortcuts,
    bool LaunchAfterInstall);
