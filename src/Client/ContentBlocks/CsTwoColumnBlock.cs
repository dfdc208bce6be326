/*
 * Renders a TwoColumnUnit as a two-column grid, where each column is a vertical grid of nested
 * content units. BuildRenderTree turns BlockSpacing and ColumnGap into CSS lengths for the base,
 * Tabp and Tabl settings. BuildColumn then filters and orders each column's units and wraps each
 * one in a div through RenderBlock. Each unit's component is found at run time by name:
 * GetComponentName derives a type name from the unit's class, and BuildUnit renders that type with
 * the unit, CsTree, an OnComplete callback and this block's Id.
 */
using Garmerio.API.Models.Content;
using Garmerio.Shared.Services;
using Garmerio.Core.Models;
using Halide;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

using System;
using System.IO;
using System.Reflection;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;

using Garmerio.API.Models;
using Garmerio.Core.Models;
using Garmerio.Components.UI;

namespace Garmerio.Components.Client.ContentBlocks
{
    //=====================================================================================
    public class CsTwoColumnBlock : CsRenderComponent
    {
        #region Parameters
        [Parameter] public TwoColumnUnit Content { get; set; }
        #endregion

        #region Members
        /// <summary>
        /// Maps a unit class to its block component by convention: "Unit" is removed from the class
        /// name, which is then wrapped as Cs…Block in this namespace and the Garmerio assembly. For
        /// example, TableUnit gives "Garmerio.Components.Client.ContentBlocks.CsTableBlock,
        /// Garmerio". Replace removes every "Unit" in the name, not only a trailing one.
        /// </summary>
        protected string GetComponentName(UnitBase unit)
        {
            return $"Garmerio.Components.Client.ContentBlocks.Cs{unit.GetType().Name.Replace("Unit", "")}Block, Garmerio";
        }
        #endregion

        #region RenderFragments
        /// <summary>
        /// Returns a fragment that renders the unit's component, or renders nothing when
        /// Type.GetType cannot resolve the name. Parameters are set by name, so the target
        /// component has to accept Content, CsTree, OnComplete and CurrentPageId.
        /// </summary>
        private RenderFragment BuildUnit(UnitBase unit, Guid currentPageId)
        {
            return (builder) =>
            {
                var componentName = GetComponentName(unit);
                if (Type.GetType(componentName) == null)
                {
                    return;
                }
                builder.OpenComponent(0, Type.GetType(componentName));
                builder.AddAttribute(1, "Content", unit);
                builder.AddAttribute(2, "CsTree", CsTree);
                // The unit is the callback's receiver. When the child invokes the callback with a
                // UnitBase, this component's OnComplete runs.
                builder.AddAttribute(3, "OnComplete", EventCallback.Factory.Create<UnitBase>(unit, OnComplete));
                builder.AddAttribute(4, "CurrentPageId", currentPageId);
                builder.CloseComponent();
            };
        }
        #endregion

        //=================================================================================

        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (Content == null)
            {
                return;
            }

            string blockSpacing = "";
            string tabpBlockSpacing = "";
            string tablBlockSpacing = "";

            // BlockSpacing sets the vertical gap between units, with one value for the base size
            // and separate ones for the Tabp and Tabl settings, taken from the tablet-portrait and
            // tablet-landscape variables. Example: "half" gives
            // calc(var(--zero-vertical-unit-padding) / 2) as the base value. An unrecognised value
            // leaves all three as empty strings.
            switch (Content.BlockSpacing)
            {
                case "none":
                    blockSpacing = "0";
                    tabpBlockSpacing = "0";
                    tablBlockSpacing = "0";
                    break;
                case "paragraph":
                    blockSpacing = "var(--paragraph-bottom-margin)";
                    tabpBlockSpacing = "var(--paragraph-bottom-margin)";
                    tablBlockSpacing = "var(--paragraph-bottom-margin)";
                    break;
                case "third":
                    blockSpacing = "calc(var(--zero-vertical-unit-padding) / 3)";
                    tabpBlockSpacing = "calc(var(--tablet-portrait-vertical-unit-padding) / 3)";
                    tablBlockSpacing = "calc(var(--tablet-landscape-vertical-unit-padding) / 3)";
                    break;
                case "half":
                    blockSpacing = "calc(var(--zero-vertical-unit-padding) / 2)";
                    tabpBlockSpacing = "calc(var(--tablet-portrait-vertical-unit-padding) / 2)";
                    tablBlockSpacing = "calc(var(--tablet-landscape-vertical-unit-padding) / 2)";
                    break;
                case "full":
                    blockSpacing = "var(--zero-vertical-unit-padding)";
                    tabpBlockSpacing = "var(--tablet-portrait-vertical-unit-padding)";
                    tablBlockSpacing = "var(--tablet-landscape-vertical-unit-padding)";
                    break;
            }

            string tabpColumnGap = "";
            string tablColumnGap = "";

