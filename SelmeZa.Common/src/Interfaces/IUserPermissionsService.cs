/*
 * Reports whether the user is an administrator.
 */
namespace SelmeZa.Common.Interfaces;

public interface IUserPermissionsService
{
    bool IsAdministrator();
}
