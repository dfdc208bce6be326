/*
 * Renders a content page's units as Blazor components looked up at runtime and records the
 * viewer's progress through them. Each unit's type name is mapped to a component, which gets a
 * callback that reports completion. The JavaScript scroll tracker can also report completion
 * through the JS-invokable method. Both paths reach CompleteUnit, which, for members, calls the
 * progress API and updates the tree's completion count. Once the current item is done, it marks
 * the next content accessible, replaces the cached lesson and notifies the parent.
 */
using Garmerio.API.Models.Content;
using Garmerio.API.Models.User;
using Garmerio.Common.Extensions;
using Garmerio.Common.Param;
using Garmerio.Components.Client.ContentBlocks;
using Garmerio.Components.Navigation;
using Garmerio.Models;
using Garmerio.Services;
using Fynydd.Halide;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using System;
using System.Threading.Tasks;

namespace Garmerio.Components.Client.LearningContent
{
    public partial class ContentViewComponent : ComponentBase
    {
        [Inject] protected NavigationManager NavigationManager { get; set; }
        [Inject] protected IStateService StateService { get; set; }
        [Inject] protected IDataService DataService { get; set; }
        [Inject] protected IAPIRouteService APIRouteService { get; set; }
        [Inject] protected IClientRouteService ClientRouteService { get; set; }
        [Inject] protected IJSRuntime JS { get; set; }
        [Parameter] public string LayoutId { get; set; }
        [Parameter] public TreeComponent TreeComponent { get; set; }
        [Parameter] public string RootId { get; set; }
        [Parameter] public EditableContent Content { get; set; }
        [Parameter] public bool PreviewMode { get; set; } = false;
        [Parameter] public EventCallback<EditableContent> ContentUpdated { get; set; }
        /// <summary>
        /// Holds the content last handed to the scroll tracker. The reference comparison in
        /// OnAfterRenderAsync keeps later renders of the same content from registering tracking
        /// again.
        /// </summary>
        protected EditableContent LastContent { get; set; }

        public void RunStateHasChanged()
        {
            this.StateHasChanged();
        }

        public string errorMessage = "";

        private async Task ResetNewPage() {
            errorMessage = "";

            await Task.FromResult((object)null);
        }

        protected string GetComponentName(UnitBase unit)
        {
            // Every "Unit" in the type name is removed, so a TextUnit resolves to
            // "Garmerio.Components.Client.ContentBlocks.TextComponent, Garmerio". The markup uses
            // this same name to read ScrollToComplete.
            return "Garmerio.Components.Client.ContentBlocks." + unit.GetType().Name.Replace("Unit", "") + "Component, Garmerio";
        }

        private RenderFragment BuildUnit(UnitBase unit, string sectionId = "")
        {
            return b =>
            {
                // If no type has the derived name, the fragment renders nothing, so a unit without
                // a matching component is silently skipped.
                Type type = Type.GetType(GetComponentName(unit));
                if (type == null)
                {
                    return;
                }
                // The attribute names are bound to parameters of the resolved component by name.
                // The fixed sequence numbers let Blazor match them up across renders.
                b.OpenComponent(0, type);
                b.AddAttribute(1, "Content", unit);
                b.AddAttribute(2, "TreeComponent", this.TreeComponent);
                b.AddAttribute(3, "OnComplete", EventCallback.Factory.Create<UnitBase>(this, OnComplete));
                b.AddAttribute(4, $"CurrentPageId", Content.Id);
                b.AddAttribute(5, $"SectionId", sectionId);
                b.CloseComponent();
            };
        }

        private async Task CompleteUnit(Guid unitId) {
            if (StateService.CurrentUser != null) {
                // Only Member users are tracked. Anonymous visitors and other user types get no
                // progress update.
                if (StateService.CurrentUser is Member) { 
                    var result = await this.DataService.GetAsync(this.APIRouteService.TrackProgressUrl((Guid)Content.Id, unitId));

                    // Only a 200 status moves the local completion state forward.
                    if (result.Status.Code == 200) {
                        TreeComponent.IncrementCompletion(this.Content.Id);
                        var item = TreeComponent.GetItemById(TreeComponent.RootContent, (Guid)TreeComponent.CurrentPageId);
                        // With NumUnits 3, for example, the unlock step runs only once the current
                        // item's CompletedUnits reads 3 or more.
                        if (item != null && item.CompletedUnits >= item.NumUnits) {
                            // Key format is "<content id>.<root id>", so the same page under
                            // different roots is cached separately.
                            var cacheKey = Content.Id.ToString() + "." + RootId.ToString();
                            ((CourseContent)Content).NextContentAccessible = true;
                            // Any existing entry is removed first so the cache ends up holding
                            // this lesson with NextContentAccessible set.
                            if (await this.StateService.CacheExists(cacheKey)) {
                                await this.StateService.CacheRemove(cacheKey);
                            } 
                            await this.StateService.CacheAdd(cacheKey, new GetResult<Lesson>() { ContentItem = ((Lesson)Content) });
                            await ContentUpdated.InvokeAsync(Content);
                        }
                    }
                }
            }
        }

        private async Task OnComplete(UnitBase unit) {
            await CompleteUnit((Guid)unit.Id);
        }

        [JSInvokable("ScrolledToUnit")]
        public async Task ScrolledToUnit(string unitId)
        {
            // Update the progress.
            SysOut.WriteLine("ScrolledToUnit() => " + unitId, true);
            // TrimStart removes every leading 'w' from the element id. Ids that are not GUIDs
            // after trimming are ignored.
            if (Identify.IsGuid(unitId.TrimStart('w'))) {
                await CompleteUnit(Guid.Parse(unitId.TrimStart('w')));
            }
        }

        /// <summary>
        /// Because the new content differs from LastContent, the next OnAfterRenderAsync registers
        /// scroll tracking for it.
        /// </summary>
        public void Refresh(EditableContent content)
        {
            this.Content = content;
            this.StateHasChanged();
        }

        protected override async Task OnAfterRenderAsync(bool firstRender) {
            if (Content != null && Content != LastContent) {
                LastContent = Content;
                // The element id is "content-" plus the converted GUID. The object reference lets
                // the script call back into ScrolledToUnit.
                await JS.InvokeVoidAsync("ScrollTracker.track",
                    "content-" + Strings.GuidToId((Guid)Content.Id),
                    DotNetObjectReference.Create(this));
            }
        }

        protected override async Task OnParametersSetAsync() {
            await base.OnParametersSetAsync();
        }

        protected override async Task OnInitializedAsync() {
            await base.OnInitializedAsync();
            await this.ResetNewPage();
        }
    }
}
