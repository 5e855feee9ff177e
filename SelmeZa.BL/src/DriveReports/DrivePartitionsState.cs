/*
 * States a drive's partitions can be in; Readable is the default value.
 */
using SelmeZa.Common;
using SelmeZa.Domain.Entities;

namespace SelmeZa.BL.DriveReports;

public enum DrivePartitionsState
{
    Readable,
    Locked,
    Overwritten,
    Erasing,
    Sanitizing
}
