/*
 * Connects a Blazor circuit to the API. Every request carries the current access token as a bearer
 * header, bodies are Newtonsoft JSON with type names, and GetAsync and PostAsync fold each answer
 * into an APIResponse whose Status has a code. CurrentUser and CurrentAccessToken are restored
 * from localStorage on the first get and written back on set. Preview mode swaps in another token
 * for the circuit and keeps the real pair in SavedUser and SavedAccessToken. Cache stores are
 * named dictionaries held by the instance; sign-in changes purge "courseContent", and sign-out
 * also purges "authContent".
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Garmerio.API.Models.Attributes;
using Garmerio.API.Models.Response;
using Garmerio.API.Models.User;
using Garmerio.Core.Models;
using Microsoft.JSInterop;
using Newtonsoft.Json;

namespace Garmerio.Services
{
	/// <summary>
	/// HTTP to the API with the signed-in user's bearer token, Newtonsoft JSON with type names both
	/// ways, the circuit's cache stores, and the sign-in kept in the browser's localStorage so that a
	/// reload keeps it.
	/// </summary>
	public class DataService : IDataService
	{
		/// <summary>
		/// The user and the token are stored under separate localStorage keys, so either one can be
		/// read or removed on its own.
		/// </summary>
		private const string UserStorageKey = "garmerio.user";
		private const string TokenStorageKey = "garmerio.token";

		/// <summary>
		/// Auto writes $type only where the runtime type differs from the declared one, so Result
		/// can come back as a UserBase. Objects, used for posted bodies and the stored sign-in,
		/// writes $type on every object.
		/// </summary>
		public static readonly JsonSerializerSettings ResponseSettings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto };
		public static readonly JsonSerializerSettings EntitySettings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Objects };

		private IJSRuntime JS { get; }
		private Halide.ICacheService CacheService { get; }
		private IAPIRouteService APIRouteService { get; }
		/// <summary>
		/// Store name, then key, then value; these live only as long as this instance.
		/// </summary>
		private readonly Dictionary<string, Dictionary<string, object>> CacheStores = new Dictionary<string, Dictionary<string, object>>();

		/// <summary>
		/// These hold the real sign-in while PreviewMode is on and are null otherwise.
		/// </summary>
		private UserBase SavedUser;
		private AccessToken SavedAccessToken;

		public DataService(HttpClient httpClient, IJSRuntime js, Halide.ICacheService cacheService, IAPIRouteService apiRouteService)
		{
			HttpClient = httpClient;
			JS = js;
			CacheService = cacheService;
			APIRouteService = apiRouteService;
		}

		public HttpClient HttpClient { get; }
		/// <summary>
		/// 262144 bytes, the default chunk for PostAsync bodies.
		/// </summary>
		public int ChunkSizeBytes => 256 * 1024;
		public int NetworkDelayMilliseconds => 0;

		public IEnumerable<Type> GetApplicableTypes() => Assemblies.GetDataTypes();

		/// <summary>
		/// The properties that hold child content: those shown in the tree or as a list.
		/// </summary>
		public IEnumerable<PropertyInfo> GetApplicableProperties(Type type) =>
			type.GetProperties().Where(p => p.GetCustomAttribute<TreeView>() != null || p.GetCustomAttribute<ListView>() != null);

		/// <summary>
		/// Only TreeView properties count. A value that is not an ICollection, null included,
		/// counts as having no children.
		/// </summary>
		public bool EntityHasChildren(DataEntity entity) =>
			GetApplicableProperties(entity.GetType()).Where(p => p.GetCustomAttribute<TreeView>() != null).Any(p => p.GetValue(entity) is ICollection children && children.Count > 0);

		//------------------------------------------------------//
		// Cache stores
		//------------------------------------------------------//
		private Dictionary<string, object> Store(string store)
		{
			// A store is created on first touch, so CacheExists on an unknown store makes an empty
			// one and returns false.
			if (!CacheStores.TryGetValue(store, out var entries)) CacheStores[store] = entries = new Dictionary<string, object>();
			return entries;
		}

		public Task<bool> CacheExists(string store, string key) => Task.FromResult(Store(store).ContainsKey(key));

		public Task CacheAdd<T>(string store, string key, T data)
		{
			Store(store)[key] = data;
			return Task.CompletedTask;
		}

		/// <summary>
		/// A missing key and a value that is not a T both give default(T), so a miss looks like a
		/// stored null.
		/// </summary>
		public Task<T> CacheGet<T>(string store, string key) => Task.FromResult(Store(store).TryGetValue(key, out var value) && value is T typed ? typed : default(T));

		/// <summary>
		/// Removes the entry with the key and, as StateService keys content by its request URL while
		/// callers remove an item by its bare id, every entry whose URL names that id.
		/// </summary>
		public Task CacheRemove(string store, string key)
		{
			// With key "abc", this removes "abc" and any URL key containing "/abc". ToList
			// snapshots the keys, because removing while enumerating Keys would throw.
			foreach (var entry in Store(store).Keys.Where(k => k == key || k.Contains("/" + key)).ToList()) Store(store).Remove(entry);
			return Task.CompletedTask;
		}

		public Task CacheRemoveAll(string store, string key)
		{
			foreach (var entry in Store(store).Keys.Where(k => k.StartsWith(key)).ToList()) Store(store).Remove(entry);
			return Task.CompletedTask;
		}

		public Task CachePurge(string store)
		{
			Store(store).Clear();
			return Task.CompletedTask;
		}

		//------------------------------------------------------//
		// Sign-in
		//------------------------------------------------------//
		public UserBase CurrentUser { get; private set; }
		public AccessToken CurrentAccessToken { get; private set; }
		public bool PreviewMode { get; set; }
		public bool IsAuthenticated { get; set; }

		private async Task<string> ReadStorage(string key)
		{
			// When interop is unavailable or the circuit is gone, this gives null, so callers
			// treat it as nothing stored.
			try { return await JS.InvokeAsync<string>("localStorage.getItem", key); }
			catch (Exception e) when (e is InvalidOperationException || e is JSException || e is TaskCanceledException) { return null; }
		}

		private async Task WriteStorage(string key, object value)
		{
			try
			{
				// A null value removes the key rather than storing the text "null"; SignOut relies
				// on this.
				if (value == null) await JS.InvokeVoidAsync("localStorage.removeItem", key);
				else await JS.InvokeVoidAsync("localStorage.setItem", key, JsonConvert.SerializeObject(value, EntitySettings));
			}
			catch (Exception e) when (e is InvalidOperationException || e is JSException || e is TaskCanceledException) { }
		}

		public async Task<UserBase> GetCurrentUser()
		{
			// In preview mode, storage is never read, so the real stored user cannot replace the
			// preview one. While storage is empty, each call reads it again.
			if (CurrentUser == null && !PreviewMode)
			{
				var stored = await ReadStorage(UserStorageKey);
				if (!string.IsNullOrEmpty(stored)) CurrentUser = JsonConvert.DeserializeObject<UserBase>(stored, EntitySettings);
			}
			return CurrentUser;
		}

		/// <summary>
		/// Keeps the user for this circuit and, unless justSet, in the browser too.
		/// </summary>
		public async Task SetCurrentUser(UserBase user, bool justSet = false)
		{
			CurrentUser = user;
			// Preview mode never writes, so the browser keeps the real sign-in for a reload.
			if (!justSet && !PreviewMode) await WriteStorage(UserStorageKey, user);
		}

		public async Task<AccessToken> GetAccessToken()
		{
			if (CurrentAccessToken == null && !PreviewMode)
			{
				var stored = await ReadStorage(TokenStorageKey);
				if (!string.IsNullOrEmpty(stored)) CurrentAccessToken = JsonConvert.DeserializeObject<AccessToken>(stored, EntitySettings);
			}
			return CurrentAccessToken;
		}

		public async Task SetAccessToken(AccessToken accessToken)
		{
			CurrentAccessToken = accessToken;
			// As in SetCurrentUser, a preview token never reaches storage.
			if (!PreviewMode) await WriteStorage(TokenStorageKey, accessToken);
		}

		/// <summary>
		/// Signs in with a preview token for this circuit only, keeping the real sign-in aside; true
		/// when the API accepts the token.
		/// </summary>
		public async Task<bool> SetPreviewUser(AccessToken previewToken)
		{
			// An expired or null token is rejected before any state changes; Expiration is
			// compared against UTC.
			if (previewToken == null || previewToken.Expiration < DateTime.UtcNow) return false;
			// The real pair is saved only on first entry. A second preview call keeps the original
			// sign-in rather than saving the previous preview one.
			if (!PreviewMode)
			{
				SavedUser = await GetCurrentUser();
				SavedAccessToken = await GetAccessToken();
			}
			// The token is switched before GetAsync so that the validation request carries the
			// preview token.
			PreviewMode = true;
			CurrentAccessToken = previewToken;
			var response = await GetAsync(APIRouteService.ValidateTokenUrl());
			// Success needs a 200 and a Result deserialized as a UserBase through its $type.
			if (response.Status.Code == 200 && response.Result is UserBase user)
			{
				CurrentUser = user;
				// Content cached under the previous identity is dropped.
				await CachePurge("courseContent");
				return true;
			}
			// Any other answer, including code 0 from a network failure, puts the real sign-in
			// back.
			await RevertPreviewMode();
			return false;
		}

		public async Task RevertPreviewMode()
		{
			if (PreviewMode)
			{
				// Only the circuit's values are restored; storage was untouched during preview.
				PreviewMode = false;
				CurrentUser = SavedUser;
				CurrentAccessToken = SavedAccessToken;
				SavedUser = null;
				SavedAccessToken = null;
				await CachePurge("courseContent");
			}
		}

		public async Task SignOut()
		{
			CurrentUser = null;
			CurrentAccessToken = null;
			// IsAuthenticated is cleared here but never set by this class.
			IsAuthenticated = false;
			// The stored keys are removed so that a reload cannot restore the sign-in; storage
			// failures are swallowed.
			await WriteStorage(UserStorageKey, null);
			await WriteStorage(TokenStorageKey, null);
			await CachePurge("courseContent");
			await CachePurge("authContent");
		}

		public Task SetAuthCheckCache()
		{
			// Delete writes false under the same "EUA-" key and expiry rather than removing it.
			if (CurrentUser != null) CacheService.Add("EUA-" + CurrentUser.Id, true, CachingSettings.AuthCacheSeconds);
			return Task.CompletedTask;
		}

		public Task DeleteAuthCheckCache()
		{
			if (CurrentUser != null) CacheService.Add("EUA-" + CurrentUser.Id, false, CachingSettings.AuthCacheSeconds);
			return Task.CompletedTask;
		}

		//------------------------------------------------------//
		// HTTP
		//------------------------------------------------------//

		/// <summary>
		/// Appends the query: the caller's parameters first, then the standard ones in a fixed
		/// order, each key once (a caller's key wins), with "&" when the URL already has a "?".
		/// </summary>
		private static string BuildUrl(string url, IDictionary<string, object> queryString, params (string Key, object Value)[] standard)
		{
			// A list keeps insertion order: the caller's pairs first, then the standard ones.
			var pairs = new List<KeyValuePair<string, string>>();
			void Add(string key, object value)
			{
				// Keys are compared ignoring case, so a caller's "Levels" suppresses the standard
				// "levels". Null values are skipped, so unset optional parameters are omitted.
				if (value == null || pairs.Any(p => string.Equals(p.Key, key, StringComparison.OrdinalIgnoreCase))) return;
				// Booleans are lowercased, because bool.ToString gives "True".
				pairs.Add(new KeyValuePair<string, string>(key, value is bool b ? (b ? "true" : "false") : value.ToString()));
			}
			if (queryString != null) foreach (var pair in queryString) Add(pair.Key, pair.Value);
			foreach (var pair in standard) Add(pair.Key, pair.Value);
			if (pairs.Count == 0) return url;
			// For example, "/api/c?id=1" with {x: 1} gives "/api/c?id=1&x=1&levels=99". UrlEncode
			// turns spaces into "+".
			return url + (url.Contains('?') ? "&" : "?") + string.Join("&", pairs.Select(p => WebUtility.UrlEncode(p.Key) + "=" + WebUtility.UrlEncode(p.Value)));
		}

		/// <summary>
		/// levels is an int, so it is always present.
		/// </summary>
		public string GetUrl(string url, IDictionary<string, object> queryString = null, int levels = 99, int? start = null, int? total = null, string sort = null, bool? sortasc = null, int? skip = null, int? take = null) =>
			BuildUrl(url, queryString, ("levels", levels), ("start", start), ("total", total), ("sort", sort), ("sortasc", sortasc), ("skip", skip), ("take", take));

		private HttpRequestMessage Request(HttpMethod method, string url)
		{
			var request = new HttpRequestMessage(method, url);
			// Signed out, the request goes without an Authorization header.
			if (CurrentAccessToken != null) request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", CurrentAccessToken.Token.ToString());
			return request;
		}

		/// <summary>
		/// The API's answer; a failed request or an answer that is not an APIResponse gives a
		/// Status with the HTTP code (0 when nothing came back) and no result.
		/// </summary>
		private async Task<APIResponse> Send(HttpRequestMessage request)
		{
			try
			{
				// The response is disposed once its body has been read.
				using var response = await HttpClient.SendAsync(request);
				var body = await response.Content.ReadAsStringAsync();
				APIResponse result = null;
				// A body that is not JSON leaves result null.
				try { result = JsonConvert.DeserializeObject<APIResponse>(body, ResponseSettings); } catch (JsonException) { }
				// The API's own status is kept when it has a nonzero code, even on an HTTP error.
				// Otherwise a 404 becomes Code 404 with the reason phrase "Not Found".
				return result?.Status != null && result.Status.Code != 0 ? result : new APIResponse { Status = new Status { Code = (int)response.StatusCode, Message = response.ReasonPhrase } };
			}
			catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException)
			{
				// An HttpClient timeout surfaces as TaskCanceledException and gives code 0.
				return new APIResponse { Status = new Status { Code = 0, Message = e.Message } };
			}
		}

		public async Task<APIResponse> GetAsync(string url, IDictionary<string, object> queryString = null, int levels = 99, bool unpublished = false, int? start = null, int? total = null, string publishDates = null, string sort = null, bool? sortasc = null, int? skip = null, int? take = null, string publishCount = null)
		{
			// unpublished goes out only as "unpublished=true"; false omits it.
			var fullUrl = BuildUrl(url, queryString, ("levels", levels), ("start", start), ("total", total), ("sort", sort), ("sortasc", sortasc), ("skip", skip), ("take", take),
				("unpublished", unpublished ? true : null), ("publishdates", publishDates), ("publishcount", publishCount));
			return await Send(Request(HttpMethod.Get, fullUrl));
		}

		/// <summary>
		/// Posts the model with its type names. The progress delegate hears 0, then the share of the
		/// body sent after each chunk, and 100 once the answer is in.
		/// </summary>
		public async Task<APIResponse> PostAsync<T>(string endpoint, T model, IDictionary<string, object> queryString = null, int levels = 99, bool publish = false, Guid? parentId = null, string parentProperty = null, RelationshipType? parentRelationship = null, Func<int, Task> progressDelegateMethod = null, bool sortMode = false, int? overrideChunks = null)
		{
			var url = BuildUrl(endpoint, queryString, ("levels", levels), ("publish", publish ? true : null), ("parentid", parentId), ("parentproperty", parentProperty), ("parentrelationship", parentRelationship), ("sortmode", sortMode ? true : null));
			// The whole body is serialized up front, so its length is known for TryComputeLength.
			var body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(model, EntitySettings));
			// overrideChunks is a target chunk count. With 1000 bytes and 4, each chunk is 251
			// bytes, so the writes are 251, 251, 251 and 247. A zero or negative count falls back
			// to 256 KiB.
			var chunkSize = overrideChunks.HasValue && overrideChunks.Value > 0 ? Math.Max(1, body.Length / overrideChunks.Value + 1) : ChunkSizeBytes;
			if (progressDelegateMethod != null) await progressDelegateMethod(0);
			var request = Request(HttpMethod.Post, url);
			// The caller's context is captured here, before Send continues on another thread.
			request.Content = new ProgressContent(body, chunkSize, OnCallersContext(progressDelegateMethod));
			var response = await Send(request);
			// 100 is reported even when the request failed.
			if (progressDelegateMethod != null) await progressDelegateMethod(100);
			return response;
		}

		public async Task<HttpResponseMessage> DeleteAsync(string url, IDictionary<string, object> queryString = null, bool unpublished = false)
		{
			// Unlike GetAsync, this returns the raw response, which the caller disposes, and lets
			// network exceptions escape.
			return await HttpClient.SendAsync(Request(HttpMethod.Delete, BuildUrl(url, queryString, ("unpublished", unpublished ? true : null))));
		}

		/// <summary>
		/// The delegate run on the caller's synchronization context (a component's renderer), since the
		/// body is written on another thread.
		/// </summary>
		private static Func<int, Task> OnCallersContext(Func<int, Task> progress)
		{
			var context = SynchronizationContext.Current;
			// With no context, or no delegate, the delegate runs as given on the writing thread.
			if (progress == null || context == null) return progress;
			return percent =>
			{
				var done = new TaskCompletionSource();
				// Post only queues the work; the returned task completes when the report finishes,
				// so writing waits for each one. A failure in the delegate faults that write.
				context.Post(async _ =>
				{
					try { await progress(percent); done.SetResult(); }
					catch (Exception e) { done.SetException(e); }
				}, null);
				return done.Task;
			};
		}

		/// <summary>
		/// A JSON body written in chunks, reporting the percentage written (below 100) after each.
		/// </summary>
		private class ProgressContent : HttpContent
		{
			private readonly byte[] Body;
			private readonly int ChunkSize;
			private readonly Func<int, Task> Progress;

			public ProgressContent(byte[] body, int chunkSize, Func<int, Task> progress)
			{
				Body = body;
				ChunkSize = chunkSize;
				Progress = progress;
				Headers.ContentType = new MediaTypeHeaderValue("application/json") { CharSet = "utf-8" };
			}

			protected override async Task SerializeToStreamAsync(Stream stream, TransportContext context)
			{
				// The last chunk is whatever remains; an empty body writes nothing and reports
				// nothing.
				for (int offset = 0; offset < Body.Length; offset += ChunkSize)
				{
					await stream.WriteAsync(Body.AsMemory(offset, Math.Min(ChunkSize, Body.Length - offset)));
					// The percent is measured at the end of the chunk and capped at 99. For a
					// 614400-byte body in 256 KiB chunks, the reports are 42, 85, then 99. The
					// long arithmetic avoids int overflow on large bodies.
					if (Progress != null) await Progress(Math.Min(99, (int)((offset + ChunkSize) * 100L / Body.Length)));
				}
			}

			protected override bool TryComputeLength(out long length)
			{
				// A known length lets HttpClient send a Content-Length header instead of a chunked
				// body.
				length = Body.Length;
				return true;
			}
		}
	}
}
