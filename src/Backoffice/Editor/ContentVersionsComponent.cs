/*
 * Blazor component that lists the saved versions of a content item and reverts the item to the
 * version the user picks. When the parameters bring a new content id, OnParametersSetAsync fetches
 * all versions into courseContentVersions. BuildRenderTree then draws a grid with three cells: a
 * radio list of those versions, newest first; an error cell that appears only when there is an
 * error; and the buttons. Save reads the selected version through the captured VersionsList
 * reference, calls the revert endpoint, refreshes the tree and navigates back to the edit page,
 * while Cancel only navigates back. The Saving and SavingError flags are shared by Save and
 * BuildButtons to block repeat submits and set the button classes.
 */
using Garmerio.Components.FormInput;
using Garmerio.Components.Navigation;
using Garmerio.Components.UI;
using Garmerio.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Garmerio.API.Models.Content;
using System.Threading.Tasks;
using System.Collections.Generic;
using Garmerio.Core.Models;
using Garmerio.Models;
using Garmerio.API.Models.Response;
using System;
using Fynydd.Halide;
using System.Linq;

namespace Garmerio.Components.Backoffice.Editor
{
    public class ContentVersionsComponent : ComponentBase
    {
        /// <summary>
        /// These are passed to Temporal.DateFormat to render the date part and the time part of
        /// each version label.
        /// </summary>
        private const Fynydd.Halide.Constants.DateFormats VersionDateFormat = (Fynydd.Halide.Constants.DateFormats)4;
        private const Fynydd.Halide.Constants.DateFormats VersionTimeFormat = (Fynydd.Halide.Constants.DateFormats)17;

        [Inject]
        protected NavigationManager NavigationManager { get; set; }
        [Inject]
        protected IStateService StateService { get; set; }
        [Inject]
        protected IDataService DataService { get; set; }
        [Inject]
        protected IJSRuntime JS { get; set; }
        [Inject]
        protected IClientRouteService ClientRouteService { get; set; }
        [Inject]
        protected IAPIRouteService APIRouteService { get; set; }
        [Parameter]
        public string RootContentId { get; set; }
        [Parameter]
        public EditableContent Content { get; set; }
        [Parameter]
        public TreeComponent TreeComponent { get; set; }

        /// <summary>
        /// Set by the reference capture in BuildVersionsContent and null until the radio list has
        /// rendered, which is why Save reads it with a null-conditional.
        /// </summary>
        private SfRadioListComponent VersionsList { get; set; }
        /// <summary>
        /// The initial instance is replaced by the reference capture in BuildButtons, and Save
        /// passes it to StateService.SetButtonState to change its label and state.
        /// </summary>
        private SfButtonComponent SaveButton = new SfButtonComponent();
        /// <summary>
        /// Rendered as raw markup through MarkupString, so it must hold HTML; an empty string hides
        /// the error cell.
        /// </summary>
        public string errorMessage { get; set; } = "";


        /// <summary>
        /// Remembers which content id the versions were last loaded for, so re-rendering with the
        /// same Content does not fetch them again.
        /// </summary>
        private Guid? LastContentId { get; set; }
        protected bool Loading { get; set; } = false;
        private bool Saving { get; set; } = false;
        private bool SavingError { get; set; } = false;
        /// <summary>
        /// Replaced by an empty list at the start of each load, then filled with the fetched
        /// versions.
        /// </summary>
        private List<DataEntity> courseContentVersions { get; set; }

