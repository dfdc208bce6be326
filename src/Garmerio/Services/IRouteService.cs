namespace Garmerio.Services
{
	/// <summary>
	/// What the API and client route services have in common: they build addresses.
	/// </summary>
	public interface IRouteService
	{
	}
}
