/*
 * Settings carrying the source and target NameId of a process.
 */
using SelmeZa.Common.Entities;

namespace SelmeZa.Common.Interfaces.Process;

public interface ISourceTargetSettings
{
    NameId TargetId { get; set; }
    NameId SourceId { get; set; }
}
