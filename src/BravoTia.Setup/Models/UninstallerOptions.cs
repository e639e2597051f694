/*
 * Plain record holding the choices an uninstall run applies.
 */
namespace BravoTia.Setup;

public sealed record UninstallerOptions(
    string InstallDir,
    bool RemoveUserData,
    bool TempRun);
