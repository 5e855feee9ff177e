using LiteDB;
using SelmeZa.Common.Interfaces;
using SelmeZa.Common.Interfaces.DB;
using SelmeZa.Common.Models;
using SelmeZa.Common.Entities;
using SelmeZa.Domain.Entities.DB;

namespace SelmeZa.Infrastructure.Services.LiteDB;

public class TelemetryRepository(
    ILiteDatabase liteDatabase,
    string collectionName
) : DatabaseRepository<TelemetryRequest>(liteDatabase, collectionName), ITelemetryRepository
{
    public void DeleteMany(IEnumerable<TelemetryRequest> itemsToRemove)
    {
        // Ids are captured before deletion; the delete expression uses them as a list of values.
        var ids = itemsToRemove.Select(it => it.Id);
        Storage.DeleteMany(x => ids.Contains(x.Id));
    }

    public IEnumerable<TelemetryRequest> FindAll(int limit = 0)
    {
        // Limit 0 means no limit and is passed to LiteDB's Find as int.MaxValue; Query.All walks
        // the _id index in ascending order.
        return Storage.Find(Query.All(), 0, limit == 0 ? int.MaxValue : limit);
    }
}
