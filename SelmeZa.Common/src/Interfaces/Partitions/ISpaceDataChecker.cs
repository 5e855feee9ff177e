/*
 * Decides whether one sector's bytes count as holding data.
 */
using System;

namespace SelmeZa.Common.Interfaces.Partitions;

public interface ISpaceDataChecker
{
    bool CheckHasData(ReadOnlySpan<byte> sector);
}
