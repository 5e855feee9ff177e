/*
 * Turns one drive's captured data into a DriveReport: an ordered list of keyed sections, each with
 * labelled fields and an optional table. Build decides which sections to add from the drive kind
 * (NVMe or not), the data present and the report options. It hands all value formatting to the
 * formatter helpers and collects the results through the small Field, AddIfPresent and ToKey
 * helpers. BuildIdentify and BuildAtaIdentify make separate reports for raw identify dumps,
 * reusing the shared drive header and the static column lists. The class keeps no state other than
 * those read-only lists, and the file-name helpers are independent of report building.
 */
using System.Globalization;
using System.IO;
using System.Text;

using SelmeZa.BL.DriveDetails;
using SelmeZa.Common;
using SelmeZa.Common.Extensions;
using SelmeZa.Common.Helpers;
using SelmeZa.Common.Properties;
using SelmeZa.Domain.Entities;
using SelmeZa.Domain.Entities.Details;
using SelmeZa.Domain.Services;

using Res = SelmeZa.Common.Properties.StringConstants;

namespace SelmeZa.BL.DriveReports;

/// <summary>Turns a raw drive information snapshot into a <see cref="DriveReport"/>.</summary>
public static class DriveReportBuilder
{
    /// <summary>Facts are separated by a middle dot.</summary>
    private const string SEPARATOR = " · ";

    /// <summary>Health reasons are separated by a semicolon (no trailing period).</summary>
    private const string REASON_SEPARATOR = "; ";

    /// <summary>Indentation used for indented identify rows (nested structures, bit lists).</summary>
    private const string NESTED_INDENT = "    ";

    // Identify sections repeat the same triplet for every drive, so it is built once.
    private static readonly IReadOnlyList<DriveReportColumn> NvmeIdentifyColumns =
    [
        new("bytes", Res.IdentifyData_Bytes),
        new("description", Res.IdentifyData_Description),
        new("value", Res.IdentifyData_Value),
    ];

    /// <summary>
    /// The ATA triplet shares the "description" and "value" keys with the NVMe list but starts with
    /// a "word" column, and its value header is the decoded-value label.
    /// </summary>
    private static readonly IReadOnlyList<DriveReportColumn> AtaIdentifyColumns =
    [
        new("word", Res.IdentifyData_Word),
        new("description", Res.IdentifyData_Description),
        new("value", Res.IdentifyData_DecodedValue),
    ];

    /// <summary>
    /// The report's section order is exactly the order of the Add calls below: drive, health,
    /// capabilities, FARM, USB, SMART, history, partitions, namespaces, task counts, note. The
    /// timestamp is passed in rather than read here, so the caller decides what "created" means.
    /// </summary>
    public static DriveReport Build(DriveReportInput input, DriveReportOptions options, DateTime createdAtUtc)
    {
        // The drive section is always present and always first, even when Details is null.
        var sections = new List<DriveReportSection> { BuildDrive(input) };

        // Details may be null. isNvme is then false, so a drive with no details goes down the
        // non-NVMe capability path below.
        var details = input.Details;
        var isNvme = details?.IsNvmeDevice == true;

        // NVMe and ATA drives have their own health and capabilities sections.
        if (isNvme)
            sections.Add(BuildNvmeHealth(input));

        // Checked on its own, not in an else of isNvme, so whether ATA health appears depends only
        // on what HasAtaHealth returns.
        if (DeviceDetailsFormatter.HasAtaHealth(details))
            sections.Add(BuildAtaHealth(input));

        // details! holds here because isNvme can only be true when details was non-null.
        if (isNvme && options.IncludeCapabilities)
            sections.Add(BuildCapabilities(details!));

        // ATA capabilities come as columns, flattened into one list of fields.
        if (!isNvme && options.IncludeCapabilities)
        {
            // The non-NVMe path passes details without the null-forgiving operator, so it can be
            // null here.
            var columns = AtaDetailsFormatter.GetCapabilityColumns(details);

            // The property pattern skips both a null result and an empty column list.
            if (columns is { Count: > 0 })
                sections.Add(BuildColumns("capabilities", Res.DriveDetails_Capabilities, columns));
        }

        // SeagateFarmFormatter.ShowsFarmCheck alone decides whether the FARM comparison section
        // appears. The details! that follows relies on that check having passed.
        if (SeagateFarmFormatter.ShowsFarmCheck(details))
            sections.Add(BuildSeagateFarm(details!));

        // This USB flash section reuses the "capabilities" key and title used by the NVMe and ATA
        // capability sections above.
        if (UsbDetailsFormatter.ShowsUsbFlashDetails(details))
            sections.Add(BuildColumns("capabilities", Res.DriveDetails_Capabilities, UsbDetailsFormatter.GetCapabilityColumns(details!)));

        if (UsbDetailsFormatter.ShowsUsbDetailsSection(details))
            sections.Add(BuildColumns("usbDetails", Res.DriveDetails_UsbDetails, UsbDetailsFormatter.GetDetailColumns(details!)));

        // BuildSmart returns null when there are no attributes. The pattern both rejects that null
        // and binds the section to add.
        if (options.IncludeSmart && BuildSmart(details) is { } smart)
            sections.Add(smart);

        // With an empty history list no history section is added, so BuildHistory never sees zero
        // snapshots.
        if (options.IncludeHistory && input.History.Count > 0)
            sections.Add(BuildHistory(input));

        // Nothing to tabulate when the drive has neither partitions nor a size.
        if (input.PartitionsState != DrivePartitionsState.Readable
            || input.Device.Partitions?.Any() == true
            || input.Device.SizeInBytes > 0)
            sections.Add(BuildPartitions(input));

        // BuildNamespaces dereferences NvmeNamespaces directly, so it is called only after
        // ShowsNamespaces has accepted the details.
        if (options.IncludeNamespaces && DeviceDetailsFormatter.ShowsNamespaces(details))
            sections.Add(BuildNamespaces(details!));

        // Counts use the invariant culture, so a count of 1234 is written as "1234" with no group
        // separator, whatever the UI language.
        if (input.TaskCounts is { } taskCounts)
        {
            sections.Add(new DriveReportSection("tasksCompleted", Res.TasksCompleted, new[]
            {
                Field("clone", Res.Clone, taskCounts.CloneCount.ToString(CultureInfo.InvariantCulture)),
                Field("backup", Res.Backup, taskCounts.BackupCount.ToString(CultureInfo.InvariantCulture)),
                Field("restore", Res.Restore, taskCounts.RestoreCount.ToString(CultureInfo.InvariantCulture)),
                Field("erase", Res.Erase, taskCounts.EraseCount.ToString(CultureInfo.InvariantCulture))
            }));
        }

        // The note is trimmed before output. The null-forgiving Note! relies on the HasText check
        // just before it.
        if (input.Note.HasText())
            sections.Add(new DriveReportSection("note", Res.DriveDetails_Note, new[] { Field("text", Res.DriveDetails_Note, input.Note!.Trim()) }));

        // Sections go out in insertion order; the report adds nothing else.
        return new DriveReport(createdAtUtc, sections);
    }

