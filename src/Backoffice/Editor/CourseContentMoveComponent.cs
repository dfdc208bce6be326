/*
 * Shows a page for moving one piece of course content under a new parent, using an embedded
 * CourseTreeComponent in move mode to pick the destination. Each parameter update runs
 * ResetNewPage, which clears state and rewinds the renderLoading gate. After the same two-step
 * gate and authentication check, OnAfterRenderAsync reads the item's lineage to find its current
 * parent, MovingFromId, and passes it into the embedded tree. Save reads the tree's selected node
 * and sends the move request as a GET call. On status 200 it purges the content cache, reloads the
 * outer tree and navigates to the item's edit page under its new parent.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Fynydd.Halide;

using Garmerio.Components.UI;
using Garmerio.Components.FormInput;
using Garmerio.Components.Navigation;
using Garmerio.Components.Backoffice;
using Garmerio.API.Models.Content;
using Garmerio.API.Models.Response;
using Garmerio.API.Models.Authentication;
using Garmerio.Core.Models;
using Garmerio.Models;
using Garmerio.Services;

namespace Garmerio.Components.Backoffice.Editor
{
    public class CourseContentMoveComponent : ComponentBase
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
        protected IAPIRouteService APIRouteService { get; set; }

        [Parameter]
        public string CourseId { get; set; }

        [Parameter]
        public EditableContent CourseContent { get; set; }

        [Parameter]
        public CourseTreeComponent TreeComponent { get; set; }

        /// <summary>
        /// Reference captured from the embedded picker tree. It stays null until that tree has
        /// rendered, and Save reads its SelectedId.
        /// </summary>
        private CourseTreeComponent MoveTreeComponent { get; set; }

        /// <summary>
        /// Placeholder until the reference capture in BuildRenderTree replaces it with the rendered
        /// button.
        /// </summary>
        private SfButtonComponent SaveButton = new SfButtonComponent();

        private string itemTypeName { get; set; } = "";

        /// <summary>
        /// Id string of the item's current parent, taken from the lineage lookup. If the lookup
        /// fails it keeps its previous value.
        /// </summary>
        private string MovingFromId { get; set; }

        private bool Saving { get; set; } = false;
        private bool SavingError { get; set; } = false;
        private bool Loading { get; set; } = false;

        private string errorMessage = "";

        private async Task Save()
        {
            // With no destination chosen, only the message is set. The EventCallback created with
            // this component as receiver re-renders it after the handler, so the message appears.
            if (MoveTreeComponent.SelectedId == null)
            {
                errorMessage = "<sf-row sf-error><strong>Please choose a destination.</strong></span></sf-row>";
            }
            else if (!Saving)
            {
                APIResponse result = new APIResponse();

                Saving = true;
                // Code 0 stands in until the response replaces the result.
                result.Status = new Status { Code = 0, Message = "Request failed after initialization" };

                await StateService.SetButtonState(SaveButton, "Moving Content...", "busy", () => {
                    StateHasChanged();
                });

                // Waits one second after showing the busy label and before sending the request.
                await Task.Delay(1000);

                Console.WriteLine(CourseContent.Id.ToString() + ", " + MovingFromId + ", " + TreeComponent.SelectedId.ToString());

                // The move route takes the item Id, the current parent Id string and the selected
                // destination Id, and is called with GetAsync.
                result = await DataService.GetAsync(APIRouteService.MoveUrl(CourseContent.Id.Value, MovingFromId, MoveTreeComponent.SelectedId.Value));

                // Only a status code of 200 counts as success. Any other code goes to the error
                // branch.
                if (result.Status.Code == 200)
                {
                    await StateService.SetButtonState(SaveButton, "Content Moved", "done", () => {
                        StateHasChanged();
                    });

                    // Purges every courseContent cache entry, since the item leaves one parent and
                    // joins another. Then the outer tree reloads the course.
                    await DataService.CachePurge("courseContent");
                    await TreeComponent.ReloadCourse();

                    // Navigates to the edit page with the destination as parent and the moved item
                    // as the current page.
                    NavigationManager.NavigateTo(ClientRouteService.EditUrl(Guid.Parse(CourseId), MoveTreeComponent.SelectedId, CourseContent.Id), false);
                }
                else
                {
                    // The server message is HTML-encoded before insertion. For a code of 500 with
                    // message "x", the row reads "There was an error during save: x (500)".
                    errorMessage = "<sf-row sf-error><strong>There was an error during save:</strong> " + System.Net.WebUtility.HtmlEncode(result.Status.Message) + " (" + result.Status.Code + ")</span></sf-row>";
                    SavingError = true;

                    await StateService.SetButtonState(SaveButton, "Content Not Moved", "error", () => {
                        StateHasChanged();
                    });
                }

                // Runs after both outcomes, including success after navigation has been requested.
                // It resets the button and clears both flags so a later Save can run.
                await StateService.SetButtonState(SaveButton, () => {
                    StateHasChanged();
                });

                SavingError = false;
                Saving = false;

                StateHasChanged();
            }
        }

        private int renderLoading = 0;

        /// <summary>
        /// Runs before the base class assigns the incoming parameters. CourseContent is null
        /// afterwards only if the parent does not supply it, and the gate returns to 0 so the
        /// loading component shows.
        /// </summary>
        private void ResetNewPage()
        {
            itemTypeName = "";
            CourseContent = null;
            Loading = true;
            renderLoading = 0;
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (renderLoading == 0 || renderLoading == 1)
            {
                if (renderLoading == 0)
                {
                    StateHasChanged();
                    renderLoading = 1;
                }
                else if (renderLoading == 1)
                {
                    // Set to 2 before the awaits, so later after-renders do not repeat the lineage
                    // lookup.
                    renderLoading = 2;

                    await StateService.EnsureUserAuthenticated();
                    if (StateService.IsAuthenticated)
                    {
                        StateService.ContentLoading = false;

                        try
                        {
                            // Runtime type name of the item. It appears as-is in the heading and
                            // in lower case in the instructions.
                            itemTypeName = CourseContent.GetType().Name;

                            // Lineage is requested for the item's Id within the course given by
                            // CourseId.
                            var lineageResult = await DataService.GetAsync(APIRouteService.LineageUrl(CourseContent.Id, CourseId));

                            if (lineageResult.Status.Code == 200)
                            {
                                // Walks the entries in list order and keeps the Id of the last one
                                // seen before the item's own. For [C, S, X] with item X,
                                // MovingFromId becomes S. An empty list leaves "", and a list
                                // without X ends with the last entry's Id.
                                List<DataEntity> Lineage = (List<DataEntity>)lineageResult.Result;

                                MovingFromId = "";

                                foreach (DataEntity d in Lineage)
                                {
                                    if (d.Id == CourseContent.Id)
                                    {
                                        break;
                                    }
                                    else
                                    {
                                        MovingFromId = d.Id.ToString();
                                    }
                                }
                            }

                            Loading = false;
                        }
                        catch
                        {
                            Loading = false;
                        }

                        // Re-renders so that the tree receives the MovingFromId just found.
                        StateHasChanged();
                    }
                }
            }
        }

        public override async Task SetParametersAsync(ParameterView parameters)
        {
            ResetNewPage();
            await base.SetParametersAsync(parameters);
        }

        protected override async Task OnParametersSetAsync()
        {
            await base.OnParametersSetAsync();
        }

        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Content needs both the gate at 2 and a supplied CourseContent; otherwise the loading
            // component is shown.
            if (renderLoading == 2 && CourseContent != null)
            {
                builder.OpenComponent<SfGridComponent>(0);
                builder.AddAttribute(1, "RowGap", "2rem");
                builder.AddAttribute(2, "TabpRowGap", "2.25rem");
                builder.AddAttribute(3, "TabpColGap", "5%");
                builder.AddAttribute(4, "ChildContent", (RenderFragment)(gridBuilder =>
                {
                    gridBuilder.OpenComponent<SfGridItemComponent>(5);
                    gridBuilder.AddAttribute(6, "ChildContent", (RenderFragment)(itemBuilder =>
                    {
                        itemBuilder.OpenElement(7, "h1");
                        itemBuilder.AddContent(8, "Move ");
                        itemBuilder.AddContent(9, itemTypeName);
                        itemBuilder.AddContent(10, " “");
                        itemBuilder.AddContent(11, CourseContent.Name);
                        itemBuilder.AddContent(12, "”");
                        itemBuilder.CloseElement();

                        itemBuilder.OpenElement(13, "p");
                        itemBuilder.AddContent(14, "Navigate the categories below and choose the destination for your ");
                        itemBuilder.AddContent(15, itemTypeName.ToLower());
                        itemBuilder.AddContent(16, ".");
                        itemBuilder.CloseElement();

                        itemBuilder.OpenElement(17, "div");
                        itemBuilder.AddAttribute(18, "class", "move-tree-panel");
                        // The embedded picker receives move mode, the moving item's Id, its
                        // current parent Id, the course Id and Unpublished set to true.
                        itemBuilder.OpenComponent<CourseTreeComponent>(19);
                        itemBuilder.AddAttribute(20, "MoveMode", true);
                        itemBuilder.AddAttribute(21, "MovingId", CourseContent.Id.ToString());
                        itemBuilder.AddAttribute(22, "MovingFromId", MovingFromId);
                        itemBuilder.AddAttribute(23, "CourseId", CourseId);
                        // Guid.Parse runs during rendering, so a CourseId that is not a GUID
                        // string throws here.
                        itemBuilder.AddAttribute(24, "CurrentPageId", (Guid?)Guid.Parse(CourseId));
                        itemBuilder.AddAttribute(25, "Unpublished", true);
                        // Save relies on this capture to read the chosen destination from the
                        // picker.
                        itemBuilder.AddComponentReferenceCapture(26, value => MoveTreeComponent = (CourseTreeComponent)value);
                        itemBuilder.CloseComponent();
                        itemBuilder.CloseElement();
                    }));
                    gridBuilder.CloseComponent();

                    if (Strings.HasValue(errorMessage))
                    {
                        gridBuilder.OpenComponent<SfGridItemComponent>(27);
                        gridBuilder.AddAttribute(28, "ChildContent", (RenderFragment)(itemBuilder =>
                        {
                            // Cast to MarkupString; the server's status message is HTML-encoded
                            // before it is inserted.
                            itemBuilder.AddContent(29, (MarkupString)errorMessage);
                        }));
                        gridBuilder.CloseComponent();
                    }

                    gridBuilder.OpenComponent<SfGridItemComponent>(30);
                    gridBuilder.AddAttribute(31, "ChildContent", (RenderFragment)(itemBuilder =>
                    {
                        itemBuilder.OpenComponent<SfButtonComponent>(32);
                        // Clicks go through a lambda to Save, which applies its own destination
                        // and Saving checks.
                        itemBuilder.AddAttribute(33, "OnClickEvent", EventCallback.Factory.Create<MouseEventArgs>(this, () => Save()));
                        // Gives "error" when SavingError is set, "active" while saving, and no
                        // class otherwise.
                        itemBuilder.AddAttribute(34, "ButtonClass", SavingError ? "error" : Saving ? "active" : "");
                        itemBuilder.AddAttribute(35, "DefaultLabel", "Move Content");
                        itemBuilder.AddComponentReferenceCapture(36, value => SaveButton = (SfButtonComponent)value);
                        itemBuilder.CloseComponent();
                    }));
                    gridBuilder.CloseComponent();
                }));
                builder.CloseComponent();
            }
            else
            {
                builder.OpenComponent<LoadingComponent>(37);
                builder.AddAttribute(38, "NoPadding", true);
                builder.CloseComponent();
            }
        }
    }
}
