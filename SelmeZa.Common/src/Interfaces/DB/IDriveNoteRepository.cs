using System.Collections.Generic;

namespace SelmeZa.Common.Interfaces.DB;

/// <summary>User note keyed by the drive (serial model, or hardware id for USB sticks).</summary>
public interface IDriveNoteRepository
{
    /// <summary>drive key -> note text, for every drive that has a note.</summary>
    IReadOnlyDictionary<string, string> GetAll();

    /// <summary>
    /// Notes are keyed by the same drive key that GetAll returns.
    /// </summary>
    void Save(string driveKey, string text);
}
