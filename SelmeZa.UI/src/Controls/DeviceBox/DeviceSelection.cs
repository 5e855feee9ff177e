namespace SelmeZa.UI.Controls.DeviceBox;

/// <summary>
/// Selection role of a <see cref="DeviceBox"/>.
/// </summary>
public enum DeviceSelection
{
    /// <summary>Not part of the current selection.</summary>
    None,

    /// <summary>Selected as a backup source.</summary>
    Source,

    /// <summary>Selected as a backup target.</summary>
    Target
}
