/*
 * Makes the borderless window movable by dragging with the left button, and hands its main frame
 * and modal popup panel to the navigation and dialog services. A press records the pointer
 * position inside the window, each move shifts the window by the difference, and releasing the
 * left button ends the drag.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;

namespace SelmeZa.Installer.Views;
public partial class MainWindow : Window
{
    private bool __IsDragging = false;
    private Point __StartPoint;

    public MainWindow()
    {
        InitializeComponent();

        // ✅ Enable window dragging
        this.PointerPressed += OnPointerPressed;
        this.PointerMoved += OnPointerMoved;
        this.PointerReleased += OnPointerReleased;

        // Service initialization
        SelmeZa.Installer.Services.ServicesProvider.NavigationService.Value
            .Initialize(MainFrame);
        SelmeZa.Installer.Services.ServicesProvider.DialogService.Value.Initialize(ModalPopupPanel);
    }

    private void OnPointerPressed(object? sender, PointerPressedEventArgs e)
    {
        if (e.GetCurrentPoint(this).Properties.IsLeftButtonPressed)
        {
            __IsDragging = true;
            __StartPoint = e.GetPosition(this);
            this.Cursor = new Cursor(StandardCursorType.Arrow);
        }
    }

    private void OnPointerMoved(object? sender, PointerEventArgs e)
    {
        if (__IsDragging)
        {
            var currentPoint = e.GetPosition(this);
            var diffX = currentPoint.X - __StartPoint.X;
            var diffY = currentPoint.Y - __StartPoint.Y;

            // The start point is never updated because the window follows the pointer. For
            // example, pressing at (10,10) and moving to (15,12) shifts the window by (5,2), after
            // which the pointer is again at (10,10) relative to the window.
            this.Position = new PixelPoint(
                (int)(this.Position.X + diffX),
                (int)(this.Position.Y + diffY));
        }
    }

    private void OnPointerReleased(object? sender, PointerReleasedEventArgs e)
    {
        if (__IsDragging && e.InitialPressMouseButton == MouseButton.Left)
        {
            __IsDragging = false;
            this.Cursor = new Cursor(StandardCursorType.Arrow);
        }
    }
}
