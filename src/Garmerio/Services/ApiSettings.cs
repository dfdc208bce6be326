/*
 * One shared timeout constant, measured in seconds.
 */
namespace Garmerio.Services
{
	public static class ApiSettings
	{
		public const int TimeoutSeconds = 30;
	}
}
