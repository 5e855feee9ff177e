/*
 * Holds a tag's display name and an optional tooltip, which defaults to empty and, like the name,
 * can only be set by the constructor.
 */
using SelmeZa.Common;

namespace SelmeZa.UI.Controls.TagList;

public class DeviceTag
{
    public DeviceTag(string name, string toolTip="")
    {
        Name = name;
        ToolTip = toolTip;
    }
    
    public string Name { get; private set; }
    
    public string ToolTip { get; private set; }
}
