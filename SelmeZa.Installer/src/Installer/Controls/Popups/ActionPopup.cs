/*
 * Shows a modal popup whose body is a view model rendered through an application data template
 * looked up by name, under a caption and two button labels kept in the base class. The constructor
 * binds the control to itself, loads its markup, then fills in the labels, caption and inner
 * ContentControl. Once loaded, focus goes to the named child, or to PrimaryButton when no name was
 * given. The close command completes the base result with None, while the primary action returns
 * the inner content as data.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using SelmeZa.Installer.Helpers;
using SelmeZa.UI.Controls;

namespace SelmeZa.Installer.Controls.Popups;

public partial class ActionPopup : BaseActionModalPopup
{
    public static readonly StyledProperty<ContentControl> InnerContentProperty =
        AvaloniaProperty.Register<ActionPopup, ContentControl>(nameof(InnerContent));

    public static readonly StyledProperty<string> CaptionProperty =
        AvaloniaProperty.Register<ActionPopup, string>(nameof(Caption));

    public string Caption
    {
        get => GetValue(CaptionProperty);
        set => SetValue(CaptionProperty, value);
    }

    public ContentControl InnerContent
    {
        get => GetValue(InnerContentProperty);
        set => SetValue(InnerContentProperty, value);
    }

    public ActionPopup()
    {
        // Binding the control to itself lets markup reach Caption, InnerContent and CloseCommand
        // directly.
        DataContext = this;
        CloseCommand = new RelayCommand(Close);
        AvaloniaXamlLoader.Load(this);
    }

    public System.Windows.Input.ICommand CloseCommand { get; }

    public ActionPopup(string caption, 
        string primaryActionName, 
        string secondaryActionName, 
        string templateName,
        object viewModel, 
        string focusControlName)
    {
        DataContext = this;
        CloseCommand = new RelayCommand(Close);
        AvaloniaXamlLoader.Load(this);
        PrimaryActionName = primaryActionName;
        SecondaryActionName = secondaryActionName;
        Caption = caption;
        __FocusControlName = focusControlName;
        // When no resource matches templateName, ContentTemplate stays null and the view model is
        // shown without this template.
        InnerContent = new ContentControl
        {
            Content = viewModel,
            ContentTemplate = GetPopupDataTemplateByName(templateName)
        };
    }

    private void Close()
    {
        // Goes through the virtual CloseAction, so a subclass override also governs the close
        // command.
        CloseAction(this, new Avalonia.Interactivity.RoutedEventArgs());
    }

    protected override object GetData()
    {
        // The null check covers the parameterless constructor, where InnerContent is never set, so
        // the primary result then carries null data.
        return InnerContent?.Content;
    }

    protected override void OnLoaded(Avalonia.Interactivity.RoutedEventArgs e)
    {
        base.OnLoaded(e);

        // A null or empty name selects the primary button; in either branch a control that is not
        // found leaves focus unchanged.
        if (string.IsNullOrEmpty(__FocusControlName))
        {
            this.FindControl<Avalonia.Controls.Button>("PrimaryButton")?
                .Focus(Avalonia.Input.NavigationMethod.Unspecified, Avalonia.Input.KeyModifiers.None);
        }
        else
        {
            this.FindChildByName<Control>(__FocusControlName)?
                .Focus(Avalonia.Input.NavigationMethod.Unspecified, Avalonia.Input.KeyModifiers.None);
        }
    }
}
