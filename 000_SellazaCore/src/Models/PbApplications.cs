/*
 * Installer kinds, written by name into install request messages, e.g. InstallWD.
 */
namespace Sellaza.Core.Models;

public enum PbApplications
{
    None,
    InstallPB,
    InstallWD,
    InstallPBMenu
}
