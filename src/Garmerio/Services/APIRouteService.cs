/*
 * Builds the full URL for each API call by joining route segments onto one configured prefix. The
 * constructor reads the prefix once and makes sure it ends in a slash, so every route method can
 * hand its segments to Url without checking. Url drops null or empty segments and URL-encodes each
 * remaining one on its own. Methods that also need parameters pass that URL to Query, which adds
 * only the pairs whose value is not null. The prefix is the only state, and it never changes after
 * construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Garmerio.Core.Models;
using Microsoft.Extensions.Configuration;

namespace Garmerio.Services
{
	/// <summary>
	/// Every API route as a URL under ApiPrefix (setting "ApiPrefix", ending in a slash).
	/// </summary>
	public class APIRouteService : IAPIRouteService
	{
		public APIRouteService(IConfiguration configuration)
		{
			// When the setting is absent, a local default is used, so the service still builds
			// URLs without configuration.
			ApiPrefix = configuration["ApiPrefix"] ?? "http://127.0.0.1:5080/api/";
			// Url appends segments straight after the prefix, so without this slash "…/api" +
			// "auth/validate" would run together.
			if (!ApiPrefix.EndsWith("/")) ApiPrefix += "/";
		}

		public string ApiPrefix { get; }

		/// <summary>
		/// Segments that are null or whose text is empty are skipped, so a null Guid? argument
		/// simply vanishes: ContentUrl("Course", id, null) gives prefix + "content/Course/{id}".
		/// Skipping also shifts later segments forward, so ContentUrl("Course", null, root) puts
		/// root where the id would sit. Each segment is encoded on its own, so a "/" inside one
		/// becomes %2F and never adds a path level.
		/// </summary>
		private string Url(params object[] segments) => ApiPrefix + string.Join("/", segments.Where(s => s != null && s.ToString() != string.Empty).Select(s => WebUtility.UrlEncode(s.ToString())));

		/// <summary>
		/// Keys are written as given and only values are encoded. Value types such as bool and
		/// enums always produce a pair, with text like "True" or "Copy".
		/// </summary>
		private static string Query(string url, params (string Key, object Value)[] pairs)
		{
			var query = string.Join("&", pairs.Where(p => p.Value != null).Select(p => p.Key + "=" + WebUtility.UrlEncode(p.Value.ToString())));
			// If every value was null, the URL comes back unchanged. Otherwise the query starts
			// with "&" when the URL already has a "?", and with "?" when it does not.
			return query.Length == 0 ? url : url + (url.Contains('?') ? "&" : "?") + query;
		}

		public string AuthenticateUrl() => Url("auth", "authenticate");
		public string ValidateTokenUrl() => Url("auth", "validate");
		public string GetSelfUrl() => Url("auth", "self");
		public string HasSuperUserUrl() => Url("auth", "superuser");
		public string CreateSuperUserUrl() => Url("auth", "superuser", "create");
		public string RequestEmailChangeUrl() => Url("auth", "email", "request");
		public string SubmitEmailChangeUrl() => Url("auth", "email", "submit");
		public string RequestPasswordChangeUrl() => Url("auth", "password", "request");
		public string SubmitPasswordChangeUrl() => Url("auth", "password", "submit");
		public string MemberSignupStep1Url() => Url("member", "signup", "1");
		public string MemberSignupStep2Url() => Url("member", "signup", "2");
		public string RequestUsernameUrl() => Url("member", "username");

		public string ContentUrl(string contentType, Guid? id = null, Guid? rootId = null) => Url("content", contentType, id, rootId);
		public string ContentOutlineUrl(string contentType, Guid id, Guid? rootId = null) => Url("outline", contentType, id, rootId);
		public string LineageUrl(object itemId, object rootId) => Url("lineage", itemId, rootId);
		public string ListUrl(string parentType, Guid parentId, string property = null) => Url("list", parentType, parentId, property);
		public string MemberUrl(object id = null) => Url("content", "Member", id);
		public string UserUrl(object id = null) => Url("content", "User", id);
		public string SearchUrl(string contentType) => Url("search", contentType);
		/// <summary>
		/// The route goes in as a query value rather than as segments, so its slashes are encoded
		/// and it stays a single parameter.
		/// </summary>
		public string GetByRoute(string route) => Query(Url("route"), ("path", route));
		public string SettingsUrl(string section) => Url("settings", section);
		/// <summary>
		/// Only Type.Name is sent, with no namespace. A null search leaves out the query entirely.
		/// </summary>
		public string UniqueValuesUrl(Type type, string field, string search = null) => Query(Url("unique", type.Name, field), ("search", search));

		public string PublishUrl(object id) => Url("publish", id);
		public string UnpublishUrl(object id) => Url("unpublish", id);
		public string UndeleteUrl(Guid contentId) => Url("undelete", contentId);
		public string VersionsUrl(object id) => Url("versions", id);
		public string RevertToVersionUrl(object id, object versionId) => Url("versions", id, "revert", versionId);
		public string MoveUrl(object id, object fromId, object toId) => Url("move", id, fromId, toId);
		/// <summary>
		/// Relationship and background are value types, so they are always sent. CloneUrl(id) gives
		/// "clone/{id}?relationship=Copy&amp;background=False", and parentid, parentproperty and
		/// name appear only when they are given.
		/// </summary>
		public string CloneUrl(Guid id, Guid? parentId = null, string parentProperty = null, RelationshipType parentRelationship = RelationshipType.Copy, string name = null, bool background = false) =>
			Query(Url("clone", id), ("parentid", parentId), ("parentproperty", parentProperty), ("relationship", parentRelationship), ("name", name), ("background", background));

		public string TrackProgressUrl(Guid courseId, Guid lessonId, Guid unitId) => Url("progress", courseId, lessonId, unitId);
		public string TrackSessionUrl(Guid sessionId, Guid id, Guid? rootId = null) => Url("session", sessionId, id, rootId);
		public string CourseProgress(Guid courseId) => Url("progress", courseId);
		public string GetBookmarkUrl(Guid courseId) => Url("bookmark", courseId);
		public string BookmarkUrl(Guid courseId, Guid contentId) => Url("bookmark", courseId, contentId);
		public string NextLesson(Guid courseId, Guid contentId) => Url("lesson", "next", courseId, contentId);
		public string PrevLesson(Guid courseId, Guid contentId) => Url("lesson", "prev", courseId, contentId);
		public string ScormValue(Guid courseId, string cmi) => Url("scorm", courseId, cmi);
		public string TinCanUrl() => Url("tincan");

		public string GenerateQuizUrl(Guid lessonId) => Url("quiz", "generate", lessonId);
		public string RespondToQuestionUrl(Guid quizId, Guid questionId, string answer) => Query(Url("quiz", quizId, "respond", questionId), ("answer", answer));
		public string CompleteQuizUrl(Guid quizId) => Url("quiz", quizId, "complete");
		public string AverageQuizScoreUrl() => Url("quiz", "average");

		public string LikesUrl(Guid contentId, bool increment = true) => Query(Url("likes", contentId), ("increment", increment));
		public string DislikesUrl(Guid contentId, bool increment = true) => Query(Url("dislikes", contentId), ("increment", increment));
		public string SignUrl(Guid id) => Url("sign", id);
		public string SignatureUrl(Guid id) => Url("signature", id);
		public string LogActivityUrl(int type, Guid? entityId = null) => Url("activity", "log", type, entityId);
		/// <summary>
		/// The types list is joined with commas, and a null list becomes "", which is not null, so
		/// "types=" is always present. Dates use round-trip "o" format, with ":" and "+" encoded.
		/// Interval is always sent, while entitytype and userid are left out when null.
		/// </summary>
		public string GetActivityUrl(List<int> types, Type entityType = null, DateTime? startDate = null, DateTime? endDate = null, ActivityInterval interval = ActivityInterval.Day, Guid? userId = null) =>
			Query(Url("activity"), ("types", string.Join(",", types ?? new List<int>())), ("entitytype", entityType?.Name), ("start", startDate?.ToString("o")), ("end", endDate?.ToString("o")), ("interval", interval), ("userid", userId));

		public string StatisticsUrl() => Url("statistics");
		public string AssignItemsUrl() => Url("assign");
		public string MarkAllReadUrl() => Url("notifications", "read");
		/// <summary>
		/// Passing null for type leaves out the parameter, so the server receives no type at all
		/// rather than "current".
		/// </summary>
		public string LearningJourneyUrl(string type = "current") => Query(Url("journey"), ("type", type));

		public string ReportUrl(Type reportType) => Url("report", reportType.Name);
		public string ReportTimesUrl() => Url("report", "times");
		public string RefreshReportUrl(Type reportType) => Url("report", reportType.Name, "refresh");
		/// <summary>
		/// utcoffset is an int, so it is always sent, as "utcoffset=0" by default.
		/// </summary>
		public string DownloadReportUrl(Type reportType, int utcOffset = 0) => Query(Url("report", reportType.Name, "download"), ("utcoffset", utcOffset));
	}
}