            // ColumnGap produces only Tabp and Tabl values, to match the outer grid, which gets
            // its column tracks only through TabpCols. An unrecognised value leaves both empty.
            switch (Content.ColumnGap)
            {
                case "none":
                    tabpColumnGap = "0";
                    tablColumnGap = "0";
                    break;
                case "paragraph":
                    tabpColumnGap = "var(--paragraph-bottom-margin)";
                    tablColumnGap = "var(--paragraph-bottom-margin)";
                    break;
                case "third":
                    tabpColumnGap = "calc(var(--tablet-portrait-vertical-unit-padding) / 3)";
                    tablColumnGap = "calc(var(--tablet-landscape-vertical-unit-padding) / 3)";
                    break;
                case "half":
                    tabpColumnGap = "calc(var(--tablet-portrait-vertical-unit-padding) / 2)";
                    tablColumnGap = "calc(var(--tablet-landscape-vertical-unit-padding) / 2)";
                    break;
                case "full":
                    tabpColumnGap = "var(--tablet-portrait-vertical-unit-padding)";
                    tablColumnGap = "var(--tablet-landscape-vertical-unit-padding)";
                    break;
            }

            // Every block div is tagged with the current page's id as contentid.
            string contentId = Strings.GuidToId(CurrentPageId.Value);

            // Writes the wrapper div for one unit, carrying its id, contentid and class, and
            // renders the unit's component inside it. The scrollable and plain paths both call it,
            // so they produce the same block markup.
            void RenderBlock(RenderTreeBuilder block, ContentUnitBase unit, string unitId, string unitClass)
            {
                block.OpenElement(20, "div");
                block.AddAttribute(21, "cs-block", true);
                block.AddAttribute(22, "id", unitId);
                block.AddAttribute(23, "contentid", contentId);
                block.AddAttribute(24, "class", unitClass);
                // The nested component receives this two-column unit's own Id as its
                // CurrentPageId, while contentid still carries the page's id.
                block.AddContent(25, BuildUnit(unit, Content.Id.Value));
                block.CloseElement();
            }

            // Builds one column as a nested CsGrid whose row gaps repeat the block spacing. Each
            // unit that is not Disabled goes into its own CsGridItem, in ascending SortOrder.
            RenderFragment BuildColumn(IEnumerable<ContentUnitBase> units) => (column) =>
            {
                column.OpenComponent<CsGrid>(0);
                column.AddAttribute(1, "RowGap", blockSpacing);
                column.AddAttribute(2, "TabpRowGap", tabpBlockSpacing);
                column.AddAttribute(3, "TablRowGap", tablBlockSpacing);
                column.AddAttribute(4, "ChildContent", (RenderFragment)((items) =>
                {
                    foreach (var unit in units.Where(u => u.Disabled == false).OrderBy(o => o.SortOrder))
                    {
                        // trackingClass is "unit" when the component type resolves and empty when
                        // it does not. " scroll" is added outside preview mode when the
                        // component's public static ScrollToComplete field, read with
                        // FlattenHierarchy so base classes count, holds true. The value is cast to
                        // bool, so the field must be a bool.
                        var componentType = Type.GetType(GetComponentName(unit));
                        string trackingClass = componentType != null
                            ? "unit" + (PreviewMode == false && (bool)componentType.GetField("ScrollToComplete", BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy).GetValue(null) ? " scroll" : "")
                            : "";
                        string unitId = Strings.GuidToId(unit.Id.Value);
                        // Example: a TableUnit whose component resolves with ScrollToComplete
                        // true, outside preview mode and with MarginSize "small", gets the class
                        // "units-table unit scroll small".
                        string unitClass = "units-" + unit.GetType().Name.Replace("Unit", "").ToLower() +
                            (trackingClass.HasValue() ? " " + trackingClass : "") +
                            (unit.MarginSize.HasValue() ? " " + unit.MarginSize : "");

                        items.OpenComponent<CsGridItem>(5);
                        items.AddAttribute(6, "ChildContent", (RenderFragment)((item) =>
                        {
                            // A Scrollable unit is wrapped in CsScroll; otherwise the block div
                            // goes straight into the grid item.
                            if (unit.Scrollable)
                            {
                                item.OpenComponent<CsScroll>(10);
                                item.AddAttribute(11, "ChildContent", (RenderFragment)((scroll) =>
                                {
                                    RenderBlock(scroll, unit, unitId, unitClass);
                                }));
                                item.CloseComponent();
                            }
                            else
                            {
                                RenderBlock(item, unit, unitId, unitClass);
                            }
                        }));
                        items.CloseComponent();
                    }
                }));
                column.CloseComponent();
            };

            // The outer grid has two equal columns through TabpCols, and the left and right
            // columns each become one grid item. The block spacing values are also used as this
            // grid's row gaps.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "cs-two-column-block", true);
            builder.OpenComponent<CsGrid>(2);
            builder.AddAttribute(3, "TabpCols", "1fr 1fr");
            builder.AddAttribute(4, "TabpColGap", tabpColumnGap);
            builder.AddAttribute(5, "TablColGap", tablColumnGap);
            builder.AddAttribute(6, "RowGap", blockSpacing);
            builder.AddAttribute(7, "TabpRowGap", tabpBlockSpacing);
            builder.AddAttribute(8, "TablRowGap", tablBlockSpacing);
            builder.AddAttribute(9, "ChildContent", (RenderFragment)((grid) =>
            {
                grid.OpenComponent<CsGridItem>(10);
                grid.AddAttribute(11, "ChildContent", BuildColumn(Content.LeftColumn));
                grid.CloseComponent();
                grid.OpenComponent<CsGridItem>(12);
                grid.AddAttribute(13, "ChildContent", BuildColumn(Content.RightColumn));
                grid.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();
        }
    }
}
