using SelmeZa.UI.Controls.Selectors;

namespace SelmeZa.UI.Views.BaseViewModels;

/// <summary>
/// Базовый набор автовыбора.
/// </summary>
public record BaseRequestData
{
    /// <summary>
    /// Информация о выбранном режиме размера устройств.
    /// </summary>
    public DeviceRangeInfo? SelectedDeviceRangeInfo { get; init; }
}