    /// <summary>Builds the S.M.A.R.T. section, or nothing if there is no S.M.A.R.T. data.</summary>
    private static DriveReportSection? BuildSmart(DeviceDetails? details)
    {
        // The NVMe health-log table is checked first. When it applies, the method returns it and
        // the ATA attribute table is not built, even if both kinds of attributes exist.
        if (DeviceDetailsFormatter.HasNvmeSmartAttributes(details))
            return new DriveReportSection("smart", Res.Smart_HealthLogTitle, Array.Empty<DriveReportField>(), new DriveReportTable(
                [
                    new("name", Res.Smart_Name),
                    new("value", Res.Smart_Value),
                    new("rawValue", Res.Smart_RawValue),
                    new("status", Res.Smart_Status),
                ],
                details!.NvmeSmartAttributes!.Select(it =>
                    (IReadOnlyList<string>)[it.Name, it.FormattedValue, it.RawValue.ToString(CultureInfo.InvariantCulture),
                        it.IsWarning ? Res.Smart_StatusFailed : Res.Smart_StatusOk]).ToList()));

        // The ATA table gives each attribute's numeric raw value and its formatted form side by
        // side, in the last two columns.
        if (DeviceDetailsFormatter.HasSmartAttributes(details))
            return new DriveReportSection("smart", Res.Smart_Title, Array.Empty<DriveReportField>(), new DriveReportTable(
                [
                    new("id", Res.Smart_Id),
                    new("name", Res.Smart_Name),
                    new("normalized", Res.Smart_Normalized),
                    new("worst", Res.Smart_Worst),
                    new("threshold", Res.Smart_Threshold),
                    new("rawValue", Res.Smart_RawValue),
                    new("value", Res.Smart_Value),
                ],
                details!.SmartAttributes!.Select(it =>
                    (IReadOnlyList<string>)[it.Id.ToString(CultureInfo.InvariantCulture), it.Name, it.Normalized.ToString(CultureInfo.InvariantCulture),
                        it.Worst.ToString(CultureInfo.InvariantCulture), it.Threshold.ToString(CultureInfo.InvariantCulture),
                        it.RawValue.ToString(CultureInfo.InvariantCulture), it.FormattedRawValue]).ToList()));

        // null tells Build to leave out the SMART section entirely.
        return null;
    }

