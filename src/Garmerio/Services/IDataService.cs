/*
 * Declares the client's data layer: type and entity helpers, a cache addressed by store and key,
 * the signed-in user and access token, and HTTP calls. The HTTP calls take a URL, an optional
 * query dictionary, and paging, sorting and publishing options. CsSubmitPasswordReset sends its
 * reset request through GetAsync and reads the Status of the returned APIResponse.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Net.Http.Json;
using System.Text.Json;
using System.Reflection;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Configuration;
using Garmerio.Core.Models;
using Garmerio.API.Models;
using Garmerio.API.Models.Response;
using Garmerio.API.Models.Content;
using Garmerio.API.Models.User;
using System.Web;
using static Halide.Objects;
using Halide;
using System.Collections.Generic;
using System.Collections;
using Garmerio.API.Models.Misc;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Garmerio.Services
{
	public interface IDataService
	{
		HttpClient HttpClient { get; }
		IEnumerable<Type> GetApplicableTypes();
		IEnumerable<PropertyInfo> GetApplicableProperties(Type type);
		bool EntityHasChildren(DataEntity entity);

		/// <summary>
		/// Each cache call names a store and, except CachePurge, a key within it.
		/// </summary>
		Task<bool> CacheExists(string store, string key);
		Task CacheAdd<T>(string store, string key, T data);
		Task<T> CacheGet<T>(string store, string key);
		Task CacheRemove(string store, string key);
		Task CacheRemoveAll(string store, string key);
		Task CachePurge(string store);

		// SSO Methods
		UserBase CurrentUser { get; }
		AccessToken CurrentAccessToken { get; }
		bool PreviewMode { get; set; }
		Task<UserBase> GetCurrentUser();
		Task SetCurrentUser(UserBase user, bool justSet = false);
		Task<AccessToken> GetAccessToken();
		Task SetAccessToken(AccessToken accessToken);
		bool IsAuthenticated { get; set; }
		Task<bool> SetPreviewUser(AccessToken previewToken);
		Task RevertPreviewMode();
		Task SignOut();
		Task SetAuthCheckCache();
		Task DeleteAuthCheckCache();

		// HTTP Methods
		int ChunkSizeBytes { get; }
		int NetworkDelayMilliseconds { get; }
		/// <summary>
		/// GetUrl returns a string rather than a task, and takes the same paging and sort options
		/// that GetAsync also takes.
		/// </summary>
		string GetUrl(string url, IDictionary<string, object> queryString = null, int levels = 99, int? start = null, int? total = null, string sort = null, bool? sortasc = null, int? skip = null, int? take = null);
		Task<APIResponse> GetAsync(string url, IDictionary<string, object> queryString = null, int levels = 99, bool unpublished = false, int? start = null, int? total = null, string publishDates = null, string sort = null, bool? sortasc = null, int? skip = null, int? take = null, string publishCount = null);
		/// <summary>
		/// Every argument after model is optional. progressDelegateMethod is a callback that takes
		/// an int and returns a Task.
		/// </summary>
		Task<APIResponse> PostAsync<T>(string endpoint, T model, IDictionary<string, object> queryString = null, int levels = 99, bool publish = false, Guid? parentId = null, string parentProperty = null, RelationshipType? parentRelationship = null, Func<int, Task> progressDelegateMethod = null, bool sortMode = false, int? overrideChunks = null);
		/// <summary>
		/// Unlike GetAsync and PostAsync, this returns the raw HttpResponseMessage rather than an
		/// APIResponse.
		/// </summary>
		Task<HttpResponseMessage> DeleteAsync(string url, IDictionary<string, object> queryString = null, bool unpublished = false);
	}
}
