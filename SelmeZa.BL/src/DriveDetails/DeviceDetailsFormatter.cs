using System;
using System.Buffers;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using SelmeZa.Common;
using SelmeZa.Common.Extensions;
using SelmeZa.Common.Helpers;
using SelmeZa.Common.Properties;
using SelmeZa.Domain.Entities;
using SelmeZa.Domain.Entities.DB.Snapshots;
using SelmeZa.Domain.Entities.Details;
using SelmeZa.Domain.Entities.Health;
using SelmeZa.Domain.Enums;

namespace SelmeZa.BL.DriveDetails;

public static class DeviceDetailsFormatter
{
    private const string SEPARATOR = " · ";
    private const string LIST_SEPARATOR = ", ";
    private const int WEARING_PERCENTAGE_USED = 70;
    private const int ATTENTION_PERCENTAGE_USED = 90;
    private const uint MINUTES_PER_HOUR = 60;
    private const int KELVIN_OFFSET = 273;
    internal const int TEMPERATURE_SCALE_HEADROOM = 5;

    public static string Unavailable => StringConstants.DriveDetails_Unavailable;

    /// <summary>
    /// The busy overlay is covering a drive that has no usable read yet — the static details
    /// panel says as much instead of showing a placeholder. Worded per interface, since "SMART"
    /// does not translate from SATA to NVMe.
    /// </summary>
    public static string FormatBusyNoData(DeviceType deviceType)
        => deviceType switch
        {
            DeviceType.Nvme => StringConstants.DriveDetails_BusyNoDataNvme,
            DeviceType.Sata => StringConstants.DriveDetails_BusyNoDataSata,
            _ => StringConstants.DriveDetails_BusyNoData
        };

    /// <summary>
    /// The firmware revision the drive's own controller reports. On a USB flash drive the SCSI
    /// revision stands in for it.
    /// </summary>
    public static string FormatFirmware(DeviceDetails details)
    {
        // The NVMe controller value wins over the ATA one when both are present.
        var firmware = details?.NvmeController?.FirmwareRevision ?? details?.Ata?.Firmware;

        // On a USB flash drive the SCSI revision replaces any NVMe or ATA firmware read above, so
        // this override must come after the fallback chain.
        if (details?.IsUsbFlashDrive == true)
            firmware = details.Usb.ScsiRevision;

        return string.IsNullOrWhiteSpace(firmware) ? Unavailable : firmware;
    }

    public static string FormatNvmeRevision(DeviceDetails details)
    {
        if (details?.NvmeController?.Version is not { IsKnown: true } version)
            return Unavailable;

        // A zero tertiary part is dropped, so 1.4.0 reads "1.4" while 2.0.1 keeps all three parts.
        return version.Tertiary != 0
            ? $"{version.Major}.{version.Minor}.{version.Tertiary}"
            : $"{version.Major}.{version.Minor}";
    }

    public static string FormatNvmeRevisionTooltip(DeviceDetails details)
        => details?.NvmeController?.Version is not { IsKnown: true } version
            ? StringConstants.DriveDetails_NvmeRevisionUnknownTooltip
            : string.Format(StringConstants.DriveDetails_NvmeRevisionTooltip, $"0x{version.Raw:X8}");

    public static string FormatSectorFormat(DeviceDetails details)
    {
        var format = details?.SectorFormat;
        if (format is null || format.LogicalSectorSize == 0)
            return Unavailable;

        return string.Format(
            StringConstants.DriveDetails_SectorFormatValue,
            format.LogicalSectorSize,
            format.PhysicalSectorSize);
    }

    /// <summary>
    /// Shown when the drive supports a 4K LBA format — see
    /// <see cref="SectorFormatInfo.Supports4KFormat"/>.
    /// </summary>
    public static bool ShowsFourKilobyteLbafBadge(DeviceDetails details)
        => details?.SectorFormat?.Supports4KFormat == true;

    public static string FormatSectorFormatTooltip(DeviceDetails details)
    {
        if (details?.SectorFormat is null || details.SectorFormat.LogicalSectorSize == 0)
            return StringConstants.DriveDetails_SectorFormatUnknownTooltip;

        if (!ShowsFourKilobyteLbafBadge(details))
            return StringConstants.DriveDetails_SectorFormatTooltip;

        return $"{StringConstants.DriveDetails_SectorFormatTooltip} {StringConstants.DriveDetails_SectorFormatTooltip_FourK}";
    }

    /// <summary>
    /// The connection card's first line — the rate the link is running at now.
    /// </summary>
    public static string FormatLinkConnection(DeviceDetails details)
    {
        var link = details?.Link;
        if (link is null)
            return Unavailable;

        // A USB flash drive shows its own USB rate before the link kind is looked at, whatever
        // kind the link reports.
        if (UsbDetailsFormatter.ShowsUsbFlashDetails(details))
            return UsbDetailsFormatter.FormatRate(details!.Usb.CurrentSpeed) ?? Unavailable;

        switch (link.Kind)
        {
            // A generation of 0 means the rate could not be read. Such a link skips this case.
            case LinkKind.Pcie when link.CurrentGeneration > 0:
                return FormatPcieLink(link.CurrentGeneration, link.CurrentWidth);

            case LinkKind.Sata when link.CurrentGeneration > 0:
                return FormatSataLink(link.CurrentGeneration);

            case LinkKind.Usb:
                // When no USB details were read, the Unknown speed is passed instead. The
                // description string below is then the fallback.
                var usbSpeed = UsbDetailsFormatter.FormatRate(details!.Usb?.CurrentSpeed ?? UsbSpeed.Unknown);
                if (usbSpeed is not null)
                    return $"USB {usbSpeed}";

                if (!string.IsNullOrWhiteSpace(link.UsbSpeedDescription))
                    return link.UsbSpeedDescription!;

                // A USB link with neither a rate nor a description falls through to Unavailable.
                break;

            // No link rate could be read, but an ATA drive is a SATA drive all the same, so the
            // card never says the drive has no link.
            case LinkKind.Unknown or LinkKind.Sata when details!.Ata is not null:
                return StringConstants.DriveDetails_SataSpeedUnavailable;
        }

        return Unavailable;
    }

