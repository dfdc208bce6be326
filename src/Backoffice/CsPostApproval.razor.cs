/*
 * Backs a moderation card for one community post. Approve clears the post's awaiting-approval flag
 * and saves it through the content endpoint. Decline saves the same cleared flag, then deletes the
 * post by type name and id and marks the card deleted. Deleted is re-read from the post whenever
 * parameters are set, so the card follows the post it is given.
 */
using Garmerio.API.Models.Community;
using Garmerio.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using System;
using System.Threading.Tasks;
namespace Garmerio.Components.Backoffice
{
    public partial class CsPostApproval
    {
        [Inject] protected NavigationManager NavigationManager { get; set; }
        [Inject] protected IStateService StateService { get; set; }
        [Inject] protected IDataService DataService { get; set; }
        [Inject] protected IAPIRouteService APIRouteService { get; set; }
        [Inject] protected IClientRouteService ClientRouteService { get; set; }
        [Inject] protected IJSRuntime JS { get; set; }

        [Parameter] public Post Content { get; set; }
        private bool Deleted = false;

        protected async Task Approve()
        {
            Content.AwaitingApproval = false;
            await DataService.PostAsync(endpoint: APIRouteService.ContentUrl(nameof(Post)),
                                        model: Content);
            this.StateHasChanged();
        }

        protected async Task Decline()
        {
            Content.AwaitingApproval = false;
            await DataService.PostAsync(endpoint: APIRouteService.ContentUrl(nameof(Post)),
                                        model: Content);
            // The cleared flag is already stored before this delete request is sent.
            await DataService.DeleteAsync(APIRouteService.ContentUrl(Content.GetType().Name, Content.Id));
            Deleted = true;
            this.StateHasChanged();
        }

        protected override async Task OnParametersSetAsync()
        {
            await base.OnParametersSetAsync();
            // With no post given, Deleted keeps its previous value.
            if (Content != null)
            {
                Deleted = Content.Deleted;
            }
        }
    }
}