    /// <summary>Builds the history table from the identity snapshots, newest first, each with its usage.</summary>
    private static DriveReportSection BuildHistory(DriveReportInput input)
    {
        // Sorted newest first and materialised as a list, so the row lambda can look up the next
        // older snapshot by index.
        var snapshots = input.History.OrderByDescending(it => it.CreatedAtUtc).ToList();

        // With three snapshots, row 0 compares against snapshot 1, row 1 against snapshot 2, and
        // row 2 passes null because nothing older exists.
        var rows = snapshots.Select((it, index) => (IReadOnlyList<string>)
        [
            DriveHistoryFormatter.FormatDate(it.CreatedAtUtc),
            DriveHistoryFormatter.GetBadge(it),
            DriveHistoryFormatter.GetShortName(it),
            DriveHistoryFormatter.GetNameDetail(it),
            // Usage is the drop since the next older identity; the oldest has no older one to compare.
            DriveHistoryFormatter.FormatUsage(index + 1 < snapshots.Count ? snapshots[index + 1] : null, it),
        ]).ToList();

        // History is table-only: the field list is empty and every value lives in the five-column
        // table.
        return new DriveReportSection("history", Res.DriveHistory_Title,
            Array.Empty<DriveReportField>(),
            new DriveReportTable(
            [
                new("date", Res.Report_Date),
                new("task", Res.Report_Task),
                new("name", Res.Name),
                new("detail", Res.Report_Detail),
                new("usage", Res.Report_Usage),
            ],
            rows));
    }

    /// <summary>Builds the partitions section; the state comes first, then the tables and any unallocated space.</summary>
    private static DriveReportSection BuildPartitions(DriveReportInput input)
    {
        // Any state other than Readable yields a single note field with an empty name and no
        // table. Build adds the section in that case even when there are no partitions and no
        // size.
        if (input.PartitionsState != DrivePartitionsState.Readable)
        {
            // The default arm maps every remaining non-Readable state to the "overwritten" text.
            var text = input.PartitionsState switch
            {
                DrivePartitionsState.Locked => Res.Partitions_Locked,
                DrivePartitionsState.Erasing => Res.Partitions_Erasing,
                DrivePartitionsState.Sanitizing => Res.Partitions_Sanitizing,
                _ => Res.Partitions_Overwritten
            };

            // The empty name leaves only the state text to show.
            return new DriveReportSection("partitions", Res.Partitions, new[] { Field("note", string.Empty, text) });
        }

        // The letter reads “-” for the unallocated row.
        var rows = GetPartitionsWithGaps(input.Device!).Select(it => (IReadOnlyList<string>)
        [
            FormatPartitionLetter(it),
            it.IsUnallocatedSpace ? Res.NotAllocated : (it.Volume.HasText()? it.Volume : Res.PartitionVolumeLabel_Empty),
            it.FileSystem ?? string.Empty,
            SizeHelper.ByteSizeToString(it.TotalSpace, Precision.Rounded),
            it.IsUnallocatedSpace ? string.Empty : SizeHelper.ByteSizeToString(it.FreeSpace, Precision.Rounded),
        ]).ToList();

        // Rows follow GetPartitionsWithGaps' order, so unallocated rows sit between the partitions
        // they separate.
        return new DriveReportSection("partitions", Res.Partitions, Array.Empty<DriveReportField>(), new DriveReportTable(
            [
                new("letter", Res.Report_Letter),
                new("label", Res.Report_Label),
                new("fileSystem", Res.Report_FileSystem),
                new("size", Res.Size),
                new("free", Res.Report_Free),
            ],
            rows));
    }

    /// <summary>
    /// Partitions ordered by position, with the unallocated gaps between them and after the last one
    /// up to the drive size. A RAW partition reporting zero total space is taken to run to the end of the drive.
    /// </summary>
    private static List<PartitionInfo> GetPartitionsWithGaps(DeviceInfo device)
    {
        // A size of zero or below becomes 0. That later tells the method to skip gap calculation.
        var driveSize = (ulong)(device.SizeInBytes > 0 ? device.SizeInBytes : 0);

        // Unallocated entries already in the list are dropped and rebuilt from offsets. A RAW
        // partition with zero size gets the rest of the drive; for example, a 1000-byte drive with
        // RAW starting at 200 gets TotalSpace 800. This only happens when the drive is larger than
        // the start offset.
        var realPartitions = (device.Partitions ?? [])
            .Where(it => !it.IsUnallocatedSpace)
            .Select(it => it.TotalSpace == 0 && it.FileSystem == "RAW" && driveSize > it.StartOffset
                ? it with { TotalSpace = driveSize - it.StartOffset }
                : it)
            .OrderBy(it => it.StartOffset)
            .ToList();

        // Without a known drive size no trailing gap can be measured, so the partitions come back
        // sorted with no unallocated rows.
        if (driveSize == 0)
            return realPartitions;

        var result = new List<PartitionInfo>();
        // covered is the highest end offset reached so far. Any partition starting beyond it
        // leaves a gap.
        var covered = 0UL;

        foreach (var partition in realPartitions)
        {
            // For example, with covered at 0 and the first partition starting at 1,048,576, an
            // unallocated entry of 1,048,576 bytes at offset 0 is inserted before it.
            if (partition.StartOffset > covered)
                result.Add(PartitionInfo.NotAllocated(covered, partition.StartOffset - covered, Res.NotAllocated));

            result.Add(partition);

            // Math.Max keeps covered from moving backwards when partitions overlap. If A spans
            // 0–100 and B starts at 50 with size 20, covered stays at 100 and no false gap
            // appears.
            covered = Math.Max(covered, partition.StartOffset + partition.TotalSpace);
        }

        // Space after the furthest partition end, up to the drive size, becomes one final
        // unallocated entry.
        if (covered < driveSize)
            result.Add(PartitionInfo.NotAllocated(covered, driveSize - covered, Res.NotAllocated));

        return result;
    }

