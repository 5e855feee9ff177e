/*
 * Converts speed statistics to and from a byte array.
 */
namespace SelmeZa.Common.Interfaces.Process;

public interface ISpeedStatisticsSerializer
{
    byte[] Serialize(ISpeedStatistics speed);
    ISpeedStatistics Deserialize(byte[] data);
}
