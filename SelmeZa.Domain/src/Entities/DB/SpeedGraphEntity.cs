/*
 * Holds the read and write speed graphs as serialized byte arrays, each optional.
 */
namespace SelmeZa.Domain.Entities.DB;

public class SpeedGraphEntity : DBEntity
{
    public byte[]? SerializedReadSpeedGraph { get; set; }
    public byte[]? SerializedWriteSpeedGraph { get; set; }
}