    /// <summary>
    /// Gap rows show "-". Lettered volumes are normalised so "C:\" and "C" both become "C:".
    /// Volumes without a letter show their partition type label, or nothing.
    /// </summary>
    private static string FormatPartitionLetter(PartitionInfo partition)
    {
        if (partition.IsUnallocatedSpace)
            return "-";

        if (partition.Letter.HasText())
            return partition.Letter!.TrimEnd(':', '\\') + ":";

        // Only EFI, Recovery and Microsoft Reserved get a label; every other letterless partition
        // gets an empty cell.
        return partition.PartitionType switch
        {
            Domain.Entities.ApiModels.PartitionType.EFI => Res.PartitionType_EFI,
            Domain.Entities.ApiModels.PartitionType.Recovery => Res.PartitionType_Recovery,
            Domain.Entities.ApiModels.PartitionType.MicrosoftReserved => Res.PartitionType_MicrosoftReserved,
            _ => string.Empty
        };
    }

    /// <summary>Builds the namespaces table from the captured namespace rows.</summary>
    private static DriveReportSection BuildNamespaces(DeviceDetails details)
    {
        // Capacity and usage are given as logical block counts and turned into bytes with each
        // namespace's own sector size. A namespace formatted with 4096-byte sectors therefore
        // scales differently from one with 512-byte sectors.
        var rows = details.NvmeNamespaces!.Select(it => (IReadOnlyList<string>)
        [
            it.Id.ToString(CultureInfo.InvariantCulture),
            SizeHelper.ByteSizeToString(DeviceDetailsFormatter.ToBytes(it.CapacityInLbas, it.LogicalSectorSize), Precision.Rounded),
            SizeHelper.ByteSizeToString(DeviceDetailsFormatter.ToBytes(it.UsedInLbas, it.LogicalSectorSize), Precision.Rounded),
            DeviceDetailsFormatter.FormatNamespaceFormat(it),
        ]).ToList();

        return new DriveReportSection("namespaces", Res.Report_Namespaces, Array.Empty<DriveReportField>(), new DriveReportTable(
            [
                new("id", Res.DriveDetails_NamespaceId),
                new("capacity", Res.DriveDetails_NamespaceCapacity),
                new("used", Res.DriveDetails_NamespaceUsed),
                new("format", Res.DriveDetails_NamespaceFormat),
            ],
            rows));
    }

    /// <summary>Builds a report for the raw "Identify device" dump — the drive section, the controller data and one table per namespace.</summary>
    public static DriveReport BuildIdentify(
        DeviceInfo device,
        IReadOnlyList<IdentifyField> controller,
        IReadOnlyList<(uint NamespaceId, IReadOnlyList<IdentifyField> Fields)> namespaces,
        DateTime createdAtUtc)
    {
        // The controller table always follows the drive section, before any namespace tables.
        var sections = new List<DriveReportSection> { BuildIdentifyDrive(device), BuildIdentifyTable("controller", Res.IdentifyData_Controller, controller, NvmeIdentifyColumns) };

        // Each namespace gets its own key, such as "namespace1", so several namespaces stay
        // distinct. The title joins the namespace label and the formatted id with the middle-dot
        // separator.
        sections.AddRange(namespaces.Select(it => BuildIdentifyTable("namespace" + it.NamespaceId.ToString(CultureInfo.InvariantCulture),
            Res.IdentifyData_Namespace + SEPARATOR + string.Format(Res.IdentifyData_NamespaceId, it.NamespaceId), it.Fields, NvmeIdentifyColumns)));

        return new DriveReport(createdAtUtc, sections);
    }

    /// <summary>Builds a report for the raw "Identify device" dump — the drive section and the identify data.</summary>
    public static DriveReport BuildAtaIdentify(DeviceInfo device, IReadOnlyList<IdentifyField> identify, DateTime createdAtUtc)
        => new(createdAtUtc,
        [
            BuildIdentifyDrive(device),
            BuildIdentifyTable("identifyDevice", Res.IdentifyData_IdentifyDevice, identify, AtaIdentifyColumns)
        ]);