    /// <summary>
    /// The line beside what the card shows — the bridge the drive answers through, or else the
    /// fastest link the drive itself supports — so the rate the card shows reads against a
    /// ceiling. Null when neither can be told.
    /// </summary>
    public static string? FormatLinkMaximum(DeviceDetails details)
        => FormatBridgeName(details) ?? FormatDriveMaximum(details);

    /// <summary>
    /// What the drive can do — the capability the card's own rate is compared against.
    /// </summary>
    public static string? FormatDriveMaximum(DeviceDetails details)
    {
        if (UsbDetailsFormatter.ShowsUsbFlashDetails(details))
            return UsbDetailsFormatter.FormatRate(details!.Usb.MaxSpeed);

        if (UsbDetailsFormatter.ShowsUsbDetails(details))
        {
            var usbSpeed = UsbDetailsFormatter.FormatRate(details!.Usb.MaxSpeed);
            return usbSpeed is null ? null : $"USB {usbSpeed}";
        }

        var link = details?.Link;
        // Only a maximum generation above 0 counts. The ATA identify data below is the last source
        // tried.
        if (link?.Kind is LinkKind.Pcie && link.MaxGeneration > 0)
            return FormatPcieLink(link.MaxGeneration, link.MaxWidth);

        if (link?.Kind is LinkKind.Sata && link.MaxGeneration > 0)
            return FormatSataLink(link.MaxGeneration);

        // No link caps to read the rate from — the ATA identify data states what the drive
        // was built for all the same.
        if (details?.Ata is { MaxSataGeneration: > 0 } ata)
            return FormatSataLink(ata.MaxSataGeneration);

        return null;
    }

    public static string FormatLinkMaximumLabel(DeviceDetails details)
        => FormatBridgeName(details) is not null
            ? StringConstants.DriveDetails_LinkBridge
            : FormatDriveMaximumLabel(details);

    public static string FormatDriveMaximumLabel(DeviceDetails details)
        => details is { Link.Kind: LinkKind.Usb } && !UsbDetailsFormatter.ShowsUsbDetails(details)
            ? StringConstants.DriveDetails_LinkDriveMaximum
            : StringConstants.DriveDetails_LinkMaximum;

    /// <summary>
    /// The USB bridge the drive answers through — the card gets its own label then, since its
    /// rate is set by the bridge and not the drive.
    /// </summary>
    public static string? FormatBridgeName(DeviceDetails details)
    {
        // A USB flash drive has no separate bridge, so it never gets a bridge line.
        if (details is null || details.Link?.Kind != LinkKind.Usb || UsbDetailsFormatter.ShowsUsbFlashDetails(details))
            return null;

        // A name from the bridge details wins. A blank one falls back to the USB name, and a blank
        // result there too gives null.
        var bridgeName = details.UsbBridge?.Name is { } name && !string.IsNullOrWhiteSpace(name)
            ? name
            : details.Usb?.BridgeName;
        return string.IsNullOrWhiteSpace(bridgeName) ? null : bridgeName;
    }

    public static bool HasLinkMaximum(DeviceDetails details)
        => FormatLinkMaximum(details) is not null;

    /// <summary>
    /// At capability — for a PCIe or SATA link when the compare says so, for a USB link when
    /// the USB side says so.
    /// </summary>
    public static bool IsLinkAtCapability(DeviceDetails details)
    {
        var link = details?.Link;
        // A PCIe or SATA link is compared only when both the current and the maximum generation
        // were read. Otherwise only the USB side can say the link is at capability.
        bool hasComparison = link?.Kind is LinkKind.Pcie or LinkKind.Sata
            && link.CurrentGeneration > 0 && link.MaxGeneration > 0;

        return (hasComparison && !link!.IsBelowDriveCapability) || UsbDetailsFormatter.IsAtCapability(details);
    }

    /// <summary>
    /// Below means below the drive's own capability — either the link says so or the USB side
    /// does. Only called when the card has a maximum line (see <see cref="HasLinkMaximum"/>).
    /// </summary>
    public static bool IsLinkBelowCapability(DeviceDetails details)
        => details?.Link?.IsBelowDriveCapability == true || UsbDetailsFormatter.IsBelowCapability(details);

    /// <summary>
    /// Carries the comparison — or, when there is none to make, says what this card is about.
    /// </summary>
    public static string FormatLinkTooltip(DeviceDetails details)
        => FormatLinkComparison(details) ?? StringConstants.DriveDetails_LinkTooltip;

