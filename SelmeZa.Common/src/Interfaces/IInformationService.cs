/*
 * Declares queries for application version, signing, administrator rights, and portable version.
 */
using System;

namespace SelmeZa.Common.Interfaces
{
	public interface IInformationService
	{
		Version GetApplicationVersion();

		bool IsSigned();

		bool IsAdministrator();

		bool IsPortableVersion();
	}
}