    /// <summary>
    /// Suggested file name for exporting the report of this drive: model and serial, with characters that
    /// are illegal in file names (notably on Windows) replaced by underscores.
    /// </summary>
    public static string GetDefaultFileName(DeviceInfo? device)
        => ToFileName(device?.GetDeviceName(), device?.Serial);

    /// <summary>
    /// Suggested file name for a screenshot of the drive window: the model only.
    /// </summary>
    public static string GetScreenshotFileName(DeviceInfo? device)
        => ToFileName(device?.GetDeviceName());

    /// <summary>
    /// Blank parts are dropped and the rest are trimmed and joined with '_'. Then every character
    /// invalid in a file name, and every whitespace character, becomes '_'. For example, "Model X"
    /// and "SN 1/2" give "Model_X_SN_1_2". When nothing is left, such as for a null device, the
    /// name falls back to "Drive".
    /// </summary>
    private static string ToFileName(params string?[] parts)
    {
        var name = string.Join('_', parts.Where(it => it.HasText()).Select(it => it!.Trim()));
        var invalidChars = Path.GetInvalidFileNameChars();
        var fileName = new StringBuilder(name.Length);

        foreach (var ch in name)
            fileName.Append(invalidChars.Contains(ch) || char.IsWhiteSpace(ch) ? '_' : ch);

        return fileName.Length == 0 ? "Drive" : fileName.ToString();
    }

    /// <summary>Builds the drive section: identity, capacity, connection, bridge, capacity limits and security state.</summary>
    private static DriveReportSection BuildDrive(DriveReportInput input)
    {
        // Fields are appended in display order: snapshot banner, identity, capacity, bus,
        // firmware, link, location, bridge, limits, security.
        var device = input.Device;
        var details = input.Details;
        var fields = new List<DriveReportField>();

        // When a saved snapshot is being viewed, a banner with its read date and name comes first,
        // so the reader knows the data is not live.
        if (input.ViewedSnapshot is { } snapshot)
            fields.Add(Field("snapshot", Res.Report_Snapshot,
                string.Format(Res.DriveHistory_SnapshotBanner, DriveHistoryFormatter.FormatDate(snapshot.ReadAtUtc)) + SEPARATOR + DriveHistoryFormatter.GetName(snapshot)));

        fields.Add(Field("model", Res.Report_Model, device.GetDeviceName()));
        fields.Add(Field("serial", Res.SerialNumber, device.Serial.HasText() ? device.Serial : DeviceDetailsFormatter.Unavailable));
        // Both capacity forms are joined with the middle dot, and an empty form is left out
        // instead of leaving a dangling separator.
        fields.Add(Field("capacity", Res.Report_Capacity, JoinPresent(DeviceDetailsFormatter.FormatCapacityRounded(device), DeviceDetailsFormatter.FormatCapacityExact(device))));
        fields.Add(Field("bus", Res.Report_Bus, DeviceDetailsFormatter.FormatBusType(device)));

        // Firmware is listed only for NVMe, ATA or USB flash details. Other drives get no firmware
        // field at all, not even an empty one.
        if (details?.IsNvmeDevice == true || details?.Ata != null || UsbDetailsFormatter.ShowsUsbFlashDetails(details))
            fields.Add(Field("firmware", Res.DriveDetails_Firmware, DeviceDetailsFormatter.FormatFirmware(details)));

        fields.Add(Field("linkConnection", Res.DriveDetails_LinkConnection, DeviceDetailsFormatter.FormatLinkConnection(details)));
        // The label of this field comes from the formatter, unlike the fixed resource labels
        // around it, and the field is skipped when the value is empty.
        AddIfPresent(fields, "linkMaximum", DeviceDetailsFormatter.FormatDriveMaximumLabel(details), DeviceDetailsFormatter.FormatDriveMaximum(details));
        AddIfPresent(fields, "location", Res.Report_Location, DeviceDetailsFormatter.FormatLocation(details));

        // Both branches use the "usbBridge" key. The banner title is used when the formatter says
        // to show the banner; otherwise the plain bridge name is used, if any.
        if (DeviceDetailsFormatter.ShowsBridgeBanner(details))
            fields.Add(Field("usbBridge", Res.Report_Bridge, DeviceDetailsFormatter.FormatBridgeTitle(details)));
        else
            AddIfPresent(fields, "usbBridge", Res.Report_Bridge, DeviceDetailsFormatter.FormatBridgeName(details));

        if (DeviceDetailsFormatter.HasCapacityLimitTags(details))
            fields.Add(Field("capacityLimit", Res.CapacityLimit_Title,
                string.Join(SEPARATOR, DeviceDetailsFormatter.GetCapacityLimitTags(details).Select(it => it.Label))));

        // Locked is checked before frozen, so at most one security field is added and locked takes
        // precedence.
        if (DeviceDetailsFormatter.IsSecurityLocked(details))
            fields.Add(Field("security", Res.Report_Security, Res.DriveDetails_SecurityLocked));
        else if (DeviceDetailsFormatter.IsSecurityFrozen(details))
            fields.Add(Field("security", Res.Report_Security, Res.DriveDetails_SecurityFrozen));

        // The drive section has no table. While the drive is being erased, a busy note for its
        // device type is passed as the last argument.
        return new DriveReportSection("drive", Res.Report_Drive, fields, null,
            input.IsDriveBeingErased ? DeviceDetailsFormatter.FormatBusyNoData(device.DeviceType) : null);
    }

