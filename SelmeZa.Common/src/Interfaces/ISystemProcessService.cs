/*
 * Opens a given file path in the system file explorer.
 */
namespace SelmeZa.Common.Interfaces;

public interface ISystemProcessService
{
    void OpenFileInExplorer(string filePath);
}
