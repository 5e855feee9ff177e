/*
 * Detects a WinPE session, supplies its key paths and drive letters, and tries reboot or shutdown.
 */
namespace SelmeZa.Common.Interfaces;

public interface IWinPEService
{
    bool IsRunningInWinPE();
    string GetInitialPathForWinPE();
    string GetWinPEBootSourceDriveLetter();
    string GetExternalDrivePathForWinPE();
    bool TryReboot();
    bool TryShutdown();
}
