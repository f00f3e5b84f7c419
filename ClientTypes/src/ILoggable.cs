/*
 * Marks a type that exposes an ILogger through a read-only property.
 */
namespace ClientTypes
{
	public interface ILoggable
	{
		ILogger Logger { get; }
	}
}
