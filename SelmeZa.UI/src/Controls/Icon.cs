namespace SelmeZa.UI.Controls;

/// <summary>
/// Names an icon file, avares://SelmeZa.UI/Icons/{name}.svg.
/// </summary>
public enum Icon
{
    Backup,
    Clone,
    Close,
    Collapse,
    Copy,
    Dashboard,
    DropDown,
    Erase,
    Mail,
    Restore,
    File,
    Folder,
    TitleBarButtonClose
}
