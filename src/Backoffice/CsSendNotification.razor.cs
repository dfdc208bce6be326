/*
 * Backs a Blazor backoffice page for composing and sending a notification. On first render it
 * makes sure a user is signed in and creates an empty Notification. Send validates the editor
 * fields and copies them into that Notification. It requires at least one recipient, then posts it
 * to the API while showing upload progress on the send button. The Sent, Sending and SendError
 * fields drive what the page shows, and SendAnother resets the form for a new message.
 */
using Garmerio.API.Models.Notifications;
using Garmerio.API.Models.Response;
using Garmerio.API.Models.User;
using Garmerio.API.Models.User.Role;
using Garmerio.Components.Backoffice.Editor;
using Garmerio.Components.FormInput;
using Garmerio.Components.UI;
using Garmerio.Services;
using Microsoft.AspNetCore.Components;
using System.Threading.Tasks;
using Halide;
using System.Linq;
using Garmerio.Shared.Services;

namespace Garmerio.Components.Backoffice {
    public partial class CsSendNotification {

        #region External Properties

        [Inject]        protected IDataService DataService { get; set; }
        [Inject]        protected NavigationManager NavigationManager { get; set; }
        [Inject]        protected IAPIRouteService APIRouteService { get; set; }
        [Inject]        protected IClientRouteService ClientRouteService { get; set; }
        [Inject]        protected IClientRoutes ClientRoutes { get; set; }
        [Inject]        protected IStateService StateService { get; set; }

        #endregion External Properties

        #region Properties

        /// <summary>
        /// Sent is true after a successful post, Sending is true while a post is in flight, and
        /// SendError holds the message shown for the latest failure.
        /// </summary>
        protected bool Sent;
        protected bool Sending;
        protected string SendError;

        #endregion Properties

        #region Components

        protected CsButton SendButton { get; set; }

        #endregion Components

        #region Private Properties

        protected Notification Notification { get; set; }
        protected CsContentProperties Properties { get; set; }
        #endregion Private Properties

        #region Navigation

        protected async Task SendAnother() {
            Sent = false;
            Notification = new Notification();
            StateHasChanged();

            // Awaits an already-completed task, so the method finishes synchronously.
            await Task.FromResult((Task)null);

        }

        protected async Task Send() {
            // Ignores repeat clicks while a post is still running.
            if (Sending) { return; }

            // These display names are only used to word the missing-recipient error below.
            var userName = StateService.GetContentName(typeof(User), false);
            var userRoleName = StateService.GetContentName(typeof(UserRole), false);
            var memberName = StateService.GetContentName(typeof(Member), false);
            var memberRoleName = StateService.GetContentName(typeof(MemberRole), false);
            var isValid = await this.Properties.Validate();
            if (!isValid) {
                this.SendError = "Please correct the fields marked with issues before sending";
                return; 
            }

            // The notification's lists are cleared before the editor's values are written into it.
            Properties.ClearListValues(Notification);
            Properties.SetValues(Notification);
            // Fails when all four recipient lists (user roles, users, member roles, members) are
            // empty.
            if (Notification.UserRoles.Any() == false
                && Notification.Users.Any() == false
                && Notification.MemberRoles.Any() == false
                && Notification.Members.Any() == false
                ) {
                SendError = "Select at least one " + userRoleName.ToLower() + ", " + userName.ToLower() + ", " + memberRoleName.ToLower() + ", or " + memberName.ToLower() + " to send the notification to";
                return;
            }
            // Sending is only set after both checks pass, so a failed check never leaves the page
            // locked.
            Sending = true;
            SendError = null;
            StateHasChanged();

            Notification.Author.Entity = StateService.CurrentUser as User;
            var result = await DataService.PostAsync<Notification>(APIRouteService.ContentUrl("Notification"),
                Notification, progressDelegateMethod: async (pct) => {
                    // For example, pct 0 shows "Sending..." and pct 40 shows "Sending... 40%".
                    await StateService.SetButtonState(SendButton, "Sending..." + (pct == 0 ? "" : " " + pct.ToString() + "%"), "busy", () => StateHasChanged());
                });

            // Any status other than 200 counts as a failure and shows the API's message. Sending
            // is cleared on both paths.
            if (result.Status.Code != 200) {
                SendError = result.Status.Message;
            }
            else {
                Sent = true;
            }
            Sending = false;
            StateHasChanged();
        }

        #endregion Navigation

        #region Life Cycle

        protected override async Task OnAfterRenderAsync(bool firstRender) {
            await base.OnAfterRenderAsync(firstRender);

            if (firstRender) {
                // ensure user is logged in
                await StateService.EnsureUserAuthenticated();

                // Notification stays null until after the first render and the authentication
                // check.
                Notification = new Notification();

                StateHasChanged();
            }
        }

        #endregion Life Cycle
    }
}
