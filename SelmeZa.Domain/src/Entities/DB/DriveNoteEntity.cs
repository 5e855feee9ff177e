/*
 * Holds a note's text for a drive, keyed by a string, with a UTC update time.
 */
namespace SelmeZa.Domain.Entities.DB;

public class DriveNoteEntity : DBEntity
{
    public string? DriveKey { get; set; }
    public string? Text { get; set; }
    public DateTime UpdatedAtUtc { get; set; }
}
