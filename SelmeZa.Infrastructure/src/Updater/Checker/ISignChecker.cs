namespace SelmeZa.Infrastructure.Updater.Checker;

/// <summary>
/// Parses the update list and throws when its signature does not verify.
/// </summary>
public interface ISignChecker
{
    UpdateVersionData CheckSignature(string json);
}
