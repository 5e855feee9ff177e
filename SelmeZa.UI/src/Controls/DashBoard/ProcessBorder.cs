using Avalonia.Controls;

namespace SelmeZa.UI.Controls.DashBoard;

/// <summary>
/// The frame of a job row on the dashboard; it takes the "TaskHover" look.
/// </summary>
public class ProcessBorder : Border
{
    protected override Type StyleKeyOverride => typeof(Border);

    public ProcessBorder()
    {
        Classes.Add("TaskHover");
    }
}
