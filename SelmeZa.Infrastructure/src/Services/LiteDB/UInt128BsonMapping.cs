/*
 * Registers a LiteDB conversion that stores a UInt128 as a document with two 64-bit halves, each
 * cast to long. Halves above long.MaxValue are stored as negative numbers but round-trip exactly;
 * UInt128.MaxValue, for example, stores -1 in both.
 */
using LiteDB;

namespace SelmeZa.Infrastructure.Services.LiteDB;

public static class UInt128BsonMapping
{
    private const string LOW  = "Low";
    private const string HIGH = "High";
    
    public static void Register(BsonMapper mapper)
    {
        mapper.RegisterType(
            serialize: (UInt128 value) =>
            {
                return new BsonDocument
                {
                    [LOW]  = (long)(ulong)value,
                    [HIGH] = (long)(ulong)(value >> 64)
                };
            },
            deserialize: (BsonValue bson) =>
            {
                return new UInt128(
                    (ulong)bson[HIGH].AsInt64,
                    (ulong)bson[LOW].AsInt64
                );
            });
    }
}
