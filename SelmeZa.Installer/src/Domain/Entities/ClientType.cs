/*
 * Lists the kinds of client: command line, UI, test, and installer.
 */
namespace SelmeZa.Domain.Entities
{
    public enum ClientType
    {
        CLI,
        UI,
        Test,
        Installer,
    }
}