    private static string? FormatLinkComparison(DeviceDetails details)
    {
        if (UsbDetailsFormatter.ShowsUsbDetails(details))
            return UsbDetailsFormatter.FormatLinkTooltip(details);

        if (details?.Link?.Kind == LinkKind.Usb
            && UsbDetailsFormatter.FormatGeneration(details.Usb?.CurrentSpeed ?? UsbSpeed.Unknown) is { } bridgeGeneration)
        {
            // The bridge tooltip names the protocol behind the bridge only when it can tell NVMe
            // from SATA. Otherwise it shows the USB link alone.
            var kind = details.IsNvmeDevice ? "NVMe" : details.Ata is not null ? "SATA" : null;
            var bridgeLink = $"{bridgeGeneration}{SEPARATOR}{UsbDetailsFormatter.FormatRate(details.Usb!.CurrentSpeed)}";

            return kind is null
                ? bridgeLink
                : string.Format(StringConstants.DriveDetails_UsbBridgeLinkTooltip, bridgeLink, kind);
        }

        var link = details?.Link;
        bool isPciOrSata = link?.Kind is LinkKind.Pcie or LinkKind.Sata;

        // With no rate on either side there is nothing to compare. Null makes the caller use the
        // generic tooltip.
        if (!isPciOrSata || link!.CurrentGeneration <= 0 || link.MaxGeneration <= 0)
            return null;

        if (link.Kind == LinkKind.Sata)
            return link.IsBelowDriveCapability
                ? StringConstants.DriveDetails_SataLinkBelowCapability
                : StringConstants.DriveDetails_SataLinkAtCapability;

        return link.IsBelowDriveCapability
            ? StringConstants.DriveDetails_LinkBelowCapability
            : StringConstants.DriveDetails_LinkAtCapability;
    }

    public static string FormatCapacity(DeviceInfo? deviceInfo)
        // An empty adapter has no size to show in binary units.
        => deviceInfo is { IsEmptyUsbAdapter: false }
            ? $"{FormatCapacityRounded(deviceInfo)}{SEPARATOR}{FormatCapacityBinary(deviceInfo)}"
            : FormatCapacityRounded(deviceInfo);

    public static string FormatCapacityRounded(DeviceInfo? deviceInfo) => deviceInfo switch
    {
        null => Unavailable,
        { IsEmptyUsbAdapter: true } => StringConstants.DriveDetails_NoDrive,
        _ => SizeHelper.ByteSizeToString(deviceInfo.SizeInBytes, Precision.Rounded),
    };

    public static string FormatCapacityBinary(DeviceInfo? deviceInfo)
        => deviceInfo is null or { IsEmptyUsbAdapter: true }
            ? string.Empty
            : SizeHelper.ByteSizeToBinaryString(deviceInfo.SizeInBytes, Precision.Default);

    public static string FormatCapacityExact(DeviceInfo? deviceInfo)
        => deviceInfo is null
            ? string.Empty
            : string.Format(StringConstants.DriveDetails_CapacityInBytes, deviceInfo.SizeInBytes.ToString("N0"));

    public static string FormatCapacityBinaryTooltip(DeviceInfo? deviceInfo)
        => string.Format(StringConstants.DriveDetails_CapacityExactTooltip, FormatCapacityExact(deviceInfo));

    public static string FormatBusType(DeviceInfo? deviceInfo)
        => deviceInfo is null
            ? Unavailable
            : $"{FormatBusShortName(deviceInfo.BusType)} (BusType{deviceInfo.BusType})";

    public static string FormatBusShortName(StorageBusType busType)
        => busType.ToShortName();

    public static string FormatLocation(DeviceDetails details)
    {
        var location = details?.Location;
        switch (location?.Kind)
        {
            case LocationKind.Pci:
                return $"PCI bus {location.BusNumber}{SEPARATOR}device {location.DeviceNumber}{SEPARATOR}function {location.FunctionNumber}";

            case LocationKind.Usb:
                // A USB location needs a hardware ID. A port number of 0 is left out, and a blank
                // ID falls through to Unavailable.
                if (!string.IsNullOrWhiteSpace(location.HardwareId))
                    return location.PortNumber > 0
                        ? $"{location.HardwareId}{SEPARATOR}port {location.PortNumber}"
                        : location.HardwareId!;

                break;
        }

        return Unavailable;
    }

    private static string FormatPcieLink(int generation, int width)
        => width > 0
            ? $"PCIe {FormatPcieGeneration(generation)} ×{width}"
            : $"PCIe {FormatPcieGeneration(generation)}";

    private static string FormatPcieGeneration(int generation) => $"{generation}.0";

    private static string FormatSataLink(int generation)
        => generation switch
        {
            1 => "SATA 1.5 Gb/s",
            2 => "SATA 3.0 Gb/s",
            3 => "SATA 6.0 Gb/s",
            _ => $"SATA Gen {generation}",
        };

    /// <summary>
    /// Capabilities come from the NVMe controller data; without it there is nothing to list.
    /// </summary>
    public static bool HasCapabilities(DeviceDetails details)
        => details?.NvmeController is not null;

    /// <summary>
    /// True when the USB bridge hides the NVMe drive behind it.
    /// </summary>
    public static bool IsHiddenByBridge(DeviceDetails? details)
        => details?.UsbBridge?.HidesNvmeDrive == true;

