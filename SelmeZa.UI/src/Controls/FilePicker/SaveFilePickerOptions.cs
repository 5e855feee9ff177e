/*
 * Immutable save-picker settings: a required start path, extension and title, plus an optional
 * blocked drive with hint text.
 */
namespace SelmeZa.UI.Controls.FilePicker;

public sealed record SaveFilePickerOptions
{
    public required string InitialFilePath { get; init; }
    public required string Extension { get; init; }
    public required string Title { get; init; }
    public BlockedDrive BlockedDrive { get; init; }
}

public sealed record BlockedDrive(string Root, string Hint);
