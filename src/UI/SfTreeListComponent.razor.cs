/*
 * Renders a navigation tree in which each top-level branch becomes an SfTreeListItemComponent.
 * Each one receives the current page, the depth limit, the reload flag and both callbacks. Before
 * the render that follows a parameter update, OnParametersSetAsync finds the item whose ContentId
 * equals CurrentPageId. It then sets Expanded on that item and its chain of parents, changing the
 * same SfTreeListItem objects the children receive. BuildRenderTree shows a spinner while there is
 * nothing to display and an error line when Error is set; SetErrorState and ClearErrorState only
 * change that flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Garmerio.Models;

namespace Garmerio.Components.UI
{
    public class SfTreeListComponent : ComponentBase
    {
        [Inject] protected NavigationManager NavigationManager { get; set; }

        [Parameter] public List<SfTreeListItem> Branches { get; set; }

        [Parameter] public Guid? CurrentPageId { get; set; }

        /// <summary>
        /// -1 and positive values let branches show. 0 or any other negative value hides them and
        /// leaves the spinner.
        /// </summary>
        [Parameter] public int MaxDepth { get; set; } = -1;

        [Parameter] public bool ShowReload { get; set; }

        [Parameter] public bool Error { get; set; }

        [Parameter] public EventCallback<SfTreeListItem> OnNavigate { get; set; }

        [Parameter] public EventCallback<SfTreeListItem> OnReload { get; set; }

        /// <summary>
        /// Only sets the flag; the next render reflects it. A later parameter update can overwrite
        /// it if the parent supplies Error.
        /// </summary>
        public void SetErrorState()
        {
            Error = true;
        }

        public void ClearErrorState()
        {
            Error = false;
        }

        /// <summary>
        /// Depth-first, pre-order search: it checks the node itself, then each child's subtree in
        /// order, and returns the first match or null.
        /// </summary>
        SfTreeListItem GetItemByContentId(SfTreeListItem branch, Guid contentId)
        {
            if (branch.ContentId == contentId)
            {
                return branch;
            }

            SfTreeListItem founditem = null;

            foreach (var child in branch.Children)
            {
                founditem = GetItemByContentId(child, contentId);

                if (founditem != null)
                {
                    break;
                }
            }

            return founditem;
        }

        /// <summary>
        /// Same walk as GetItemByContentId, but it compares Id, which is the value ParentId refers
        /// to.
        /// </summary>
        SfTreeListItem GetItemById(SfTreeListItem branch, Guid id)
        {
            if (branch.Id == id)
            {
                return branch;
            }

            SfTreeListItem founditem = null;

            foreach (var child in branch.Children)
            {
                founditem = GetItemById(child, id);

                if (founditem != null)
                {
                    break;
                }
            }

            return founditem;
        }

        protected async override Task OnParametersSetAsync()
        {

            await base.OnParametersSetAsync();

            SfTreeListItem found = null;

            if (CurrentPageId.HasValue && Branches != null && Branches.Any())
            {

                foreach (var item in Branches)
                {

                    // Top-level branches are searched in order, and the first hit wins.
                    found = GetItemByContentId(item, (Guid)CurrentPageId);

                    if (found != null)
                    {
                        break;
                    }

                }

                if (found != null)
                {
                    // A top-level match has no ParentId, so nothing is expanded for it, not even
                    // the item itself.
                    if (found.ParentId != null)
                    {
                        SfTreeListItem backTracking = found;

                        // Each pass marks the current node, then searches the whole forest again
                        // by Id for its parent. Example: for page C under B under A, the walk
                        // marks C, then B, then B again, then A, and stops because A has no
                        // ParentId.
                        while (backTracking != null && backTracking.ParentId != null)
                        {
                            // Expanded is only ever set here and never cleared, so items opened
                            // for an earlier page stay open.
                            backTracking.Expanded = true;
                            var parentFound = false;

                            foreach (var item in Branches)
                            {
                                var backItem = GetItemById(item, (Guid)backTracking.ParentId);
                                if (backItem != null)
                                {
                                    backTracking = backItem;
                                    backTracking.Expanded = true;
                                    parentFound = true;
                                    break;
                                }
                            }

                            // An unknown ParentId ends the walk, so it cannot loop on the same
                            // node.
                            if (!parentFound)
                            {
                                break;
                            }
                        }
                    }
                }
            }
        }

        protected override void OnInitialized()
        {
            base.OnInitialized();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // An error, no branches, or a MaxDepth outside -1 and the positive values all hide the
            // tree and give the div the loading class.
            var showBranches = !Error && Branches != null && Branches.Any() && (MaxDepth == -1 || MaxDepth > 0);

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "sf-treelist", true);
            builder.AddAttribute(2, "class", showBranches ? "" : "loading");

            if (showBranches)
            {
                foreach (var branch in Branches)
                {
                    // Each branch is passed as the same object, so the Expanded values set above
                    // are visible to the child.
                    builder.OpenComponent<SfTreeListItemComponent>(3);
                    builder.AddAttribute(4, "Branch", branch);
                    builder.AddAttribute(5, "CurrentPageId", CurrentPageId);
                    builder.AddAttribute(6, "MaxDepth", MaxDepth);
                    builder.AddAttribute(7, "OnNavigate", EventCallback.Factory.Create<SfTreeListItem>(this, OnNavigate));
                    builder.AddAttribute(8, "ShowReload", ShowReload);
                    builder.AddAttribute(9, "OnReload", EventCallback.Factory.Create<SfTreeListItem>(this, OnReload));
                    builder.CloseComponent();
                }
            }
            else if (!Error)
            {
                // The spinner is skipped when the error line below will show instead.
                builder.AddMarkupContent(10, "<p><i class=\"fal fa-sync fa-spin\"></i></p>");
            }

            if (Error)
            {
                builder.AddMarkupContent(11, "<p><i class=\"fas fa-exclamation-triangle\"></i> Could not load navigation</p>");
            }

            builder.CloseElement();
        }

    }
}