    public static IReadOnlyList<CapabilityView> GetEraseCapabilities(DeviceDetails details)
    {
        var sanitize = details?.NvmeController?.SanitizeCapabilities;
        // Without sanitize data from the controller both erase rows are missing, not shown as
        // unsupported.
        if (!sanitize.HasValue)
            return Array.Empty<CapabilityView>();

        var value = sanitize.Value;

        // The deallocate note is added only when that flag is set. It sits in the same tooltip as
        // the sanitize row.
        var sanitizeTooltip = Has(value, SanitizeCapabilities.NoDeallocateNotRequired)
            ? $"{StringConstants.DriveDetails_SanitizeTooltip} {StringConstants.DriveDetails_NoDeallocateNotRequired}"
            : StringConstants.DriveDetails_SanitizeTooltip;

        return
        [
            EraseVerdict(
            StringConstants.DriveDetails_Sanitize,
            sanitizeTooltip,
            (SanitizeCapabilities.CryptoErase, StringConstants.DriveDetails_CryptoErase),
            (SanitizeCapabilities.BlockErase, StringConstants.DriveDetails_BlockErase),
            (SanitizeCapabilities.Overwrite, StringConstants.DriveDetails_Overwrite)),

            EraseVerdict(
            StringConstants.DriveDetails_FormatNvm,
            StringConstants.DriveDetails_FormatNvmTooltip,
            (SanitizeCapabilities.FormatNvm, StringConstants.DriveDetails_FormatUserDataErase),
            (SanitizeCapabilities.FormatCryptoErase, StringConstants.DriveDetails_FormatCryptographicErase)),
        ];

        CapabilityView EraseVerdict(
            string name,
            string tooltip,
            params (SanitizeCapabilities Mode, string Label)[] modes)
        {
            // Labels keep the order they are passed in, so the row lists modes in the order given
            // above.
            var supportedModes = modes.Where(it => Has(value, it.Mode)).Select(it => it.Label).ToList();
            // With no supported mode the row reads Not supported and carries no mode list.
            return supportedModes.Count == 0
                ? new CapabilityView(name, StringConstants.DriveDetails_CapabilityNotSupported, false, tooltip)
                : new CapabilityView(name, string.Join(LIST_SEPARATOR, supportedModes), true, tooltip) { Modes = supportedModes };
        }
    }

    private static CapabilityView Verdict(string name, bool isSupported, string tooltip)
        => new(name,
            isSupported ? StringConstants.DriveDetails_CapabilitySupported : StringConstants.DriveDetails_CapabilityNotSupported,
            isSupported,
            tooltip);

    /// <summary>
    /// None of the sanitize operations is reported as supported — the case the section tells
    /// the user about in place of a flat row of “Not supported”.
    /// </summary>
    public static bool HasNoSanitizeSupport(DeviceDetails? details)
    {
        var sanitize = details?.NvmeController?.SanitizeCapabilities;
        // No sanitize data means "unknown", which is different from "unsupported", so this stays
        // false then.
        return sanitize.HasValue && !Has(sanitize.Value, SanitizeCapabilities.CryptoErase | SanitizeCapabilities.BlockErase | SanitizeCapabilities.Overwrite);
    }

    private static bool Has(SanitizeCapabilities value, SanitizeCapabilities flag)
        => (value & flag) != 0;

    public static IReadOnlyList<CapabilityView> GetControllerCapabilities(DeviceDetails? details)
    {
        var controller = details?.NvmeController;
        if (controller is null)
            return Array.Empty<CapabilityView>();

        var features = details!.NvmeFeatures;
        return
        [
            Verdict(StringConstants.DriveDetails_DeviceSelfTest, controller.SupportsDeviceSelfTest, StringConstants.DriveDetails_DeviceSelfTestTooltip),

            // The write cache is a toggle rather than a fixed capability, so the live state is shown
            // next to it.
            Feature(StringConstants.DriveDetails_VolatileWriteCache, controller.SupportsVolatileWriteCache, features?.IsVolatileWriteCacheEnabled, StringConstants.DriveDetails_VolatileWriteCacheTooltip),

            HostMemoryBuffer(controller, features),
        ];
    }

    private static CapabilityView HostMemoryBuffer(NvmeControllerInfo controller, NvmeFeatureInfo? features)
    {
        // A preferred size of 0 is taken as no size reported, so the sizes sentence is left out.
        var tooltip = controller.HostMemoryBufferPreferredSizeInBytes == 0
            ? StringConstants.DriveDetails_HostMemoryBufferTooltip
            : $"{StringConstants.DriveDetails_HostMemoryBufferTooltip} {string.Format(StringConstants.DriveDetails_HostMemoryBufferSizesTooltip, FormatSize(controller.HostMemoryBufferPreferredSizeInBytes), FormatSize(controller.HostMemoryBufferMinimumSizeInBytes))}";

        // An unsupported buffer reads Not supported whatever the live feature state says.
        if (!controller.SupportsHostMemoryBuffer)
            return new CapabilityView(StringConstants.DriveDetails_HostMemoryBuffer, StringConstants.DriveDetails_CapabilityNotSupported, false, tooltip);

        // When the buffer is active and its size is known, the size is shown next to the state.
        var value = features?.IsHostMemoryBufferEnabled switch
        {
            true when features!.HostMemoryBufferSizeInBytes is { } active =>
                $"{StringConstants.DriveDetails_HostMemoryBufferActive}{SEPARATOR}{FormatSize(active)}",

            true => StringConstants.DriveDetails_HostMemoryBufferActive,

            false => $"{StringConstants.DriveDetails_CapabilitySupported}{SEPARATOR}{StringConstants.DriveDetails_HostMemoryBufferNotActive}",

            _ => StringConstants.DriveDetails_CapabilitySupported,
        };

        return new CapabilityView(StringConstants.DriveDetails_HostMemoryBuffer, value, true, tooltip);
    }

    private static string FormatSize(ulong bytes) => SizeHelper.ByteSizeToString(bytes, Precision.Rounded);

    /// <summary>
    /// <paramref name="isEnabled"/> is null on the path that never made the Get Features call, in
    /// which case the row reports support only rather than guessing at the state.
    /// </summary>
    internal static CapabilityView Feature(string name, bool isSupported, bool? isEnabled, string tooltip)
        => new(name,
            isEnabled switch
            {
                true  => isSupported ? StringConstants.DriveDetails_FeatureEnabled  : StringConstants.DriveDetails_CapabilityNotSupported,
                false => isSupported ? StringConstants.DriveDetails_FeatureDisabled : StringConstants.DriveDetails_CapabilityNotSupported,
                _     => isSupported ? StringConstants.DriveDetails_CapabilitySupported : StringConstants.DriveDetails_CapabilityNotSupported,
            },
            isSupported,
            tooltip);

