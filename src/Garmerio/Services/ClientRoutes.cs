/*
 * Builds the client-side address strings for the apps' pages and the content editor, with no state
 * of its own. Page addresses are fixed strings, or a prefix with an id appended as text without
 * encoding, so a null Guid? leaves a trailing slash, as in "/notifications/". The editor's verbs
 * share Path, which gives either "/{verb}/{root}" or "/{verb}/{root}/{parent}/{content}".
 * GetEditUrl and GetEditReturnUrl choose between the nested and the standalone forms depending on
 * whether the content is EditableContent with a ParentId.
 */
using System;
using Garmerio.API.Models.Content;
using Garmerio.Core.Models;

namespace Garmerio.Shared.Services
{
	/// <summary>
	/// The apps' addresses. The editor's forms (/add, /edit, /list, /delete, /duplicate, /move,
	/// /sort, /versions) are the ones CsContentEditRender matches; /view/{id} is CsContentRender's.
	/// </summary>
	public class ClientRoutes : IClientRoutes
	{
		public string HomeUrl() => "/";
		public string DashboardUrl() => "/dashboard";
		public string ProfileUrl() => "/profile";
		public string ChangeEmailUrl() => "/profile/email";
		public string SubmitPasswordResetUrl() => "/password/reset";
		public string NotificationsUrl() => "/notifications";
		public string NotificationUrl(Guid? id) => "/notifications/" + id;
		public string CourseListUrl(string filter = null, string search = null) => WithQuery("/courses", filter, search);
		public string ArticlesUrl(string filter = null, string search = null) => WithQuery("/articles", filter, search);
		public string CoursePageUrl(Guid? id) => "/course/" + id;
		public string ArticlePageUrl(Guid? id) => "/view/" + id;
		public string CourseViewUrl(Guid id) => "/view/" + id;
		/// <summary>
		/// The content id wins when it is given. ViewUrl(root, c) gives "/view/{c}", and
		/// ViewUrl(root) gives "/view/{root}".
		/// </summary>
		public string ViewUrl(Guid rootId, Guid? contentId = null) => "/view/" + (contentId ?? rootId);
		public string LearningAssignments() => "/learning/assignments";
		public string LearningInProgress() => "/learning/inprogress";
		public string LearningHistory() => "/learning/history";
		public string CommunityUrl() => "/community";
		public string CommunityTopicsUrl() => "/community/topics";
		public string CommunityTopicPageUrl(object id) => "/community/topic/" + id;
		public string CommunityDiscussionPageUrl(Guid? id) => "/community/discussion/" + id;
		public string CommunityCreateDiscussionsUrl(Guid? parentId) => "/community/create/" + parentId;
		public string ReportPageUrl(Type reportType) => "/reports/" + reportType.Name;

		public string ListUrl(Type type) => "/list/" + type.Name;
		/// <summary>
		/// The root comes before the parent here, which is the reverse of the argument order.
		/// </summary>
		public string ChildListUrl(Guid parentId, Type parentType, string parentProperty, Guid rootId) => $"/list/{rootId}/{parentId}/{parentType.Name}/{parentProperty}";

		/// <summary>
		/// Without a parent "/add/{type}"; under a parent "/add/{type}/{root}/{parent}", or with the
		/// parent's property "/add/{property}/{type}/{root}/{parent}". The root defaults to the parent.
		/// </summary>
		public string AddUrl(Type type, object parentId = null, string parentProperty = null, object courseId = null)
		{
			var parent = parentId?.ToString();
			if (string.IsNullOrEmpty(parent)) return "/add/" + type.Name;
			// A parent with no course id uses the parent as the root. AddUrl(typeof(Lesson), p,
			// "Units") gives "/add/Units/Lesson/{p}/{p}".
			var root = string.IsNullOrEmpty(courseId?.ToString()) ? parent : courseId.ToString();
			return (string.IsNullOrEmpty(parentProperty) ? "/add/" : $"/add/{parentProperty}/") + $"{type.Name}/{root}/{parent}";
		}

		/// <summary>
		/// parentProperty is added only when contentId is present, so it always follows the long
		/// form "/edit/{root}/{parent}/{content}".
		/// </summary>
		public string EditUrl(Guid rootId, Guid? parentId = null, Guid? contentId = null, string parentProperty = null) =>
			Path("edit", rootId, parentId, contentId) + (contentId.HasValue && !string.IsNullOrEmpty(parentProperty) ? "/" + parentProperty : "");

		/// <summary>
		/// Content under a parent within a root is edited there; anything else on its own.
		/// </summary>
		public string GetEditUrl(DataEntity content, string rootContentId = null, string parentProperty = null)
		{
			// The nested form needs all of these: a ParentId, a root id that parses as a Guid, and
			// a root that differs from the content itself. If any one fails, the result is the
			// standalone "/edit/{id}".
			if (content is EditableContent editable && editable.ParentId.HasValue && Guid.TryParse(rootContentId, out var rootId) && rootId != content.Id)
				return EditUrl(rootId, editable.ParentId, content.Id, parentProperty);
			return "/edit/" + content.Id;
		}

		/// <summary>
		/// Where editing returns to: the root of content under a parent, else the list of its type.
		/// </summary>
		public string GetEditReturnUrl(DataEntity content, string rootContentId)
		{
			if (content is EditableContent editable && editable.ParentId.HasValue)
				return "/edit/" + (Guid.TryParse(rootContentId, out var rootId) ? rootId : editable.ParentId.Value);
			// Uses the runtime type of the content, so a derived entity returns to its own list.
			return ListUrl(content.GetType());
		}

		public string DeleteUrl(Guid rootId, Guid? parentId = null, Guid? contentId = null) => Path("delete", rootId, parentId, contentId);
		public string DuplicateUrl(Guid rootId, Guid? parentId = null, Guid? contentId = null) => Path("duplicate", rootId, parentId, contentId);
		public string MoveUrl(Guid rootId, Guid? parentId = null, Guid? contentId = null) => Path("move", rootId, parentId, contentId);
		public string SortUrl(Guid rootId, Guid? parentId = null, Guid? contentId = null) => Path("sort", rootId, parentId, contentId);
		public string VersionsUrl(Guid rootId, Guid? parentId = null, Guid? contentId = null) => Path("versions", rootId, parentId, contentId);

		/// <summary>
		/// Without a contentId, parentId is ignored. With one, a missing parent falls back to the
		/// root: Path("sort", r, null, c) gives "/sort/{r}/{r}/{c}".
		/// </summary>
		private static string Path(string verb, Guid rootId, Guid? parentId, Guid? contentId) =>
			contentId.HasValue ? $"/{verb}/{rootId}/{parentId ?? rootId}/{contentId}" : $"/{verb}/{rootId}";

		/// <summary>
		/// Uri.EscapeDataString encodes spaces as %20. Search takes "?" only when no filter was
		/// written: WithQuery("/courses", null, "a b") gives "/courses?search=a%20b".
		/// </summary>
		private static string WithQuery(string path, string filter, string search) =>
			path + (string.IsNullOrEmpty(filter) ? "" : "?filter=" + Uri.EscapeDataString(filter)) + (string.IsNullOrEmpty(search) ? "" : (string.IsNullOrEmpty(filter) ? "?" : "&") + "search=" + Uri.EscapeDataString(search));
	}
}
