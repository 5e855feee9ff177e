/*
 * Dialog outcomes the installer distinguishes: no answer, yes, or no.
 */
namespace SelmeZa.Installer.Models;

public enum DialogResult
{
    None,
    Yes,
    No
}
