/*
 * Builds the USB sections of a drive details view from DeviceDetails and its UsbStorageInfo. The
 * Shows predicates decide what appears. A flash drive gets a capability section and a detail
 * section. Other USB storage that is not a known bridge gets the detail section only, with the
 * flash-only rows added to it. A known bridge gets the detail section only when the bridge banner
 * is shown. Each row goes through Row or Supported, so a missing value becomes an Unavailable row
 * rather than disappearing. Only the screenshot list drops those rows. The Format helpers turn
 * speed enums, BCD words, ids and subclass codes into display text.
 */
using SelmeZa.Domain.Entities.Details;
using StringConstants = SelmeZa.Common.Properties.StringConstants;

namespace SelmeZa.BL.DriveDetails;

/// <summary>Turns UsbStorageInfo into section rows and formatted values.</summary>
public static class UsbDetailsFormatter
{
    /// <summary>
    /// The only interface subclass code with a named constant; FormatCommandSet matches on it.
    /// </summary>
    private const int SCSI_TRANSPARENT = 0x06;

    /// <summary>True when the device is a USB flash drive.</summary>
    public static bool ShowsUsbFlashDetails(DeviceDetails? details) => details?.IsUsbFlashDrive == true;

    /// <summary>True when USB storage facts should be presented to the user.</summary>
    public static bool ShowsUsbDetails(DeviceDetails? details) =>
        ShowsUsbFlashDetails(details) || details?.Usb is { IsKnownBridge: false };

    /// <summary>True when the physical USB connection section has data to show.</summary>
    public static bool ShowsUsbDetailsSection(DeviceDetails? details)
        => ShowsUsbDetails(details) || (details?.Usb is not null && DeviceDetailsFormatter.ShowsBridgeBanner(details));

    /// <summary>The line rate word, such as '5 Gb/s'.</summary>
    public static string? FormatRate(UsbSpeed speed) =>
        speed switch
        {
            UsbSpeed.Low => "1.5 Mb/s",
            UsbSpeed.Full => "12 Mb/s",
            UsbSpeed.High => "480 Mb/s",
            UsbSpeed.Super => "5 Gb/s",
            UsbSpeed.SuperPlus => "≥10 Gb/s",
            UsbSpeed.SuperPlus10 => "10 Gb/s",
            UsbSpeed.SuperPlus20 => "20 Gb/s",
            _ => null
        };

    /// <summary>The USB generation word, such as 'USB 3.2 Gen 2'.</summary>
    public static string? FormatGeneration(UsbSpeed speed) =>
        speed switch
        {
            UsbSpeed.Low => "USB 1.0",
            UsbSpeed.Full => "USB 1.1",
            UsbSpeed.High => "USB 2.0",
            UsbSpeed.Super => "USB 3.2 Gen 1",
            UsbSpeed.SuperPlus => "USB 3.2 Gen 2+",
            UsbSpeed.SuperPlus10 => "USB 3.2 Gen 2",
            UsbSpeed.SuperPlus20 => "USB 3.2 Gen 2x2",
            _ => null
        };

    /// <summary>A two-byte BCD version as 'x.yz', or null when absent.</summary>
    public static string? FormatBcd(ushort value) => value == 0 ? null : $"{value >> 8:X}.{value & 0xFF:X2}";

    /// <summary>Vendor and product identifiers as 'VVVV:PPPP'.</summary>
    public static string FormatVidPid(UsbStorageInfo usb) => $"{usb.VendorId:X4}:{usb.ProductId:X4}";

    /// <summary>The interface sub-class as a named command set.</summary>
    public static string? FormatCommandSet(int code) =>
        code switch
        {
            < 0 => null,
            0x01 => "RBC",
            0x02 => "MMC-5 (ATAPI)",
            0x04 => "UFI",
            0x05 => "SFF-8070i",
            SCSI_TRANSPARENT => "SCSI transparent",
            _ => $"Subclass {code:X2}h"
        };

    /// <summary>True when the negotiated rate is below the controller capability.</summary>
    public static bool IsBelowCapability(DeviceDetails? details) => ShowsUsbDetails(details) && details!.Usb!.IsBelowCapability;

    /// <summary>True when the device negotiated its maximum supported discovered rate.</summary>
    public static bool IsAtCapability(DeviceDetails? details)
        => ShowsUsbDetails(details) && details!.Usb is { CurrentSpeed: not UsbSpeed.Unknown, MaxSpeed: not UsbSpeed.Unknown, IsBelowCapability: false };

