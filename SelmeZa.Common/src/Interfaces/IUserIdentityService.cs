/*
 * Supplies a user ID string.
 */
namespace SelmeZa.Common.Interfaces;

public interface IUserIdentityService
{
    public string GetUserID();
}
