using LiteDB;

namespace SelmeZa.Infrastructure.Interfaces.DB;

/// <summary>
/// Opens the application's LiteDB database.
/// </summary>
public interface ILiteDbFactory
{
    ILiteDatabase CreateDatabase();
}
