/*
 * Lets an editor delete assignment items for a piece of content through the backoffice data
 * service. DeleteAssignment removes one item by id and then reloads the Assignments list. The
 * Unassigning field tracks the delete in progress.
 */
namespace Garmerio.Components.Backoffice.Editor
{
    using Garmerio.API.Models.Content.Edit;
    using Garmerio.Components.UI;
    using Garmerio.Core.Models;
    using Garmerio.Services;
    using Garmerio.Shared.Services;
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Web;
    using Microsoft.AspNetCore.WebUtilities;
    using Halide;
    using API.Models.Content;
    using System;
    using System.Threading.Tasks;

    public partial class CsMemberLists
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
        protected IAPIRouteService APIRouteService { get; set; }

        [Parameter]
        public DataEntity Content { get; set; }

        [Parameter]
        public CsContentSave SaveComponent { get; set; }

        protected CsContentList Assignments { get; set; }
        /// <summary>
        /// Holds the id being deleted; while it has a value, further DeleteAssignment calls return
        /// without doing anything, so only one delete runs at a time.
        /// </summary>
        protected Guid? Unassigning;

        protected async Task DeleteAssignment(Guid id)
        {
            if (!Unassigning.HasValue)
            {
                Unassigning = id;
                await DataService.DeleteAsync(APIRouteService.ContentUrl("Assignment", id));
                // Assignments must be non-null here, or this call throws.
                await Assignments.Refresh();
                // Reached only if the delete and the refresh both succeed; if either throws, the
                // id stays set and later deletes are ignored.
                Unassigning = null;
                StateHasChanged();
            }
        }
    }
}
