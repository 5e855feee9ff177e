using Avalonia.Controls;

namespace SelmeZa.UI.Controls;

/// <summary>
/// The short notice shown after a copy, e.g. "Copied", for ShowDuration.
/// </summary>
public class CopiedNoticeContent : TextBlock
{
    public static readonly TimeSpan ShowDuration = TimeSpan.FromSeconds(2);

    protected override Type StyleKeyOverride => typeof(TextBlock);
}