    public static string FormatHealthVerdict(DriveHealthVerdict verdict)
        => verdict switch
        {
            DriveHealthVerdict.Good => StringConstants.DriveDetails_HealthGood,
            DriveHealthVerdict.NeedsAttention => StringConstants.DriveDetails_HealthNeedsAttention,
            DriveHealthVerdict.Bad => StringConstants.DriveDetails_HealthBad,
            _ => StringConstants.DriveDetails_HealthUnknown,
        };

    public static HealthState GetEnduranceState(NvmeHealthInfo? health)
    {
        if (health is null)
            return HealthState.Unknown;

        // The checks run from the worst state down, so the order matters. 69 % used is healthy,
        // 70–89 % is wearing, and 90 % or more needs attention.
        if (health.PercentageUsed >= ATTENTION_PERCENTAGE_USED)
            return HealthState.Attention;

        if (health.PercentageUsed < WEARING_PERCENTAGE_USED)
            return HealthState.Healthy;

        return HealthState.Wearing;
    }

    public static string FormatEnduranceRemaining(DeviceDetails details)
        => details?.Health is null
            ? Unavailable
            : string.Format(StringConstants.DriveDetails_EnduranceRemaining, RemainingEndurance(details.Health.PercentageUsed));

    /// <summary>
    /// How much the drive has written since the first inspection, and how far its remaining
    /// endurance has come down in the meantime. Empty when there is no earlier reading.
    /// </summary>
    public static IReadOnlyList<string> FormatEnduranceSinceFirstInspection(
        DeviceDetails? details,
        DriveSnapshotEntity? firstInspection)
    {
        var current = details?.Health;
        var first = firstInspection?.NvmeHealth;
        // The counter must not have gone backwards, for example after a reset or with a snapshot
        // from another drive. Without this check the unsigned subtraction below would wrap around
        // to a huge value. In that case the section stays empty instead.
        if (current is null || first is null || current.DataUnitsWritten < first.DataUnitsWritten)
            return Array.Empty<string>();

        // NVMe counts data units of 1,000 sectors of 512 bytes, so each unit is 512,000 bytes. For
        // example, 3 units written since the first reading gives 1,536,000 bytes. The multiply is
        // done in UInt128 so large counters keep their full range.
        var writtenInBytes = (current.DataUnitsWritten - first.DataUnitsWritten) * (UInt128)512_000;
        var firstRemaining = RemainingEndurance(first.PercentageUsed);
        var currentRemaining = RemainingEndurance(current.PercentageUsed);

        return
        [
            string.Format(StringConstants.DriveDetails_EnduranceSinceFirstInspection, $"+{SizeHelper.ByteSizeToString(writtenInBytes, Precision.Stats)}"),

            firstRemaining == currentRemaining
                ? string.Format(StringConstants.DriveDetails_EnduranceUnchanged, currentRemaining)
                : string.Format(StringConstants.DriveDetails_EnduranceChanged, firstRemaining, currentRemaining),
        ];
    }

    /// <summary>
    /// Percentage used can go past 100 on a worn drive, so the remaining figure is clamped at 0.
    /// For example, 104 % used gives 0, not -4.
    /// </summary>
    private static int RemainingEndurance(int percentageUsed)
        => Math.Max(100 - percentageUsed, 0);

    public static string FormatEnduranceUsed(DeviceDetails details)
        => details?.Health is null
            ? string.Empty
            : string.Format(StringConstants.DriveDetails_EnduranceUsed, details.Health.PercentageUsed);

    /// <summary>
    /// The temperature the drive reports, in the scale the user picked.
    /// </summary>
    public static string FormatTemperature(DeviceDetails? details, TemperatureScale scale = TemperatureScale.Celsius)
    {
        var celsius = GetTemperature(details);
        return celsius.HasValue
            ? Temperatures.Format(celsius.Value, scale)
            : Unavailable;
    }

    /// <summary>
    /// Where the drive is running within its own thresholds — the scale runs to
    /// <see cref="TEMPERATURE_SCALE_HEADROOM"/> °C past the critical threshold, because the bar
    /// is only useful if the warning threshold has somewhere to sit between the two.
    /// </summary>
    public static double GetTemperatureFraction(DeviceDetails? details)
    {
        // A missing temperature counts as 0 here, which draws an empty bar rather than failing.
        int temperature = GetTemperature(details) ?? 0;
        int scale = GetTemperatureScaleMax(details) ?? 0;
        // Without a critical threshold the scale is 0 and the bar stays empty. Otherwise the
        // fraction is clamped to [0, 1]: 45 °C on a 90 °C scale gives 0.5, a reading past the
        // scale fills the bar, and a reading below 0 °C gives 0.
        return scale <= 0
            ? 0
            : Math.Clamp((double)temperature / scale, 0, 1);
    }

    /// <summary>
    /// Where the warning threshold sits along the same scale. Capped at the critical threshold,
    /// so a mark is never drawn past it.
    /// </summary>
    public static double GetTemperatureWarningFraction(DeviceDetails? details)
    {
        // With no usable critical threshold, 1 puts the mark at the very end of the bar.
        if (GetCriticalTemperature(details) is not { } critical)
            return 1;

        int warning = GetThresholdInCelsius(details!.NvmeController!.WarningTemperatureThreshold) ?? critical;
        // A missing warning threshold falls back to the critical one, so its mark lands on the
        // critical mark. Example: critical 85 °C gives a scale of 90. A warning of 75 °C then sits
        // at 75 / 90 ≈ 0.83, and the critical mark at 85 / 90 ≈ 0.94. The value is also clamped at
        // 0 from below, so a negative threshold never gives a negative fraction.
        return Math.Max(Math.Min(warning, critical), 0) / (double)(critical + TEMPERATURE_SCALE_HEADROOM);
    }

