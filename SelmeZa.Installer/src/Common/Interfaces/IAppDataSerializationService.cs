/*
 * Converts an AppDataRecord to a string and rebuilds one from untyped data.
 */
using SelmeZa.Domain.Entities;


namespace SelmeZa.Common.Interfaces
{
    public interface IAppDataSerializationService
    {
        string Serialize(AppDataRecord appDataRecord);
        AppDataRecord Deserialize(object data);
    }
}
