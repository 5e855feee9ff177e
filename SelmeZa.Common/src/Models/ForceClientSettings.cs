namespace SelmeZa.Common.Models;

/// <summary>
/// Answers the client gives without asking, such as "yes" to every question.
/// </summary>
public class ForceClientSettings
{
    public bool YesForce { get; set; }
}