    /// <summary>
    /// Identify reports carry only model and serial in their drive section, using the same serial
    /// fallback as the full report.
    /// </summary>
    private static DriveReportSection BuildIdentifyDrive(DeviceInfo device)
        => new("drive", Res.Report_Drive, new[]
        {
            Field("model", Res.Report_Model, device.GetDeviceName()),
            Field("serial", Res.SerialNumber, device.Serial.HasText() ? device.Serial : DeviceDetailsFormatter.Unavailable),
        });

    /// <summary>
    /// Nested rows get four spaces before the description so sub-structures read as indented. The
    /// columns argument supplies the headers, which differ between NVMe and ATA.
    /// </summary>
    private static DriveReportSection BuildIdentifyTable(string key, string title, IReadOnlyList<IdentifyField> fields, IReadOnlyList<DriveReportColumn> columns)
        => new(key, title, Array.Empty<DriveReportField>(), new DriveReportTable(columns,
            fields.Select(it => (IReadOnlyList<string>)[it.Offset, (it.IsNested ? NESTED_INDENT : string.Empty) + it.Description, it.Text]).ToList()));

    /// <summary>
    /// Callers reach this only when isNvme is true, which implies Details is non-null, so the
    /// details! that follows holds.
    /// </summary>
    private static DriveReportSection BuildNvmeHealth(DriveReportInput input)
    {
        var details = input.Details!;
        // A viewed snapshot's stored health takes precedence over a fresh evaluation, so the
        // verdict matches the snapshot being shown rather than the live drive.
        var assessment = input.ViewedSnapshot?.Health?.ToAssessment() ?? DriveHealthEvaluator.Evaluate(details);
        var fields = new List<DriveReportField>
        {
            Field("verdict", Res.Report_Verdict, DeviceDetailsFormatter.FormatHealthVerdict(assessment.Verdict)),
            Field("reasons", Res.Report_Reasons, FormatReasons(assessment, Res.DriveDetails_HealthNoIssues)),
        };

        // The health log is optional in the spec and may be unreadable behind an enclosure.
        if (details.Health is null)
        {
            // Without a health log, the section stops after verdict and reasons with one note. The
            // note's wording depends on whether the formatter judges the data hidden by a bridge.
            fields.Add(Field("note", Res.Report_Note, DeviceDetailsFormatter.IsHiddenByBridge(details)? Res.DriveDetails_HealthUnavailableNote : Res.DriveDetails_HealthUnavailableNote_Drive));
            return new DriveReportSection("health", Res.DriveDetails_Health, fields);
        }

        // Both endurance fields share a "Endurance · …" label but keep distinct keys.
        fields.Add(Field("enduranceRemaining", Res.DriveDetails_Endurance + SEPARATOR + Res.Report_Remaining, DeviceDetailsFormatter.FormatEnduranceRemaining(details)));
        fields.Add(Field("enduranceUsed", Res.DriveDetails_Endurance + SEPARATOR + Res.Report_Used, DeviceDetailsFormatter.FormatEnduranceUsed(details)));

        if (DeviceDetailsFormatter.HasTemperature(details))
        {
            // Reports are technical, so temperatures stay in Celsius, with thresholds and how long the drive spent above the warning one.
            fields.Add(Field("temperature", Res.DriveDetails_Temperature, DeviceDetailsFormatter.FormatTemperature(details, TemperatureScale.Celsius)));
            // Thresholds and time above the threshold are added only when the formatter returns
            // text, unlike the temperature itself.
            AddIfPresent(fields, "temperatureThresholds", Res.Report_Thresholds, DeviceDetailsFormatter.FormatTemperatureThresholds(details, TemperatureScale.Celsius));
            AddIfPresent(fields, "timeAboveThreshold", Res.Report_TimeAbove, DeviceDetailsFormatter.FormatTemperatureTimeAboveThreshold(details));
        }

        // Keys are derived from each counter's display name via ToKey, so two counters with the
        // same name would produce the same key.
        fields.AddRange(DeviceDetailsFormatter.GetHealthCounters(details).Select(it => Field(ToKey(it.Name), it.Name, it.Value)));

        return new DriveReportSection("health", Res.DriveDetails_Health, fields);
    }

