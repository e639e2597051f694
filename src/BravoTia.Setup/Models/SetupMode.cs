/*
 * Chooses which of the two setup operations runs: installing or uninstalling.
 */
namespace BravoTia.Setup;

public enum SetupMode
{
    Install,
    Uninstall,
}
