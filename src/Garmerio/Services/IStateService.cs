/*
 * Declares one contract that gathers app-wide state and helpers: UI result messages and change
 * notifications, the signed-in user and access token, a string-keyed cache of GetResult<T> values,
 * REST reads and searches, settings, back links and version checks. Change notifications follow
 * one pattern, an Action event declared next to an Update method that takes the same argument. The
 * cache and REST members share GetResult<T>, so a value returned by Get or Search has the type
 * that CacheAdd takes and CacheGet returns.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Garmerio.Services
{
    public interface IStateService
    {
        #region Properties

        bool Initialized { get; set; }
        bool ContentNamesInitialized { get; set; }
        string AppVersion { get; set; }
        string NewEmail { get; set; }

        Task<bool> isMobile();
        Task<bool> isTabletPortrait();

        #endregion

        #region UI

        /// <summary>
        /// Nested in the interface, so callers write IStateService.ResultType; None is the first
        /// member and therefore the enum's default value.
        /// </summary>
        public enum ResultType
        {
            None,
            Success,
            Failure
        }

        /// <summary>
        /// Message and id default to empty strings rather than null, so a call with only a result
        /// type is valid.
        /// </summary>
        string CreateResult(ResultType resultType, string message = "", string id = "");
        Task FadeOutResult(string id = "");

        event Action OnHeaderChange;
        void UpdateHeaderState();

        event Action OnUnitsChange;
        void UpdateUnitsState();

        event Action OnTreeChange;
        void UpdateTreeState();

        /// <summary>
        /// Unlike the parameterless header, units and tree events, this one carries a Type, and the
        /// notification event below carries an int count.
        /// </summary>
        event Action<Type> OnNavChange;
        void UpdateNavState(Type type);

        event Action<int> OnNotificationUpdate;
        void UpdateNotificationState(int count);

        #endregion

        #region Users

        bool ContentLoading { get; set; }

        API.Models.User.UserBase CurrentUser { get; }

        Core.Models.AccessToken CurrentAccessToken { get; }

        bool IsAuthenticated { get; set; }

        bool IsAdministrator { get; }

        Task EnsureUserAuthenticated(bool requireAdministrator = false);
        Task EnsureUserAdministrator();

        Task SetSignedIn(API.Models.User.UserBase user, Core.Models.AccessToken accessToken);

        Task SignOut();

        API.Models.User.UserBase SampleUser(int index = -1);

        Task SetButtonState(Components.FormInput.CsButton button, string text = "", string iconType = "", Action stateDelegate = null);

        Task SetButtonState(Components.FormInput.CsButton button, Action stateDelegate = null);

        #endregion

        #region Cache

        Task<bool> CacheExists(string key);

        /// <summary>
        /// The same GetResult&lt;T&gt; shape is taken here and returned by CacheGet&lt;T&gt;, so a
        /// caller reading a key back names the T it stored with.
        /// </summary>
        Task CacheAdd<T>(string key, GetResult<T> data);

        Task<GetResult<T>> CacheGet<T>(string key);

        Task CacheRemove(string key);

        Task CacheRemoveAll(string startsWith);

        #endregion

        #region REST

        Guid? CurrentAdminPageId { get; set; }
        Guid? CurrentPageId { get; set; }

        string GetUrl<T>(string key);

        /// <summary>
        /// queryParams defaults to null; the returned map holds object values although the input
        /// values are strings.
        /// </summary>
        Dictionary<string, object> GetQueryString(Dictionary<string, string> queryParams = null);

        /// <summary>
        /// Takes every Get parameter except useCache, in the same order, so a key can be built from
        /// the same arguments passed to Get.
        /// </summary>
        string GetCacheKey<T>(string key, int levels = 0, bool unpublished = false, int? start = null, int? total = null, Dictionary<string, string> queryParams = null, string sort = null, bool? sortasc = null, int? skip = null, int? take = null);

        Task<GetResult<T>> Get<T>(string key, int levels = 0, bool unpublished = false, bool useCache = true, int? start = null, int? total = null, Dictionary<string, string> queryParams = null, string sort = null, bool? sortasc = null, int? skip = null, int? take = null);

        /// <summary>
        /// Unlike Get, there is no useCache flag and queryParams comes last, after skip and take;
        /// contentType, propertiesAndWeights and query have no defaults.
        /// </summary>
        Task<GetResult<T>> Search<T>(string contentType, string propertiesAndWeights, string query, Guid? parentId = null, string parentProperty = null, bool unpublished = false, int? start = null, int? total = null, string sort = null, bool? sortasc = null, int? skip = null, int? take = null, Dictionary<string, string> queryParams = null);

        bool IsProduction { get; set; }


        Task CreateAssetCache(Microsoft.AspNetCore.Http.HttpContext httpContext);

        string CurrentRootId { get; set; }


        Task MapContentNames();

        string GetContentName(Type type, bool forList = false);

        string ParseContentField(string value);

        #endregion

        #region Settings

        /// <summary>
        /// The constraint requires T to derive from Core.Models.DataEntity and have a public
        /// parameterless constructor, so a setting is chosen by type alone with no key.
        /// </summary>
        Task<T> GetSetting<T>() where T : Core.Models.DataEntity, new();

        Task<Core.Models.EntityList<Core.Models.DataEntity>> GetSettings(string section);

        IEnumerable<string> GetSettingsSections();

        /// <summary>
        /// Takes a Type rather than a generic argument, so it can be called with a setting type
        /// known only at run time.
        /// </summary>
        Task ClearSettingsCache(Type settingType);

        #endregion

        #region General Data

        Task<int> NotificationCount(bool unreadOnly = false);

        Task<API.Models.User.UserBase> GetSystemUser();

        #endregion

        #region Back Links

        Models.BackLink GetBackLink();

        void SetBackLink(string url, string backUrl, string backTitle);

        Task NavigateWithBackLink(string url, string backTitle);

        void NavigateFromBackLink(Models.BackLink link);

        #endregion

        #region Tools

        bool IsPreview();

        Task CheckVersion();

        #endregion
    }
}