    public static double GetTemperatureCriticalFraction(DeviceDetails? details)
    {
        if (GetCriticalTemperature(details) is not { } critical)
            return 1;

        return critical / (double)(critical + TEMPERATURE_SCALE_HEADROOM);
    }

    private static int? GetTemperatureScaleMax(DeviceDetails? details)
        => GetCriticalTemperature(details) is { } critical
            ? critical + TEMPERATURE_SCALE_HEADROOM
            : null;

    private static int? GetCriticalTemperature(DeviceDetails? details)
        => GetThresholdInCelsius(details?.NvmeController?.CriticalTemperatureThreshold) is { } critical and > 0
            ? critical
            : null;

    /// <summary>
    /// The two limits the temperature is judged against — the warning and critical thresholds
    /// the drive's controller reports — next to whether the present reading is anywhere near
    /// them. In the scale the reading is shown in.
    /// </summary>
    public static string FormatTemperatureThresholds(DeviceDetails details, TemperatureScale scale = TemperatureScale.Celsius)
    {
        var warning = GetThresholdInCelsius(details?.NvmeController?.WarningTemperatureThreshold);
        var critical = GetThresholdInCelsius(details?.NvmeController?.CriticalTemperatureThreshold);
        // All three values must be present, otherwise the line is empty. Callers such as the
        // time-above text test for that empty result.
        return warning is null || critical is null || GetTemperature(details) is null
            ? string.Empty
            : string.Format(
                StringConstants.DriveDetails_TemperatureThresholds,
                FormatTemperatureStatus(details),
                Temperatures.Format(warning.Value, scale),
                Temperatures.Format(critical.Value, scale));
    }

    private static string FormatTemperatureStatus(DeviceDetails details)
        => GetTemperatureState(details) switch
        {
            HealthState.Wearing => StringConstants.DriveDetails_TemperatureWarm,
            HealthState.Attention => StringConstants.DriveDetails_TemperatureHot,
            _ => StringConstants.DriveDetails_TemperatureNormal,
        };

    /// <summary>
    /// The time the drive has spent above its warning and critical thresholds; empty when the
    /// thresholds themselves are not shown.
    /// </summary>
    public static string FormatTemperatureTimeAboveThreshold(DeviceDetails details)
    {
        var health = details?.Health;
        // Only the emptiness of the threshold line is used here, so the default scale does not
        // affect the result.
        return health is null || string.IsNullOrEmpty(FormatTemperatureThresholds(details))
            ? string.Empty
            : string.Format(
                StringConstants.DriveDetails_TemperatureTimeAbove,
                (health.WarningTemperatureTime + health.CriticalTemperatureTime).ToString("N0"));
    }

    public static bool HasTimeAboveTemperatureThreshold(DeviceDetails details)
        => details?.Health is { } health && (health.WarningTemperatureTime + health.CriticalTemperatureTime) != 0;

    public static bool HasTemperature(DeviceDetails details) => GetTemperature(details) != null;

    public static HealthState GetTemperatureState(DeviceDetails? details)
    {
        var temperature = GetTemperature(details);

        if (temperature is null)
            return HealthState.Unknown;

        var critical = GetThresholdInCelsius(details?.NvmeController?.CriticalTemperatureThreshold);
        // Critical is checked before warning, so a reading past both thresholds reports Attention.
        // A reading equal to a threshold counts as reaching it.
        if (critical is not null && temperature >= critical)
            return HealthState.Attention;

        var warning = GetThresholdInCelsius(details?.NvmeController?.WarningTemperatureThreshold);
        if (warning is not null && temperature >= warning)
            return HealthState.Wearing;

        return HealthState.Healthy;
    }

    public static IReadOnlyList<HealthCounterView> GetHealthCounters(DeviceDetails details)
    {
        return GetHealthCounterGroups(details).SelectMany(it => it).ToList();
    }

    /// <summary>
    /// The counters in the few groups the panel draws them in. Each group is an
    /// equal share of the shelf, so which counters share one is what tells the
    /// reader they belong together — group by theme, not by number.
    /// </summary>
    public static IReadOnlyList<IReadOnlyList<HealthCounterView>> GetHealthCounterGroups(DeviceDetails details)
    {
        var health = details?.Health;
        if (health is null)
            return Array.Empty<IReadOnlyList<HealthCounterView>>();

        return
        [
            // What the drive is doing and how long it has been doing it — the shape of its life.
            [
                new HealthCounterView(StringConstants.DriveDetails_PowerOnHours, string.Format(StringConstants.DriveDetails_PowerOnHoursValue, health.PowerOnHours.ToString("N0")), StringConstants.DriveDetails_PowerOnHoursTooltip),
                new HealthCounterView(StringConstants.DriveDetails_PowerCycles, health.PowerCycles.ToString("N0"), StringConstants.DriveDetails_PowerCyclesTooltip),
                new HealthCounterView(StringConstants.DriveDetails_ControllerBusyTime, FormatControllerBusyTime(health.ControllerBusyTimeInMinutes), StringConstants.DriveDetails_ControllerBusyTimeTooltip),
            ],

            // What the drive has actually moved, and how much spare capacity it has left.
            [
                new HealthCounterView(StringConstants.DriveDetails_HostReads, FormatBytes(health.HostReadInBytes), StringConstants.DriveDetails_HostReadsTooltip),
                new HealthCounterView(StringConstants.DriveDetails_HostWrites, FormatBytes(health.HostWrittenInBytes), StringConstants.DriveDetails_HostWritesTooltip),
                new HealthCounterView(StringConstants.DriveDetails_SpareCapacityAvailable, $"{health.AvailableSpare}%", StringConstants.DriveDetails_SpareCapacityAvailableTooltip),
            ],

            // Everything that ended badly or that the drive had to notice itself.
            [
                new HealthCounterView(StringConstants.DriveDetails_UnsafeShutdowns, string.Format(StringConstants.DriveDetails_UnsafeShutdownsValue, health.UnsafeShutdowns.ToString("N0"), health.PowerCycles.ToString("N0")), StringConstants.DriveDetails_UnsafeShutdownsTooltip),
                new HealthCounterView(StringConstants.DriveDetails_MediaErrors, health.MediaErrors.ToString("N0"), StringConstants.DriveDetails_MediaErrorsTooltip),
                new HealthCounterView(StringConstants.DriveDetails_ErrorLogEntries, health.ErrorInformationLogEntries.ToString("N0"), StringConstants.DriveDetails_ErrorLogEntriesTooltip),
            ],
        ];
    }

