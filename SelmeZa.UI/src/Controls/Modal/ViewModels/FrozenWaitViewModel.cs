/*
 * Polls a drive's security state until it is no longer frozen, and exposes the result for binding.
 * Start launches a background loop that reads the state through the injected delegate, applies it,
 * then waits one interval before the next read. The loop ends once the drive is unfrozen or the
 * cancellation source is cancelled. Each applied status refreshes the derived texts and flags, and
 * CanConfirmChanged fires only when confirmability flips.
 */
using CommunityToolkit.Mvvm.ComponentModel;

using Microsoft.Extensions.Logging;

using SelmeZa.Common.Properties;
using SelmeZa.Domain.Enums;

namespace SelmeZa.UI.Controls.Modal.ViewModels;

/// <summary>
/// View-model очікування, поки диск вийде зі стану frozen: періодично опитує стан
/// і дозволяє підтвердження (<see cref="CanConfirm"/>), щойно диск розморожено.
/// </summary>
/// <param name="readStatus">Читання поточного стану диска.</param>
/// <param name="interval">Пауза між перевірками; null — <see cref="DefaultInterval"/>.</param>
/// <param name="logger">Куди записувати невдачі читання стану.</param>
public partial class FrozenWaitViewModel : ObservableObject, ICanConfirm, IInitialConfirmState, IDisposable
{
    /// <summary>
    /// Інтервал між перевірками за замовчуванням.
    /// </summary>
    public static readonly TimeSpan DefaultInterval = TimeSpan.FromSeconds(5);

    private readonly Func<CancellationToken, Task<FrozenDriveStatus>> readStatus;
    private readonly ILogger logger;
    private readonly TimeSpan __Interval;
    /// <summary>
    /// Non-null from Start until Dispose, and it doubles as the guard against starting a second
    /// loop.
    /// </summary>
    private CancellationTokenSource __Cancellation;

    /// <summary>
    /// Setting the generated Status property re-notifies every derived text and flag listed here,
    /// so bound views refresh together after each read.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(StatusText))]
    [NotifyPropertyChangedFor(nameof(StatusNote))]
    [NotifyPropertyChangedFor(nameof(IsFrozen))]
    [NotifyPropertyChangedFor(nameof(IsNotFound))]
    [NotifyPropertyChangedFor(nameof(IsUnfrozen))]
    [NotifyPropertyChangedFor(nameof(CanConfirm))]
    private FrozenDriveStatus __Status;

    public FrozenWaitViewModel(
        Func<CancellationToken, Task<FrozenDriveStatus>> readStatus, TimeSpan? interval = null, ILogger logger = null)
    {
        this.readStatus = readStatus;
        this.logger = logger;
        // A null interval falls back to DefaultInterval, which is five seconds.
        __Interval = interval ?? DefaultInterval;

        Steps =
        [
            new(1, StringConstants.FrozenInfo_Step_Unplug),
            new(2, StringConstants.FrozenInfo_Step_Wait),
            new(3, StringConstants.FrozenInfo_Step_PlugBack),
        ];
    }

    public string Reason => StringConstants.FrozenInfo_Reason;

    public string SecurityLabel => StringConstants.FrozenWait_SecurityLabel;

    public IReadOnlyList<GuideStep> Steps { get; }

    public bool IsFrozen => Status == FrozenDriveStatus.Frozen;

    public bool IsNotFound => Status == FrozenDriveStatus.NotFound;

    public bool IsUnfrozen => Status == FrozenDriveStatus.NotFrozen;

    public bool CanConfirm => IsUnfrozen;

    public string StatusText => Status switch
    {
        FrozenDriveStatus.NotFound => StringConstants.FrozenWait_NotFound,
        FrozenDriveStatus.NotFrozen => StringConstants.FrozenWait_Unfrozen,
        _ => StringConstants.FrozenWait_Frozen,
    };

    public string StatusNote => Status switch
    {
        FrozenDriveStatus.NotFound => StringConstants.FrozenWait_CheckingNotFound,
        FrozenDriveStatus.NotFrozen => StringConstants.FrozenWait_Ready,
        _ => StringConstants.FrozenWait_Checking,
    };

    public event EventHandler<bool> CanConfirmChanged;

    public void OnCanConfirmChanged(bool canConfirm)
    {
        CanConfirmChanged?.Invoke(this, canConfirm);
    }

    /// <summary>
    /// Запускає періодичну перевірку (раз на <see cref="__Interval"/>). Повторний виклик
    /// ігнорується. Перша перевірка йде одразу, не чекаючи першого тіку.
    /// </summary>
    public void Start()
    {
        if (__Cancellation != null)
        {
            return;
        }

        __Cancellation = new();
        // Poll runs synchronously up to its first pending await, so the first read starts here
        // without waiting for a tick; the returned task is discarded.
        _ = Poll(__Cancellation.Token);
    }

    public void Dispose()
    {
        // Cancelling before disposing makes a pending tick wait end with cancellation, which Poll
        // treats as a normal stop.
        __Cancellation?.Cancel();
        __Cancellation?.Dispose();
        __Cancellation = null;
    }

    private async Task Poll(CancellationToken token)
    {
        try
        {
            using PeriodicTimer timer = new(__Interval);
            // The loop reads first and then waits, and reaching NotFrozen ends it, so no further
            // reads happen once the drive is unfrozen.
            do
            {
                FrozenDriveStatus status = await Read(token);
                // Stops before Apply when a result arrives after cancellation, so a cancelled poll
                // does not change Status.
                token.ThrowIfCancellationRequested();
                Apply(status);
            }
            while (!IsUnfrozen && await timer.WaitForNextTickAsync(token));
        }
        catch (Exception ex) when (ex is OperationCanceledException or ObjectDisposedException)
        {
            // Скасування або Dispose — нормальне завершення опитування.
        }
    }

    /// <summary>
    /// Читає стан диска; будь-яка помилка, крім скасування, записується в лог
    /// і вважається станом <see cref="FrozenDriveStatus.NotFound"/>.
    /// </summary>
    private async Task<FrozenDriveStatus> Read(CancellationToken token)
    {
        try
        {
            return await readStatus(token);
        }
        catch (OperationCanceledException)
        {
            // Cancellation is rethrown so Poll can exit instead of reporting NotFound.
            throw;
        }
        catch (Exception ex)
        {
            logger?.LogWarning(ex, "Can't read ATA security state");
            // A failed read maps to NotFound, which keeps the loop polling because that status is
            // not unfrozen.
            return FrozenDriveStatus.NotFound;
        }
    }

    private void Apply(FrozenDriveStatus status)
    {
        // Compares CanConfirm before and after the change: Frozen to NotFound keeps false and
        // raises nothing, while Frozen to NotFrozen flips false to true and raises the event with
        // true.
        bool wasConfirm = CanConfirm;
        Status = status;
        if (CanConfirm != wasConfirm)
        {
            OnCanConfirmChanged(CanConfirm);
        }
    }
}
