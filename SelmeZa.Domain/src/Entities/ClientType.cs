namespace SelmeZa.Domain.Entities;

/// <summary>
/// Kinds of client; CLI is 0, so it is the default value.
/// </summary>
public enum ClientType
{
    CLI,
    UI,
    Test,
    Installer
}
