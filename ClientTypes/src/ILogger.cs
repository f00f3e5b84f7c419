/*
 * Defines a leveled logger from Error down to Trace, with scopes entered through EnterFunction and
 * closed by disposing the returned object.
 */
using System;
using System.Runtime.CompilerServices;

namespace ClientTypes
{
	public interface ILogger
	{
		void Error(string message, params object[] args);
		void Error(Exception ex);
		void Error(Exception ex, string message);

		void Warn(string message, params object[] args);
		void Info(string message, params object[] args);

		void Debug(string message, params object[] args);
		void Trace(string message, params object[] args);

		IDisposable EnterFunction(string name);
		IDisposable EnterFunction(string name, Func<string> getResult);
	}

	public static class LoggerExt
	{
		/// <summary>
		/// Enters the calling member by its own name.
		/// </summary>
		public static IDisposable EnterFunction(this ILogger logger, [CallerMemberName] string name = null)
		{
			return logger.EnterFunction(name);
		}
	}
}
