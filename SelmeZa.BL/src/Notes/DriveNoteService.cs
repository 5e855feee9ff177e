/*
 * Keeps free-text notes for drives, keyed by model and serial, backed by a repository and cached
 * in memory. The cache is filled from the repository on first access; a failed read leaves it
 * empty for the life of the service. Writes go to the repository first, and only a successful save
 * updates the cache and raises NoteChanged.
 */
using System.Collections.Concurrent;
using Microsoft.Extensions.Logging;
using SelmeZa.Common.Interfaces.DB;
using SelmeZa.Common.Interfaces.Notes;
using SelmeZa.Domain.Entities.Snapshots;

namespace SelmeZa.BL.Notes;

public class DriveNoteService : IDriveNoteService
{
    private readonly ILogger<DriveNoteService> __Logger;
    private readonly IDriveNoteRepository __Repository;

    // Loaded from the database on first use.
    private readonly Lazy<ConcurrentDictionary<string, string>> __Notes;

    public DriveNoteService(ILogger<DriveNoteService> logger, IDriveNoteRepository repository)
    {
        __Logger = logger;
        __Repository = repository;
        __Notes = new Lazy<ConcurrentDictionary<string, string>>(Load);
    }

    public event EventHandler<string> NoteChanged;

    public bool CanHaveNote(string serial)
    {
        return !string.IsNullOrWhiteSpace(serial);
    }

    public string GetNote(string model, string serial)
    {
        return CanHaveNote(serial) && __Notes.Value.TryGetValue(DriveHistoryKey.From(model, serial), out string note) ? note : null;
    }

    public void SetNote(string model, string serial, string text)
    {
        if (!CanHaveNote(serial))
            return;

        string key = DriveHistoryKey.From(model, serial);
        string normalized = Normalize(text);

        // An unchanged note, including clearing one that does not exist, is neither saved nor
        // announced.
        if (normalized == GetNote(model, serial))
            return;

        try
        {
            __Repository.Save(key, normalized);
        }
        catch (Exception ex)
        {
            __Logger.LogWarning(ex, "Failed to save the note of drive {DriveKey}", key);
            return;
        }

        // A null normalized note means the note was cleared, so it is removed from the cache
        // rather than stored.
        if (normalized == null)
            __Notes.Value.TryRemove(key, out _);
        else
            __Notes.Value[key] = normalized;

        NoteChanged?.Invoke(this, key);
    }

    /// <summary>
    /// Trims the text and turns an empty or whitespace-only result into null; "  hi  " becomes
    /// "hi", and a 2500-character note keeps its first 2000.
    /// </summary>
    private static string Normalize(string text) =>
        text?.Trim() is { Length: > 0 } trimmed
            ? trimmed.Length <= 2000 ? trimmed : trimmed[..2000]
            : null;

    private ConcurrentDictionary<string, string> Load()
    {
        try
        {
            return new ConcurrentDictionary<string, string>(__Repository.GetAll());
        }
        catch (Exception ex)
        {
            __Logger.LogWarning(ex, "Failed to read drive notes");
            return new ConcurrentDictionary<string, string>();
        }
    }
}
