/*
 * Stores one free-text note per drive key, and the unique index on DriveKey enforces that limit.
 * Save creates, replaces or removes a note depending on the text, and GetAll returns every note
 * keyed by drive.
 */
using LiteDB;
using SelmeZa.Common.Interfaces.DB;
using SelmeZa.Domain.Entities.DB;

namespace SelmeZa.Infrastructure.Services.LiteDB;

public class DriveNoteRepository : DatabaseRepository<DriveNoteEntity>, IDriveNoteRepository
{
    public DriveNoteRepository(ILiteDatabase liteDatabase, string collectionName)
        : base(liteDatabase, collectionName)
    {
        // One note per drive.
        Storage.EnsureIndex(it => it.DriveKey, unique: true);
    }

    public IReadOnlyDictionary<string, string> GetAll() =>
        Storage.FindAll().ToDictionary(it => it.DriveKey, it => it.Text);

    public void Save(string driveKey, string text)
    {
        var entity = Storage.FindOne(it => it.DriveKey == driveKey);

        if (string.IsNullOrWhiteSpace(text))
        {
            // An empty note removes the stored entry.
            if (entity is not null)
                Delete(entity.Id);

            return;
        }

        // A new note gets a fresh Guid. An existing one keeps its id, so the Upsert below replaces
        // the same document instead of adding a second one that would break the unique index.
        entity ??= new DriveNoteEntity { Id = Guid.NewGuid(), DriveKey = driveKey };
        entity.Text = text;
        entity.UpdatedAtUtc = DateTime.UtcNow;

        Storage.Upsert(entity);
    }
}
