/*
 * Keeps raw controller Identify bytes alongside per-namespace bytes tagged by namespace id.
 */
namespace SelmeZa.Domain.Entities.Details;

public sealed record NvmeIdentifyData
{
    public required byte[] Controller { get; init; }

    public IReadOnlyList<NvmeIdentifyNamespaceData> Namespaces { get; init; } = [];
}

public sealed record NvmeIdentifyNamespaceData(uint Id, byte[] Data);
