using Garmerio.API.Models.Response;

namespace Garmerio.Services
{
	/// <summary>
	/// What StateService.Get and Search return: the typed content and the API response it came in.
	/// </summary>
	public class GetResult<T>
	{
		public T ContentItem { get; set; }
		public APIResponse Response { get; set; }
	}
}
