/*
 * Takes, stores and completes drive state snapshots. A reading comes either from the drive or from
 * given details, and is wrapped in an entity stamped with the app version, client, source and any
 * process running on that drive, then saved to the repository. Run snapshots are taken
 * concurrently for a list of drives. When an After snapshot of an erase finds its drive missing or
 * unreadable, it is saved with that failure and then polled in the background until the drive
 * reads cleanly. If the drive has not returned by the timeout and a device observer exists, the
 * snapshot waits until a DevicesChanged event completes it.
 */
using System.Collections.Concurrent;
using Microsoft.Extensions.Logging;
using SelmeZa.Common;
using SelmeZa.Common.Entities;
using SelmeZa.Common.Exceptions;
using SelmeZa.Common.Extensions;
using SelmeZa.Common.Interfaces;
using SelmeZa.Common.Interfaces.DB;
using SelmeZa.Common.Interfaces.Devices;
using SelmeZa.Common.Interfaces.Process;
using SelmeZa.Common.Interfaces.Snapshots;
using SelmeZa.Domain.Entities;
using SelmeZa.Domain.Entities.Details;
using SelmeZa.Domain.Entities.DB.Snapshots;
using SelmeZa.Domain.Entities.Snapshots;
using SelmeZa.Domain.Services;


namespace SelmeZa.BL.Snapshots;