    private static string FormatControllerBusyTime(UInt128 minutes)
        => minutes >= MINUTES_PER_HOUR
            ? string.Format(StringConstants.DriveDetails_ControllerBusyTimeHours, (minutes / MINUTES_PER_HOUR).ToString("N0"))
            : string.Format(StringConstants.DriveDetails_ControllerBusyTimeMinutes, minutes.ToString("N0"));

    /// <summary>
    /// The composite temperature in °C; null when the drive reports none. The conversion from
    /// Kelvin is done by <see cref="ToCelsius(int)"/>.
    /// </summary>
    private static int? GetTemperature(DeviceDetails? details)
        => details?.Health is null ? null : ToCelsius(details.Health.CompositeTemperature);

    /// <summary>
    /// Null and 0 both mean the controller gave no threshold. Either way the caller gets null,
    /// never a converted value.
    /// </summary>
    private static int? GetThresholdInCelsius(int? kelvin)
        => kelvin is null or 0 ? null : ToCelsius(kelvin.Value);

    /// <summary>
    /// A reading of 0 Kelvin is taken to mean "not reported" and becomes null rather than -273 °C.
    /// The offset is the whole number 273, so 318 K gives 45 °C.
    /// </summary>
    private static int? ToCelsius(int kelvin)
        => kelvin is 0 ? null : kelvin - KELVIN_OFFSET;

    private static string FormatBytes(UInt128 bytes) => SizeHelper.ByteSizeToString(bytes, Precision.Default);

    public static double GetEnduranceRemainingFraction(DeviceDetails details)
        => details?.Health is null
            ? 0
            : RemainingEndurance(details.Health.PercentageUsed) / 100d;

    /// <summary>
    /// Shown when the USB bridge hides the NVMe drive behind it, so what the panel shows is the
    /// bridge's answer rather than the drive's.
    /// </summary>
    public static bool ShowsBridgeBanner(DeviceDetails? details)
        => details?.UsbBridge?.HidesNvmeDrive == true;

    /// <summary>
    /// True exactly when a bridge banner is drawn — the bridge is the only thing that reports the
    /// serial in these cases, so every capsule showing it gets the tag in the same breath.
    /// </summary>
    public static bool IsSerialFromBridge(DeviceDetails? details)
        => ShowsBridgeBanner(details);

    /// <summary>
    /// Not a real serial — a fixed pattern of the same length, so the real one is never shown.
    /// </summary>
    public static string MakeSerialDecoy(string serial)
    {
        // A serial with no text gives an empty decoy rather than a run of pattern characters.
        if (!serial.HasText())
            return string.Empty;

        // The decoy has the same length as the serial. It repeats the alphabet from the start, so
        // it is the same for every serial of that length and reveals nothing but the length. The
        // static lambda takes the alphabet as state, so no closure is captured.
        return string.Create(serial.Length, __SerialDecoyAlphabet, static (span, alphabet) =>
        {
            for (int index = 0; index < span.Length; index++)
                span[index] = alphabet[index % alphabet.Length];
        });
    }

    /// <summary>
    /// The characters the decoy cycles through.
    /// </summary>
    private const string __SerialDecoyAlphabet = "S4N7R2X9K1W6";

    public static string FormatBridgeTitle(DeviceDetails? details)
    {
        var bridge = details?.UsbBridge;
        if (bridge is null)
            return string.Empty;

        var name = string.IsNullOrWhiteSpace(bridge.Name)
            ? $"VID_{bridge.VendorId:X4}&PID_{bridge.ProductId:X4}"
            : bridge.Name;

        return string.Format(StringConstants.DriveDetails_UsbBridgeBannerTitle, name);
    }

    public static bool HasSmartAttributes(DeviceDetails details)
        => details?.HasSmartAttributes == true;

    public static bool HasNvmeSmartAttributes(DeviceDetails details)
        => details?.HasNvmeSmartAttributes == true;

    /// <summary>
    /// The attribute table as tab-separated text, with a header row — the form that pastes into a
    /// spreadsheet as columns.
    /// </summary>
    public static string FormatSmartAttributesForClipboard(
        IEnumerable<SmartAttributeInfo>? attributes,
        TemperatureScale? scale = null)
        => FormatClipboardTable(
            attributes,
            [
                StringConstants.Smart_Id,
                StringConstants.Smart_Name,
                StringConstants.Smart_Normalized,
                StringConstants.Smart_Worst,
                StringConstants.Smart_Threshold,
                StringConstants.Smart_RawValue,
                StringConstants.Smart_Value,
            ],
            it => [it.Id.ToString(CultureInfo.InvariantCulture), it.Name, it.Normalized.ToString(CultureInfo.InvariantCulture), it.Worst.ToString(CultureInfo.InvariantCulture), it.Threshold.ToString(CultureInfo.InvariantCulture), it.RawValue.ToString(CultureInfo.InvariantCulture), AtaDetailsFormatter.FormatDecodedValue(it, scale)]);

