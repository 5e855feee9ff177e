/*
 * Tone of a compared change; None is 0 and the default.
 */
namespace SelmeZa.Domain.Entities.Comparison;

public enum ChangeTone
{
    None,
    Neutral,
    Good,
    Attention,
    Bad,
}