        protected async Task Save()
        {
            // With no selection, Save shows an error and returns before touching Saving.
            if (VersionsList?.Value == null)
            {
                errorMessage = "<sf-row sf-error><strong>Please choose a version.</strong></span></sf-row>";
                return;
            }
            // While a revert is in flight, further clicks are ignored.
            if (!Saving)
            {
                APIResponse ar = new APIResponse();
                Saving = true;
                ar.Status = new Status() { Code = 0, Message = "Request failed after initialization" };
                await StateService.SetButtonState(SaveButton, "Reverting Content...", "busy", () => { StateHasChanged(); });
                await Task.Delay(1000);
                // Content.Id is cast to Guid, and the selected radio value, which is the version
                // number, picks the target version.
                ar = await DataService.GetAsync(APIRouteService.RevertToVersionUrl((Guid)Content.Id, VersionsList.Value));
                if (ar.Status.Code == 200)
                {
                    await StateService.SetButtonState(SaveButton, "Content Reverted", "done", () => { StateHasChanged(); });
                    // For a course, the courseContent cache is purged and the whole tree is
                    // reloaded before returning to the course's own edit page.
                    if (Content is Course)
                    {
                        await DataService.CachePurge("courseContent");
                        if (TreeComponent != null)
                        {
                            await TreeComponent.Reload();
                        }

                        NavigationManager.NavigateTo(ClientRouteService.EditUrl((Guid)Content.Id), false);
                    }
                    else
                    {
                        // Reload tree attached to to parent course
                        if (TreeComponent != null)
                        {
                            // For a child item that is still in the tree, it looks up the item's
                            // parent, removes the item and resyncs the parent so that branch is
                            // rebuilt from fresh data.
                            if (TreeComponent.GetItemById(TreeComponent.RootContent, (Guid)Content.Id) != null)
                            {
                                // The item is looked up again to read its ParentId, which is cast
                                // to Guid.
                                TreeItem parentItem = TreeComponent.GetItemById(TreeComponent.RootContent, (Guid)TreeComponent.GetItemById(TreeComponent.RootContent, (Guid)Content.Id).ParentId);
                                if (parentItem != null)
                                {
                                    TreeComponent.DeleteItemByContentId(TreeComponent.RootContent, (Guid)Content.Id);
                                    await TreeComponent.RunSync(parentItem.Id);
                                }
                            }
                        }

                        // Returns to the edit page addressed by the root, the parent and the item.
                        NavigationManager.NavigateTo(ClientRouteService.EditUrl(Guid.Parse(RootContentId), Content.ParentId, Content.Id), false);
                    }
                }
                else
                {
                    // The server message is HtmlEncoded because errorMessage is rendered as
                    // markup, and the status code follows it; for example, code 500 with message
                    // "Oops" ends in "Oops (500)".
                    errorMessage = $"<sf-row sf-error><strong>There was an error during save:</strong> {System.Net.WebUtility.HtmlEncode(ar.Status.Message)} ({ar.Status.Code})</span></sf-row>";
                    SavingError = true;
                    await StateService.SetButtonState(SaveButton, "Content Not Reverted", "error", () => { StateHasChanged(); });
                }

                // On both success and failure, the done or error label stays up for about a second
                // before the button and both flags are reset.
                await Task.Delay(1000);
                await StateService.SetButtonState(SaveButton, () => { StateHasChanged(); });
                SavingError = false;
                Saving = false;
                StateHasChanged();
            }
        }

        protected async Task Cancel()
        {
            if (!Saving)
            {
                // When Content is the root itself, null is passed as the item id so the edit URL
                // points at the root. This is an ordinal string comparison, so it matches only
                // when RootContentId is in the same form that Guid.ToString produces.
                NavigationManager.NavigateTo(ClientRouteService.EditUrl(Guid.Parse(RootContentId), Content.ParentId, Content.Id.ToString() == RootContentId ? null : Content.Id), false);
            }

            await Task.CompletedTask;
        }

