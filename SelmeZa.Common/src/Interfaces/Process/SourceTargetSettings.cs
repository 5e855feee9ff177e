/*
 * Pairs the identifiers of a source and a target as settable values.
 */
using SelmeZa.Common.Entities;

namespace SelmeZa.Common.Interfaces.Process;

public record SourceTargetSettings : ISourceTargetSettings
{
    public required NameId TargetId { get; set; }
    public required NameId SourceId { get; set; }
}