public class DriveSnapshotService(
	ILogger<DriveSnapshotService> logger,
	IDriveStateReader reader,
	IDriveSnapshotRepository repository,
	IDeviceService deviceService,
	IInformationService informationService,
	IClientResolver clientResolver,
	IRunningProcessesService runningProcessesService,
	IDeviceObserverService? deviceObserverService = null) : IDriveSnapshotService
{
	/// <summary>
	/// True while OnDevicesChanged is subscribed; it is read and changed only under observerSync,
	/// so the handler is attached at most once.
	/// </summary>
	private bool isObserving;

	/// <summary>
	/// Snapshots whose drive did not return within ReappearanceTimeout, keyed by DriveKey; a newer
	/// snapshot for the same key replaces the older one.
	/// </summary>
	private readonly ConcurrentDictionary<string, DriveSnapshotEntity> awaitingDrives = new();

	private readonly Lock observerSync = new();

	/// <summary>
	/// With the defaults of 60 s and 2 s, CompleteWhenDriveReturns makes at most about 30 reads,
	/// fewer if reads are slow.
	/// </summary>
	public TimeSpan ReappearanceTimeout { get; set; } = TimeSpan.FromSeconds(60);

	public TimeSpan ReappearancePollInterval { get; set; } = TimeSpan.FromSeconds(2);

	/// <summary>
	/// Holds only the latest background task; when several drives start one, earlier tasks are
	/// overwritten here but keep running.
	/// </summary>
	public Task PendingReappearance { get; private set; } = Task.CompletedTask;

	public Task PendingLateCompletion { get; private set; } = Task.CompletedTask;

	/// <summary>
	/// Given details are used without touching the drive. The result is not saved, and
	/// DuringProcessType is the type of the first running process whose source or target is this
	/// drive, or null.
	/// </summary>
	public async Task<DriveSnapshotEntity> ReadCurrent(DeviceInfo device, DeviceDetails? details = null)
	{
		var reading = details == null
			? await reader.Read(device)
			: reader.FromDetails(device, details);

		var snapshot = CreateSnapshot(reading, DriveSnapshotSource.Manual);
		snapshot.DuringProcessType = FindTaskOn(device.ToDeviceId());
		return snapshot;
	}

	/// <summary>
	/// Repository errors are logged and swallowed, so callers such as TakeManual still return the
	/// snapshot even if it was not stored.
	/// </summary>
	public void Save(DriveSnapshotEntity snapshot)
	{
		try
		{
			repository.Add(snapshot);
		}
		catch (Exception e)
		{
			logger.LogWarning(e, "Can't save snapshot of {DriveKey}", snapshot.DriveKey);
		}
	}

	public async Task<DriveSnapshotEntity> TakeManual(DeviceInfo device, DeviceDetails? details = null)
	{
		var snapshot = await ReadCurrent(device, details);
		Save(snapshot);
		return snapshot;
	}

	/// <summary>
	/// Returns null when any snapshot already exists for this model and serial, so an Initial
	/// snapshot is stored only for a drive with empty history.
	/// </summary>
	public async Task<DriveSnapshotEntity?> EnsureInitial(DeviceInfo device, DeviceDetails? details = null)
	{
		if (GetHistory(device).Count > 0)
			return null;

		var snapshot = await ReadCurrent(device, details);
		snapshot.Source = DriveSnapshotSource.Initial;
		Save(snapshot);
		return snapshot;
	}

	public IReadOnlyList<DriveSnapshotEntity> GetHistory(DeviceInfo device)
		=> repository.GetByDrive(GetKey(device));

	public void Rename(Guid snapshotId, string name)
		=> repository.Rename(snapshotId, name);

	public void Delete(Guid snapshotId)
		=> repository.Delete(snapshotId);

	public void DeleteHistory(DeviceInfo device)
		=> repository.DeleteByDrive(GetKey(device));

	/// <summary>
	/// History is keyed only by model and serial.
	/// </summary>
	private static string GetKey(DeviceInfo device) => DriveHistoryKey.From(device.Model, device.Serial);

	private ProcessType? FindTaskOn(DeviceId drive)
	{
		var process = runningProcessesService.GetRunningProcesses()
							  .FirstOrDefault(it => drive.Equals(it.Source?.NameId) || drive.Equals(it.Target?.NameId));

		return process?.Type;
	}

	/// <summary>
	/// Every per-drive error is caught and logged in TakeRunSnapshot, so the combined task does not
	/// fault because one drive failed.
	/// </summary>
	public Task TakeRunSnapshots(IReadOnlyList<DeviceId> drives, DriveRunSnapshot run)
		=> Task.WhenAll(drives.Select(it => TakeRunSnapshot(it, run)));

	private async Task TakeRunSnapshot(DeviceId drive, DriveRunSnapshot run)
	{
		try
		{
			var reading = await Read(drive, GetDevicesRequest.LongRequest);
			var snapshot = CreateSnapshot(reading, run);
			repository.Add(snapshot);

			// The snapshot is stored first with its failure; background completion starts only for
			// an erase After snapshot whose drive was not found, timed out or gave a read error.
			if (IsErasedDriveGone(run, reading))
				PendingReappearance = CompleteWhenDriveReturns(drive, snapshot);
		}
		catch (Exception e)
		{
			logger.LogWarning(e, "Can't save {Source} snapshot of {Drive}", run.Source, drive);
		}
	}

	private static bool IsErasedDriveGone(DriveRunSnapshot run, DriveStateReading reading)
		=> run.Source == DriveSnapshotSource.After
			&& run.ProcessType == ProcessType.Erase
			&& reading.Failure is DriveReadFailure.DriveNotFound or DriveReadFailure.Timeout or DriveReadFailure.ReadError;

	/// <summary>
	/// Fill overwrites the readings in place but keeps Id, DriveKey, CreatedAtUtc and the run
	/// fields, so the stored row keeps its identity.
	/// </summary>
	private async Task CompleteWhenDriveReturns(DeviceId drive, DriveSnapshotEntity snapshot)
	{
		try
		{
			var deadline = DateTime.UtcNow + ReappearanceTimeout;
			while (DateTime.UtcNow < deadline)
			{
				await Task.Delay(ReappearancePollInterval);

				var reading = await Read(drive, GetDevicesRequest.LongRequest);
				// Any failure just waits for the next poll until the deadline passes.
				if (reading.Failure != DriveReadFailure.None)
					continue;

				Fill(snapshot, reading);
				repository.Update(snapshot);
				logger.LogInformation("After snapshot of {Drive} completed once the drive came back", drive);
				return;
			}

			logger.LogInformation("{Drive} did not come back within {Timeout}; After keeps the reason", drive, ReappearanceTimeout);
			AwaitLater(snapshot);
		}
		catch (Exception e)
		{
			logger.LogWarning(e, "Can't complete After snapshot of {Drive}", drive);
		}
	}

	/// <summary>
	/// Without an observer, the snapshot keeps its failure and is never completed later.
	/// </summary>
	private void AwaitLater(DriveSnapshotEntity snapshot)
	{
		if (deviceObserverService == null)
			return;

		awaitingDrives[snapshot.DriveKey] = snapshot;

		lock (observerSync)
		{
			if (isObserving)
				return;

			deviceObserverService.DevicesChanged += OnDevicesChanged;
			isObserving = true;
		}
	}

	private void OnDevicesChanged(IReadOnlyList<DeviceInfo> devices)
	{
		// Devices are matched by the same model-and-serial key that snapshots use; unmatched
		// devices are ignored.
		var AVAILABLE = devices
						.Select(it => (Device: it, Key: DriveHistoryKey.From(it.Model, it.Serial)))
						.Where(it => awaitingDrives.ContainsKey(it.Key))
						.ToList();

		if (AVAILABLE.Count > 0)
			PendingLateCompletion = Task.WhenAll(AVAILABLE.Select(it => CompleteLate(it.Device, it.Key)));
	}

	private async Task CompleteLate(DeviceInfo device, string key)
	{
		// TryRemove claims the entry, so overlapping events complete each snapshot at most once;
		// after a failed read it is put back for the next event.
		if (!awaitingDrives.TryRemove(key, out var snapshot))
			return;

		try
		{
			var reading = await reader.Read(device);
			if (reading.Failure != DriveReadFailure.None)
			{
				awaitingDrives.TryAdd(key, snapshot);
				return;
			}

			Fill(snapshot, reading);
			repository.Update(snapshot);
			logger.LogInformation("After snapshot of {Model} completed when the drive came back later in the session", device.Model);
		}
		catch (Exception e)
		{
			logger.LogWarning(e, "Can't complete After snapshot of {Model}", device.Model);
		}
		finally
		{
			// Runs after success, failure or exception, and unsubscribes only once no snapshot is
			// left waiting.
			StopObservingWhenDone();
		}
	}

	private void StopObservingWhenDone()
	{
		lock (observerSync)
		{
			if (!isObserving || !awaitingDrives.IsEmpty)
				return;

			// Non-null here, because isObserving is set only after AwaitLater has checked the
			// observer.
			deviceObserverService!.DevicesChanged -= OnDevicesChanged;
			isObserving = false;
		}
	}

	/// <summary>
	/// A DeviceNotFoundException or a null device becomes a DriveNotFound reading, so a missing
	/// drive yields a failure value rather than an exception.
	/// </summary>
	private async Task<DriveStateReading> Read(DeviceId drive, GetDevicesRequest request)
	{
		DeviceInfo? device = null;
		try
		{
			device = deviceService.GetDeviceInfo(drive, request);
		}
		catch (DeviceNotFoundException)
		{
		}

		return device == null
			? NotFound(drive)
			: await reader.Read(device);
	}

	/// <summary>
	/// Identity is built from the DeviceId alone, so the snapshot still gets a DriveKey from model
	/// and serial while the other identity fields stay empty.
	/// </summary>
	private static DriveStateReading NotFound(DeviceId drive) => new()
	{
		ReadAtUtc = DateTime.UtcNow,
		Failure = DriveReadFailure.DriveNotFound,
		Identity = new DriveIdentity
		{
			Model = drive.Model,
			Serial = drive.Serial,
			SizeInBytes = drive.Size,
			BusType = StorageBusType.Unknown,
			Firmware = string.Empty,
			Nguid = string.Empty,
			Eui64 = string.Empty,
			Wwn = string.Empty,
			UsbBridge = null
		}
	};

	/// <summary>
	/// Adds the run's process id and type, run id and outcome on top of the plain snapshot.
	/// </summary>
	private DriveSnapshotEntity CreateSnapshot(DriveStateReading reading, DriveRunSnapshot run)
	{
		var entity = CreateSnapshot(reading, run.Source);

		entity.ProcessId = run.ProcessId;
		entity.ProcessType = run.ProcessType;
		entity.RunId = run.RunId;
		entity.RunOutcome = run.Outcome;

		return entity;
	}

	/// <summary>
	/// Each call gets a fresh Id. CreatedAtUtc is the reading time, not the save time, and later
	/// completions change only ReadAtUtc.
	/// </summary>
	private DriveSnapshotEntity CreateSnapshot(DriveStateReading reading, DriveSnapshotSource source)
	{
		var snapshot = new DriveSnapshotEntity
		{
			Id = Guid.NewGuid()
		};
		snapshot.AppVersion = informationService.GetApplicationVersion()?.ToString();
		snapshot.CreatedAtUtc = reading.ReadAtUtc;
		snapshot.Source = source;
		snapshot.Client = clientResolver.GetClientType();
		snapshot.DriveKey = DriveHistoryKey.From(reading.Identity.Model, reading.Identity.Serial);

		Fill(snapshot, reading);

		return snapshot;
	}

	private static void Fill(DriveSnapshotEntity snapshot, DriveStateReading reading)
	{
		snapshot.Identity = DriveSnapshotIdentity.From(reading.Identity);
		snapshot.ReadAtUtc = reading.ReadAtUtc;
		snapshot.Failure = reading.Failure;

		snapshot.NvmeSmartLog = reading.NvmeSmartLog;
		snapshot.NvmeHealth = NvmeHealthRecord.From(reading.NvmeHealth);

		snapshot.AtaSmartData = reading.AtaSmartData;
		snapshot.AtaSmartThresholds = reading.AtaSmartThresholds;
		snapshot.AtaAttributes = reading.AtaAttributes.Select(AtaAttributeRecord.From).ToList();
		snapshot.AtaPowerOnHours = reading.AtaPowerOnHours;
		snapshot.AtaHostWrittenBytes = reading.AtaHostWrittenBytes;
		snapshot.AtaHostReadBytes = reading.AtaHostReadBytes;
		snapshot.AtaErrorLogCount = reading.AtaErrorLogCount;

		snapshot.Usb = UsbStateRecord.From(reading.Usb);
		snapshot.SeagateFarm = FarmStateRecord.From(reading.SeagateFarm);

		snapshot.Health = Evaluate(reading);
	}

	/// <summary>
	/// A clean reading is rated by DriveHealthEvaluator and converted into a HealthRecord.
	/// </summary>
	private static HealthRecord? Evaluate(DriveStateReading reading)
	{
		if (reading.Failure != DriveReadFailure.None)
			return null; //  failed reading carries no health rating

		return HealthRecord.From(DriveHealthEvaluator.Evaluate(reading));
	}
}
