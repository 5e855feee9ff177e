using Avalonia.Controls;
using Avalonia.Interactivity;

namespace SelmeZa.UI.Controls.DeviceBox;

/// <summary>
/// The entries of a drive tile's flyout.
/// </summary>
public class DeviceFlyoutContent : ItemsControl
{
    public new List<DeviceFlyoutItem> Items
    {
        get => base.Items.OfType<DeviceFlyoutItem>().ToList();
        init
        {
            foreach (var item in value) base.Items.Add(item);
        }
    }
}

/// <summary>
/// One flyout entry; a click runs the action for its tile.
/// </summary>
public class DeviceFlyoutItem : Button
{
    private readonly DeviceBox __Box;
    private readonly Action<DeviceBox> __Action;

    public DeviceFlyoutItem(DeviceBox box, Action<DeviceBox> action)
    {
        __Box = box;
        __Action = action;
        Classes.Add("secondary");
    }

    public string TextValue
    {
        get => Content as string;
        set => Content = value;
    }

    protected override void OnClick()
    {
        base.OnClick();
        __Action(__Box);
    }
}
