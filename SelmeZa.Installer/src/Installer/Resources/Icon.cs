/*
 * Lists icon choices; Check is the only one defined.
 */
namespace SelmeZa.Installer.Resources;

public enum Icon
{
    Check,
}
