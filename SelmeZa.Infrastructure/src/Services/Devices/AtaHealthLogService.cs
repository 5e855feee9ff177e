/*
 * Reads a drive's SMART health data in two stages that can run together or apart. The verdict
 * stage gets the pass/fail status and the self-test log. The rest stage adds the error log, SCT
 * temperatures and ERC timers onto an earlier result. Every log read routed through USB shares one
 * silent flag, so the first empty answer stops further commands in that pass. That drive is then
 * remembered by model and serial, and later calls hand back the verdict they were given.
 */
using Microsoft.Extensions.Logging;
using SelmeZa.Domain.Entities.Details;
using SelmeZa.Infrastructure.Native;
using SelmeZa.Infrastructure.Native.ATA;
using SelmeZa.Infrastructure.Native.ATA.SMART;
using SelmeZa.Infrastructure.Native.SCSI;
using SelmeZa.Infrastructure.Services.Devices.Access;
using System.Collections.Concurrent;
using System.Runtime.Versioning;

namespace SelmeZa.Infrastructure.Services.Devices;

/// <summary>
/// Reads the SMART status verdict and the internal logs: self-test, error, SCT and ERC timers.
/// </summary>
[SupportedOSPlatform("windows")]
public class AtaHealthLogService(ILogger<AtaHealthLogService> logger) {

    private readonly ILogger<AtaHealthLogService> __Logger = logger;
    /// <summary>
    /// Keys are model|serial, and entries are only ever added, so a marked drive stays skipped for
    /// the life of this instance.
    /// </summary>
    private readonly ConcurrentDictionary<string, bool> __SilentUsbDrives = new();

    public AtaHealthLogs? Read(AtaDrive drive) {
        return Read(drive, readsVerdict: true, readsRest: true, verdict: null);
    }

    /// <summary>
    /// Reads the SMART verdict and the self-test log.
    /// </summary>
    public AtaHealthLogs? ReadVerdict(AtaDrive drive) {
        return Read(drive, readsVerdict: true, readsRest: false, verdict: null);
    }

    /// <summary>
    /// Reads the error log, the SCT status and the ERC timers on top of the given verdict.
    /// </summary>
    public AtaHealthLogs? ReadRest(AtaDrive drive, AtaHealthLogs? verdict) {
        return Read(drive, readsVerdict: false, readsRest: true, verdict: verdict);
    }

    /// <summary>
    /// When readsVerdict is set, a fresh result is built; otherwise the given verdict, or an empty
    /// one, is the base that readsRest fills. If an exception is thrown, the partial result is
    /// dropped, the incoming verdict is returned and no silent mark is recorded.
    /// </summary>
    private AtaHealthLogs? Read(AtaDrive drive, bool readsVerdict, bool readsRest, AtaHealthLogs? verdict) {
        AtaPassport passport = drive.Passport;
        ATA_IDENTIFY_DEVICE identify = passport.Identify;

        if (!identify.SmartSupported() || !identify.SmartEnabled() || IsSilent(passport)) {
            return verdict;
        }

        try {
            bool isUsb = passport.UsbRoute != null;
            bool isSilent = false;
            // Status is asked for only on a direct drive or a SAT-type bridge; other bridges leave
            // SmartStatusPassed null.
            bool nativeSupported = !isUsb || passport.UsbRoute!.Value.Type == COMMAND_TYPE.CMD_TYPE_SAT;

            // Both local functions share isSilent through ReadLog, so once one USB read returns
            // null, every later call in this pass returns null without reaching the drive.
            byte[]? Log(byte address) {
                return isSilent ? null : ReadLog(() => drive.SmartReadLog(address), ref isSilent, isUsb);
            }

            bool? SmartStatus() {
                return isSilent ? null : ReadLog(() => drive.SmartReturnStatus(), ref isSilent, isUsb);
            }

            // The self-test log comes from log address 6 and is read only when bit 1 of
            // CommandSetSupported3 is set.
            AtaHealthLogs? result = readsVerdict ? new AtaHealthLogs {
                SmartStatusPassed = nativeSupported ? SmartStatus() : null,
                SelfTests = identify.CommandSetSupported3.CheckBit(1)
                    ? AtaLogParser.ParseSelfTestLog(Log(6))
                    : null
            } : verdict ?? new AtaHealthLogs();

            if (readsRest) {
                AtaSctTemperatures? sct = identify.SctCommandTransport.CheckBit(0)
                    ? AtaLogParser.ParseSctStatus(Log(224))
                    : null;

                // This write to log 224 and read of log 225 bypass ReadLog, which is sound only
                // because the branch is limited to direct drives, where ReadLog never sets the
                // silent flag.
                if (sct is { MaxOperatingLimit: null } && !isUsb && identify.SCTDataTableSupported()) {
                    sct = sct with { MaxOperatingLimit = ReadSctMaxOperatingLimit(drive) };
                }

                // ERC needs SCT bit 3 and a direct drive; timer 1 is read and timer 2 is write.
                bool supportsErc = !isUsb && identify.SctCommandTransport.CheckBit(3);

                result = result with {
                    ErrorLog = identify.CommandSetSupported3.CheckBit(0)
                        ? AtaLogParser.ParseErrorLog(Log(1))
                        : null,
                    SctTemperatures = sct,
                    ErcReadTimer = supportsErc ? ReadErcTimer(drive, 1) : null,
                    ErcWriteTimer = supportsErc ? ReadErcTimer(drive, 2) : null
                };
            }

            if (isSilent) {
                MarkSilent(passport);
            }

            // ERC timers are ignored here, so a result holding only timers still counts as empty
            // and yields null.
            return result is { SmartStatusPassed: null, SelfTests: null, ErrorLog: null, SctTemperatures: null }
                ? null
                : result;
        } catch (Exception ex) {
            __Logger.LogDebug(ex, "Failed to read SMART logs of {Model}", identify.CleanModel());
        }

        return verdict;
    }

    private bool IsSilent(AtaPassport passport) {
        return passport.IsUsbBridge && __SilentUsbDrives.ContainsKey(GetDriveKey(passport));
    }

    private void MarkSilent(AtaPassport passport) {
        // TryAdd succeeds only on the first marking, so the message is logged once per drive.
        if (__SilentUsbDrives.TryAdd(GetDriveKey(passport), value: true)) {
            __Logger.LogInformation(
                "{Model} does not answer SMART log commands through USB; they are not sent again until restart",
                passport.Identify.CleanModel());
        }
    }

    private static string GetDriveKey(AtaPassport passport) {
        return $"{passport.Identify.CleanModel()}|{passport.Identify.CleanSerial()}";
    }

    private static int? ReadSctMaxOperatingLimit(AtaDrive drive) {
        if (!drive.SmartWriteLog(224, AtaLogParser.CreateSctTemperatureHistoryCommand(), out _)) {
            return null;
        }

        return AtaLogParser.ParseSctMaxOperatingLimit(drive.SmartReadLog(225));
    }

    private static int? ReadErcTimer(AtaDrive drive, ushort timer) {
        return drive.SmartWriteLog(224, AtaLogParser.CreateSctErcQuery(timer), out ushort value)
            ? value
            : null;
    }

    /// <summary>
    /// Marks a USB drive as silent once a command returns nothing; no command is sent after that.
    /// </summary>
    private static T? ReadLog<T>(Func<T?> read, ref bool isSilent, bool isUsb) {
        if (isSilent) {
            return default;
        }

        T? value = read();

        // Only USB answers set the flag; a direct drive returning null leaves it clear, so later
        // reads are still sent.
        isSilent = isUsb && value == null;

        return value;
    }
}
