/*
 * Reports the application version, whether it is signed, whether it has administrator rights, and
 * whether it runs portably.
 */
namespace SelmeZa.Common.Interfaces
{
    public interface IInformationService
    {
        System.Version GetApplicationVersion();

        bool IsSigned();

        bool IsAdministrator();

        bool IsPortableVersion();
    }
}