    /// <summary>The tooltip for the link row, naming the shortfall when there is one.</summary>
    public static string FormatLinkTooltip(DeviceDetails? details) =>
        IsBelowCapability(details)
            ? StringConstants.DriveDetails_UsbLinkBelowCapability
            : IsAtCapability(details) ? StringConstants.DriveDetails_UsbLinkAtCapability : StringConstants.DriveDetails_LinkTooltip;

    /// <summary>The USB flash capability rows laid out in three columns.</summary>
    public static IReadOnlyList<IReadOnlyList<CapabilityView?>> GetCapabilityColumns(DeviceDetails? details)
    {
        // No capability section unless the device is a flash drive.
        if (!ShowsUsbFlashDetails(details)) return [];
        var usb = details!.Usb!;
        // Command queueing is shown as supported only for UASP. With Transport Unknown the value
        // is null, and the row shows Unavailable.
        var isUasp = usb.Transport == UsbTransport.Uasp;
        // Three columns: removable, transport and command set; sector format, queueing and UNMAP;
        // write cache and write protection. The write cache value and tooltip both follow the
        // tri-state flag, and null gives the unknown tooltip.
        return
        [
            [RemovableRow(usb), TransportRow(usb), Row(StringConstants.DriveDetails_UsbCommandSet,
                FormatCommandSet(usb.CommandSetCode), StringConstants.DriveDetails_UsbCommandSetTooltip)],
            [Row(StringConstants.DriveDetails_SectorFormat,
                    details!.SectorFormat is null ? null : DeviceDetailsFormatter.FormatSectorFormat(details),
                    DeviceDetailsFormatter.FormatSectorFormatTooltip(details)),
             Supported(StringConstants.DriveDetails_UsbCommandQueueing, usb.Transport != UsbTransport.Unknown ? isUasp : null,
                    StringConstants.DriveDetails_UsbCommandQueueingTooltip), UnmapRow(usb)],
            [Row(StringConstants.DriveDetails_WriteCache, usb.IsWriteCacheEnabled == true ? StringConstants.DriveDetails_FeatureEnabled : usb.IsWriteCacheEnabled == false ? StringConstants.DriveDetails_FeatureDisabled : null,
                    usb.IsWriteCacheEnabled == true ? StringConstants.DriveDetails_UsbWriteCacheEnabledTooltip : usb.IsWriteCacheEnabled == false ? StringConstants.DriveDetails_UsbWriteCacheDisabledTooltip : StringConstants.DriveDetails_UsbWriteCacheUnknownTooltip), WriteProtectionRow(usb)]
        ];
    }

    /// <summary>Physical USB connection and SCSI inquiry rows.</summary>
    public static IReadOnlyList<IReadOnlyList<CapabilityView?>> GetDetailColumns(DeviceDetails? details)
    {
        // Returns nothing unless ShowsUsbDetailsSection is true, which also covers known bridges
        // that show a banner.
        if (!ShowsUsbDetailsSection(details)) return [];
        var usb = details!.Usb!;
        List<CapabilityView?> hardware = [Row(StringConstants.DriveDetails_UsbVidPid,
                FormatVidPid(usb), StringConstants.DriveDetails_UsbVidPidTooltip), Row(
                StringConstants.DriveDetails_UsbDescriptor, FormatBcd(usb.UsbVersion), StringConstants.DriveDetails_UsbDescriptorTooltip),
            Row(StringConstants.DriveDetails_UsbDeviceRelease, FormatBcd(usb.DeviceRelease), StringConstants.DriveDetails_UsbDeviceReleaseTooltip)];
        // The current-link row is a record copy flagged as a warning when the link runs below
        // capability. The maximum-link row shares the same tooltip. A power of 0 mA or less gives
        // an Unavailable row.
        List<CapabilityView?> connection = [
            Row(StringConstants.DriveDetails_LinkConnection, FormatGeneration(usb.CurrentSpeed),
                FormatLinkTooltip(details)) with { IsWarning = usb.IsBelowCapability },
            Row(StringConstants.DriveDetails_LinkMaximum, FormatGeneration(usb.MaxSpeed),
                FormatLinkTooltip(details)),
            Row(StringConstants.DriveDetails_UsbMaxPower, usb.MaxPowerMilliamps > 0 ? string.Format(StringConstants.DriveDetails_UsbMaxPowerValue, usb.MaxPowerMilliamps) : null,
                StringConstants.DriveDetails_UsbMaxPowerTooltip), Row(StringConstants.DriveDetails_UsbPort, FormatPort(usb), StringConstants.DriveDetails_UsbPortTooltip)];
        List<CapabilityView?> inquiry = [Row(StringConstants.DriveDetails_ScsiVendor, usb.ScsiVendor, StringConstants.DriveDetails_ScsiInquiryTooltip),
            Row(StringConstants.DriveDetails_ScsiProduct, usb.ScsiProduct, StringConstants.DriveDetails_ScsiInquiryTooltip),
            Row(StringConstants.DriveDetails_ScsiRevision, usb.ScsiRevision, StringConstants.DriveDetails_ScsiInquiryTooltip)];
        // For flash drives, these rows are already in the capability columns, so they are added
        // here only for other devices, to avoid duplicates.
        if (!ShowsUsbFlashDetails(details))
        {
            hardware.AddRange([RemovableRow(usb), TransportRow(usb)]);
            connection.Add(UnmapRow(usb));
            inquiry.Add(WriteProtectionRow(usb));
        }
        return [hardware, connection, inquiry];
    }

