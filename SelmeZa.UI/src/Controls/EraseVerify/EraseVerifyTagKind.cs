namespace SelmeZa.UI.Controls.EraseVerify;

/// <summary>
/// Landmark mark drawn over a Marked cell, or None when there is no mark.
/// </summary>
public enum EraseVerifyTagKind
{
    None,
    Signature,
    /// <summary>A blank landmark.</summary>
    Zeros
}
