namespace Garmerio.Components.Backoffice
{
    using System;
    using System.Linq;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Components;
    using Newtonsoft.Json;
    using Fynydd.Halide;
    using Garmerio.Components.FormInput;
    using Garmerio.Components.UI;
    using Garmerio.Services;
    using Garmerio.API.Models.Content;
    using Garmerio.API.Models.User.Role;
    using Garmerio.API.Models;
    using Garmerio.Core.Models;
    using Garmerio.API.Models.User;

    /// <summary>
    /// Article assignment component.
    /// </summary>
    public partial class CsArticleAssignment : ComponentBase
    {
        #region Fields

        /// <summary>
        /// The member assigning flag.
        /// </summary>
        protected bool Assigning;

        /// <summary>
        /// The member assigned flag.
        /// </summary>
        protected bool Assigned;

        /// <summary>
        /// The member unassigned flag.
        /// </summary>
        protected bool Unassigned;

        /// <summary>
        /// Assign error.
        /// </summary>
        protected string AssignError;

        #endregion

        #region Dependency injection

        /// <summary>
        /// Gets or sets the data service.
        /// </summary>
        [Inject]
        protected IDataService DataService { get; set; }

        /// <summary>
        /// Gets or sets the navigation manager.
        /// </summary>
        [Inject]
        protected NavigationManager NavigationManager { get; set; }

        /// <summary>
        /// Gets or sets the APIRouteService.
        /// </summary>
        [Inject]
        protected IAPIRouteService APIRouteService { get; set; }

        /// <summary>
        /// Gets or sets the ClientRouteService.
        /// </summary>
        [Inject]
        protected IClientRouteService ClientRouteService { get; set; }

        /// <summary>
        /// Gets or sets the StateService (configuration data)
        /// </summary>
        [Inject]
        protected IStateService StateService { get; set; }

        #endregion

        #region Components

        /// <summary>
        /// Gets or sets the members CsContentPicker component.
        /// </summary>
        protected CsContentPicker Members { get; set; }

        /// <summary>
        /// Gets or sets the member roles CsContentPicker component.
        /// </summary>
        protected CsContentPicker MemberRoles { get; set; }

        /// <summary>
        /// Gets or sets the articles CsContentPicker component.
        /// </summary>
        protected CsContentPicker Articles { get; set; }

        /// <summary>
        /// Gets or sets the number of days to complete CsNumericInput component.
        /// </summary>
        protected CsNumericInput DaysToComplete { get; set; }

        /// <summary>
        /// Gets or sets the assign CsButton component.
        /// </summary>
        protected CsButton AssignButton { get; set; }

        /// <summary>
        /// Gets or sets the assign or unassign CsListInput component.
        /// </summary>
        protected CsListInput AssignOrUnassign { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Perform the assignment of the articles to members.
        /// </summary>
        /// <returns>Async Task</returns>
        protected async Task Assign()
        {
            // Assigning is set before the post is awaited, so a second click while a request is in
            // flight is ignored instead of posting twice.
            if(Assigning)
            {
                return;
            }

            // A null selection counts as assign, matching the radio default in the markup.
            var assign = AssignOrUnassign.Value == null || AssignOrUnassign.Value.First().ToString() == "assign";

            if(!Members.Value.Any() && !MemberRoles.Value.Any())
            {
                this.AssignError = "Select at least one member or member role";
                return;
            }

            if(!Articles.Value.Any())
            {
                this.AssignError = "Select at least one article";
                return;
            }

            // The busy state and cleared error must render before the await, or the form keeps
            // showing the old error during the upload.
            Assigning = true;
            AssignError = null;
            StateHasChanged();

            // Days to complete is sent only when assigning. Unassign always sends null, and a
            // blank input means no due date.
            var model = new AssignArticles {DaysToComplete = assign ? (int?)DaysToComplete.Value : null, Unassign = !assign};

            // These casts rely on each picker's ItemType in the markup. A picker holding another
            // type throws InvalidCastException here.
            foreach(var member in Members.Value)
            {
                model.Members.Add((Member)member);
            }

            foreach(var memberRole in MemberRoles.Value)
            {
                model.MemberRoles.Add((MemberRole)memberRole);
            }

            foreach(var article in Articles.Value)
            {
                model.Articles.Add((Article)article);
            }

            // Each progress report rewrites the button label. At 0% it shows only "Assigning..."
            // without a percentage.
            var response = await DataService.PostAsync<AssignArticles>(APIRouteService.AssignArticlesUrl(), model, null, 99, progressCallback: async pct =>
            {
                await StateService.SetButtonState(AssignButton, "Assigning..." + (pct == 0 ? "" : $" {pct}%"), "busy", () =>
                {
                    StateHasChanged();
                });
            });

            // On any non-200 status the form stays up with the server message, so the same
            // selection can be retried.
            if(response.Status.Code != 200)
            {
                AssignError = response.Status.Message;
            }
            else
            {
                if(assign)
                {
                    Assigned = true;
                }
                else
                {
                    Unassigned = true;
                }   
            }

            // Cleared after success or error so the button works again.
            Assigning = false;
            StateHasChanged();
        }

        /// <summary>
        /// Reset to create more assignments.
        /// </summary>
        /// <returns>Async Task</returns>
        protected async Task CreateMore()
        {
            // Clearing both flags swaps the success message back to the form.
            Assigned = false;
            Unassigned = false;
            AssignOrUnassign = null;
            StateHasChanged();
            // Only there to satisfy the async Task signature.
            await Task.FromResult<object>(null);
        }

        #endregion
    }
}