    /// <summary>Rows for the high-detail drive screenshot, which has no storage section.</summary>
    public static IReadOnlyList<CapabilityView> GetScreenshotRows(DeviceDetails? details, string model)
    {
        // Returns empty when the device has SATA or NVMe SMART attributes, so this list is only
        // for drives that have no such data.
        var bridge = DeviceDetailsFormatter.ShowsBridgeBanner(details);
        if (!ShowsUsbDetailsSection(details) || details!.HasSmartAttributes || details.HasNvmeSmartAttributes) return [];
        var usb = details.Usb!;
        List<CapabilityView?> connection = [];
        // The bridge name row leads the list only when the banner applies.
        if (bridge) connection.Add(Row(StringConstants.DriveDetails_LinkBridge, DeviceDetailsFormatter.FormatBridgeName(details), null));
        connection.AddRange([Row(StringConstants.DriveDetails_UsbVidPid, FormatVidPid(usb),
                StringConstants.DriveDetails_UsbVidPidTooltip), Row(
                StringConstants.DriveDetails_UsbDescriptor, FormatBcd(usb.UsbVersion), StringConstants.DriveDetails_UsbDescriptorTooltip),
            Row(StringConstants.DriveDetails_UsbDeviceRelease, FormatBcd(usb.DeviceRelease), StringConstants.DriveDetails_UsbDeviceReleaseTooltip),
            Row(StringConstants.DriveDetails_UsbMaxPower, usb.MaxPowerMilliamps > 0 ? string.Format(StringConstants.DriveDetails_UsbMaxPowerValue, usb.MaxPowerMilliamps) : null,
                StringConstants.DriveDetails_UsbMaxPowerTooltip), TransportRow(usb)]);
        if (ShowsUsbFlashDetails(details))
        {
            // Flash drives reuse all capability rows flattened into one list. The transport row is
            // skipped because TransportRow was already added above.
            connection.AddRange(GetCapabilityColumns(details).SelectMany(it => it).Where(it => it!.Name != StringConstants.DriveDetails_UsbTransport));
        }
        else
        {
            // Non-flash devices get the removable, UNMAP and write-protection rows directly.
            connection.AddRange([RemovableRow(usb), UnmapRow(usb), WriteProtectionRow(usb)]);
            // Vendor and product rows are left out when IsInModel finds them already in the model
            // name. The revision row below is always added.
            if (!IsInModel(usb, model)) { connection.Add(Row(StringConstants.DriveDetails_ScsiVendor, usb.ScsiVendor, StringConstants.DriveDetails_ScsiInquiryTooltip));
                connection.Add(Row(StringConstants.DriveDetails_ScsiProduct, usb.ScsiProduct, StringConstants.DriveDetails_ScsiInquiryTooltip)); }
            connection.Add(Row(StringConstants.DriveDetails_ScsiRevision, usb.ScsiRevision, StringConstants.DriveDetails_ScsiInquiryTooltip));
        }
        // Bridges also get a sector format row and an erase-methods row with the bridge erase
        // note.
        if (bridge)
        {
            connection.Add(Row(StringConstants.DriveDetails_SectorFormat,
                DeviceDetailsFormatter.FormatSectorFormat(details), DeviceDetailsFormatter.FormatSectorFormatTooltip(details)));
            connection.Add(Row(StringConstants.Erase, StringConstants.DriveDetails_BridgeEraseMethods, StringConstants.DriveDetails_EraseNote_Bridge));
        }
        // Unlike the column methods, rows whose value is Unavailable are dropped here.
        return connection.Where(it => it!.Value != DeviceDetailsFormatter.Unavailable).ToList();
    }

