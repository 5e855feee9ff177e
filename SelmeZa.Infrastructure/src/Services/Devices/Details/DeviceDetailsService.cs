using System.Collections.Concurrent;
using Microsoft.Extensions.Logging;
using SelmeZa.Common.Extensions;
using SelmeZa.Common.Interfaces.Devices;
using SelmeZa.Domain.Entities;
using SelmeZa.Domain.Entities.Details;

namespace SelmeZa.Infrastructure.Services.Devices.Details;

/// <summary>
/// Читає деталі пристрою через провайдер його транспорту (NVMe, ATA…).
///
/// Читання **спільне**: усі запити до того самого пристрою беруть деталі
/// з одного й того ж запису (<see cref="Join"/>), доки читання не завершилось.
///
/// Провайдер може віддати спершу швидку частину деталей, а повні
/// дочитати пізніше. <see cref="GetDetails"/> повертає швидку частину,
/// якщо повні не встигли за короткий час, а <see cref="WaitForDetails"/>
/// завжди чекає повних.
/// </summary>
public class DeviceDetailsService : IDeviceDetailsService
{
    public static readonly TimeSpan ReadTimeout = TimeSpan.FromSeconds(15);

    /// <summary>
    /// Скільки чекати повних деталей у <see cref="GetDetails"/> після
    /// того, як швидка частина вже готова. Далі віддається швидка частина,
    /// а повна дочитується у фоні.
    /// </summary>
    private static readonly TimeSpan FirstPartGrace = TimeSpan.FromSeconds(1);

    private readonly IEnumerable<IDeviceDetailsProvider> _Providers;
    private readonly DriveAccessGate _Gate;
    private readonly ILogger _Logger;
    private readonly TimeSpan _ReadTimeout;
    private readonly TimeSpan _FirstPartGrace;

    // Ключ — шлях пристрою. Запис прибирається, щойно його читання завершилось.
    private readonly ConcurrentDictionary<string, Lazy<DetailsRead>> _Reads = new(StringComparer.OrdinalIgnoreCase);

    // Останні повні деталі за шляхом пристрою. Швидка частина сюди не
    // потрапляє, недоступні деталі — теж.
    private readonly ConcurrentDictionary<string, LastRead> _LastReads = new(StringComparer.OrdinalIgnoreCase);

    public DeviceDetailsService(IEnumerable<IDeviceDetailsProvider> providers, DriveAccessGate gate, ILogger<DeviceDetailsService> logger)
        : this(providers, gate, logger, ReadTimeout, FirstPartGrace)
    { }

    /// <summary>
    /// Lets callers pass custom read and grace times instead of the defaults.
    /// </summary>
    internal DeviceDetailsService(IEnumerable<IDeviceDetailsProvider> providers, DriveAccessGate gate, ILogger<DeviceDetailsService> logger, TimeSpan readTimeout, TimeSpan firstPartGrace)
    {
        _Providers = providers;
        _Gate = gate;
        _Logger = logger;
        _ReadTimeout = readTimeout;
        _FirstPartGrace = firstPartGrace;
    }

    public Task<DeviceDetails> WaitForDetails(DeviceInfo deviceInfo, CancellationToken token = default)
    {
        // A null device or an emulator gets no provider here, so the call falls through to
        // GetDetails, which handles both cases.
        var provider = deviceInfo == null || deviceInfo.ToDeviceId().IsEmulator
            ? null
            : _Providers.FirstOrDefault(it => it.CanHandle(deviceInfo.BusType));

        // Емулятор і пристрій без провайдера обробляє GetDetails; решта
        // чекає повних деталей спільного читання.
        return provider != null ? Join(provider, deviceInfo).Final.WaitAsync(token) : GetDetails(deviceInfo, token);
    }

