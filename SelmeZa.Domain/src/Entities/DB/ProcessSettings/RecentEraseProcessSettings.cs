/*
 * Remembered options for an erase run: the legacy single pattern, plan mode and preset, pass
 * descriptor lists, sanitize patterns, last mode, mount flag and file system choice.
 * RecentEraseSettingsNormalizer fills in and reconciles these fields.
 */
using SelmeZa.Domain.Entities.Erase;
using SelmeZa.Domain.Enums;

namespace SelmeZa.Domain.Entities.DB.ProcessSettings;

public class RecentEraseProcessSettings : RecentProcessSettings
{
    public string? Pattern { get; set; }
    /// <summary>
    /// Nullable so that Normalize can tell an unset mode from a chosen one and derive it only when
    /// it is unset.
    /// </summary>
    public ErasePlanMode? Mode { get; set; }
    public string? SinglePassPattern { get; set; }
    public string? SanitizePatternNvme { get; set; }
    public string? SanitizePatternSata { get; set; }
    public EraseMode? LastMode { get; set; }
    public ErasePlanPreset Preset { get; set; }
    public List<string>? PassDescriptors { get; set; }
    public List<string>? CustomPassDescriptors { get; set; }
    public bool IsMountTarget { get; set; }
    public FileSystemType FileSystemAfterErase { get; set; }

    /// <summary>
    /// The descriptor lists are copied with ToList, so the clone can change its lists without
    /// touching the source; a null list stays null.
    /// </summary>
    public override RecentEraseProcessSettings Clone() => new()
    {
        RangeStart = RangeStart,
        RangeEnd = RangeEnd,
        SaveRange = SaveRange,
        Pattern = Pattern,
        IsMountTarget = IsMountTarget,
        FileSystemAfterErase = FileSystemAfterErase,
        ShutdownOnSuccess = ShutdownOnSuccess,
        Mode = Mode,
        SinglePassPattern = SinglePassPattern,
        SanitizePatternNvme = SanitizePatternNvme,
        SanitizePatternSata = SanitizePatternSata,
        LastMode = LastMode,
        Preset = Preset,
        PassDescriptors = PassDescriptors?.ToList(),
        CustomPassDescriptors = CustomPassDescriptors?.ToList()
    };
}
