namespace SelmeZa.UI.Views.Base;

/// <summary>
/// A screen shown in the main frame.
/// </summary>
public interface IView
{
    void SetFirstFocus();
}