    // Повертає швидку частину, якщо повні деталі не встигли за FirstPartGrace.
    public Task<DeviceDetails> GetDetails(DeviceInfo deviceInfo, CancellationToken token = default)
    {
        if (deviceInfo == null)
        {
            return Task.FromResult(DeviceDetails.Unavailable(LimitationReason.UnsupportedBusType));
        }

        if (deviceInfo.ToDeviceId().IsEmulator)
        {
            // Task.Run is given the token, so cancellation before start yields a canceled task
            // rather than details.
            return Task.Run(() => EmulatedDeviceDetails.TryGet(deviceInfo.Model, deviceInfo.SizeInBytes, out var emulated)
                ? emulated
                : DeviceDetails.Unavailable(LimitationReason.Emulator), token);
        }

        var provider = _Providers.FirstOrDefault(it => it.CanHandle(deviceInfo.BusType));
        return provider != null ? GetDetailsWithTimeout(provider, deviceInfo, token)
                                : Task.FromResult(DeviceDetails.Unavailable(LimitationReason.UnsupportedBusType));
    }

    /// <summary>
    /// Те, що сервіс уже знає про пристрій: останні прочитані для нього
    /// повні деталі без нового читання. Заново читається лише з'єднання
    /// (лінк, розташування, USB-міст).
    /// </summary>
    public async Task<DeviceDetails> GetKnownDetails(DeviceInfo deviceInfo, CancellationToken token = default)
    {
        // Emulated drives have no cache entry, so they go through the emulated path.
        if (deviceInfo.ToDeviceId().IsEmulator)
        {
            return await GetDetails(deviceInfo, token);
        }

        // Cached details are used only when model and serial still match, so a different drive
        // that appears under the same path does not inherit old data.
        var details = _LastReads.TryGetValue(deviceInfo.DevicePath ?? string.Empty, out var last)
                      && last.Device.Model == deviceInfo.Model && last.Device.Serial == deviceInfo.Serial
            ? last.Details
            : DeviceDetails.Unavailable(LimitationReason.NotLoadedYet);

        var provider = _Providers.FirstOrDefault(it => it.CanHandle(deviceInfo.BusType));
        if (provider == null)
        {
            return details;
        }

        // Міст береться з нового читання, якщо його ще немає; лінк і
        // розташування — лише якщо в збережених деталях лінк не прочитаний.
        var (link, location, bridge) = await Task.Run(() => provider.ReadConnection(deviceInfo), token);
        // A stored bridge takes priority; the fresh bridge only fills in a missing one.
        details = details with {UsbBridge = details.UsbBridge ?? bridge};

        // Stored link and location are replaced only when the stored link is unreadable and the
        // new one is readable; an unreadable new link never overwrites a good stored one.
        return details.Link.Kind == LinkKind.Unknown && link.Kind != LinkKind.Unknown
            ? details with {Link = link, Location = location}
            : details;
    }

    private async Task<DeviceDetails> GetDetailsWithTimeout(IDeviceDetailsProvider provider, DeviceInfo deviceInfo, CancellationToken token)
    {
        var read = Join(provider, deviceInfo);

        DeviceDetails first;
        try
        {
            // The timeout applies only to the fast part. A timeout abandons the wait but not the
            // shared read, which keeps going and still fills the last-read cache.
            first = await read.First.WaitAsync(_ReadTimeout, token);
        }
        catch (TimeoutException)
        {
            _Logger.LogWarning("Details of {Model} were not read within {Timeout}", deviceInfo.Model, _ReadTimeout);
            return DeviceDetails.Unavailable(LimitationReason.Timeout);
        }

        // Частина вже повна — далі нічого чекати.
        if (!first.IsReadingMore)
        {
            return first;
        }

        // Повні деталі чекаються лише FirstPartGrace; інакше віддається
        // швидка частина, а повна дочитується у фоні.
        try
        {
            // With a grace of one second, a caller waits at most the read timeout plus one second,
            // for example 15 s + 1 s = 16 s, before getting at least the fast part.
            return await read.Final.WaitAsync(_FirstPartGrace, token);
        }
        catch (TimeoutException)
        {
            return first;
        }
    }