    /// <summary>
    /// ATA health section: the overall verdict with its reasons, the SMART status, endurance, surface,
    /// self-test and temperature, then the SMART counters in their groups.
    /// </summary>
    private static DriveReportSection BuildAtaHealth(DriveReportInput input)
    {
        // Used only when HasAtaHealth accepted the details; the verdict source follows the same
        // snapshot-first rule as the NVMe section.
        var details = input.Details!;
        var assessment = input.ViewedSnapshot?.Health?.ToAssessment() ?? DriveHealthEvaluator.Evaluate(details);
        var fields = new List<DriveReportField>
        {
            Field("verdict", Res.Report_Verdict, DeviceDetailsFormatter.FormatHealthVerdict(assessment.Verdict)),
            Field("reasons", Res.Report_Reasons, FormatReasons(assessment, Res.DriveDetails_AtaHealthNoIssues)),
        };

        // The SMART status, self-test and each temperature extra are all optional and silently
        // skipped when the formatter returns no text.
        AddIfPresent(fields, "smartStatus", Res.Report_SmartStatus, AtaDetailsFormatter.FormatSmartStatus(details));

        // Endurance is shown as two fields together: the remaining value, and the name of the
        // attribute it was read from, labelled with the SMART name header.
        if (AtaDetailsFormatter.ShowsEndurance(details))
        {
            fields.Add(Field("enduranceRemaining", Res.DriveDetails_Endurance + SEPARATOR + Res.Report_Remaining, AtaDetailsFormatter.FormatEnduranceRemaining(details)));
            fields.Add(Field("enduranceSource", Res.DriveDetails_Endurance + SEPARATOR + Res.Smart_Name, AtaDetailsFormatter.FormatEnduranceSource(details)));
        }

        // The surface summary is always added when surface is shown; its detail line appears only
        // when non-empty.
        if (AtaDetailsFormatter.ShowsSurface(details))
        {
            fields.Add(Field("surface", Res.DriveDetails_Surface, AtaDetailsFormatter.FormatSurface(details)));
            AddIfPresent(fields, "surfaceDetail", Res.DriveDetails_Surface + SEPARATOR + Res.Report_Detail, AtaDetailsFormatter.FormatSurfaceDetail(details));
        }

        AddIfPresent(fields, "selfTest", Res.Report_SelfTest, AtaDetailsFormatter.FormatSelfTest(details));

        if (AtaDetailsFormatter.HasTemperature(details))
        {
            fields.Add(Field("temperature", Res.DriveDetails_Temperature, AtaDetailsFormatter.FormatTemperature(details, TemperatureScale.Celsius)));
            AddIfPresent(fields, "temperatureLimit", Res.Report_Thresholds, AtaDetailsFormatter.FormatTemperatureLimit(details, TemperatureScale.Celsius));
            AddIfPresent(fields, "temperaturePowerCycle", Res.Report_TemperaturePowerCycle, AtaDetailsFormatter.FormatPowerCycleTemperatures(details, TemperatureScale.Celsius));
            AddIfPresent(fields, "temperatureHistory", Res.Report_TemperatureHistory, AtaDetailsFormatter.FormatSctTemperatures(details, TemperatureScale.Celsius));
        }

        // Counter transitions are marked against the latest saved snapshot; a viewed snapshot has no baseline.
        var baseline = input.ViewedSnapshot is null ? input.History.MaxBy(it => it.CreatedAtUtc) : null;

        // The groups are flattened into one field list, so the group boundaries do not appear in
        // the report. The baseline is null while viewing a snapshot, and otherwise it is the most
        // recent history entry, or null when the history is empty.
        fields.AddRange(AtaDetailsFormatter.GetCounterGroups(details, baseline)
            .SelectMany(it => it)
            .Select(it => Field(ToKey(it.Name), it.Name, it.Value)));

        // The key "ataHealth" keeps this section apart from the NVMe "health" section, although
        // both use the same title.
        return new DriveReportSection("ataHealth", Res.DriveDetails_Health, fields);
    }

    /// <summary>Builds the capabilities section: the NVMe revision and the controller capabilities, what can be done and how.</summary>
    private static DriveReportSection BuildCapabilities(DeviceDetails details)
    {
        // NVMe revision and sector format are listed even when no capabilities could be read.
        var fields = new List<DriveReportField>
        {
            Field("nvmeRevision", Res.DriveDetails_NvmeRevision, DeviceDetailsFormatter.FormatNvmeRevision(details)),
            Field("sectorFormat", Res.DriveDetails_SectorFormat, DeviceDetailsFormatter.FormatSectorFormat(details)),
        };

        // When capabilities are missing, a single note replaces the capability lists. Its wording
        // depends on whether a bridge is judged to hide the data.
        if (!DeviceDetailsFormatter.HasCapabilities(details))
        {
            fields.Add(Field("note", Res.Report_Note, DeviceDetailsFormatter.IsHiddenByBridge(details)? Res.DriveDetails_EraseNote_Bridge : Res.DriveDetails_EraseUnavailableNote));
            return new DriveReportSection("capabilities", Res.DriveDetails_Capabilities, fields);
        }

        // Controller capabilities come before erase capabilities; both are keyed through ToKey of
        // their names.
        fields.AddRange(DeviceDetailsFormatter.GetControllerCapabilities(details).Select(it => Field(ToKey(it.Name), it.Name, it.Value)));
        fields.AddRange(DeviceDetailsFormatter.GetEraseCapabilities(details).Select(it => Field(ToKey(it.Name), it.Name, it.Value)));

        return new DriveReportSection("capabilities", Res.DriveDetails_Capabilities, fields);
    }

