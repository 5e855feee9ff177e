/*
 * Generic LiteDB repository that maps an entity type to one collection with ObjectId auto ids. It
 * exposes insert, update, upsert, lookup, counting and deletion, with lookup and deletion
 * addressing documents by Guid through the _id field. Subclasses use the internal Storage
 * collection for their own indexes and queries.
 */
using System.Linq.Expressions;
using LiteDB;
using SelmeZa.Common.Interfaces.DB;
using SelmeZa.Domain.Entities.DB;

namespace SelmeZa.Infrastructure.Services.LiteDB;

public class DatabaseRepository<T> : IDatabaseRepository<T>
    where T : DBEntity
{
    internal ILiteCollection<T> Storage { get; }

    public DatabaseRepository(ILiteDatabase liteDatabase, string tableName)
    {
        Storage = liteDatabase.GetCollection<T>(tableName, BsonAutoId.ObjectId);
    }

    public void Add(T item)
    {
        Storage.Insert(item);
    }

    public void Update(T item)
    {
        Storage.Update(item);
    }

    public void Upsert(T item)
    {
        Storage.Upsert(item);
    }

    /// <summary>
    /// Reads the entity first so it can be returned. An unknown id returns null and deletes
    /// nothing.
    /// </summary>
    public T? Delete(Guid id)
    {
        var settings = Get(id);

        if (settings is not null)
            Storage.Delete(new BsonValue(id));

        return settings;
    }

    public T? Get(Guid id)
    {
        var query = Query.EQ("_id", new BsonValue(id));
        return Storage.FindOne(query);
    }

    public int Count() => Storage.Count();

    /// <summary>
    /// Scans all documents in descending _id order and returns the first, so the result is the
    /// document with the highest _id, not the one written most recently.
    /// </summary>
    public T? FindLast()
    {
        return Storage.FindOne(Query.All(Query.Descending));
    }

    public T? FindLast(Expression<Func<T, bool>> filter)
    {
        ArgumentNullException.ThrowIfNull(filter);
        return Storage.Query().Where(filter).OrderByDescending(it => it.Id).FirstOrDefault();
    }

    public void DeleteMany(IEnumerable<Guid> ids)
    {
        // Each Guid is wrapped as a BsonValue so the In query compares it against _id.
        var query = Query.In("_id", new BsonArray(ids.Select(it => new BsonValue(it))));
        Storage.DeleteMany(query);
    }
}