    public static string FormatNvmeSmartAttributesForClipboard(
        IEnumerable<NvmeSmartAttributeInfo>? attributes,
        TemperatureScale? scale = null)
        => FormatClipboardTable(
            attributes,
            [
                StringConstants.Smart_Name,
                StringConstants.Smart_Value,
                StringConstants.Smart_RawValue,
                StringConstants.Smart_Status,
            ],
            it => [it.Name, scale is { } actual ? Temperatures.Localize(it.FormattedValue, actual) : it.FormattedValue, it.RawValue.ToString(CultureInfo.InvariantCulture), it.IsWarning ? StringConstants.Smart_StatusFailed : StringConstants.Smart_StatusOk]);

    private static string FormatClipboardTable<T>(IEnumerable<T>? rows, string[] header, Func<T, string[]> cells)
    {
        // Null or empty rows give an empty string, never a table with a header but no rows.
        var lines = rows?.Select(it => string.Join('\t', cells(it))).ToList();
        if (lines is not { Count: > 0 })
            return string.Empty;

        // The header is inserted only after it is known that at least one data row exists.
        lines.Insert(0, string.Join('\t', header));
        return string.Join(Environment.NewLine, lines);
    }

    public static bool HasCapacityLimitTags(DeviceDetails details)
        => details?.IsCapacityLimited == true;

    public static bool IsSecurityFrozen(DeviceDetails? details)
        => details?.IsSecurityFrozen == true;

    public static bool IsSecurityLocked(DeviceDetails? details)
        => details?.IsSecurityLocked == true;

    /// <summary>
    /// One tag for each way the drive's visible capacity is cut down — HPA, DCO and AMA — with
    /// the size behind the limit on the tag and the exact byte counts in its tooltip.
    /// </summary>
    public static IReadOnlyList<CapacityLimitTagView> GetCapacityLimitTags(DeviceDetails? details)
    {
        var limit = details?.AtaCapacityLimit;
        // An IsLimited of false means no tags at all, whatever the individual flags say.
        if (limit is null || !limit.IsLimited)
            return Array.Empty<CapacityLimitTagView>();

        var tags = new List<CapacityLimitTagView>();

        if (limit.IsHpaLimited)
            tags.Add(new CapacityLimitTagView(
                StringConstants.CapacityLimit_Hpa + SEPARATOR + FormatCapacityLimitSize(limit.NativeCapacityInBytes),
                FormatCapacityLimitTooltip(StringConstants.CapacityLimit_HpaTooltip, limit.CurrentCapacityInBytes, limit.NativeCapacityInBytes)));

        if (limit.IsDcoLimited)
            tags.Add(new CapacityLimitTagView(
                StringConstants.CapacityLimit_Dco + SEPARATOR + FormatCapacityLimitSize(limit.DcoCapacityInBytes),
                FormatCapacityLimitTooltip(StringConstants.CapacityLimit_DcoTooltip, limit.CurrentCapacityInBytes, limit.DcoCapacityInBytes)));

        // AMA is only tagged when its accessible capacity differs from the native capacity the
        // HPA tag already shows.
        if (limit.IsAmaLimited && limit.AccessibleCapacityInBytes != limit.NativeCapacityInBytes)
            tags.Add(new CapacityLimitTagView(
                StringConstants.CapacityLimit_Ama + SEPARATOR + FormatCapacityLimitSize(limit.AccessibleCapacityInBytes),
                FormatCapacityLimitTooltip(StringConstants.CapacityLimit_AmaTooltip, limit.CurrentCapacityInBytes, limit.AccessibleCapacityInBytes)));

        return tags;
    }

    private static string FormatCapacityLimitSize(long? bytes)
        => bytes is not { } value ? Unavailable : SizeHelper.ByteSizeToString((ulong)value, Precision.Rounded);

    private static string FormatCapacityLimitTooltip(string template, long currentBytes, long? realBytes)
        => string.Format(
            template,
            FormatExactBytes(currentBytes),
            realBytes is { } bytes ? FormatExactBytes(bytes) : Unavailable);

    private static string FormatExactBytes(long bytes) => $"{bytes:N0} bytes";

    public static bool HasAtaHealth(DeviceDetails details)
        => details?.HasSmartAttributes == true;

    public static bool ShowsNamespaces(DeviceDetails details)
        => details?.HasMultipleNamespaces == true;

    public static string FormatNamespacesSummary(DeviceDetails details)
    {
        if (details is null)
            return string.Empty;

        var count = string.Format(StringConstants.DriveDetails_Namespaces, details.NvmeNamespaces.Count);
        return HasThinProvisioning(details) ? $"{count}{SEPARATOR}{StringConstants.DriveDetails_ThinProvisioning}" : count;
    }

    public static bool HasThinProvisioning(DeviceDetails details)
        => details?.NvmeNamespaces.Any(it => it.IsThinProvisioned || it.UsedInLbas < it.CapacityInLbas) == true;

    public static string FormatNamespaceFormat(NvmeNamespaceInfo namespaceInfo)
        => $"{namespaceInfo.LogicalSectorSize} B{SEPARATOR}LBAF {namespaceInfo.LbaFormatIndex}";

    public static long ToBytes(ulong lbas, int sectorSize)
        => (long)lbas * Math.Max(sectorSize, 1);
}
