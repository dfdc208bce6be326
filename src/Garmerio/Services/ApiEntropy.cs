/*
 * Key and init vector passed to Encrypt for the reset request's email and password.
 */
namespace Garmerio.Services
{
	public static class ApiEntropy
	{
		public const string Key = "API_ENTROPY_KEY_PLACEHOLDER";
		public const string InitVector = "API_ENTROPY_IV_PLACEHOLDER";
	}
}
