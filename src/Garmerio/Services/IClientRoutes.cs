/*
 * Declares the app's own addresses, one method each, for its screens: dashboard, profile,
 * notifications, courses, articles, learning, community, reports and content administration.
 * Content administration takes a root id with optional parent and content ids, a type and a parent
 * property. The comment above states which routers read these forms back.
 */
using System;
using Garmerio.Core.Models;

namespace Garmerio.Shared.Services
{
	/// <summary>
	/// The apps' own addresses, in the forms that their routers (CsContentEditRender, CsContentRender) read back.
	/// </summary>
	public interface IClientRoutes
	{
		string HomeUrl();
		string DashboardUrl();
		string ProfileUrl();
		string ChangeEmailUrl();
		string SubmitPasswordResetUrl();
		string NotificationsUrl();
		string NotificationUrl(Guid? id);
		string CourseListUrl(string filter = null, string search = null);
		string ArticlesUrl(string filter = null, string search = null);
		string CoursePageUrl(Guid? id);
		string ArticlePageUrl(Guid? id);
		string CourseViewUrl(Guid id);
		string ViewUrl(Guid rootId, Guid? contentId = null);
		string LearningAssignments();
		string LearningInProgress();
		string LearningHistory();
		string CommunityUrl();
		string CommunityTopicsUrl();
		string CommunityTopicPageUrl(object id);
		string CommunityDiscussionPageUrl(Guid? id);
		string CommunityCreateDiscussionsUrl(Guid? parentId);
		string ReportPageUrl(Type reportType);
		string ListUrl(Type type);
		string ChildListUrl(Guid parentId, Type parentType, string parentProperty, Guid rootId);
		string AddUrl(Type type, object parentId = null, string parentProperty = null, object courseId = null);
		/// <summary>
		/// Edit, delete, duplicate, move, sort and versions share one shape: a required rootId,
		/// then an optional parentId and an optional contentId.
		/// </summary>
		string EditUrl(Guid rootId, Guid? parentId = null, Guid? contentId = null, string parentProperty = null);
		string GetEditUrl(DataEntity content, string rootContentId = null, string parentProperty = null);
		string GetEditReturnUrl(DataEntity content, string rootContentId);
		string DeleteUrl(Guid rootId, Guid? parentId = null, Guid? contentId = null);
		string DuplicateUrl(Guid rootId, Guid? parentId = null, Guid? contentId = null);
		string MoveUrl(Guid rootId, Guid? parentId = null, Guid? contentId = null);
		string SortUrl(Guid rootId, Guid? parentId = null, Guid? contentId = null);
		string VersionsUrl(Guid rootId, Guid? parentId = null, Guid? contentId = null);
	}
}
