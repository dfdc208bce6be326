/*
 * Holds per-session client state for a Blazor app and routes most work through an injected data
 * service: sign-in status, cached content and settings fetches, UI change events, back links and
 * asset cache setup. Content requests flow from Get<T> through GetUrl (key to API route) and
 * GetCacheKey (route plus user and publish suffixes). Get<T> then checks the "courseContent"
 * browser cache, sends the cached last-updated stamps with the fresh request, and replaces the
 * cache entry when the server answers 200. Content name maps stay null until MapContentNames runs.
 * Until then GetContentName falls back to the type name. A background loop started by the
 * constructor polls the unread notification count every minute until Dispose cancels it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Net.Http;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using Halide;
using Newtonsoft.Json;
using Garmerio.API.Models.User;
using Garmerio.API.Models.Content;
using Garmerio.API.Models.Response;
using Garmerio.API.Models.Settings;
using Garmerio.API.Models.Views;
using Garmerio.Components.FormInput;
using Garmerio.Core.Models;
using Garmerio.Core.Models.Attributes;
using Garmerio.Core.Models.Composition;
using Garmerio.Shared.Services;
using Garmerio.Models;
using Microsoft.Extensions.Configuration;

namespace Garmerio.Services
{
	/// <summary>
	/// Implements IDisposable so that Dispose can stop the notification polling loop that the
	/// constructor starts. Shared state such as BackLinks and the content name maps lives on the
	/// instance for as long as it is alive.
	/// </summary>
	public class StateService : IStateService, IDisposable
	{
		/// <summary>
		/// Holds the current user, access token and named browser caches. Most members here
		/// delegate to it.
		/// </summary>
		private IDataService DataService { get; }
		private ICacheService CacheService { get; }
		private HttpClient HttpClient { get; }
		private NavigationManager NavigationManager { get; }
		private IJSRuntime JS { get; }
		private IConfiguration Configuration { get; }
		private IAPIRouteService APIRouteService { get; }
		private IShortCodeService ShortCodeService { get; }
		private IClientRouteService ClientRouteService { get; }

		public bool ContentLoading { get; set; } = true;
		/// <summary>
		/// Both maps are null until MapContentNames assigns them. GetContentName checks for null,
		/// but ParseContentField passes the map on as it is.
		/// </summary>
		private Dictionary<Type, string> ContentNames;
		private Dictionary<Type, string> ListContentNames;

		/// <summary>
		/// Keyed by destination url. The value is the url and title to return to from that
		/// destination.
		/// </summary>
		public Dictionary<string, BackLink> BackLinks = new Dictionary<string, BackLink>();

		//------------------------------------------------------//
		// Background Token Source
		//------------------------------------------------------//
		private readonly CancellationTokenSource JobTokenSource = new CancellationTokenSource();


		//------------------------------------------------------//
		// Constructor
		//------------------------------------------------------//
		public StateService(
			IDataService _DataService,
			ICacheService _CacheService,
			HttpClient _HttpClient,
			NavigationManager _NavigationManager,
			IJSRuntime _JS,
			IConfiguration _Configuration,
			IAPIRouteService _IAPIRouteService,
			IShortCodeService ShortCodeService,
			IClientRouteService ClientRouteService)
		{
			DataService = _DataService;
			CacheService = _CacheService;
			HttpClient = _HttpClient;
			NavigationManager = _NavigationManager;
			JS = _JS;
			Configuration = _Configuration;
			APIRouteService = _IAPIRouteService;
			this.ShortCodeService = ShortCodeService;
			this.ClientRouteService = ClientRouteService;

			// CheckVersion compares this value against the version stamp stored in the browser.
			// Polling starts right after this assignment, so every new instance begins polling
			// immediately.
			AppVersion = Configuration["AppVersion"];

			// Start Background Token Process
			RunJobProcess();
		}


		//------------------------------------------------------//
		// Properties
		//------------------------------------------------------//
		public bool Initialized { get; set; }
		/// <summary>
		/// Becomes true only after both content name maps have been built.
		/// </summary>
		public bool ContentNamesInitialized { get; set; }

		// Internals
		public string AppVersion { get; set; }
		public string NewEmail { get; set; }


		//------------------------------------------------------//
		// CSS
		//------------------------------------------------------//
		public async Task<bool> isMobile()
		{
			// The answer comes entirely from the browser-side helper script.
			return await JS.InvokeAsync<bool>("CoreHelpers.isMobile");
		}
		public async Task<bool> isTabletPortrait()
		{
			// Two interop calls are made in sequence. For example, isTabp true with isTabl false
			// gives true, while both true gives false.
			bool isTabp = await JS.InvokeAsync<bool>("CoreHelpers.isTabp");
			bool isTbl = await JS.InvokeAsync<bool>("CoreHelpers.isTabl");

			//If it's 'Tablet Landscape' then it's also 'Tablet Portrait'.  Check for BOTH!
			return (isTabp == true && isTbl == false);
		}


		//------------------------------------------------------//
		// Results
		//------------------------------------------------------//
		public string CreateResult(IStateService.ResultType resultType, string message = "", string id = "")
		{
			// Success maps to class "success", None to "hide", and any other value to "failure".
			// For example, (Success, "Saved", "a1") gives <div id="a1" class="result
			// success">Saved</div>. The message is inserted as given, so it may contain markup.
			return "<div id=\"" + id + "\" class=\"result " + (resultType == IStateService.ResultType.Success ? "success" : resultType == IStateService.ResultType.None ? "hide" : "failure") + "\">" + message + "</div>";
		}

		public async Task FadeOutResult(string id = "")
		{
			// The default empty id, or any id that is not a Guid, does nothing. A result div must
			// therefore carry a Guid id to be faded out.
			if (Identify.IsGuid(id))
			{
				await JS.InvokeVoidAsync("CoreHelpers.addClass", id, "fadeout");
			}
		}


		//------------------------------------------------------//
		// Actions
		//------------------------------------------------------//
		// Header
		public event Action OnHeaderChange;

		/// <summary>
		/// Handlers run synchronously on the caller's thread. The null-conditional call makes
		/// raising the event with no subscribers a no-op.
		/// </summary>
		private void NotifyHeaderStateChanged() => OnHeaderChange?.Invoke();

		public void UpdateHeaderState()
		{
			NotifyHeaderStateChanged();
		}

		// Units
		public event Action OnUnitsChange;

		private void NotifyUnitsStateChanged() => OnUnitsChange?.Invoke();

		public void UpdateUnitsState()
		{
			NotifyUnitsStateChanged();
		}

		// Tree
		public event Action OnTreeChange;

		private void NotifyTreeStateChanged() => OnTreeChange?.Invoke();

		public void UpdateTreeState()
		{
			NotifyTreeStateChanged();
		}

		// Nav
		public event Action<Type> OnNavChange;

		/// <summary>
		/// Subscribers receive the Type passed in, which tells them which navigation item changed.
		/// </summary>
		public void UpdateNavState(Type type)
		{
			OnNavChange?.Invoke(type);
		}

		// Notifications
		public event Action<int> OnNotificationUpdate;

		/// <summary>
		/// The polling loop also calls this, and from there handlers run on a thread-pool thread
		/// rather than the UI thread.
		/// </summary>
		public void UpdateNotificationState(int count)
		{
			OnNotificationUpdate?.Invoke(count);
		}


		//------------------------------------------------------//
		// Authentication
		//------------------------------------------------------//
		public UserBase CurrentUser { get { return DataService.CurrentUser; } }
		public AccessToken CurrentAccessToken { get { return DataService.CurrentAccessToken; } }
		/// <summary>
		/// The setter writes straight through to DataService, so every reader of the flag sees the
		/// same value.
		/// </summary>
		public bool IsAuthenticated { get { return DataService.IsAuthenticated; } set { DataService.IsAuthenticated = value; } }
		public bool IsAdministrator
		{
			get
			{
				bool isAdministrator = false;
				// True only when authenticated and the current user's runtime type is the API User
				// model. A plain UserBase gives false.
				if (IsAuthenticated && CurrentUser != null && CurrentUser is Garmerio.API.Models.User.User)
				{
					isAdministrator = true;
				}
				return isAdministrator;
			}
		}

		/// <summary>
		/// Every failing branch calls SignOut, and Initialized is set at the end on every path that
		/// returns normally. The server check runs whenever the cached flag is missing or the admin
		/// requirement is not met.
		/// </summary>
		public async Task EnsureUserAuthenticated(bool requireAdministrator = false)
		{
			//- First up, check whether or not we have a valid token
			bool cachedCheck = false;
			// Fast path: with an unexpired local token and user, a cached "EUA-" flag keyed by
			// user id skips the server round trip. With requireAdministrator, that path also needs
			// IsAdministrator, else the server check runs.
			if (CurrentAccessToken != null && CurrentAccessToken.Token != new Guid() && CurrentAccessToken.Expiration > DateTime.UtcNow && CurrentUser != null)
			{
				// The key is "EUA-" followed by the user's Id as a string.
				cachedCheck = CacheService.Value<bool>("EUA-" + (CurrentUser == null ? new Guid().ToString() : CurrentUser.Id.ToString()));
			}

			//- Use local token check to see if user is considered authenticated...
			if (cachedCheck == true && (requireAdministrator == false || IsAdministrator == true))
			{
				//- Set all our variables for IsAuthenticated
				IsAuthenticated = true;
			}
			//- Background check for server token validation and administrator credentials for requireAdministrator
			else
			{
				// Reloads the stored user and token before they are checked again below.
				await DataService.GetCurrentUser();
				await DataService.GetAccessToken();

				if (CurrentAccessToken != null && CurrentAccessToken.Token != new Guid() && CurrentUser != null)
				{
					// A positive tick difference means the expiration time still lies ahead of the
					// current UTC time.
					int expirationCheck = Temporal.DateDiff<int>(DateTime.UtcNow, CurrentAccessToken.Expiration, DateDiffComparisonType.Ticks);
					if (expirationCheck > 0)
					{
						var error = 0;
						try
						{
							// Contact server to confirm that token is still actually valid and to return current user status
							APIResponse tokenValidateResponse = await DataService.GetAsync(APIRouteService.ValidateTokenUrl());
							// A null response is treated like an invalid token.
							if (tokenValidateResponse != null)
							{
								if (tokenValidateResponse.Status.Code == 200) // The token from the server was valid, we're good
								{
									// Setup CurrentUser and tokens
									Garmerio.Core.Models.User updatedCurrentUser = (Garmerio.Core.Models.User)tokenValidateResponse.Result;

									//- Set all our variables as confirmed by server
									IsAuthenticated = true;
									// The server's user replaces the stored one. The cast through
									// object allows the conversion from the Core User type to
									// UserBase.
									await DataService.SetCurrentUser((UserBase)(object)updatedCurrentUser);
									// Records the successful check through DataService. SignOut
									// removes the same record with DeleteAuthCheckCache.
									await DataService.SetAuthCheckCache();

									//- Check is administrator...
									if (requireAdministrator == false || (requireAdministrator == true && IsAdministrator == true))
									{
										// A header redraw happens only when the admin requirement
										// is satisfied. Otherwise the user is signed out.
										UpdateHeaderState();
									}
									else // Still no good... ugh
									{
										await SignOut(); // Make sure everything is clean
									}
								}
								else // Nope, didn't check out
								{
									await SignOut(); // Make sure everything is clean
								}
							}
							else
							{
								await SignOut(); // Make sure everything is clean
							}
						}
						catch { error = 1; }

						// Any exception thrown inside the server check, including a failed cast of
						// the result, ends in SignOut. That call sits outside the try block, so
						// exceptions from SignOut itself propagate to the caller.
						if (error == 1)
						{
							await SignOut(); // Make sure everything is clean
						}
					}
					else // We may very well have current user profile, but it's a stale token, ignore it...
					{
						await SignOut(); // Make sure everything is clean
					}
				}
				else // Nope, no previous authentication bits available, sorry...
				{
					await SignOut(); // Make sure everything is clean
				}
			}

			Initialized = true;
		}

		public async Task EnsureUserAdministrator()
		{
			// Same flow as EnsureUserAuthenticated, but the fast path and the server path both
			// also require IsAdministrator.
			await EnsureUserAuthenticated(true);
		}

		/// <summary>
		/// Stores the user and token, sets the flag, records the auth check, and finally notifies
		/// the header.
		/// </summary>
		public async Task SetSignedIn(UserBase user, AccessToken accessToken)
		{
			await DataService.SetCurrentUser(user);
			await DataService.SetAccessToken(accessToken);

			//- Set all our variables for IsAuthenticated
			IsAuthenticated = true;

			await DataService.SetAuthCheckCache();
			UpdateHeaderState();
		}

		public async Task SignOut()
		{
			// The auth check record is cleared before the user and token are nulled. Unlike
			// SetSignedIn, this method does not raise OnHeaderChange.
			await DataService.DeleteAuthCheckCache();
			await DataService.SetCurrentUser(null);
			await DataService.SetAccessToken(null);

			//- Set all our variables for IsAuthenticated
			IsAuthenticated = false;

			await DataService.SignOut();
		}

		/// <summary>
		/// The two arrays are parallel, with eight entries each and one job title per name. An
		/// index that is negative (the default -1) or 8 and above is replaced by a random value
		/// from 0 to 7. For example, index 2 yields the third name, the third title and the avatar
		/// file "sample-avatar-2.jpg".
		/// </summary>
		public UserBase SampleUser(int index = -1)
		{
			string[] users = { "Mike Arkeys", "Cathy Terr", "Reed Anwright", "Kerry Hahn", "Chloe Seonmi", "Dustin Shelves", "Lisa Car", "P.J. Bottoms" };
			string[] jobTitles = { "VP Global Sales",
								   "Manager",
								   "Human Resource Manager",
								   "Managing Partner",
								   "CEO",
								   "System Support Engineer",
								   "Director of IT",
								   "Project Manager"
								 };
			if (index < 0 || index >= users.Length)
			{
				index = new Random().Next(0, users.Length);
			}
			UserBase defaultUser = new UserBase();

			// The first name is the text before the first space and the last name is the second
			// word. Any third word would be dropped.
			defaultUser.FirstName = users[index].Split(' ')[0];
			defaultUser.LastName = users[index].Split(' ')[1];
			defaultUser.JobTitle = jobTitles[index];

			ContentImage image = new ContentImage();
			image.Name = users[index] + " Photo";
			image.Filename = "sample-avatar-" + index + ".jpg";
			image.SetUrl("/_asset-cache/images/sample-avatar-" + index + ".jpg");

			defaultUser.Avatar.Entity = image;
			return defaultUser;
		}


		//------------------------------------------------------//
		// Tasks
		//------------------------------------------------------//
		private string GetIconClass(string iconType = "")
		{
			// "none" gives no class, but an empty or unknown iconType falls to the warning icon.
			// So SetButtonState with text and no iconType shows the warning icon.
			string className = "";

			switch (iconType)
			{
				case "busy":
					className = "far fa-sync fa-spin";
					break;
				case "done":
					className = "fas fa-check-circle";
					break;
				case "error":
					className = "fas fa-exclamation-triangle";
					break;
				case "none":
					className = "";
					break;
				default:
					className = "fas fa-exclamation-triangle";
					break;
			}

			return className;
		}

		/// <summary>
		/// The label and icon are always set first. When both text and iconType are empty, the
		/// button is then reset to its default state, which replaces them.
		/// </summary>
		public async Task SetButtonState(CsButton button, string text = "", string iconType = "", Action stateDelegate = null)
		{
			await button.SetLabel(text);
			await button.SetIconClass(GetIconClass(iconType));

			if (Strings.IsEmpty(text) && Strings.IsEmpty(iconType)) { await button.ResetToDefaultState(); }

			stateDelegate?.Invoke();

			// Yields for 25 ms after the delegate runs and before the returned task completes.
			await Task.Delay(25);
		}

		public async Task SetButtonState(CsButton button, Action stateDelegate = null)
		{
			// Resets the button, runs the optional delegate, then yields for 25 ms like the other
			// overload.
			await button.ResetToDefaultState();
			stateDelegate?.Invoke();

			await Task.Delay(25);
		}


		//------------------------------------------------------//
		// Editor
		//------------------------------------------------------//
		public Guid? CurrentAdminPageId { get; set; }
		public Guid? CurrentPageId { get; set; }


		//------------------------------------------------------//
		// Content
		//------------------------------------------------------//
		public async Task<bool> CacheExists(string key)
		{
			// All content cache entries live in the "courseContent" store, which CheckVersion
			// purges whenever the app version changes.
			return await DataService.CacheExists("courseContent", key);
		}

		/// <summary>
		/// Writes only when the key is absent, so an existing entry is never overwritten here.
		/// </summary>
		public async Task CacheAdd<T>(string key, GetResult<T> data)
		{
			var exists = await CacheExists(key);
			if (!exists)
			{
				// TypeNameHandling.Objects embeds concrete type names in the JSON, which lets
				// CacheGet rebuild the original types without knowing T ahead of time.
				JsonSerializerSettings settings = new JsonSerializerSettings
				{
					TypeNameHandling = TypeNameHandling.Objects,
					StringEscapeHandling = StringEscapeHandling.EscapeNonAscii,
					Formatting = Formatting.None
				};

				string stateData = JsonConvert.SerializeObject(data, settings);
				await DataService.CacheAdd<string>("courseContent", key, stateData);
			}
		}

		/// <summary>
		/// Returns a GetResult with a null Response and a default ContentItem when nothing is
		/// cached under the key.
		/// </summary>
		public async Task<GetResult<T>> CacheGet<T>(string key)
		{
			JsonSerializerSettings settings = new JsonSerializerSettings
			{
				TypeNameHandling = TypeNameHandling.Objects,
				StringEscapeHandling = StringEscapeHandling.EscapeNonAscii,
				Formatting = Formatting.None
			};

			GetResult<T> getResult = new GetResult<T>();

			var cachedResult = await DataService.CacheGet<string>("courseContent", key);
			if (Strings.HasValue(cachedResult))
			{
				// Deserialized with no target type, so ContentItem and Response are then read back
				// by reflection.
				var restored = JsonConvert.DeserializeObject(cachedResult, settings);

				var restoredContent = restored.GetType().GetProperty("ContentItem").GetValue(restored);
				getResult.Response = (APIResponse)restored.GetType().GetProperty("Response").GetValue(restored);

				// Restored generic types derived from List<> are copied item by item into a new T,
				// using T's Add overload that takes the single generic argument type. Anything
				// else is cast to T directly.
				if (restoredContent.GetType().IsGenericType && restoredContent.GetType().GetGenericTypeDefinition().IsSubclassOf(typeof(List<>)))
				{
					getResult.ContentItem = (T)Activator.CreateInstance(typeof(T));
					Type childType = typeof(T).GetGenericArguments()[0];
					foreach (var childItem in (System.Collections.IEnumerable)restoredContent)
					{
						getResult.ContentItem.GetType().GetMethod("Add", new[] { childType }).Invoke(getResult.ContentItem, new[] { childItem });
					}
				}
				else
				{
					getResult.ContentItem = (T)restoredContent;
				}
			}

			return getResult;
		}

		public async Task CacheRemove(string key)
		{
			await DataService.CacheRemove("courseContent", key);
		}

		public async Task CacheRemoveAll(string startsWith)
		{
			await DataService.CacheRemoveAll("courseContent", startsWith);
		}

		/// <summary>
		/// Key formats depend on T and the key's shape. For an EntityList&lt;&gt;,
		/// "type.guid.property" (three parts) gives a list url and a single part gives a content
		/// url, while any other part count leaves the url empty. A key starting with "route:" is
		/// resolved by route. Any other key is "guid" or "guid.guid" with T's type name. Guid.Parse
		/// throws on parts that are not Guids.
		/// </summary>
		public string GetUrl<T>(string key)
		{
			string url = "";

			if (typeof(T).IsGenericType && typeof(T).GetGenericTypeDefinition() == typeof(EntityList<>)) // List
			{
				var keyParts = key.Split('.');
				if (keyParts.Length == 3)
				{
					url = APIRouteService.ListUrl(keyParts[0], Guid.Parse(keyParts[1]), keyParts[2]);
				}
				else if (keyParts.Length == 1) // Not sure this makes sense, needs a page Id
				{
					url = APIRouteService.ContentUrl(key);
				}
			}
			else if (key.StartsWith("route:")) // Route
			{
				// "route:" is six characters long. So "route:/about" looks up "/about", while
				// "route:" alone yields an empty url.
				if (key.Length > 6)
				{
					url = APIRouteService.GetByRoute(key.Substring(6));
				}
			}
			else // BackEntity
			{
				var keyParts = key.Split('.');
				url = APIRouteService.ContentUrl(typeof(T).Name, Guid.Parse(keyParts[0]), keyParts.Length > 1 ? Guid.Parse(keyParts[1]) : (Guid?)null);
			}

			return url;
		}

		/// <summary>
		/// Returns null, not an empty dictionary, when queryParams is null. Callers that need to
		/// add keys must supply their own dictionary.
		/// </summary>
		public Dictionary<string, object> GetQueryString(Dictionary<string, string> queryParams = null)
		{
			Dictionary<string, object> query = null;

			if (queryParams != null)
			{
				if (query == null) { query = new Dictionary<string, object>(); }
				foreach (var param in queryParams) { query.Add(param.Key, param.Value); }
			}

			return query;
		}

		public string GetCacheKey<T>(string key, int levels = 0, bool unpublished = false, int? start = null, int? total = null, Dictionary<string, string> queryParams = null, string sort = null, bool? sortasc = null, int? skip = null, int? take = null)
		{
			// Combines the full request url with "-M" plus the user Id when someone is signed in,
			// and "-U" for unpublished requests, then strips the API prefix. As a result, each
			// user and each publish mode gets its own cache entry.
			return (DataService.GetUrl(GetUrl<T>(key), GetQueryString(queryParams), levels, start, total, sort, sortasc, skip, take) + (DataService.CurrentUser != null ? "-M" + DataService.CurrentUser.Id : string.Empty) + (unpublished == true ? "-U" : "")).Replace(APIRouteService.ApiPrefix, string.Empty);
		}

		/// <summary>
		/// Returns null when the key is blank or GetUrl produces no url. Otherwise the request
		/// always goes to the server, and any cached copy only supplies change stamps and a
		/// fallback.
		/// </summary>
		public async Task<GetResult<T>> Get<T>(string key, int levels = 0, bool unpublished = false, bool useCache = true, int? start = null, int? total = null, Dictionary<string, string> queryParams = null, string sort = null, bool? sortasc = null, int? skip = null, int? take = null)
		{
			GetResult<T> getResult = null;

			var timer = new StopWatch();
			var response = new APIResponse();

			// Default to no cached update--just call now
			string getUpdate = null;
			string getTotal = null;

			// Respect blank keys...
			if (Strings.HasValue(key))
			{
				// Record how long our GET process time takes...
				timer.Start();

				// Assume failed request after initialize
				response.Status = new Status { Code = 0, Message = "Request failed after initialization" };

				// Determine API path to get the content
				string url = GetUrl<T>(key);

				if (Strings.HasValue(url))
				{
					var queryString = GetQueryString(queryParams);

					var cachekey = GetCacheKey<T>(key, levels, unpublished, start, total, queryParams, sort, sortasc, skip, take);

					// If we have cache, we can do a delta query-check... will return cache unless time stamp on server is different
					if (useCache == true && await CacheExists(cachekey) == true)
					{
						timer.Stop();

						// Re-Pull
						getResult = await CacheGet<T>(cachekey);

						if (getResult != null)
						{
							if (typeof(T).IsGenericType && typeof(T).GetGenericTypeDefinition() == typeof(EntityList<>)) // List
							{
								// total == 0 means a count-only request. The cached total is sent
								// in place of item stamps, as happens in NotificationCount.
								if (total == 0)
								{
									getTotal = getResult.Response.Paging.TotalResults.ToString();
								}
								else
								{
									// Stamps are joined with commas in ascending LastUpdated
									// order, so items stamped t2 and t1 send "t1,t2".
									getUpdate = string.Empty;
									var orderedItems = new List<DataEntity>();
									foreach (var item in (dynamic)getResult.ContentItem)
									{
										orderedItems.Add(item);
									}

									foreach (var item in orderedItems.OrderBy(e => e.LastUpdated))
									{
										getUpdate += (getUpdate.Length > 0 ? "," : "") + item.LastUpdated.Value.ToString();
									}
								}
							}
							else // Entity
							{
								// Requires the cached entity to have a LastUpdated value, because
								// reading .Value on an empty nullable throws
								// InvalidOperationException.
								getUpdate = ((DataEntity)(object)getResult.ContentItem).LastUpdated.Value.ToString();
							}
						}
					}

					// Go get it from the source...
					var freshResult = await DataService.GetAsync(url, queryString, levels, unpublished, start, total, getUpdate, sort, sortasc, skip, take, getTotal);
					// A successful fresh result replaces the cached one. CacheAdd only writes when
					// the key is absent, so the stored copy is removed first.
					if (freshResult.Status.Code == 200)
					{
						getResult = new GetResult<T>();
						getResult.Response = freshResult;

						// Result was a list...
						T restoredContent = default(T);
						// A List<> result is copied into a new T through its one Add overload that
						// takes two parameters. Single throws if T has no such overload or more
						// than one.
						if (freshResult.Result.GetType().IsGenericType && freshResult.Result.GetType().GetGenericTypeDefinition() == typeof(List<>))
						{
							restoredContent = (T)Activator.CreateInstance(typeof(T));
							var AddItem = restoredContent.GetType().GetMethods().Single(mi => mi.Name == "Add" && mi.GetParameters().Length == 2);
							foreach (object child in (System.Collections.IEnumerable)freshResult.Result)
							{
								AddItem.Invoke(restoredContent, new[] { child, false });
							}
						}
						else // Result was a single item...
						{
							restoredContent = (T)freshResult.Result;
						}
						getResult.ContentItem = restoredContent;

						// Cache the result
						await CacheRemove(cachekey);
						// Runs after the removal above, so the entry always holds the latest 200
						// result.
						await CacheAdd<T>(cachekey, getResult);
					}
					else
					{
						// On any non-200 status, an existing cached result is kept and returned.
						// Without one, the caller gets an empty result that carries the failed
						// response.
						if (getResult == null)
						{
							getResult = new GetResult<T>();
							getResult.Response = freshResult;
							getResult.ContentItem = default(T);
						}
					}

					timer.Stop();

					queryString = null;

					// Free our cache lookup resources...
					cachekey = null;
				}
				url = null;
			}

			return getResult;
		}

		//------------------------------------------------------//
		// Content Service
		//------------------------------------------------------//
		public async Task<GetResult<T>> Search<T>(string contentType, string propertiesAndWeights, string query, Guid? parentId = null, string parentProperty = null, bool unpublished = false, int? start = null, int? total = null, string sort = null, bool? sortasc = null, int? skip = null, int? take = null, Dictionary<string, string> queryParams = null)
		{
			// Never reads or writes the cache. Returns null when propertiesAndWeights is empty or
			// when the status is not 200.
			GetResult<T> result = null;

			var timer = new StopWatch();
			var response = new APIResponse();

			// Respect blank keys...
			if (Strings.HasValue(propertiesAndWeights))
			{
				// Record how long our GET process time takes...
				timer.Start();

				// Assume failed request after initialize
				response.Status = new Status { Code = 0, Message = "Request failed after initialization" };

				// Determine API path to get the content
				string url = APIRouteService.SearchUrl(contentType);

				// The fixed keys are added with Dictionary.Add, so a queryParams entry named
				// "fields", "query", "parentid" or "parentproperty" throws ArgumentException.
				var queryString = GetQueryString(queryParams) ?? new Dictionary<string, object>();
				queryString.Add("fields", propertiesAndWeights);
				queryString.Add("query", query);
				if (parentId.HasValue) { queryString.Add("parentid", parentId.ToString()); }
				if (Strings.HasValue(parentProperty)) { queryString.Add("parentproperty", parentProperty); }

				// Go get it from the source...
				APIResponse freshResult = await DataService.GetAsync(url, queryString, 0, unpublished, start, total, null, sort, sortasc, skip, take);

				if (freshResult.Status.Code == 200)
				{
					T restoredContent = default(T);
					restoredContent = (T)Activator.CreateInstance(typeof(T));
					var AddItem = restoredContent.GetType().GetMethods().Single(mi => mi.Name == "Add" && mi.GetParameters().Length == 2);
					// The result must be an EntityList<SearchResult>. Only each hit's Entity is
					// added to T.
					foreach (SearchResult child in (EntityList<SearchResult>)(object)freshResult.Result)
					{
						AddItem.Invoke(restoredContent, new object[] { child.Entity, false });
					}

					result = new GetResult<T>
					{
						ContentItem = restoredContent,
						Response = freshResult
					};
				}

				timer.Stop();
			}

			return result;
		}


		//------------------------------------------------------//
		// Server
		//------------------------------------------------------//
		public string CurrentRootId { get; set; }
		public bool IsProduction { get; set; }

		//------------------------------------------------------//
		// Assets
		//------------------------------------------------------//
		public async Task CreateAssetCache(Microsoft.AspNetCore.Http.HttpContext httpContext)
		{
			// Rebuilds when the "asset-cache-rebuild" flag is missing or the _asset-cache folder
			// is absent. The flag is written before the work begins with an expiry of 24*60*60.
			string sharedPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "static-web") + Path.DirectorySeparatorChar;
			string assetCachePath = Path.Combine(Storage.MapPath("/", httpContext), "_asset-cache") + Path.DirectorySeparatorChar;
			string wwwrootPath = Storage.MapPath("/", httpContext) + Path.DirectorySeparatorChar;

			if (CacheService.Exists("asset-cache-rebuild") == false || Directory.Exists(assetCachePath) == false)
			{
				// Only the presence of this entry matters; its value is never read.
				CacheService.Add<string>("asset-cache-rebuild", ":)", 24 * 60 * 60);

				if (Directory.Exists(assetCachePath))
				{
					await Storage.DirectoryPurge(assetCachePath);
				}
				else
				{
					Directory.CreateDirectory(assetCachePath);
				}

				// If static-web is missing, the cache folder is left empty or purged until the
				// next rebuild.
				await Task.Delay(500);

				if (Directory.Exists(sharedPath) == true)
				{
					await Storage.DirectoryCopy(sharedPath, assetCachePath, true);

					// Filenames ['wwwroot/' -> '/_asset-cache/']
					List<string> ignoreFilenames = new List<string>() { "favicon.ico" };
					List<string> ignorePaths = new List<string>() { "_asset-cache", "_content" };
					// The wwwroot copy runs after the static-web copy. It skips the _asset-cache
					// and _content folders, so the cache does not copy into itself, and it also
					// skips favicon.ico.
					await Storage.DirectoryCopy(wwwrootPath, assetCachePath, true, ignorePaths, ignoreFilenames);
				}
			}
		}


		//------------------------------------------------------//
		// Short Codes
		//------------------------------------------------------//
		public async Task MapContentNames()
		{
			// Retrieve from API
			var nameSettings = await GetSetting<ContentNameSettings>();

			// Builds the single-item and list name maps from the same settings object, the second
			// with the list flag set.
			ContentNames = ShortCodeService.GetContentNames(nameSettings);
			ListContentNames = ShortCodeService.GetContentNames(nameSettings, true);

			ContentNamesInitialized = true;
		}

		/// <summary>
		/// Falls back to type.Name when the maps are not yet built or lack the type. For example,
		/// ContentImage gives "ContentImage".
		/// </summary>
		public string GetContentName(Type type, bool forList = false)
		{
			if (forList == true && ListContentNames != null && ListContentNames.ContainsKey(type)) { return ListContentNames[type]; }
			if (forList == false && ContentNames != null && ContentNames.ContainsKey(type)) { return ContentNames[type]; }

			return type.Name;
		}
		public string ParseContentField(string value)
		{
			return ShortCodeService.ParseContentField(value, ContentNames);
		}


		//------------------------------------------------------//
		// Settings
		//------------------------------------------------------//
		public async Task<T> GetSetting<T>() where T : DataEntity, new()
		{
			// Types without the SettingsObject attribute return null before any cache or network
			// access.
			var settingInfo = typeof(T).GetCustomAttribute<SettingsObject>();
			if (settingInfo == null) { return null; }

			// The key has the form "setting-" plus the type name, followed by "-" and the user Id
			// when someone is signed in.
			string cacheKey = "setting-" + typeof(T).Name + (DataService.CurrentUser == null ? string.Empty : "-" + DataService.CurrentUser.Id);
			if (await CacheExists(cacheKey)) // Confirm cache item
			{
				return (await CacheGet<T>(cacheKey)).ContentItem;
			}
			else // Retrieve from API
			{
				// On a cache miss, the whole section is fetched. The first item whose runtime type
				// is exactly T is cached and returned, so subclasses do not match. A non-200
				// status or no match gives null.
				var results = await DataService.GetAsync(APIRouteService.SettingsUrl(settingInfo.Section));
				if (results.Status.Code == 200)
				{
					foreach (DataEntity result in (System.Collections.IEnumerable)results.Result)
					{
						if (result.GetType() == typeof(T))
						{
							await CacheAdd(cacheKey, new GetResult<T> { Response = results, ContentItem = (T)result });
							return (T)result;
						}
					}
				}
			}

			return null;
		}

		public async Task<EntityList<DataEntity>> GetSettings(string section)
		{
			EntityList<DataEntity> settings = new EntityList<DataEntity>();

			// The key has the form "settings-" plus the section, followed by the user suffix as in
			// GetSetting.
			string cacheKey = "settings-" + section + (DataService.CurrentUser == null ? string.Empty : "-" + DataService.CurrentUser.Id);
			if (await CacheExists(cacheKey)) // Confirm cache item
			{
				settings = (await CacheGet<EntityList<DataEntity>>(cacheKey)).ContentItem;
			}
			else // Retrieve from API
			{
				var results = await DataService.GetAsync(APIRouteService.SettingsUrl(section));
				if (results.Status.Code == 200)
				{
					// Every returned entity's type must carry SettingsObject, since SortOrder is
					// read from it directly. OrderBy is stable, so equal SortOrder values keep the
					// server's order.
					foreach (var entity in ((EntityList<DataEntity>)results.Result).OrderBy(s => s.GetType().GetCustomAttribute<SettingsObject>().SortOrder))
					{
						settings.Add(entity);
					}

					// Only a 200 result is cached. Other statuses return an empty list and leave
					// the cache untouched.
					await CacheAdd(cacheKey, new GetResult<EntityList<DataEntity>> { Response = results, ContentItem = settings });
				}
			}

			return settings;
		}

		public IEnumerable<string> GetSettingsSections()
		{
			// Yields one entry per distinct Section value across all settings types found in the
			// loaded assemblies.
			var settingsSections = from t in Assemblies.GetSettingsTypes(Assemblies.GetAssemblies()) select t.GetCustomAttribute<SettingsObject>().Section;
			return settingsSections.Distinct();
		}


		//------------------------------------------------------//
		// Settings Service
		//------------------------------------------------------//
		public async Task ClearSettingsCache(Type settingType)
		{
			// Removes the per-type and per-section entries for the current user only. Other users'
			// cached copies remain. The keys must match the formats used in GetSetting and
			// GetSettings.
			var settingInfo = settingType.GetCustomAttribute<SettingsObject>();
			if (settingInfo == null) { return; }

			// Only for type
			string cacheKey = "setting-" + settingType.Name + (DataService.CurrentUser == null ? string.Empty : "-" + DataService.CurrentUser.Id);
			if (await CacheExists(cacheKey)) // Confirm cache item
			{
				await CacheRemove(cacheKey);
			}

			// For section of settings
			cacheKey = "settings-" + settingInfo.Section + (DataService.CurrentUser == null ? string.Empty : "-" + DataService.CurrentUser.Id);
			if (await CacheExists(cacheKey)) // Confirm cache item
			{
				await CacheRemove(cacheKey);
			}
		}


		//------------------------------------------------------//
		// Notifications
		//------------------------------------------------------//
		public async Task<int> NotificationCount(bool unreadOnly = false)
		{
			var unread = 0;

			// Query unread user notifications...
			if (CurrentUser != null)
			{
				// Uses the "UserNotification" key with total 0, which takes the count-only path in
				// Get. It adds an "unread" filter when unreadOnly is set.
				var notifications = await Get<EntityList<Garmerio.API.Models.Notifications.UserNotification>>("UserNotification", 0, false, true, null, 0, unreadOnly ? new Dictionary<string, string> { { "filter", "unread" } } : null);
				if (notifications.Response.Status.Code == 200)
				{
					// Returns 0 when nobody is signed in or the status is not 200.
					unread = notifications.Response.Paging.TotalResults;
				}
			}

			return unread;
		}

		//------------------------------------------------------//
		// User Service
		//------------------------------------------------------//
		public async Task<UserBase> GetSystemUser()
		{
			UserBase user = null;

			// GeneralSettings
			var generalSettings = await GetSetting<Garmerio.API.Models.Settings.NotificationsGeneralSettings>();
			// Returns null unless NotificationsGeneralSettings exists and has a SystemUserName.
			// The avatar is taken from that setting's SystemAvatar.
			if (generalSettings != null && Strings.HasValue(generalSettings.SystemUserName))
			{
				user = new UserBase { FirstName = generalSettings.SystemUserName, JobTitle = "System User" };
				user.Avatar.Entity = generalSettings.SystemAvatar.Entity;
			}

			return user;
		}


		//------------------------------------------------------//
		// Back Link
		//------------------------------------------------------//
		public BackLink GetBackLink()
		{
			// A link is found only when the key stored by SetBackLink equals the FullCurrentRoute
			// string exactly.
			if (BackLinks.ContainsKey(ClientRouteService.FullCurrentRoute))
			{
				return BackLinks[ClientRouteService.FullCurrentRoute];
			}
			return null;
		}

		/// <summary>
		/// Adds a new entry or replaces the existing one, so each destination url keeps only the
		/// latest back target.
		/// </summary>
		public void SetBackLink(string url, string backUrl, string backTitle)
		{
			if (BackLinks.ContainsKey(url))
			{
				BackLinks[url] = new BackLink { Url = backUrl, Title = backTitle };
			}
			else
			{
				BackLinks.Add(url, new BackLink { Url = backUrl, Title = backTitle });
			}
		}

		// Navigate to a url and ensure we can back up to the current user's url
		public async Task NavigateWithBackLink(string url, string backTitle)
		{
			var newUrl = url;

			// The current browser url is read before navigation, so the stored back link points to
			// the page being left.
			var currentUrl = await JS.InvokeAsync<string>("CoreHelpers.getUrl");

			SetBackLink(newUrl, currentUrl, backTitle);

			NavigationManager.NavigateTo(url, false);
		}

		// Navigate back to url of a current route
		public void NavigateFromBackLink(BackLink link)
		{
			// The current route's entry is removed first so a used back link does not linger. The
			// link passed in must be non-null, and GetBackLink can return null.
			if (BackLinks.ContainsKey(ClientRouteService.FullCurrentRoute))
			{
				BackLinks.Remove(ClientRouteService.FullCurrentRoute);
			}

			NavigationManager.NavigateTo(link.Url, false);
		}

		public bool IsPreview()
		{
			// True whenever GetQueryParam returns any non-null value for "preview" on the current
			// route.
			return ClientRouteService.GetQueryParam(ClientRouteService.FullCurrentRoute, "preview") != null;
		}


		//------------------------------------------------------//
		// Version
		//------------------------------------------------------//
		public async Task CheckVersion()
		{
			// The version stamp lives in "authContent", so purging "courseContent" does not remove
			// it. A missing or different stamp, such as a cached "1" against an AppVersion of "2",
			// purges all content and records the new version.
			if (await DataService.CacheExists("authContent", "currentVersion"))
			{
				var cached = await DataService.CacheGet<string>("authContent", "currentVersion");
				if (cached != AppVersion) // Newer client version, clear cache
				{
					await DataService.CachePurge("courseContent");
					await DataService.CacheAdd<string>("authContent", "currentVersion", AppVersion);
				}
			}
			else
			{
				await DataService.CachePurge("courseContent");
				await DataService.CacheAdd<string>("authContent", "currentVersion", AppVersion);
			}
		}


		//------------------------------------------------------//
		// Background Processes
		//------------------------------------------------------//
		private void RunJobProcess()
		{
			// Waits one minute before each check, so the first poll comes at least a minute after
			// construction. Failures inside the try block are swallowed so the loop keeps running.
			// A cancel during the delay throws outside the try and ends the task.
			Task.Run(async () =>
			{
				// This job will be cancelled if the user leaves the client, otherwise it should just stay alive...

				while (!JobTokenSource.Token.IsCancellationRequested)
				{
					// Wait before checking again
					await Task.Delay(new TimeSpan(0, 1, 0), JobTokenSource.Token);

					try
					{
						// Only load if Authentication is Enabled
						if (CurrentUser != null)
						{
							UpdateNotificationState(await NotificationCount(true));
						}
					}
					catch { }
				}

				return;
			}, JobTokenSource.Token);
		}

		public void Dispose()
		{
			// Cancelling the token ends the loop's wait and stops any further polling.
			JobTokenSource.Cancel();
		}
	}
}
