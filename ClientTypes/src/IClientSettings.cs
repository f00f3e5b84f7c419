/*
 * Exposes read-only client limits: a resource limit and password length bounds.
 */
namespace ClientTypes
{
	public interface IClientSettings
	{
		int LimitResource {	get; }
		int PasswordMin { get; }
		int PasswordMax { get; }
	}
}
