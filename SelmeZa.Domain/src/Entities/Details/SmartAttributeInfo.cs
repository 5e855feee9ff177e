namespace SelmeZa.Domain.Entities.Details;

using SelmeZa.Domain.Entities.Health;

public sealed record SmartAttributeInfo(byte Id, string Name, long Normalized, long Worst,
    long Threshold, long RawValue, string FormattedRawValue)
{
    /// <summary>
    /// Compared ordinally and case-sensitively against Name. Any other spelling of this label is
    /// still treated as a live bad-sector counter.
    /// </summary>
    private const string NOT_IN_USE_NAME = "Not_In_Use";

    public byte Id
    {
        get;
        init;
    } = Id;

    public string Name
    {
        get;
        init;
    } = Name;

    public long Normalized
    {
        get;
        init;
    } = Normalized;

    public long Worst
    {
        get;
        init;
    } = Worst;

    /// <summary>
    /// A threshold of 0 or less disables IsWarning. For example, Normalized 5 with Threshold 10
    /// warns, while the same value with Threshold 0 never does.
    /// </summary>
    public long Threshold
    {
        get;
        init;
    } = Threshold;

    /// <summary>
    /// NeedsAttention is suppressed whenever IsWarning holds, so at most one of the two is true and
    /// IsFlagged is their union.
    /// </summary>
    public long RawValue
    {
        get;
        init;
    } = RawValue;

    public string FormattedRawValue
    {
        get;
        init;
    } = FormattedRawValue;

    /// <summary>
    /// True when the normalized value has dropped to or past the threshold —
    /// the drive's own "this attribute has failed" signal.
    /// </summary>
    public bool IsWarning => Threshold > 0 && Normalized <= Threshold;

    /// <summary>
    /// True when the attribute counts bad sectors and its raw value is above
    /// zero — softer than <see cref="IsWarning" /> but still worth calling
    /// out on its own, since the normalized value can stay healthy-looking
    /// while the raw value climbs.
    /// </summary>
    public bool NeedsAttention => !IsWarning && AtaSmartRules.CountsBadSectors(Id) && Name != NOT_IN_USE_NAME && RawValue > 0;

    /// <summary>
    /// True when either <see cref="IsWarning" /> or <see cref="NeedsAttention" />
    /// applies.
    /// </summary>
    public bool IsFlagged => IsWarning || NeedsAttention;
}
