/*
 * Produces a DriveStateReading for a drive, either by a cancellable async read or from
 * DeviceDetails already in hand.
 */
using System.Threading;
using System.Threading.Tasks;
using SelmeZa.Domain.Entities;
using SelmeZa.Domain.Entities.Details;
using SelmeZa.Domain.Entities.Snapshots;

namespace SelmeZa.Common.Interfaces.Devices;

public interface IDriveStateReader
{
    Task<DriveStateReading> Read(DeviceInfo deviceInfo, CancellationToken token = default);

    DriveStateReading FromDetails(DeviceInfo deviceInfo, DeviceDetails details);
}
