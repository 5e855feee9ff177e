/*
 * Declares conversion of an AppDataRecord to a string and back from an untyped object.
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