    /// <summary>True when the inquiry vendor and product match the device model, so the inquiry strings would only repeat it.</summary>
    private static bool IsInModel(UsbStorageInfo usb, string? model)
    {
        // Null parts become empty strings. For example, vendor " ABC " and product "Disk 1" give
        // "ABC Disk 1".
        var inquiry = $"{usb.ScsiVendor?.Trim()} {usb.ScsiProduct?.Trim()}".Trim();
        // An empty inquiry counts as a match, so the screenshot skips empty vendor and product
        // rows. Otherwise the match is a case-insensitive substring test, and a null model never
        // matches.
        return inquiry.Length == 0 || (model?.Contains(inquiry, StringComparison.OrdinalIgnoreCase) ?? false);
    }

    /// <summary>SCSI removable media rendered as a fixed-disk/removable-media choice.</summary>
    private static CapabilityView? RemovableRow(UsbStorageInfo usb) =>
        Row(StringConstants.DriveDetails_UsbRemovable, usb.IsRemovableMedia is true ? StringConstants.DriveDetails_UsbRemovableYes : usb.IsRemovableMedia is false ? StringConstants.DriveDetails_UsbRemovableNo : null, StringConstants.DriveDetails_UsbRemovableTooltip);

    /// <summary>
    /// Only BulkOnly and UASP have a value. Any other transport shows Unavailable, with the
    /// bulk-only tooltip.
    /// </summary>
    private static CapabilityView? TransportRow(UsbStorageInfo usb)
    {
        var value = usb.Transport switch
        {
            UsbTransport.BulkOnly => StringConstants.DriveDetails_UsbTransportBulkOnly,
            UsbTransport.Uasp => StringConstants.DriveDetails_UsbTransportUasp,
            _ => null
        };
        return Row(StringConstants.DriveDetails_UsbTransport, value,
            usb.Transport == UsbTransport.Uasp ? StringConstants.DriveDetails_UsbTransportUaspTooltip : StringConstants.DriveDetails_UsbTransportBulkOnlyTooltip);
    }

    /// <summary>The UNMAP supported state from SCSI block limits.</summary>
    private static CapabilityView? UnmapRow(UsbStorageInfo usb) => Supported(StringConstants.DriveDetails_UsbUnmap, usb.SupportsUnmap, StringConstants.DriveDetails_UsbUnmapTooltip);

    /// <summary>The media write-protection state from SCSI mode sense.</summary>
    private static CapabilityView WriteProtectionRow(UsbStorageInfo usb)
    {
        // Null maps to a Not Available text, which is a real value. So Row would mark the row
        // supported, and that flag is overridden below.
        var value = usb.IsWriteProtected switch
        {
            true => StringConstants.DriveDetails_WriteProtectionOn,
            false => StringConstants.DriveDetails_WriteProtectionOff,
            null => StringConstants.DriveDetails_WriteProtectionNotAvailable
        };
        // IsSupported follows whether the state was reported, and IsWarning is set only when the
        // media is write-protected.
        return Row(StringConstants.DriveDetails_WriteProtection, value, StringConstants.DriveDetails_WriteProtectionTooltip) with
        {
            IsSupported = usb.IsWriteProtected.HasValue,
            IsWarning = usb.IsWriteProtected == true
        };
    }

    /// <summary>The hub number and root port, or just the port when hub detail is unavailable.</summary>
    private static string? FormatPort(UsbStorageInfo usb)
    {
        // A port number of zero or less means no position is known, so no row value is produced.
        if (usb.PortNumber <= 0) return null;
        // With a hub number above zero, the hub-and-port format is used; otherwise the port-only
        // format is used.
        var hub = usb.HubNumber > 0
            ? string.Format(StringConstants.DriveDetails_UsbPortValue, usb.HubNumber, usb.PortNumber)
            : string.Format(StringConstants.DriveDetails_UsbPortOnlyValue, usb.PortNumber);
        return hub;
    }

    /// <summary>One named row, rendered unavailable when its value is empty.</summary>
    private static CapabilityView Row(string name, string? value, string? tooltip) => !string.IsNullOrWhiteSpace(value)
        ? new CapabilityView(name, value, true, tooltip)
        : new CapabilityView(name, DeviceDetailsFormatter.Unavailable, false, tooltip);

    /// <summary>A yes/no capability row that stays unavailable when support was not reported.</summary>
    private static CapabilityView? Supported(string name, bool? isSupported, string? tooltip) => isSupported switch
    {
        null => new CapabilityView(name, DeviceDetailsFormatter.Unavailable, false, tooltip),
        true => new CapabilityView(name, StringConstants.DriveDetails_CapabilitySupported, IsSupported: true, tooltip),
        false => new CapabilityView(name, StringConstants.DriveDetails_CapabilityNotSupported, IsSupported: false, tooltip)
    };
}
