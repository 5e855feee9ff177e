/*
 * Lets a view expose and set whether its close button is shown.
 */
namespace SelmeZa.Installer.Interfaces;

public interface IClosable
{
    bool IsCloseButtonVisible { get; set; }
}
