/*
 * Reads and writes process records, and the devices they point to, through a shared
 * DatabaseContext that holds the processes, data sources and speed-graph collections. The
 * referenced source, target and speed graph are stored as links, so lookups load them with
 * Include. GetLastProcesses turns finished records into ProcessModel objects whose settings, range
 * settings and metrics are deserialized only when first read. Writes cascade by hand: Add also
 * stores the speed graph, and Update also updates the speed graph and both devices. Failures in
 * the device and history queries are logged and become null or empty results.
 */
using LiteDB;
using Microsoft.Extensions.Logging;
using SelmeZa.Common;
using SelmeZa.Common.Entities;
using SelmeZa.Common.Interfaces.Process;
using SelmeZa.Common.Interfaces.DataSource;
using SelmeZa.Common.Interfaces.DB;
using SelmeZa.Common.Models;
using SelmeZa.Domain.Entities;
using SelmeZa.Domain.Entities.DB;
using System.Linq.Expressions;
using SelmeZa.Common.Extensions;

namespace SelmeZa.Infrastructure.Services.LiteDB;

public class ProcessesRepository : IProcessesRepository
{
    private readonly ILogger<ProcessesRepository> __Logger;
    private readonly DatabaseContext __Context;
    private readonly ISettingsSerializer __SettingsSerializer;

    public ProcessesRepository(
        ILogger<ProcessesRepository> logger,
        DatabaseContext context,
        ISettingsSerializer settingsSerializer
    )
    {
        __Logger = logger;
        __Context = context;
        __SettingsSerializer = settingsSerializer;
    }

    public ProcessEntity? FindProcessByGuid(Guid processGuid)
    {
        // Matches on the _id field; an unknown Guid gives null.
        return __Context.Processes.Storage.Query()
            .Include(x => x.Source!)
            .Include(x => x.Target!)
            .Include(x => x.SpeedGraphEntity!)
            .Where(Query.EQ("_id", processGuid))
            .FirstOrDefault();
    }

    public DeviceEntity? FindDataSource(NameId nameId)
    {
        try
        {
            // Matches the stored NameId field against nameId.Representation; any exception is
            // logged and reported as not found.
            return __Context.DataSources.Storage.Query()
                .Include(x => x.LastTask!)
                .Where(Query.EQ(nameof(DeviceEntity.NameId), nameId.Representation))
                .FirstOrDefault();
        }
        catch (Exception ex)
        {
            __Logger.LogInformation("Can't find data source. Error => {ValueArray}", ex);
            return null;
        }
    }

    public IReadOnlyList<DeviceEntity> FindDataSourcesByLastSystemId(string systemId)
    {
        try
        {
            // LastTask is not included here, so each returned device holds only the linked task's
            // id.
            return __Context.DataSources.Storage.Query().Where(Query.EQ(nameof(DeviceEntity.LastSystemId), systemId)).ToList();
        }
        catch (Exception ex)
        {
            __Logger.LogError(ex, "Can't find data sources by system id {SystemId}", systemId);
            return [];
        }
    }

    public IEnumerable<ProcessModel> GetLastProcesses(int offset, int count,
        bool isSortingByDate,
        bool needSpeedGraph)
    {
        try
        {
            ILiteQueryable<ProcessEntity> queryProcesses = __Context.Processes.Storage.Query();

            // Skips processes that are still starting or running; Result is stored as an int, so
            // each enum value is cast to match.
            queryProcesses = queryProcesses.Where(
                Query.And(
                    Query.Not($"{nameof(ProcessEntity.Result)}", (int)ProcessStatus.Starting),
                    Query.Not($"{nameof(ProcessEntity.Result)}", (int)ProcessStatus.Running)
                ));

            queryProcesses = queryProcesses
                .Include(x => x.Source!)
                .Include(x => x.Target!);

            if (needSpeedGraph)
                queryProcesses = queryProcesses.Include(x => x.SpeedGraphEntity!);

            // Without date sorting, Skip and Limit page through whatever order LiteDB returns.
            if (isSortingByDate)
                queryProcesses = queryProcesses.OrderByDescending(x => x.DateEnd);

            // ToEnumerable and Select are deferred, so the query and mapping run only when the
            // caller enumerates, and they run again on each enumeration.
            var items = queryProcesses
                .Skip(offset)
                .Limit(count)
                .ToEnumerable()
                .Select(ProcessEntityToModel);

            return items;
        }
        catch (Exception ex)
        {
            __Logger.LogInformation("Can't get completed processes. Error => {ValueArray}", ex);
            return [];
        }
    }

