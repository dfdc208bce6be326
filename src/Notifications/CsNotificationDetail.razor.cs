/*
 * Code-behind for a notification detail view that marks an unread notification as read and loads
 * the system user for display. When parameters arrive with an unread notification, it flips the
 * flag locally, posts the notification to the API's UserNotification content route and re-renders.
 * After the first render it fetches the system user once from the state service.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;
using Microsoft.AspNetCore.Components;
using Garmerio.Services;
using Halide;
using Garmerio.API.Models.Notifications;
using Garmerio.API.Models.User;
using Garmerio.Shared.Services;

namespace Garmerio.Components.Notifications
{
    public partial class CsNotificationDetail
    {
        private const DateFormats NotificationDateFormat = (DateFormats)17;

        [Inject]
        protected NavigationManager NavigationManager { get; set; }
        [Inject]
        protected IClientRouteService ClientRouteService { get; set; }
        [Inject]
        protected ICacheService CacheService { get; set; }
        [Inject]
        protected IClientRoutes ClientRoutes { get; set; }
        [Inject]
        protected IStateService StateService { get; set; }
        [Inject]
        protected IDataService DataService { get; set; }
        [Inject]
        protected IAPIRouteService APIRouteService { get; set; }
        [Inject]
        protected IShortCodeService ShortCodeService { get; set; }

        [Parameter]
        public UserNotification Content { get; set; }

        protected UserBase SystemUser { get; set; }


        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            await base.OnAfterRenderAsync(firstRender);

            if (firstRender)
            {
                // Loaded only after the first render, so SystemUser is null while the markup first
                // draws and must be handled there.
                SystemUser = await StateService.GetSystemUser();
                // Assignments in OnAfterRenderAsync do not trigger a render by themselves, so this
                // call is needed to show the system user.
                StateHasChanged();
            }
        }

        protected override async Task OnParametersSetAsync()
        {
            await base.OnParametersSetAsync();

            if (Content != null && !Content.Read)
            {
                // Setting Read before the post stops later parameter updates from posting the same
                // notification again.
                Content.Read = true;
                await DataService.PostAsync(APIRouteService.ContentUrl("UserNotification"), Content);
                StateHasChanged();
            }
        }

    }
}
