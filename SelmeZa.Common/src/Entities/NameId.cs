namespace SelmeZa.Common.Entities;

/// <summary>
/// A NameId is a unique identifier for an object. It is used to serialize and deserialize the object.
/// </summary>
public abstract class NameId
{
    /// <summary>
    /// Both values are cached at first use, so the fields a subclass formats from must not change
    /// afterwards.
    /// </summary>
    private string? __FormatId;
    private string? _representation;

    /// <summary>
    /// Prefix of the NameId. This is used to identify the type of NameId.
    /// </summary>
    protected abstract string Prefix { get; }

    /// <summary>
    /// Format the NameId.
    /// </summary>
    /// <returns>The formatted NameId</returns>
    protected abstract string InternalFormatId();

    /// <summary>
    /// The representation of the NameId.
    /// </summary>
    public string Representation => _representation ??= FormatId().Trim();

    /// <summary>
    /// Check if the NameId is valid.
    /// </summary>
    /// <returns><c>true</c> if the NameId is valid; otherwise, <c>false</c></returns>
    public virtual bool IsValid()
    {
        // A plain culture-sensitive StartsWith against the subclass prefix.
        return Representation.StartsWith(Prefix);
    }

    /// <inheritdoc />
    public override bool Equals(object obj)
    {
        if (obj is not NameId nameId)
        {
            return false;
        }

        // Identity is the trimmed representation only, so different subclasses with the same text
        // compare as equal.
        return Representation == nameId.Representation;
    }

    /// <inheritdoc />
    public override int GetHashCode()
    {
        // Stays consistent with Equals because both depend only on Representation.
        return Representation.GetHashCode() * 23;
    }

    /// <summary>
    /// Check if two NameIds are equal.
    /// </summary>
    /// <param name="a">First NameId</param>
    /// <param name="b">Second NameId</param>
    /// <returns><c>true</c> if the NameIds are equal; otherwise, <c>false</c></returns>
    public static bool operator ==(NameId? a, NameId? b)
    {
        // Two nulls compare equal; null and non-null never do.
        return a?.Representation == b?.Representation;
    }

    /// <summary>
    /// Check if two NameIds are not equal.
    /// </summary>
    /// <param name="a">First NameId</param>
    /// <param name="b">Second NameId</param>
    /// <returns><c>true</c> if the NameIds are not equal; otherwise, <c>false</c></returns>
    public static bool operator !=(NameId? a, NameId? b)
    {
        return !(a == b);
    }

    private string FormatId()
    {
        return __FormatId ??= InternalFormatId();
    }
}