    // Читання пристрою спільне: усі запити до того самого шляху беруть
    // один запис, доки читання не завершилось.
    private DetailsRead Join(IDeviceDetailsProvider provider, DeviceInfo deviceInfo)
    {
        // Прибирається лише той самий запис, а не новіший під тим же ключем.
        var key = deviceInfo.DevicePath ?? string.Empty;
        // Lazy makes sure only one DetailsRead is built per key, even when GetOrAdd runs the
        // factory twice under contention; without it, two provider reads could start for one
        // drive.
        var read = _Reads.GetOrAdd(key, _ => new Lazy<DetailsRead>(() => new DetailsRead(this, provider, deviceInfo)));
        // The continuation removes only this exact Lazy instance, so a newer read added under the
        // same path after completion is not removed by an older read's cleanup. It is attached on
        // every join; the extra removals are harmless no-ops.
        read.Value.Final.ContinueWith(_ => _Reads.TryRemove(new KeyValuePair<string, Lazy<DetailsRead>>(key, read)), TaskScheduler.Default);
        return read.Value;
    }

    // Читання пристрою проходить через DriveAccessGate.
    private async Task<DeviceDetails> Read(IDeviceDetailsProvider provider, DeviceInfo deviceInfo, Action<DeviceDetails> onFirstPart)
    {
        // The gate is entered before reading, so this drive's access goes through DriveAccessGate
        // while the provider works.
        using (await _Gate.Enter(deviceInfo))
        {
            var details = await Task.Run(() => GetDetailsSafe(provider, deviceInfo, onFirstPart));

            if (details.Availability != DetailsAvailability.Unavailable)
            {
                // Only the full result reaches this point, never the fast part. Unavailable
                // results are skipped so a failed read does not erase earlier good details.
                _LastReads[deviceInfo.DevicePath ?? string.Empty] = new LastRead(deviceInfo, details);
            }

            return details;
        }
    }

    private DeviceDetails GetDetailsSafe(IDeviceDetailsProvider provider, DeviceInfo deviceInfo, Action<DeviceDetails> onFirstPart)
    {
        try
        {
            return provider.GetDetails(deviceInfo, CancellationToken.None, onFirstPart);
        }
        catch (OperationCanceledException)
        {
            // Cancellation is rethrown rather than turned into FetchFailed, so the shared read
            // faults and First falls back via the continuation.
            throw;
        }
        catch (Exception ex)
        {
            _Logger.LogWarning(ex, "Can't read details of {Model}. Falling back to the basic device info.", deviceInfo.Model);
            return DeviceDetails.Unavailable(LimitationReason.FetchFailed);
        }
    }

    // Спільне читання одного пристрою: First — швидка частина (або повні
    // деталі, якщо швидкої не було), Final — повні деталі. Якщо читання
    // впало, First отримує FetchFailed.
    private sealed class DetailsRead
    {
        /// <summary>
        /// Continuations run asynchronously so that callers awaiting First do not run inline on the
        /// provider's reading thread inside the gate.
        /// </summary>
        private readonly TaskCompletionSource<DeviceDetails> __First = new(TaskCreationOptions.RunContinuationsAsynchronously);

        public DetailsRead(DeviceDetailsService service, IDeviceDetailsProvider provider, DeviceInfo deviceInfo)
        {
            // The provider may call the callback before Read returns; TrySetResult keeps only the
            // first value, so a later fallback from the continuation cannot overwrite it.
            Final = service.Read(provider, deviceInfo, it => __First.TrySetResult(it));

            // If the provider never reports a fast part, First completes with the full result. If
            // the read throws (for example an OperationCanceledException, which GetDetailsSafe
            // lets through), First gets FetchFailed instead of hanging.
            Final.ContinueWith(it => __First.TrySetResult(it.IsCompletedSuccessfully ? it.Result : DeviceDetails.Unavailable(LimitationReason.FetchFailed)), TaskScheduler.Default);
        }

        public Task<DeviceDetails> First => __First.Task;
        public Task<DeviceDetails> Final { get; }
    }

    // Останні повні деталі та пристрій, для якого їх прочитано.
    private sealed record LastRead(DeviceInfo Device, DeviceDetails Details);
}
