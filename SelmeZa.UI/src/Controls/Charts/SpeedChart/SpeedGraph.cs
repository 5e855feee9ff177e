/*
 * Builds a LiveCharts line chart and a mode toggle in code, and redraws the chart from the Devices
 * collection. Replacing Devices, changing its contents or switching Mode rebuilds every series.
 * Each device is hooked once to a Drawing that the whole graph shares and that holds the axis
 * ranges. New points from a device only post a limit update to the UI thread. Mode picks each
 * device's zoom or full point list and the matching X limits.
 */
using System.Collections.ObjectModel;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Threading;
using LiveChartsCore;
using LiveChartsCore.Defaults;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Avalonia;
using LiveChartsCore.SkiaSharpView.Painting;
using SelmeZa.Common;
using SkiaSharp;

namespace SelmeZa.UI.Controls.Charts.SpeedChart;

/// <summary>
/// Speed over position of a running job: one line per device, the whole range or a zoomed window
/// that follows the current position.
/// </summary>
public class SpeedGraph : UserControl
{
    public static readonly StyledProperty<ObservableCollection<SpeedGraphDevice>> DevicesProperty =
        AvaloniaProperty.Register<SpeedGraph, ObservableCollection<SpeedGraphDevice>>(nameof(Devices));

    /// <summary>
    /// TwoWay by default, so a flip of the toggle written into Mode also reaches the bound view
    /// model.
    /// </summary>
    public static readonly StyledProperty<SpeedGraphMode> ModeProperty =
        AvaloniaProperty.Register<SpeedGraph, SpeedGraphMode>(nameof(Mode), defaultBindingMode: Avalonia.Data.BindingMode.TwoWay);

    /// <summary>
    /// The animation time of the chart (SpeedGraphAnimationConverter gives zero when disabled).
    /// </summary>
    public static readonly StyledProperty<TimeSpan> IsAnimationEnabledProperty =
        AvaloniaProperty.Register<SpeedGraph, TimeSpan>(nameof(IsAnimationEnabled));

    public static readonly StyledProperty<bool> IsSwitchModeVisibleProperty =
        AvaloniaProperty.Register<SpeedGraph, bool>(nameof(IsSwitchModeVisible));

    private readonly CartesianChart __Chart;
    private readonly ToggleSwitch __ModeSwitch;
    private readonly Axis __XAxis;
    private readonly Axis __YAxis;
    private readonly YAxisConfigurator __YAxisConfigurator;
    /// <summary>
    /// One Drawing per graph, shared by all devices. It holds the full and zoom ranges that
    /// UpdateLimits reads.
    /// </summary>
    private readonly Drawing __Drawing = new();

    public ObservableCollection<SpeedGraphDevice> Devices
    {
        get => GetValue(DevicesProperty);
        set => SetValue(DevicesProperty, value);
    }

    public SpeedGraphMode Mode
    {
        get => GetValue(ModeProperty);
        set => SetValue(ModeProperty, value);
    }

    public TimeSpan IsAnimationEnabled
    {
        get => GetValue(IsAnimationEnabledProperty);
        set => SetValue(IsAnimationEnabledProperty, value);
    }

    public bool IsSwitchModeVisible
    {
        get => GetValue(IsSwitchModeVisibleProperty);
        set => SetValue(IsSwitchModeVisibleProperty, value);
    }

    public SpeedGraph()
    {
        // X values are byte positions, so labels are byte sizes with no decimals. Y values are
        // labelled as whole MB/s.
        __XAxis = new Axis { Labeler = value => SizeHelper.ByteSizeToString((long)value, 0), TextSize = 11, LabelsPaint = new SolidColorPaint(SKColors.Gray) };
        __YAxis = new Axis { MinLimit = 0, Labeler = value => $"{value:0} MB/s", TextSize = 11, LabelsPaint = new SolidColorPaint(SKColors.Gray) };
        __YAxisConfigurator = new YAxisConfigurator(__YAxis);
        // Animations start off. IsAnimationEnabled later sets the real duration.
        __Chart = new CartesianChart
        {
            XAxes = [__XAxis],
            YAxes = [__YAxis],
            AnimationsSpeed = TimeSpan.Zero,
            TooltipPosition = LiveChartsCore.Measure.TooltipPosition.Hidden,
        };
        __ModeSwitch = new ToggleSwitch
        {
            OnContent = string.Empty,
            OffContent = string.Empty,
            HorizontalAlignment = HorizontalAlignment.Right,
            VerticalAlignment = VerticalAlignment.Top,
        };
        // Writing Mode re-enters OnPropertyChanged, which sets IsChecked to the value it already
        // has. That raises no further change, so the loop ends.
        __ModeSwitch.IsCheckedChanged += (_, _) => Mode = __ModeSwitch.IsChecked == true ? SpeedGraphMode.ZoomScreen : SpeedGraphMode.FullScreen;

        var grid = new Grid();
        grid.Children.Add(__Chart);
        grid.Children.Add(__ModeSwitch);
        Content = grid;
    }

    protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
    {
        base.OnPropertyChanged(change);

        if (change.Property == DevicesProperty)
        {
            // Handlers move from the old collection to the new one, so a replaced collection no
            // longer triggers rebuilds.
            if (change.OldValue is ObservableCollection<SpeedGraphDevice> old)
                old.CollectionChanged -= OnDevicesChanged;
            if (change.NewValue is ObservableCollection<SpeedGraphDevice> devices)
                devices.CollectionChanged += OnDevicesChanged;
            RebuildSeries();
        }
        else if (change.Property == ModeProperty)
        {
            __ModeSwitch.IsChecked = Mode == SpeedGraphMode.ZoomScreen;
            RebuildSeries();
        }
        else if (change.Property == IsAnimationEnabledProperty)
        {
            __Chart.AnimationsSpeed = IsAnimationEnabled;
        }
        else if (change.Property == IsSwitchModeVisibleProperty)
        {
            __ModeSwitch.IsVisible = IsSwitchModeVisible;
        }
    }

    /// <summary>
    /// The view model may clear its devices off the UI thread (when it is disposed).
    /// </summary>
    private void OnDevicesChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        if (Dispatcher.UIThread.CheckAccess()) RebuildSeries();
        else Dispatcher.UIThread.Post(RebuildSeries);
    }

    private void RebuildSeries()
    {
        // Works on a copy, so the loop iterates a snapshot even if the collection changes
        // meanwhile. A null Devices gives an empty chart.
        var devices = Devices?.ToList() ?? [];
        var series = new List<ISeries>();
        foreach (var device in devices)
        {
            // The reference check hooks each device only once, and a device that already holds
            // this Drawing keeps its handlers. The -= before each += also stops a handler from
            // being added twice.
            if (device.GraphDrawing != __Drawing)
            {
                device.SetDrawing(__Drawing);
                // Passes the byte range of each newly attached device to the Drawing for the full
                // view.
                __Drawing.SetMaxFullScreenLimit(device.RangeStart, device.RangeEnd);
                device.NewZoomPointDrawn -= OnNewZoomPoint;
                device.NewZoomPointDrawn += OnNewZoomPoint;
                device.NewPointDrawn -= OnNewPoint;
                device.NewPointDrawn += OnNewPoint;
                device.UpdateGraphLimits -= UpdateLimits;
                device.UpdateGraphLimits += UpdateLimits;
            }

            // Source drives draw blue and all others orange. The fill uses the same colour at
            // alpha 40 of 255.
            var color = device.IsSource ? SKColors.DodgerBlue : SKColors.Orange;
            // Each series is given one point list, so a Mode switch needs this rebuild to swap
            // ZoomPoints and AllPoints.
            series.Add(new LineSeries<ObservablePoint>
            {
                Name = device.DeviceName,
                Values = Mode == SpeedGraphMode.ZoomScreen ? device.ZoomPoints : device.AllPoints,
                GeometrySize = 0,
                LineSmoothness = 0,
                Stroke = new SolidColorPaint(color, 2),
                Fill = new SolidColorPaint(color.WithAlpha(40)),
            });
        }

        __Chart.Series = series;
        UpdateLimits();
    }

    private void OnNewZoomPoint(SpeedGraphDevice device, ObservablePoint point)
    {
        // A missing Y counts as a speed of 0. Only the limit update is posted to the UI thread,
        // while the range update and point trimming run where the event is raised.
        __Drawing.UpdateZoomRange(device.FirstWrittenZoomByte, device.LastWrittenZoomByte, point.Y ?? 0);
        device.OptimizeZoomPoints();
        Dispatcher.UIThread.Post(UpdateLimits);
    }

    private void OnNewPoint(SpeedGraphDevice device, ObservablePoint point) => Dispatcher.UIThread.Post(UpdateLimits);

    private void UpdateLimits()
    {
        var limits = __Drawing.GetGraphLimits(Mode);
        // Limits whose End is not above Start leave the X axis as it was. For example, Start 100
        // and End 100 would give an empty range.
        if (limits.End > limits.Start)
        {
            __XAxis.MinLimit = limits.Start;
            __XAxis.MaxLimit = limits.End;
            __XAxis.MinStep = limits.Step;
        }

        // The Y axis is reconfigured from all devices on every call, even when the X axis is left
        // unchanged.
        __YAxisConfigurator.ConfigureYAxis(Devices?.ToList() ?? [], Mode);
    }
}
