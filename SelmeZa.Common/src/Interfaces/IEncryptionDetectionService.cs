/*
 * Declares a query for the percentage of encrypted space within a start-and-length range of a
 * device.
 */
using SelmeZa.Domain.Entities;

namespace SelmeZa.Common.Interfaces
{
	public interface IEncryptionDetectionService
	{
		double GetEncryptedSpacePercentage(DeviceInfo deviceInfo, long rangeStart, long rangeLength);
	}
}
