namespace SelmeZa.UI.Controls.DeviceBox;

/// <summary>
/// Visual state of a <see cref="DeviceBox"/> icon.
/// </summary>
public enum DeviceBoxIconState
{
    /// <summary>Always filled - e.g. a single drive device.</summary>
    Filled,

    /// <summary>Outlined while neither selected, filled once any selection role applies - e.g. a composite drive.</summary>
    Outlined
}
