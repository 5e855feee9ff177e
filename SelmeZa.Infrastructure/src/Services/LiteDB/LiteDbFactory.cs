/*
 * Opens the LiteDB database file in the application's data directory and logs the full folder path
 * when running under WinPE. Shared connection mode lets more than one LiteDatabase instance work
 * on the same file, and AutoRebuild lets LiteDB rebuild a file it finds corrupt. The BsonMapper
 * stores UInt128 values as two-part documents and maps process and device links as references into
 * other collections.
 */
using LiteDB;
using Microsoft.Extensions.Logging;
using SelmeZa.Common.Interfaces;
using SelmeZa.Common.ProjectConstants;
using SelmeZa.Domain.Entities.DB;
using SelmeZa.Infrastructure.Interfaces.DB;

namespace SelmeZa.Infrastructure.Services.LiteDB;

public class LiteDbFactory : ILiteDbFactory
{
    private readonly ILogger<LiteDbFactory> __Logger;
    private readonly IDirectoriesService   __DirectoriesService;
    private readonly IWinPEService         __WinPEService;

    #region TableNames

    /// <summary>
    /// DbRef mappings below point at these names, so they must match the collections where those
    /// entities are actually stored, or Include finds nothing.
    /// </summary>
    internal const string DATA_SOURCE_TABLE_NAME   = "DataSources";
    internal const string PROCESSES_TABLE_NAME     = "Processes";
    internal const string SPEED_GRAPHS_TABLE_NAME  = "SpeedGraphs";

    #endregion

    public LiteDbFactory(
        ILogger<LiteDbFactory> logger,
        IDirectoriesService directoriesService,
        IWinPEService winPEService
    )
    {
        __Logger             = logger;
        __DirectoriesService = directoriesService;
        __WinPEService       = winPEService;
    }

    public ILiteDatabase CreateDatabase()
    {
        var databaseFolder = __DirectoriesService.GetDataDirectoryPath();

        if (__WinPEService.IsRunningInWinPE())
        {
            __Logger.LogInformation("WinPE: Database folder => {DatabaseFolder}",
                Path.GetFullPath(databaseFolder)
            );
        }

        var connectionString = new ConnectionString(Path.Combine(databaseFolder, Common.Constants.DB_NAME))
        {
            Connection  = ConnectionType.Shared,
            AutoRebuild = true,
        };

        var bsonMapper = new BsonMapper();
        UInt128BsonMapping.Register(bsonMapper);

        // DbRef keeps only the linked document's _id and collection name inside the process; the
        // full source, target and speed graph come back only when a query calls Include.
        bsonMapper.Entity<ProcessEntity>()
            .DbRef(x => x.Source, DATA_SOURCE_TABLE_NAME);

        bsonMapper.Entity<ProcessEntity>()
            .DbRef(x => x.Target, DATA_SOURCE_TABLE_NAME);

        bsonMapper.Entity<ProcessEntity>()
            .DbRef(x => x.SpeedGraphEntity, SPEED_GRAPHS_TABLE_NAME);

        // A device's last task is stored the same way, as a reference into the processes
        // collection.
        bsonMapper.Entity<DeviceEntity>()
            .DbRef(x => x.LastTask, PROCESSES_TABLE_NAME);

        return new LiteDatabase(connectionString, bsonMapper);
    }
}