    /// <summary>
    /// The FARM section has both a verdict and summary and a comparison table, unlike most
    /// sections, which carry one or the other.
    /// </summary>
    private static DriveReportSection BuildSeagateFarm(DeviceDetails details)
    {
        var fields = new List<DriveReportField>
        {
            Field("verdict", Res.SeagateFarm_Verdict, SeagateFarmFormatter.FormatVerdict(details)),
            Field("summary", Res.SeagateFarm_Summary, SeagateFarmFormatter.FormatSummary(details))
        };

        // The first column has an empty header because it holds the compared item's name.
        var columns = new[]
        {
            new DriveReportColumn("value", string.Empty),
            new DriveReportColumn("idData", Res.SeagateFarm_IdColumn),
            new DriveReportColumn("farm", Res.SeagateFarm_FarmColumn),
            new DriveReportColumn("result", Res.SeagateFarm_ResultColumn)
        };

        // Each comparison row becomes four cells in column order: name, identify value, FARM
        // value, result.
        var rows = SeagateFarmFormatter.GetComparisonRows(details, false).Select(it =>
                (IReadOnlyList<string>)[it.Name, it.IdentifyValue, it.FarmValue, it.Result])
                .ToList();

        return new DriveReportSection("seagateFarm", Res.SeagateFarm_Title, fields, new DriveReportTable(columns, rows));
    }

    /// <summary>
    /// Nested capability columns are flattened into one field list in column order, then row order;
    /// the column layout is not kept.
    /// </summary>
    private static DriveReportSection BuildColumns(string key, string title, IReadOnlyList<IReadOnlyList<CapabilityView>> columns)
        => new(key, title, columns.SelectMany(it => it).Select(it => Field(ToKey(it.Name), it.Name, it.Value)).ToList());

    /// <summary>
    /// With no reasons, the given no-issues text is shown. Otherwise the reasons are joined with ";
    /// ", for example "Reason A; Reason B", with no trailing period. Temperatures inside reasons
    /// are always in Celsius.
    /// </summary>
    private static string FormatReasons(Domain.Entities.Health.HealthAssessment assessment, string noIssues)
    {
        var reasons = HealthReasonFormatter.Format(assessment.Reasons, TemperatureScale.Celsius);

        return reasons.Count == 0 ? noIssues : string.Join(REASON_SEPARATOR, reasons.Select(it => it.Text));
    }

    /// <summary>
    /// Blank parts are skipped before joining, so one empty part yields the other alone and two
    /// empty parts yield an empty string.
    /// </summary>
    private static string JoinPresent(params string[] parts) => string.Join(SEPARATOR, parts.Where(it => it.HasText()));

    /// <summary>
    /// Skips fields whose value is empty, so optional facts leave no blank rows behind.
    /// </summary>
    private static void AddIfPresent(List<DriveReportField> fields, string key, string name, string value)
    {
        if (value.HasText())
            fields.Add(Field(key, name, value));
    }

    /// <summary>
    /// A null value is stored as an empty string, so every field value in the report is non-null.
    /// </summary>
    private static DriveReportField Field(string key, string name, string value) => new(key, name, value ?? string.Empty);

    /// <summary>CamelCase key for an attribute name, e.g. "Wear out" becomes "wearOut".</summary>
    private static string ToKey(string name)
    {
        // Every non-letter, non-digit character becomes a space, then empty pieces are dropped.
        // "S.M.A.R.T. status" gives the words S, M, A, R, T, status, and the result is
        // "sMARTStatus". A name with no letters or digits yields an empty key.
        var words = new string([.. name.Select(it => char.IsLetterOrDigit(it) ? it : ' ')]).Split(' ', StringSplitOptions.RemoveEmptyEntries);

        var builder = new StringBuilder();

        // The first word is fully lowercased; later words keep an uppercased first character and
        // lowercase the rest. word[1..] is simply empty for one-character words.
        foreach (var word in words)
            builder.Append(builder.Length == 0 ? word.ToLowerInvariant() : char.ToUpperInvariant(word[0]) + word[1..].ToLowerInvariant());

        return builder.ToString();
    }
}
