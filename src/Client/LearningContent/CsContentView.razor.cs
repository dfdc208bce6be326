/*
 * Renders one content page as a grid. In preview mode the grid shows a publish-status banner
 * first, then the page's units, then any error message. The units come from whichever property of
 * the content object reflection identifies as a unit collection. They are sorted by SortOrder.
 * Section and course-complete units get dedicated block components, and other units are mapped to
 * block types by naming convention. Completion events from any block pass through OnComplete to
 * the UnitCompleted callback as the unit's Guid. OnAfterRenderAsync compares Content with
 * LastContent to trigger one extra render whenever a different content object arrives.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Garmerio.API.Models.Content;
using Garmerio.Components.Client.ContentBlocks;
using Garmerio.Components.Navigation;
using Garmerio.Services;
using Halide;
using Microsoft.JSInterop;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Garmerio.API.Models.User;
using Garmerio.Components.UI;

namespace Garmerio.Components.Client.LearningContent
{
    public class CsContentView : ComponentBase
    {
        [Inject] protected NavigationManager NavigationManager { get; set; }
        [Inject] protected IStateService StateService { get; set; }
        [Inject] protected IDataService DataService { get; set; }
        [Inject] protected IAPIRouteService APIRouteService { get; set; }
        [Inject] protected IClientRouteService ClientRouteService { get; set; }
        [Inject] protected IJSRuntime JS { get; set; }

        /// <summary>
        /// Cleared during initialisation by ResetNewPage. When it has a value, BuildGridContent
        /// writes it into the page as raw markup rather than encoded text.
        /// </summary>
        public string errorMessage = "";
          
        [Parameter] public string LayoutId { get; set; }
        [Parameter] public CsTree CsTree { get; set; }

        [Parameter] public string RootId { get; set; }
        [Parameter] public EditableContent Content { get; set; }
        [Parameter] public bool PreviewMode { get; set; } = false;
        [Parameter] public EventCallback<Guid> UnitCompleted { get; set; }
        [Parameter] public string CssClass { get; set; }
        [Parameter] public bool Active { get; set; }

        /// <summary>
        /// Holds the content object seen at the end of the last render, so OnAfterRenderAsync can
        /// tell when Content has been swapped.
        /// </summary>
        protected EditableContent LastContent { get; set; }
        /// <summary>
        /// StateHasChanged is protected on ComponentBase, so this public wrapper is how code
        /// holding a reference to this component can request a re-render.
        /// </summary>
        public void RunStateHasChanged()
        {
            this.StateHasChanged();
        }

        private async Task ResetNewPage()
        {
            errorMessage = "";

            await Task.CompletedTask;
        }

        protected string GetComponentName(UnitBase unit)
        {
            // Maps a unit type to its block component by naming convention, e.g. TextUnit becomes
            // "Garmerio.Components.Client.ContentBlocks.CsTextBlock, Garmerio". Replace strips
            // every "Unit" in the name, not just the suffix.
            string unitType = unit.GetType().Name.Replace("Unit", "");
            return "Garmerio.Components.Client.ContentBlocks.Cs" + unitType + "Block, Garmerio";
        }

        /// <summary>
        /// Returns a deferred fragment, so the block type is resolved only when the fragment
        /// renders. The target block must declare parameters with exactly these names. The
        /// PreviewMode argument shadows the component property of the same name.
        /// </summary>
        private RenderFragment BuildUnit(UnitBase unit, bool PreviewMode = false, string sectionId = "")
        {
            RenderFragment output = delegate (RenderTreeBuilder b)
            {
                // Type.GetType with an assembly-qualified name returns null when no such type is
                // found, so a unit without a matching block renders nothing instead of failing.
                Type blockType = Type.GetType(GetComponentName(unit));
                if (blockType == null)
                {
                    return;
                }
                b.OpenComponent(0, blockType);
                b.AddAttribute(1, "Content", unit);
                b.AddAttribute(2, "CsTree", CsTree);
                b.AddAttribute(3, "OnComplete", EventCallback.Factory.Create<UnitBase>(this, OnComplete));
                b.AddAttribute(4, "CurrentPageId", this.Content.Id);
                b.AddAttribute(5, "SectionId", sectionId);
                b.AddAttribute(6, "PreviewMode", PreviewMode);
                b.CloseComponent();
            };
            return output;
        }

        /// <summary>
        /// Requires the unit to carry an Id, because Value on an empty Guid? throws
        /// InvalidOperationException.
        /// </summary>
        private async Task OnComplete(UnitBase unit)
        {
            await this.UnitCompleted.InvokeAsync(unit.Id.Value);
        }

        /// <summary>
        /// Sets Content directly, outside the parameter flow, and re-renders. A later parameter
        /// update from the parent replaces this value.
        /// </summary>
        public void Refresh(EditableContent content)
        {
            this.Content = content;
            StateHasChanged();
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            await base.OnAfterRenderAsync(firstRender);

            // Example: the first render has Content A and LastContent null, so LastContent becomes
            // A and one more render is queued. On that render the two match and nothing further is
            // queued, which stops the loop.
            if (this.Content != null && (this.Content != this.LastContent))
            {
                LastContent = this.Content;
                StateHasChanged();
            }
        }

        protected override async Task OnParametersSetAsync()
        {
            await base.OnParametersSetAsync();
        }

        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();

            // Runs before the first render, so the page starts without a stale error.
            await ResetNewPage();
        }

        /// <summary>
        /// Builds the tree by hand. The sequence numbers are fixed constants per call site so the
        /// renderer can diff frames between renders. The outer div always renders; the grid appears
        /// only when Content exists and has an Id.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "cs-content-view", true);
            builder.AddAttribute(2, "class", CssClass);
            builder.AddMarkupContent(3, "\r\n");

            if (Content != null && Content.Id.HasValue)
            {
                // Supplies the audience noun used in the publish-status sentences.
                string memberName = StateService.GetContentName(typeof(Member), false);
                // Picks a public generic property whose first type argument is UnitBase or derives
                // from it, such as a List<TextUnit>. If several match, the first one returned by
                // GetProperties is used. When none match, unitsProperty is null and no units are
                // drawn.
                PropertyInfo unitsProperty = Content.GetType().GetProperties().FirstOrDefault(p =>
                    p.PropertyType.IsGenericType &&
                    (p.PropertyType.GetGenericArguments()[0] == typeof(UnitBase) ||
                     p.PropertyType.GetGenericArguments()[0].IsSubclassOf(typeof(UnitBase))));

                builder.AddContent(4, "    ");
                builder.OpenComponent<CsGrid>(5);
                builder.AddAttribute(6, "Id", "content-" + Strings.GuidToId(Content.Id));
                // The lambda captures memberName and unitsProperty so they are computed once per
                // render rather than inside the grid's child content.
                builder.AddAttribute(7, "ChildContent", (RenderFragment)(grid => BuildGridContent(grid, memberName, unitsProperty)));
                builder.CloseComponent();
                builder.AddMarkupContent(88, "\r\n");
            }

            builder.CloseElement();
        }

        /// <summary>
        /// Emits up to three grid items in a fixed order: publish status, units, error message.
        /// </summary>
        private void BuildGridContent(RenderTreeBuilder builder, string memberName, PropertyInfo unitsProperty)
        {
            builder.AddMarkupContent(8, "\r\n");

            // Example in preview mode: an unpublished item shows the banner, a published item with
            // pending changes shows it, and a published item with no pending changes does not.
            if (PreviewMode && (!Content.Published || Content.PublishedChangesPending))
            {
                builder.AddContent(9, "        ");
                builder.OpenComponent<CsGridItem>(10);
                builder.AddAttribute(11, "ChildContent", (RenderFragment)(item => BuildPublishStatus(item, memberName)));
                builder.CloseComponent();
                builder.AddMarkupContent(32, "\r\n");
            }

            builder.AddMarkupContent(33, "\r\n");

            if (unitsProperty != null)
            {
                // Read at render time from the current Content. A null collection skips the units
                // item entirely.
                object units = unitsProperty.GetValue(Content);

                if (units != null)
                {
                    builder.AddContent(34, "                ");
                    builder.OpenComponent<CsGridItem>(35);
                    builder.AddAttribute(36, "ChildContent", (RenderFragment)(item => BuildUnits(item, units)));
                    builder.CloseComponent();
                    builder.AddMarkupContent(78, "\r\n");
                }
            }

            builder.AddMarkupContent(79, "\r\n");

            if (Strings.HasValue(errorMessage))
            {
                builder.AddContent(80, "            ");
                builder.OpenComponent<CsGridItem>(81);
                builder.AddAttribute(82, "ChildContent", (RenderFragment)(item =>
                {
                    item.AddMarkupContent(83, "\r\n                ");
                    // The cast to MarkupString inserts any HTML in errorMessage as markup.
                    item.AddContent(84, (MarkupString)errorMessage);
                    item.AddMarkupContent(85, "\r\n            ");
                }));
                builder.CloseComponent();
                builder.AddMarkupContent(86, "\r\n");
            }

            builder.AddContent(87, "    ");
        }

        private void BuildPublishStatus(RenderTreeBuilder builder, string memberName)
        {
            builder.AddMarkupContent(12, "\r\n            ");
            builder.OpenElement(13, "div");
            // The CSS suffix is "published" when VersionPublished is true. Otherwise it is
            // "pending" when changes are pending, or nothing. Example: VersionPublished false with
            // pending changes gives "unit-publish-status pending".
            builder.AddAttribute(14, "class", "unit-publish-status " + (Content.VersionPublished ? "published" : Content.PublishedChangesPending ? "pending" : ""));
            builder.AddMarkupContent(15, "\r\n");

            if (Content.Published)
            {
                builder.AddContent(16, "                    ");
                builder.OpenElement(17, "div");
                builder.AddMarkupContent(18, "This item is <i class=\"fas fa-check-circle\"></i> ");
                builder.AddMarkupContent(19, "<strong>published</strong>");
                // For a published item, the sentence ends with either the pending-changes note or
                // the live-for audience phrase, never both.
                builder.AddContent(20, Content.PublishedChangesPending
                    ? new MarkupString(" but these <i class=\"far fa-check-circle\"></i> <strong>changes are pending</strong>")
                    : new MarkupString(" and live for " + Strings.PluralizeNoun(memberName.ToLower(), 0)));
                builder.AddContent(21, ".");
                builder.CloseElement();
                builder.AddMarkupContent(22, "\r\n");
            }
            else
            {
                builder.AddContent(23, "                    ");
                builder.OpenElement(24, "div");
                builder.AddMarkupContent(25, "This item is <i class=\"fas fa-pen-square\"></i> ");
                builder.AddMarkupContent(26, "<strong>not yet published</strong> and is hidden from ");
                // Uses the lowered member name passed through Strings.PluralizeNoun with a count
                // of 0, as in the published branch.
                builder.AddContent(27, Strings.PluralizeNoun(memberName.ToLower(), 0));
                builder.AddContent(28, ".");
                builder.CloseElement();
                builder.AddMarkupContent(29, "\r\n");
            }

            builder.AddContent(30, "            ");
            builder.CloseElement();
            builder.AddMarkupContent(31, "\r\n        ");
        }

        /// <summary>
        /// Each element of the collection must be a UnitBase, because the foreach casts every item
        /// through the non-generic IEnumerable.
        /// </summary>
        private void BuildUnits(RenderTreeBuilder builder, object units)
        {
            builder.AddMarkupContent(37, "\r\n\r\n");

            List<UnitBase> unitList = new List<UnitBase>();

            foreach (UnitBase item in (IEnumerable)units)
            {
                unitList.Add(item);
            }

            // OrderBy is a stable sort, so units with equal SortOrder keep their order from the
            // collection.
            List<UnitBase> sortedUnits = unitList.OrderBy(o => o.SortOrder).ToList();
            // After the first SectionUnit, plain units are no longer drawn here, though later
            // sections and course-complete units still are. Example: Text, Section, Image,
            // CourseComplete renders Text directly, the section block, no Image, and the
            // course-complete block.
            bool hasSection = false;

            for (int index = 0; index < sortedUnits.Count; index++)
            {
                if (sortedUnits[index] is SectionUnit section)
                {
                    hasSection = true;

                    builder.AddContent(38, "                            ");
                    builder.OpenComponent<CsSectionBlock>(39);
                    builder.AddAttribute(40, "OnComplete", EventCallback.Factory.Create<UnitBase>(this, OnComplete));
                    // The section block receives both its own position and the full sorted list,
                    // rather than only its own unit.
                    builder.AddAttribute(41, "Index", index);
                    builder.AddAttribute(42, "CsTree", CsTree);
                    builder.AddAttribute(43, "CurrentPageId", Content.Id);
                    builder.AddAttribute(44, "Content", Content);
                    builder.AddAttribute(45, "Section", section);
                    builder.AddAttribute(46, "PreviewMode", PreviewMode);
                    builder.AddAttribute(47, "UnitList", sortedUnits);
                    builder.CloseComponent();
                    builder.AddMarkupContent(48, "\r\n");
                }
                else if (sortedUnits[index] is CourseCompleteUnit courseComplete)
                {
                    builder.AddContent(49, "                            ");
                    builder.OpenComponent<CsCourseCompleteBlock>(50);
                    builder.AddAttribute(51, "Content", courseComplete);
                    builder.AddAttribute(52, "CsTree", CsTree);
                    builder.AddAttribute(53, "CurrentPageId", Content.Id);
                    builder.CloseComponent();
                    builder.AddMarkupContent(54, "\r\n");
                }
                else if (!hasSection)
                {
                    UnitBase unit = sortedUnits[index];
                    Type blockType = Type.GetType(GetComponentName(unit));
                    // Every block type found must expose a public static bool ScrollToComplete
                    // field, which FlattenHierarchy also finds on a base class. Example: outside
                    // preview mode, a block whose field is true gets "unit scroll"; in preview
                    // mode it gets "unit"; an unresolved type gets an empty class.
                    string trackingClass = blockType != null
                        ? "unit" + (!PreviewMode && (bool)blockType.GetField("ScrollToComplete", BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy).GetValue(null) ? " scroll" : "")
                        : "";
                    // Both Ids are required here because Value is read directly. They become the
                    // div's id and contentid attributes.
                    string unitId = Strings.GuidToId(unit.Id.Value);
                    string contentId = Strings.GuidToId(Content.Id.Value);

                    // Both branches emit the same div. The scrollable one wraps it in CsScroll,
                    // and its different sequence numbers keep the two shapes distinct when the
                    // renderer diffs them.
                    if (unit.Scrollable)
                    {
                        builder.AddContent(55, "                                ");
                        builder.OpenComponent<CsScroll>(56);
                        builder.AddAttribute(57, "ChildContent", (RenderFragment)(scroll =>
                        {
                            scroll.AddMarkupContent(58, "\r\n                                    ");
                            scroll.OpenElement(59, "div");
                            scroll.AddAttribute(60, "id", unitId);
                            scroll.AddAttribute(61, "contentid", contentId);
                            scroll.AddAttribute(62, "class", trackingClass);
                            scroll.AddMarkupContent(63, "\r\n                                        ");
                            // Units rendered here are outside any section, so the block receives
                            // an empty SectionId.
                            scroll.AddContent(64, BuildUnit(unit, PreviewMode, ""));
                            scroll.AddMarkupContent(65, "\r\n                                    ");
                            scroll.CloseElement();
                            scroll.AddMarkupContent(66, "\r\n                                ");
                        }));
                        builder.CloseComponent();
                        builder.AddMarkupContent(67, "\r\n");
                    }
                    else
                    {
                        builder.AddContent(68, "                            ");
                        builder.OpenElement(69, "div");
                        builder.AddAttribute(70, "id", unitId);
                        builder.AddAttribute(71, "contentid", contentId);
                        builder.AddAttribute(72, "class", trackingClass);
                        builder.AddMarkupContent(73, "\r\n                                ");
                        builder.AddContent(74, BuildUnit(unit, PreviewMode, ""));
                        builder.AddMarkupContent(75, "\r\n                            ");
                        builder.CloseElement();
                        builder.AddMarkupContent(76, "\r\n");
                    }
                }
            }

            builder.AddMarkupContent(77, "\r\n                ");
        }
    }
}
