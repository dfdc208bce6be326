/*
 * Code-behind for a Blazor component that lists the saved versions of a content item and reverts
 * the item to a chosen one. When the parameters point at a different Content, OnParametersSetAsync
 * loads all of its versions into courseContentVersions and sets errorMessage when the load is
 * empty or fails. Save sends a revert request for the first selected version and moves SaveButton
 * through busy, done or error labels. On success it navigates away; on failure it shows an encoded
 * error. The Saving flag stops Save from running twice and blocks Cancel while a revert is in
 * progress.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Halide;
using Garmerio.Components.FormInput;
using Garmerio.Components.Navigation;
using Garmerio.Components.UI;
using Garmerio.Core.Models;
using Garmerio.Core.Models.Attributes;
using Garmerio.Core.Static;
using Garmerio.API.Models;
using Garmerio.API.Models.Content;
using Garmerio.API.Models.Response;
using Garmerio.API.Models.Validation;
using Garmerio.Extensions;
using Garmerio.Services;
using Garmerio.Shared.Models;
using Garmerio.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace Garmerio.Components.Backoffice.Editor
{
    public partial class CsContentVersions : ComponentBase
    {
        [Inject] protected NavigationManager NavigationManager { get; set; }
        [Inject] protected IStateService StateService { get; set; }
        [Inject] protected IDataService DataService { get; set; }
        [Inject] protected Microsoft.JSInterop.IJSRuntime JS { get; set; }
        [Inject] protected IClientRouteService ClientRouteService { get; set; }
        [Inject] protected IClientRoutes ClientRoutes { get; set; }
        [Inject] protected IAPIRouteService APIRouteService { get; set; }
        [Parameter] public string RootContentId { get; set; }
        [Parameter] public DataEntity Content { get; set; }
        [Parameter] public CsTree CsTree { get; set; }

        // Child Components/Elements
        private CsListInput VersionsList { get; set; }
        private CsButton SaveButton = new CsButton();
        /// <summary>
        /// Id of the Content whose versions were last loaded, so a re-render with the same Content
        /// does not fetch them again.
        /// </summary>
        private Guid? LastContentId { get; set; } = null;

        // Component State
        protected bool Loading { get; set; } = false;
        /// <summary>
        /// True while a revert runs; both Save and Cancel check it before doing anything.
        /// </summary>
        private bool Saving { get; set; } = false;
        private bool SavingError { get; set; } = false;
        /// <summary>
        /// Holds raw HTML markup, so API and exception messages are HTML-encoded before they are
        /// joined into it.
        /// </summary>
        public string errorMessage { get; set; } = "";

        /// <summary>
        /// Null until the first load, then replaced with a new empty list at the start of each
        /// load.
        /// </summary>
        private List<DataEntity> courseContentVersions { get; set; } = null;

        // Revert to the selected version
        protected async Task Save()
        {
            // The null-conditional covers a list component that is not yet attached, and an empty
            // selection gets a prompt instead of an API call.
            if(VersionsList?.Value == null || !VersionsList.Value.Any())
                errorMessage = "<div cs-row sf-error><strong>Please choose a version.</strong></span><div>";
            else if(!Saving)
            {
                var apiResponse = new APIResponse();
                Saving = true;
                // Failure status that the response from GetAsync overwrites.
                apiResponse.Status = new Status() { Code = 0, Message = "Request failed after initialization" };
                await StateService.SetButtonState(SaveButton, "Reverting Content...", "busy", () => StateHasChanged());
                await Task.Delay(1000);
                // Only the first selected value is sent; Content.Id.Value throws if the Id is
                // null.
                apiResponse = await DataService.GetAsync(APIRouteService.RevertToVersionUrl(Content.Id.Value, VersionsList.Value.First()));
                if (apiResponse.Status.Code == 200)
                {
                    await StateService.SetButtonState(SaveButton, "Content Reverted", "done", () => StateHasChanged());
                    await StateService.ClearSettingsCache(Content.GetType());
                    // Reads the "ret" query parameter of the current route and passes it through
                    // LocalUrl.
                    var ret = ClientRouteService.LocalUrl(ClientRouteService.GetQueryParam(ClientRouteService.FullCurrentRoute, "ret"));
                    // Reverting a Course purges the "courseContent" cache and reloads the whole
                    // tree before returning to the edit URL.
                    if (Content is Course)
                    {
                        await DataService.CachePurge("courseContent");
                        if (CsTree != null)
                            await CsTree.Reload();
                        NavigationManager.NavigateTo(ClientRoutes.GetEditUrl(Content, RootContentId)); 
                    }
                    else
                    {
                        if (CsTree != null)
                        {
                            // For other content, the node's parent is found through ParentId, then
                            // the node is removed and the parent re-synced; casting a null
                            // ParentId to Guid throws.
                            if (CsTree.GetItemById(CsTree.RootContent, (Guid)Content.Id) != null)
                            {
                                var parent = CsTree.GetItemById(CsTree.RootContent, (Guid)CsTree.GetItemById(CsTree.RootContent, (Guid)Content.Id).ParentId);
                                if (parent != null)
                                {
                                    CsTree.DeleteItemByContentId(CsTree.RootContent, (Guid)Content.Id, null);
                                    await CsTree.RunSync(parent.Id);
                                }
                            }
                        }
                        // Types marked with SettingsObject return to ret when it has a value;
                        // anything else goes to its edit URL. For example, a settings type with
                        // ret "/x" goes to "/x", while a plain page ignores ret.
                        NavigationManager.NavigateTo(Content.GetType().GetCustomAttribute<SettingsObject>() != null && ret.HasValue() ? ret : ClientRoutes.GetEditUrl(Content, RootContentId));
                    }
                }
                else
                {
                    errorMessage = "<div cs-row sf-error><strong>There was an error during save:</strong> " + System.Net.WebUtility.HtmlEncode(apiResponse.Status.Message) + " (" + apiResponse.Status.Code + ")</span><div>";
                    SavingError = true;
                    await StateService.SetButtonState(SaveButton, "Content Not Reverted", "error", () => StateHasChanged());
                }
                // Leaves the done or error label visible for about a second before the button is
                // reset, and runs even after NavigateTo.
                await Task.Delay(1000);
                await StateService.SetButtonState(SaveButton, () => StateHasChanged());
                // Flags are cleared on both the success and the error path so a later Save can
                // run.
                SavingError = false;
                Saving = false;
                StateHasChanged();
            }            
        }

        // Back to course editor
        protected async Task Cancel()
        {
            if (!Saving)
            {
                var ret = ClientRouteService.LocalUrl(ClientRouteService.GetQueryParam(ClientRouteService.FullCurrentRoute, "ret"));
                // Unlike Save, this falls back to the edit URL only when ret is null, not when it
                // is empty.
                NavigationManager.NavigateTo(ret ?? ClientRoutes.GetEditUrl(Content, RootContentId));  
            }
            // Awaits an already completed task; the method does no asynchronous work of its own.
            await Task.FromResult(true);
        }

        // After component finishes binding its input params.
        protected override async Task OnParametersSetAsync()
        {
           await base.OnParametersSetAsync();

            // Loads only when Content is set, its Id differs from the last loaded one, and
            // RootContentId is a GUID; otherwise the previous list stays.
            if (Content != null && LastContentId != Content.Id && RootContentId.IsGuid()) // When "Content" container has changed
            {
                LastContentId = Content.Id;
                Loading = true;
                errorMessage = "";
                courseContentVersions = new List<DataEntity>();
                try
                {
                    var timer = new StopWatch();
                    timer.Start();
                    var queries = new Dictionary<string, object> { { "total", "all" } };
                    var apiResponse = await DataService.GetAsync(APIRouteService.VersionsUrl(Content.Id), queries);
                    if (apiResponse.Status.Code == 200)
                    {
                        // A Result of any other type throws InvalidCastException, which the catch
                        // below turns into an error message.
                        var output = (List<DataEntity>)apiResponse.Result;
                        if (output != null && output.Any())
                            foreach (var o in output)
                                courseContentVersions.Add(o);
                        if (!courseContentVersions.Any())
                            errorMessage = "<div cs-row sf-error>No content versions were found.<div>";
                        timer.Stop();
                        // Load time is written to the console only on the success path.
                        Console.WriteLine("Versions loaded in " + timer.GetTime<int>() + " ms");
                    }
                    else
                        errorMessage = "<div cs-row sf-error>Course versions could not be loaded (" + apiResponse.Status.Code + "; " + System.Net.WebUtility.HtmlEncode(apiResponse.Status.Message) + ").<div>";
                }
                catch(Exception e)
                {
                    errorMessage = "<div cs-row sf-error>Course versions could not be loaded (" + System.Net.WebUtility.HtmlEncode(e.Message) + ").<div>";
                }
                // Cleared after success, an error status or an exception alike.
                Loading = false;
            }
        }
    }
}
