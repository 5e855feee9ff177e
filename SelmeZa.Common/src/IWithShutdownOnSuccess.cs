/*
 * Marks a type carrying a ShutdownOnSuccess flag that can be read and set.
 */
namespace SelmeZa.Common
{
	public interface IWithShutdownOnSuccess
	{
		bool ShutdownOnSuccess {get; set;}
	}
}
