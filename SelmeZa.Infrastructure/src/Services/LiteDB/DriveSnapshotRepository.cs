/*
 * Keeps drive snapshots in a LiteDB collection, reusing Storage, Get, Update and Delete from the
 * generic base repository. The constructor ensures an index on DriveKey, and the per-drive lookup,
 * existence check and bulk delete all use it.
 */
using LiteDB;
using SelmeZa.Common.Interfaces.DB;
using SelmeZa.Domain.Entities.DB.Snapshots;

namespace SelmeZa.Infrastructure.Services.LiteDB;

public class DriveSnapshotRepository : DatabaseRepository<DriveSnapshotEntity>, IDriveSnapshotRepository
{
    public DriveSnapshotRepository(
        ILiteDatabase liteDatabase,
        string collectionName
    ) : base(liteDatabase, collectionName)
    {
        // Быстрый поиск снимков одного диска (приходится через индекс).
        Storage.EnsureIndex(it => it.DriveKey);
    }

    /// <summary>
    /// Returns newest first by CreatedAtUtc; a key with no snapshots gives an empty list.
    /// </summary>
    public IReadOnlyList<DriveSnapshotEntity> GetByDrive(string driveKey)
        => Storage
            .Query()
            .Where(it => it.DriveKey == driveKey)
            .OrderByDescending(it => it.CreatedAtUtc)
            .ToList();

    public bool HasAny(string driveKey)
        => Storage.Exists(it => it.DriveKey == driveKey);

    /// <summary>
    /// Пустая строка/null = то же, что автогенерация — поле вообще убирается,
    /// чтобы строка формулировалась автоматически каждый раз (см.
    /// <see cref="DriveSnapshotEntity.DisplayName"/>).
    /// </summary>
    public void Rename(Guid id, string name)
    {
        var entity = Get(id);
        // An unknown id is ignored without error or write.
        if (entity == null)
            return;

        entity.Name = string.IsNullOrWhiteSpace(name)
            ? null
            : name.Trim();

        Update(entity);
    }

    /// <summary>
    /// The explicit interface member forwards to the base Delete and discards any result it
    /// returns.
    /// </summary>
    void IDriveSnapshotRepository.Delete(Guid id)
        => Delete(id);

    /// <summary>
    /// Removes every snapshot of the drive in one call; a key with no matches changes nothing.
    /// </summary>
    public void DeleteByDrive(string driveKey)
        => Storage.DeleteMany(it => it.DriveKey == driveKey);
}
