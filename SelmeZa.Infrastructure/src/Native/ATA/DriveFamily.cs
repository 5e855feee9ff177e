namespace SelmeZa.Infrastructure.Native.ATA;

/// <summary>
/// The model family a drive's SMART attributes are named by, told from its IDENTIFY model string.
/// </summary>
public sealed class DriveFamily
{
    public static readonly DriveFamily Unknown = new(nameof(Unknown), false);
    public static readonly DriveFamily Undefined = new(nameof(Undefined), false);
    public static readonly DriveFamily SeagatePost2010 = new(nameof(SeagatePost2010), false);
    public static readonly DriveFamily SeagateSt3 = new(nameof(SeagateSt3), false);
    public static readonly DriveFamily SsdAddLink = new(nameof(SsdAddLink), true);
    public static readonly DriveFamily SsdApacer = new(nameof(SsdApacer), true);
    public static readonly DriveFamily SsdCrucial = new(nameof(SsdCrucial), true);
    public static readonly DriveFamily SsdHP = new(nameof(SsdHP), true);
    public static readonly DriveFamily SsdIntel = new(nameof(SsdIntel), true);
    public static readonly DriveFamily SsdIntenso = new(nameof(SsdIntenso), true);
    public static readonly DriveFamily SsdKingston = new(nameof(SsdKingston), true);
    public static readonly DriveFamily SsdSamsung = new(nameof(SsdSamsung), true);
    public static readonly DriveFamily SsdSandisk = new(nameof(SsdSandisk), true);
    public static readonly DriveFamily SsdSeagate = new(nameof(SsdSeagate), true);
    public static readonly DriveFamily SsdSiliconPower = new(nameof(SsdSiliconPower), true);
    public static readonly DriveFamily SsdToshiba = new(nameof(SsdToshiba), true);
    public static readonly DriveFamily SsdTranscend = new(nameof(SsdTranscend), true);
    public static readonly DriveFamily SsdWd = new(nameof(SsdWd), true);

    // A solid-state drive of no known vendor family: only the generic SSD names apply.
    private static readonly DriveFamily __GenericSsd = new("Ssd", true);

    // Model prefixes (upper case, after the drive's own padding is trimmed) per family; the first
    // match wins.
    private static readonly (string Prefix, DriveFamily Family)[] __SsdPrefixes =
    [
        ("ADDLINK", SsdAddLink),
        ("APACER", SsdApacer),
        ("CRUCIAL", SsdCrucial),
        ("CT", SsdCrucial),
        ("MICRON", SsdCrucial),
        ("HP SSD", SsdHP),
        ("HP ", SsdHP),
        ("INTEL", SsdIntel),
        ("INTENSO", SsdIntenso),
        ("KINGSTON", SsdKingston),
        ("SA400", SsdKingston),
        ("SUV", SsdKingston),
        ("SKC", SsdKingston),
        ("SAMSUNG", SsdSamsung),
        ("MZ7", SsdSamsung),
        ("SANDISK", SsdSandisk),
        ("SEAGATE", SsdSeagate),
        ("ZA", SsdSeagate),
        ("SPCC", SsdSiliconPower),
        ("SILICON POWER", SsdSiliconPower),
        ("TOSHIBA", SsdToshiba),
        ("KIOXIA", SsdToshiba),
        ("TRANSCEND", SsdTranscend),
        ("TS", SsdTranscend),
        ("WDC WDS", SsdWd),
        ("WDS", SsdWd),
        ("WD ", SsdWd),
    ];

    private DriveFamily(string name, bool isSsd)
    {
        Name = name;
        IsSSD = isSsd;
    }

    public string Name { get; }

    public bool IsSSD { get; }

    public override string ToString() => Name;

    /// <summary>
    /// Unknown when the drive reports no model. Solid-state drives go by vendor prefix; rotating
    /// Seagate drives are told apart by the old "ST3" numbering; everything else is Undefined.
    /// </summary>
    public static DriveFamily Detect(in ATA_IDENTIFY_DEVICE identify)
    {
        var model = string.Join(' ', identify.CleanModel().ToUpperInvariant().Split(' ', StringSplitOptions.RemoveEmptyEntries));
        if (model.Length == 0)
            return Unknown;

        if (identify.IsSolidState())
        {
            foreach (var (prefix, family) in __SsdPrefixes)
            {
                if (model.StartsWith(prefix, StringComparison.Ordinal))
                    return family;
            }
            return __GenericSsd;
        }

        if (model.StartsWith("ST3", StringComparison.Ordinal))
            return SeagateSt3;
        if (model.StartsWith("ST", StringComparison.Ordinal) || model.StartsWith("SEAGATE", StringComparison.Ordinal))
            return SeagatePost2010;
        return Undefined;
    }
}
