/*
 * Declares the API route builder. Every member returns a string built from the ids, types and
 * options passed in. CsSubmitPasswordReset uses SubmitPasswordChangeUrl as the target of its
 * DataService.GetAsync call.
 */
using System;
using System.Collections.Generic;
using Garmerio.Core.Models;

namespace Garmerio.Services
{
	public interface IAPIRouteService: IRouteService
	{
		string ApiPrefix { get; }

		string AuthenticateUrl();

		string ContentUrl(string contentType, Guid? id = null, Guid? rootId = null);
		string ContentOutlineUrl(string contentType, Guid id, Guid? rootId = null);
		/// <summary>
		/// Several members take ids as object rather than Guid, so callers can pass any value
		/// without a compile-time conversion.
		/// </summary>
		string LineageUrl(object itemId, object rootId);
		string ListUrl(string parentType, Guid parentId, string property = null);
		string MemberUrl(object id = null);
		string MemberSignupStep1Url();
		string MemberSignupStep2Url();
		string RequestUsernameUrl();
		string MoveUrl(object id, object fromId, object toId);
		string PublishUrl(object id);
		string RequestEmailChangeUrl();
		string RequestPasswordChangeUrl();
		string SearchUrl(string contentType);
		string SubmitPasswordChangeUrl();
		string SubmitEmailChangeUrl();
		string RevertToVersionUrl(object id, object versionId);
		string TrackProgressUrl(Guid courseId, Guid lessonId, Guid unitId);
		string TrackSessionUrl(Guid sessionId, Guid id, Guid? rootId = null);
		string UnpublishUrl(object id);
		string UserUrl(object id = null);
		string ValidateTokenUrl();
		string VersionsUrl(object id);
		string GenerateQuizUrl(Guid lessonId);
		string RespondToQuestionUrl(Guid quizId, Guid questionId, string answer);
		string CompleteQuizUrl(Guid quizId);
		string StatisticsUrl();
		string GetBookmarkUrl(Guid courseId);
		string BookmarkUrl(Guid courseId, Guid contentId);
		string NextLesson(Guid courseId, Guid contentId);
		string PrevLesson(Guid courseId, Guid contentId);
		string CourseProgress(Guid courseId);
		string ScormValue(Guid courseId, string cmi);
		string GetByRoute(string route);
		string LikesUrl(Guid contentId, bool increment = true);
		string DislikesUrl(Guid contentId, bool increment = true);
		string UndeleteUrl(Guid contentId);
		/// <summary>
		/// The activity type is a plain int here, while GetActivityUrl below takes a list of such
		/// ints.
		/// </summary>
		string LogActivityUrl(int type, Guid? entityId = null);
		string GetSelfUrl();
		string HasSuperUserUrl();
		string CreateSuperUserUrl();
		string SettingsUrl(string section);
		string AssignItemsUrl();
		string AverageQuizScoreUrl();
		string SignUrl(Guid id);
		string SignatureUrl(Guid id);
		string UniqueValuesUrl(Type type, string field, string search = null);
		string MarkAllReadUrl();
		string ReportUrl(Type reportType);
		string ReportTimesUrl();
		string RefreshReportUrl(Type reportType);
		string DownloadReportUrl(Type reportType, int utcOffset = 0);
		/// <summary>
		/// Only id is required. Omitted arguments take their defaults; for example, CloneUrl(id)
		/// uses RelationshipType.Copy with background false.
		/// </summary>
		string CloneUrl(Guid id, Guid? parentId = null, string parentProperty = null, RelationshipType parentRelationship = RelationshipType.Copy, string name = null, bool background = false);
		/// <summary>
		/// The type is a string defaulting to "current", unlike the LearningJourneyType enum
		/// declared beside the report component.
		/// </summary>
		string LearningJourneyUrl(string type = "current");
		string TinCanUrl();
		/// <summary>
		/// Every filter except types is optional, and with none given the interval is
		/// ActivityInterval.Day.
		/// </summary>
		string GetActivityUrl(List<int> types, Type entityType = null, DateTime? startDate = null, DateTime? endDate = null, ActivityInterval interval = ActivityInterval.Day, Guid? userId = null);
	}
}