    private ProcessModel ProcessEntityToModel(ProcessEntity process)
    {
        var source = DataSourceEntityToModel(process.Source);
        var target = DataSourceEntityToModel(process.Target);

        // A single Lazy shared by Settings, RangeSettings and AvailableMetrics deserializes the
        // settings at most once per model, and only if one of them is read.
        var settingsEntry = new Lazy<IProcessSettings>(() =>
        {
            return __SettingsSerializer.DeserializeFor(process.Type, process.Settings);
        });

        return new ProcessModel
        {
            Progress     = process.Progress,
            TimeElapsed  = process.TimeElapsed,
            DateStart    = process.DateStart,
            DateEnd      = process.DateEnd,
            Status       = (ProcessStatus)process.Result,
            Type         = process.Type,
            ReadSpeed    = process.ReadSpeed,
            WriteSpeed   = process.WriteSpeed,
            Source       = source,
            Target       = target,
            Id           = process.Id,
            RangeSettings= new Lazy<Common.Interfaces.Process.RangeSettings>(() =>
            {
                // Takes the range from the deserialized settings when they carry one; otherwise
                // reads it straight from the raw settings.
                return ((IWithRangeSettings)settingsEntry.Value)?.RangeSettings
                    ?? __SettingsSerializer.GetRangeSettings(process.Settings);
            }),
            AvailableMetrics = new Lazy<ProcessMetrics>(() =>
            {
                // Null settings mean every metric is reported as available.
                return settingsEntry.Value?.GetAvailableMetrics() ?? ProcessMetrics.All;
            }),
            Settings     = settingsEntry,
            BadBlocks    = process.BadBlocks
        };
    }

    /// <summary>
    /// Turns a stored device into a display model. A null device, or a NameId that fails to parse,
    /// gives null instead of an exception, so one bad record doesn't break a history list.
    /// </summary>
    private static DataSourceModel? DataSourceEntityToModel(DeviceEntity? entity)
    {
        if (entity is null)
            return null;

        try
        {
            // Serial is set only when the parsed id is a DeviceId; any other kind of id gets an
            // empty string.
            var parseNameId = entity.NameId.ParseNameId();

            return new DataSourceModel
            {
                Id = parseNameId,
                Name = entity.NameId.GetTargetNameByNameId(),
                SizeInBytes = entity.SizeInBytes,
                Serial = parseNameId is DeviceId deviceId ? deviceId.Serial : string.Empty
            };
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>
    /// Matches the SourceID and TargetID reference fields and the Type stored as its name string,
    /// then keeps the record with the latest DateEnd.
    /// </summary>
    public ProcessEntity? FindLastProcessBySourceAndTarget(Guid? sourceId, Guid? targetId, ProcessType type)
    {
        return __Context.Processes.Storage
            .Query()
            .Where(
                Query.And(
                    Query.EQ("SourceID", sourceId),
                    Query.EQ("TargetID", targetId),
                    Query.EQ(nameof(ProcessEntity.Type), type.ToString())
            ))
            .Include(x => x.Source!)
            .Include(x => x.Target!)
            .Include(x => x.SpeedGraphEntity!)
            .OrderByDescending(x => x.DateEnd)
            .FirstOrDefault()
            ;
    }

    public ProcessEntity? Get(Guid id) => __Context.Processes.Get(id);
    public void Add(ProcessEntity item)
    {
        // The speed graph goes into its own collection, since the process document keeps only a
        // reference to it.
        __Context.SpeedGraphs.Add(item.SpeedGraphEntity);
        __Context.Processes.Add(item);
    }

    public void Update(ProcessEntity item)
    {
        __Context.SpeedGraphs.Update(item.SpeedGraphEntity);
        __Context.Processes.Update(item);

        // Devices are updated only when present. Update matches by id and does not insert, so a
        // device never added through AddDataSource is not created here.
        if (item.Source is not null)
            UpdateDataSource(item.Source);
        if (item.Target is not null)
            UpdateDataSource(item.Target);
    }

    public void UpdateDataSource(DeviceEntity deviceEntity)
    {
        __Context.DataSources.Storage.Update(deviceEntity);
    }

    public void AddDataSource(DeviceEntity deviceEntity)
    {
        __Context.DataSources.Add(deviceEntity);
    }

    public ProcessEntity? Delete(Guid id) => __Context.Processes.Delete(id);
    public void Dispose() => __Context.Dispose();

    public void DeleteMany(IEnumerable<Guid> ids)
        => __Context.Processes.DeleteMany(ids);

    public int Count() => __Context.Processes.Count();

    public ProcessEntity? FindLast() => __Context.Processes.FindLast();

    public ProcessEntity? FindLast(Expression<Func<ProcessEntity, bool>> filter)
        => __Context.Processes.FindLast(filter);

    /// <summary>
    /// Writes only the process document; unlike Add and Update, it does not touch the speed graph
    /// or the devices.
    /// </summary>
    public void Upsert(ProcessEntity item) => __Context.Processes.Upsert(item);

}
