/*
 * Describes an application by name, version, description, main executable and working directory.
 */
namespace SelmeZa.Installer.Models;

public record ApplicationModel
{
    public string? Name { get; set; }
    public string? Version { get; set; }
    public string? Description { get; set; }
    public string? MainExePath { get; set; }
    public string? WorkingDirectory { get; set; }
}
