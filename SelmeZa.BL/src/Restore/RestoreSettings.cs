using SelmeZa.BL.Settings;
using SelmeZa.Domain.Entities;

namespace SelmeZa.BL.Restore;


/// <summary>
/// Restore settings. The Force flags override extension-based format detection, and zip takes
/// precedence over zstd.
/// </summary>
public class RestoreSettings : BaseSettings, IWithHashSettings, IWithMountSettings
{

    public HashSettings HashSettings { get; set; }

    /// <summary>
    /// Defines whether to treat the source file as a zip archive (used for restore operations).
    /// </summary>
    public bool ForceIsZip { get; init; }

    /// <summary>
    /// Defines whether to treat the source file as a zstd archive (used for restore operations).
    /// </summary>
    public bool ForceIsZstd { get; init; }
    public MountTargetSettings MountTargetSettings { get; set; }



}
