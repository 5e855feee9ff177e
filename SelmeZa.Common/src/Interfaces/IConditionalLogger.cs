/*
 * Declares logging of plain messages, warnings, and errors paired with their exception.
 */
using System;

namespace SelmeZa.Common.Interfaces
{
	public interface IConditionalLogger
	{
		void Log(string message);

		void LogError(Exception exception, string message);

		void LogWarning(string message);
	}
}
