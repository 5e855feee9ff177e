/*
 * Declares lookups of an argument's presence and of its value within a given argument array.
 */
namespace SelmeZa.Common.Interfaces
{
	public interface ICommandLineArgumentParser
	{
		bool HasArgument(string argument, string[] arguments);

		string GetArgumentValue(string argument, string[] arguments);
	}
}