        protected override async Task OnParametersSetAsync()
        {
            await base.OnParametersSetAsync();
            if (Content != null)
            {
                // Versions reload only when the content id changes and RootContentId is a valid
                // Guid. LastContentId is set before the await, so a second parameter pass for the
                // same id does not start another fetch.
                if (LastContentId != Content.Id && Identify.IsGuid(RootContentId))
                {
                    LastContentId = Content.Id;
                    Loading = true;
                    errorMessage = "";
                    courseContentVersions = new List<DataEntity>();
                    APIResponse ar = new APIResponse();
                    ar.Status = new Status() { Code = 0, Message = "Request failed after initialization" };

                    try
                    {
                        StopWatch timer = new StopWatch();
                        timer.Start();

                        Dictionary<string, object> versionParams = new Dictionary<string, object>() { { "total", "all" } };
                        ar = await DataService.GetAsync(APIRouteService.VersionsUrl(Content.Id), versionParams);

                        if (ar.Status.Code == 200)
                        {
                            // The explicit cast throws if Result is not a List<DataEntity>; that
                            // exception is caught below and shown as a load error.
                            List<DataEntity> versions = (List<DataEntity>)ar.Result;
                            if (versions != null && versions.Any())
                            {
                                foreach (var version in versions)
                                {
                                    courseContentVersions.Add(version);
                                }
                            }
                            // A null or empty result leaves the list empty and produces the "not
                            // found" message.
                            if (!courseContentVersions.Any())
                            {
                                errorMessage = "<sf-row sf-error>No content versions were found.</sf-row>";
                            }

                            timer.Stop();
                            // Logs the load time in milliseconds to the console.
                            Console.WriteLine($"Versions loaded in {timer.GetTime<int>()} ms");
                        }
                        else
                        {
                            errorMessage = $"<sf-row sf-error>Course versions could not be loaded ({ar.Status.Code}; {System.Net.WebUtility.HtmlEncode(ar.Status.Message)}).</sf-row>";
                        }
                    }
                    catch (Exception ex)
                    {
                        // The exception message is shown in the error cell, and Loading is still
                        // cleared below.
                        errorMessage = $"<sf-row sf-error>Course versions could not be loaded ({ex.Message}).</sf-row>";
                    }

                    // The component re-renders after OnParametersSetAsync completes, replacing the
                    // loading indicator with the list or a message.
                    Loading = false;
                }
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Nothing renders until Content is supplied.
            if (Content == null)
            {
                return;
            }

            // Sequence numbers are fixed literals, so the diff can match frames between renders.
            // The numbers used in the helper methods fill the gaps between the grid's own numbers.
            builder.OpenComponent<SfGridComponent>(0);
            builder.AddAttribute(1, "RowGap", "2rem");
            builder.AddAttribute(2, "TabpRowGap", "2.25rem");
            builder.AddAttribute(3, "TabpColGap", "5%");
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(gridBuilder =>
            {
                gridBuilder.OpenComponent<SfGridItemComponent>(5);
                gridBuilder.AddAttribute(6, "ChildContent", (RenderFragment)BuildVersionsContent);
                gridBuilder.CloseComponent();

                // The error cell is added only when errorMessage is non-empty.
                if (Strings.HasValue(errorMessage))
                {
                    gridBuilder.OpenComponent<SfGridItemComponent>(19);
                    gridBuilder.AddAttribute(20, "ChildContent", (RenderFragment)(errorBuilder =>
                    {
                        errorBuilder.AddContent(21, (MarkupString)errorMessage);
                    }));
                    gridBuilder.CloseComponent();
                }

                gridBuilder.OpenComponent<SfGridItemComponent>(22);
                gridBuilder.AddAttribute(23, "TabpColStart", "0");
                gridBuilder.AddAttribute(24, "TabpColEnd", "2");
                gridBuilder.AddAttribute(25, "ChildContent", (RenderFragment)BuildButtons);
                gridBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Builds the heading, then a loading indicator, a "none found" note or the radio list of
        /// versions.
        /// </summary>
        private void BuildVersionsContent(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(7, "<h1>Revert to Past Version</h1>\n");
            builder.AddMarkupContent(8, "<p>Select a version below and click the save button to revert your current version to that state.</p>");

            if (Loading)
            {
                builder.OpenComponent<LoadingComponent>(9);
                builder.CloseComponent();
                return;
            }

            if (!courseContentVersions.Any())
            {
                builder.AddMarkupContent(18, "<p>No versions were found</p>");
                return;
            }

            string contentName = Content.Name ?? "";
            Dictionary<string, object> radios = new Dictionary<string, object>();
            int index = 1;

            // Versions are ordered newest first by DateCreated, so index 1 is the newest version;
            // it is bolded and labelled Current Version.
            foreach (DataEntity version in courseContentVersions.OrderByDescending(c => c.DateCreated))
            {
                // LastUpdated is treated as UTC and converted to local time for display.
                DateTime updated = Temporal.DateTimeAsUtc(version.LastUpdated.Value).ToLocalTime();
                bool isCurrent = index == 1;

                // For example, a second, non-current version saved by a named user that was once
                // published gets "2. date (time) — name — Published". A check icon is appended
                // when its number equals Content.PublishedVersion.
                string label = string.Format("{0}{1}. {2}{3} ({4}){5}{6}{7}{8}",
                    isCurrent ? "<strong>" : "",
                    index,
                    isCurrent ? "Current Version <i class=\"far fa-long-arrow-alt-right\"></i> " : "",
                    Temporal.DateFormat(updated, VersionDateFormat),
                    Temporal.DateFormat(updated, VersionTimeFormat),
                    version.VersionSavedByUser != null ? " &mdash; " + ((Garmerio.API.Models.User.User)(object)version.VersionSavedByUser).FullName : "",
                    version.VersionEverPublished ? " &mdash; <strong>Published</strong>" : "",
                    isCurrent ? "</strong>" : "",
                    Content.PublishedVersion == version.Version ? " <i class=\"fas fa-check-circle\"></i>" : "");

                // The label is the dictionary key and the version number is the value. Every label
                // contains its own index, so Add never meets a duplicate key.
                radios.Add(label, version.Version);
                index++;
            }

            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "version-list");
            builder.OpenComponent<SfRadioListComponent>(12);
            // The list heading is the content name followed by a check icon if the content is
            // published, or an edit icon if it is not.
            builder.AddAttribute(13, "Label", contentName + (Content.Published ? " <i class='fas fa-check-circle'></i>" : "<i class='fas fa-pen-square'></i>"));
            builder.AddAttribute(14, "Radios", radios);
            builder.AddAttribute(15, "Required", true);
            builder.AddAttribute(16, "RequiredText", "You must choose a version");
            // This capture is what gives Save access to the selected value.
            builder.AddComponentReferenceCapture(17, value => VersionsList = (SfRadioListComponent)value);
            builder.CloseComponent();
            builder.CloseElement();
        }

        private void BuildButtons(RenderTreeBuilder builder)
        {
            builder.OpenComponent<SfButtonComponent>(26);
            builder.AddAttribute(27, "OnClickEvent", EventCallback.Factory.Create<MouseEventArgs>(this, Save));
            // SavingError takes precedence over Saving, so a failed revert shows the error class
            // instead of active.
            builder.AddAttribute(28, "ButtonClass", SavingError ? "error" : Saving ? "active" : "");
            builder.AddAttribute(29, "DefaultLabel", "Revert to Version");
            builder.AddComponentReferenceCapture(30, value => SaveButton = (SfButtonComponent)value);
            builder.CloseComponent();

            builder.AddMarkupContent(31, "\n");

            builder.OpenComponent<SfButtonComponent>(32);
            builder.AddAttribute(33, "OnClickEvent", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
            // Cancel is styled disabled while saving, and Cancel itself also does nothing while
            // Saving is set.
            builder.AddAttribute(34, "ButtonClass", Saving ? "disabled" : "");
            builder.AddAttribute(35, "DefaultLabel", "Cancel");
            builder.CloseComponent();
        }
    }
}
