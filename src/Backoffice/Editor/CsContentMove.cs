/*
 * Moves one content item to a new parent in the backoffice editor. When parameters arrive, it
 * records the item's current parent if the item is tree content. Save then checks that a
 * destination is picked in the second tree and sends the move request. On success it purges the
 * content cache, reloads the outer tree and navigates on; on failure it shows an encoded error. In
 * both cases it finishes by restoring the button.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;

using Garmerio.Services;
using Garmerio.Core.Models;
using Garmerio.Extensions;
using Garmerio.API.Models.Content;
using Garmerio.API.Models.Response;
using Garmerio.API.Models.Attributes;

using Halide;
using System.Net;
using Garmerio.Shared.Services;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Garmerio.Components.Navigation;
using Garmerio.Components.FormInput;

namespace Garmerio.Components.Backoffice.Editor
{
    public partial class CsContentMove : ComponentBase
    {
        [Inject]
        protected NavigationManager NavigationManager { get; set; }
        [Inject]
        protected IStateService StateService { get; set; }
        [Inject]
        protected IDataService DataService { get; set; }
        [Inject]
        protected IClientRouteService ClientRouteService { get; set; }
        [Inject]
        protected IClientRoutes ClientRoutes { get; set; }
        [Inject]
        protected IAPIRouteService APIRouteService{ get; set; }

        [Parameter]
        public string RootContentId { get; set; }
        [Parameter]
        public DataEntity Content { get; set; }
        [Parameter]
        public CsTree CsTree { get; set; }

        /// <summary>
        /// The tree where the user picks the destination, kept apart from the outer CsTree, which
        /// only gets reloaded after a successful move.
        /// </summary>
        protected CsTree MoveCsTree { get; set; }
        /// <summary>
        /// Stays unset for content that isn't TreeContent; it is sent as the "from" part of the
        /// move request.
        /// </summary>
        private string MovingFromId { get; set; }

        private bool Saving { get; set; }
        private bool SavingError { get; set; }
        protected CsButton SaveButton = new CsButton();
        private string errorMessage = "";


        /// <summary>
        /// Runs on every parameter change, so MovingFromId follows whichever Content is currently
        /// bound.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            if (Content != null)
            {
                if (Content is TreeContent)
                {
                    var t = Content as TreeContent;
                    MovingFromId = t.ParentId.ToString();
                }
            }

            await base.OnParametersSetAsync();
        }




        private async Task Save()
        {
            // Make sure a destination tree has been selected
            if (!MoveCsTree.SelectedId.HasValue)
            {
                errorMessage = "<div cs-row sf-error><strong>Please choose a destination.</strong></span><div>";
                return;
            }

            // Re-entry guard: a second click while a move is pending returns here, after the
            // destination check has already run.
            if (Saving) return;
            APIResponse response = new APIResponse();
            Saving = true;
            // Placeholder status that the response of the GetAsync call replaces.
            response.Status = new Status(){ Code = 0, Message = "Request failed after initialization"};

            await StateService.SetButtonState(SaveButton, "Moving Content...", "busy", new Action(() => { StateHasChanged(); }));
            await Task.Delay(1000);

            Console.WriteLine(Content.Id + ", " + MovingFromId + ", " + CsTree.SelectedId);

            // The move is a GET whose URL carries the content id, the old parent id and the chosen
            // destination id.
            response = await DataService.GetAsync(APIRouteService.MoveUrl(Content.Id.Value, MovingFromId, MoveCsTree.SelectedId.Value));
            var ret = LocalReturnUrl(ClientRouteService.GetQueryParam(ClientRouteService.FullCurrentRoute, "ret"));
            if (response.Status.Code == (int)HttpStatusCode.OK)
            {
                await StateService.SetButtonState(SaveButton, "Content Moved", "done", new Action(() => { StateHasChanged(); }));
                await DataService.CachePurge("courseContent");
                await CsTree.Reload();
                
                // The item's parent is now the chosen destination, and its edit address names it.
                ((EditableContent)Content).ParentId = MoveCsTree.SelectedId;
                // A validated "ret" query value wins; otherwise it falls back to the edit URL,
                // built from the updated parent.
                NavigationManager.NavigateTo(ret ?? ClientRoutes.GetEditUrl(Content, RootContentId));
            }
            else
            {
                // The server message is HTML-encoded because errorMessage is built as markup.
                errorMessage = "<div cs-row sf-error><strong>There was an error during save:</strong> " + System.Net.WebUtility.HtmlEncode(response.Status.Message) + " (" + response.Status.Code + ")</span><div>";
                SavingError = true;
                await StateService.SetButtonState(SaveButton, "Content Not Moved", "error", new Action(() => { StateHasChanged(); }));
            }

            // Restores the button after both success and failure, then clears the flags so another
            // move can be tried.
            await StateService.SetButtonState(SaveButton, new Action(() => { StateHasChanged(); }));
            SavingError = false;
            Saving = false;

            StateHasChanged();
        }

        /// <summary>
        /// Resolves ret against the app base and keeps it only if the result stays under that base.
        /// For example, "edit/5" becomes the base plus "edit/5", while an absolute URL on another
        /// host fails the prefix check and yields null.
        /// </summary>
        private string LocalReturnUrl(string ret)
        {
            if (string.IsNullOrEmpty(ret)) return null;

            var baseUri = NavigationManager.BaseUri;
            if (!Uri.TryCreate(new Uri(baseUri), ret, out var target)) return null;
            if (!target.AbsoluteUri.StartsWith(baseUri, StringComparison.OrdinalIgnoreCase)) return null;

            return target.AbsoluteUri;
        }
    }
}
