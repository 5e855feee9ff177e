/*
 * Checks that data written through the LiteDB-backed repositories survives a restart. Each test
 * writes with one InfrastructureHost over a temp folder and disposes it, which ends that host's
 * services. It then opens a second host over the same folder and reads back from what was stored
 * there.
 */
using SelmeZa.Common.Interfaces.DB;
using SelmeZa.Domain.Entities;
using SelmeZa.Domain.Entities.DB;
using SelmeZa.Infrastructure.Services.LiteDB;
using Xunit;

namespace SelmeZa.Tests.Infrastructure;

public class LiteDbRepositoryTests
{
    [Fact]
    public void ProcessRepository_ReadsBackAProcessWithItsDrivesFromTheDatabaseFile()
    {
        var folder = Directory.CreateTempSubdirectory("selmeza-infra-").FullName;
        var source = new DeviceEntity { NameId = "source", LastSystemId = @"SCSI\DISK&1", SizeInBytes = 4096 };
        var target = new DeviceEntity { NameId = "target", SizeInBytes = 8192 };
        var process = new ProcessEntity
        {
            Type = ProcessType.Clone,
            Source = source,
            Target = target,
            Settings = "{\"BlockSize\":4096}",
            SpeedGraphEntity = new SpeedGraphEntity(),
        };

        // Both data sources are added before the process, since the process refers to them as its
        // Source and Target.
        using (var host = new InfrastructureHost(folder))
        {
            var repository = host.Get<IProcessesRepository>();
            repository.AddDataSource(source);
            repository.AddDataSource(target);
            repository.Add(process);
        }

        // A new host over the same folder shares no objects with the first, so everything read
        // here comes from stored data.
        using (var host = new InfrastructureHost(folder))
        {
            var repository = host.Get<IProcessesRepository>();
            var read = repository.FindProcessByGuid(process.Id);
            Assert.Equal(ProcessType.Clone, read.Type);
            Assert.Equal(process.Settings, read.Settings);
            // Source and target are stored as references into DataSources and come back whole.
            Assert.Equal(("source", 4096L), (read.Source.NameId, read.Source.SizeInBytes));
            Assert.Equal("target", read.Target.NameId);
            // Only the source has this LastSystemId, so the lookup must return exactly that one
            // data source.
            Assert.Equal(source.Id, Assert.Single(repository.FindDataSourcesByLastSystemId(@"SCSI\DISK&1")).Id);
        }
    }

    [Fact]
    public void RecentSettings_KeepTheLastChangeAcrossRestarts()
    {
        var folder = Directory.CreateTempSubdirectory("selmeza-infra-").FullName;
        using (var host = new InfrastructureHost(folder))
        {
            var settings = host.Get<DatabaseContext>().RecentSettings;
            // A new database starts with SplitSize 0.
            Assert.Equal(0, settings.Get().BackupProcessSettings.SplitSize);
            // Update takes an action that edits the settings, and the change is stored for the
            // next host to read.
            settings.Update(it => it.BackupProcessSettings.SplitSize = 4000);
        }

        using (var host = new InfrastructureHost(folder))
            Assert.Equal(4000, host.Get<DatabaseContext>().RecentSettings.Get().BackupProcessSettings.SplitSize);
    }
}
