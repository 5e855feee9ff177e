/*
 * Telemetry request store that redeclares FindLast and Count with new, and adds deletion by item
 * and a capped FindAll.
 */
using System.Collections.Generic;
using SelmeZa.Common.Models;

namespace SelmeZa.Common.Interfaces.DB;

public interface ITelemetryRepository : IDatabaseRepository<TelemetryRequest>
{
    new TelemetryRequest FindLast();
    void DeleteMany(IEnumerable<TelemetryRequest> itemsToRemove);
    IEnumerable<TelemetryRequest> FindAll(int limit = 0);
    new int Count();
}
