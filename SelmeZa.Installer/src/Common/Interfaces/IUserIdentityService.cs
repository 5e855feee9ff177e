/*
 * Supplies an identifier string for the current user.
 */
namespace SelmeZa.Common.Interfaces
{
    public interface IUserIdentityService
    {
        string GetUserID();
    }
}
