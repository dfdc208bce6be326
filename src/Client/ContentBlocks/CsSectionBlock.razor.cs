/*
 * Renders one section unit from a flat content list. BuildRenderTree turns the section's layout,
 * spacing, color and photo settings into CSS custom properties on nested wrapper divs.
 * RenderSectionContent then lays out the units that follow the section in UnitList, up to the next
 * section, as grid cells. Each of those units is mapped to its block component by GetComponentName
 * and rendered through BuildUnit. BuildRenderTree gathers all inputs into one FragmentMessage,
 * built fresh on each render and read only by RenderSectionContent. The same reflection read of a
 * block type's static ScrollToComplete field decides the " scroll" class for the section and for
 * each unit.
 */
using Garmerio.API.Models.Attributes;
using Garmerio.API.Models.Content;
using Garmerio.Components.UI;
using Garmerio.Core.Models;
using Halide;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Web;

namespace Garmerio.Components.Client.ContentBlocks
{
    public class CsSectionBlock : CsRenderComponent
    {
        [Parameter]
        public EditableContent Content { get; set; }

        [Parameter]
        public SectionUnit Section { get; set; }

        /// <summary>
        /// Flat list of every unit of the content, sections included; this block picks its own
        /// units out of it by position rather than receiving them separately.
        /// </summary>
        [Parameter]
        public List<UnitBase> UnitList { get; set; }

        /// <summary>
        /// Position of Section within UnitList, the lower bound for this section's units. It is
        /// compared with List.IndexOf results, so it must be a position in this same list.
        /// </summary>
        [Parameter]
        public int Index { get; set; }




        /// <summary>
        /// Block types are found by naming convention: the unit type name with every "Unit"
        /// removed, between "Cs" and "Block", in the Garmerio assembly. For example, SectionUnit
        /// gives "Garmerio.Components.Client.ContentBlocks.CsSectionBlock, Garmerio".
        /// </summary>
        protected string GetComponentName(UnitBase unit)
        {
            return "Garmerio.Components.Client.ContentBlocks.Cs" + unit.GetType().Name.Replace("Unit", "") + "Block, Garmerio";
        }

        /// <summary>
        /// A field initializer cannot refer to this, so the lambda gets every input, including the
        /// component itself as SectionBlock, through FragmentMessage. The outer div is a CSS grid
        /// whose three row gaps are the spacing values chosen in BuildRenderTree.
        /// </summary>
        private RenderFragment<FragmentMessage> RenderSectionContent = message => (RenderTreeBuilder builder) => {
            builder.AddContent(43, "    ");
            builder.OpenElement(44, "div");
            builder.AddAttribute(45, "css-grid", true);
            builder.AddAttribute(46, "style", "--cs-row-gap: " + message._sectionBlockSpacing + "; "
                                                + "--cs-tabp-row-gap: " + message._tabpSectionBlockSpacing + "; "
                                                + "--cs-tabl-row-gap: " + message._tablSectionBlockSpacing);
            builder.AddMarkupContent(47, "\r\n\r\n\r\n");
            // Keeps units whose type's ContentUnit attribute is not root-level, that are not
            // disabled, and whose list position is after Index and up to and including
            // nextSectionIndex, then orders them by SortOrder. For example, with the section at
            // Index 2 and the next section at 6, positions 3 to 6 are candidates; with no later
            // section, nextSectionIndex is the last position, so every remaining unit is a
            // candidate. Positions come from IndexOf, which gives an entry's first position in the
            // list.
            foreach (UnitBase unit in message.UnitList.Where(u => !(u.GetType().GetCustomAttribute<ContentUnit>()).IsRootLevel && !u.Disabled && message.UnitList.IndexOf(u) > message.Index && message.UnitList.IndexOf(u) <= message.nextSectionIndex).OrderBy(o => o.SortOrder))
            {
                // An unresolved type still gets a grid cell, but with an empty tracking class, and
                // BuildUnit renders nothing inside it.
                Type component = Type.GetType(message.SectionBlock.GetComponentName(unit));
                // For a resolved type the class is "unit", plus " scroll" only when not in preview
                // mode and the type's public static ScrollToComplete field, inherited ones
                // included through FlattenHierarchy, is true. CsSignatureBlock's false constant
                // gives just "unit".
                string trackingClass = component != null ? "unit" + (message.PreviewMode || !(bool)component.GetField("ScrollToComplete", BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy).GetValue(null) ? "" : " scroll") : "";
                string unitId = unit.Id.Value.GuidToId();
                string contentId = message.Content.Id.Value.GuidToId();
                // Example: a SignatureUnit with no MarginSize yields "units-signature unit"; a
                // MarginSize value is appended after a space as one more class.
                string unitClass = "units-" + unit.GetType().Name.Replace("Unit", "").ToLower() + (trackingClass.HasValue() ? " " + trackingClass : "") + (unit.MarginSize.HasValue() ? " " + unit.MarginSize : "");

                // Sequence numbers are fixed literals that repeat on every loop iteration;
                // Blazor's diff uses them to name a source position, not an item.
                builder.AddContent(48, "            ");
                builder.OpenElement(49, "div");
                builder.AddAttribute(50, "css-grid-cell", true);
                builder.AddMarkupContent(51, "\r\n");
                // A scrollable unit gets the same cs-block div, but as the ChildContent of a
                // CsScroll component inside the grid cell; the inner lambda writes to its own
                // builder.
                if (unit.Scrollable)
                {
                    builder.AddContent(52, "                    ");
                    builder.OpenComponent<CsScroll>(53);
                    builder.AddAttribute(54, "ChildContent", (RenderFragment)((RenderTreeBuilder scrollBuilder) => {
                        scrollBuilder.AddMarkupContent(55, "\r\n                        ");
                        scrollBuilder.OpenElement(56, "div");
                        scrollBuilder.AddAttribute(57, "cs-block", true);
                        scrollBuilder.AddAttribute(58, "id", unitId);
                        scrollBuilder.AddAttribute(59, "contentid", contentId);
                        scrollBuilder.AddAttribute(60, "class", unitClass);
                        scrollBuilder.AddMarkupContent(61, "\r\n                            ");
                        // Both branches render the unit through BuildUnit with this section's id,
                        // so every block receives the id of the section it sits in.
                        scrollBuilder.AddContent(62, message.SectionBlock.BuildUnit(unit, message._sectionId, message.Content.Id.Value, message.PreviewMode));
                        scrollBuilder.AddMarkupContent(63, "\r\n                        ");
                        scrollBuilder.CloseElement();
                        scrollBuilder.AddMarkupContent(64, "\r\n                    ");
                    }));
                    builder.CloseComponent();
                    builder.AddMarkupContent(65, "\r\n");
                }
                else
                {
                    builder.AddContent(66, "                    ");
                    builder.OpenElement(67, "div");
                    builder.AddAttribute(68, "cs-block", true);
                    builder.AddAttribute(69, "id", unitId);
                    builder.AddAttribute(70, "contentid", contentId);
                    builder.AddAttribute(71, "class", unitClass);
                    builder.AddMarkupContent(72, "\r\n                        ");
                    builder.AddContent(73, message.SectionBlock.BuildUnit(unit, message._sectionId, message.Content.Id.Value, message.PreviewMode));
                    builder.AddMarkupContent(74, "\r\n                    ");
                    builder.CloseElement();
                    builder.AddMarkupContent(75, "\r\n");
                }
                builder.AddContent(76, "            ");
                // Closes this unit's grid cell; the grid div itself is closed once the loop ends.
                builder.CloseElement();
                builder.AddMarkupContent(77, "\r\n");
            }
            builder.AddContent(78, "    ");
            builder.CloseElement();
            builder.AddMarkupContent(79, "\r\n");

        };


        /// <summary>
        /// A unit whose GetComponentName(unit) resolves to no type renders nothing. A resolved type
        /// must accept Content, CsTree, OnComplete, CurrentPageId and SectionId, because Blazor
        /// rejects parameters a component does not declare.
        /// </summary>
        private RenderFragment BuildUnit(UnitBase unit, string sectionId, Guid currentPageId, bool PreviewMode)
        {
            // The type is resolved when the fragment renders, not when BuildUnit is called.
            return (RenderTreeBuilder b) => {
                string component = GetComponentName(unit);
                if (Type.GetType(component) == null)
                {
                    return;
                }
                b.OpenComponent(0, Type.GetType(component));
                b.AddAttribute(1, "Content", unit);
                b.AddAttribute(2, "CsTree", CsTree);
                // The callback is created with the unit as its receiver and calls this component's
                // OnComplete with the UnitBase the block passes back.
                b.AddAttribute(3, "OnComplete", EventCallback.Factory.Create<UnitBase>(unit, OnComplete));
                b.AddAttribute(4, "CurrentPageId", currentPageId);
                b.AddAttribute(5, "SectionId", sectionId);
                // PreviewMode is added only when the block type declares that property, so blocks
                // without it still render.
                if (Type.GetType(component).GetProperty("PreviewMode") != null)
                {
                    b.AddAttribute(6, "PreviewMode", PreviewMode);
                }
                b.CloseComponent();
            };
        }






        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();

        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Nothing is rendered until all three parameters are set.
            if (Content == null || Section == null || UnitList == null)
            {
                return;
            }

            FragmentMessage message = new FragmentMessage();
            Type sectionComponent = Type.GetType(GetComponentName(Section));
            // A lazy query over later entries flagged IsSection; it is evaluated by Count and
            // First below.
            IEnumerable<UnitBase> nextSections = UnitList.Where(u => u.IsSection && UnitList.IndexOf(u) > Index);
            // The same ScrollToComplete rule used for each unit in RenderSectionContent, applied
            // to the section's own resolved block type.
            string trackingClass = sectionComponent != null ? "unit" + (!PreviewMode && (bool)sectionComponent.GetField("ScrollToComplete", BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy).GetValue(null) ? " scroll" : "") : "";

            message.Content = Content;
            message.UnitList = UnitList;
            message.Index = Index;
            message.SectionBlock = this;
            // The default upper bound is the last position, so a final section takes every unit
            // after it. UnitList must hold at least one entry for Last to succeed.
            message.nextSectionIndex = UnitList.IndexOf(UnitList.Last());
            message._sectionId = Section.Id.Value.GuidToId();
            message._contentId = Content.Id.Value.GuidToId();
            message._sectionBlockSpacing = "0";
            message._tabpSectionBlockSpacing = "0";
            message._tablSectionBlockSpacing = "0";
            message.PreviewMode = PreviewMode;

            if (nextSections != null && nextSections.Count() > 0)
            {
                // When a later section exists, its position becomes the inclusive upper bound of
                // this section's units.
                message.nextSectionIndex = UnitList.IndexOf(nextSections.First());
            }

            string sectionClass = "units-" + Section.GetType().Name.Replace("Unit", "").ToLower();
            // SectionLayout "none" zeroes both paddings, "horizontal" zeroes only the vertical one
            // and "vertical" only the horizontal one. Any other value leaves both strings empty,
            // so the CSS defaults apply.
            string verticalPadding = Section.SectionLayout == "none" || Section.SectionLayout == "horizontal" ? "--vertical-unit-padding: 0;" : "";
            string horizontalPadding = Section.SectionLayout == "none" || Section.SectionLayout == "vertical" ? "--horizontal-unit-padding: 0;" : "";

            // Any value not listed keeps the "0" gaps set above. The first value uses the zero
            // vertical unit padding variable, and the second and third use the tablet-portrait and
            // tablet-landscape ones. The named scale is the same one CsSpacerBlock uses for
            // SpacerSize.
            switch (Section.BlockSpacing)
            {
                case "none":
                    message._sectionBlockSpacing = "0";
                    message._tabpSectionBlockSpacing = "0";
                    message._tablSectionBlockSpacing = "0";
                    break;
                case "paragraph":
                    message._sectionBlockSpacing = "var(--paragraph-bottom-margin)";
                    message._tabpSectionBlockSpacing = "var(--paragraph-bottom-margin)";
                    message._tablSectionBlockSpacing = "var(--paragraph-bottom-margin)";
                    break;
                case "third":
                    message._sectionBlockSpacing = "calc(var(--zero-vertical-unit-padding) / 3)";
                    message._tabpSectionBlockSpacing = "calc(var(--tablet-portrait-vertical-unit-padding) / 3)";
                    message._tablSectionBlockSpacing = "calc(var(--tablet-landscape-vertical-unit-padding) / 3)";
                    break;
                case "half":
                    message._sectionBlockSpacing = "calc(var(--zero-vertical-unit-padding) / 2)";
                    message._tabpSectionBlockSpacing = "calc(var(--tablet-portrait-vertical-unit-padding) / 2)";
                    message._tablSectionBlockSpacing = "calc(var(--tablet-landscape-vertical-unit-padding) / 2)";
                    break;
                case "full":
                    message._sectionBlockSpacing = "var(--zero-vertical-unit-padding)";
                    message._tabpSectionBlockSpacing = "var(--tablet-portrait-vertical-unit-padding)";
                    message._tablSectionBlockSpacing = "var(--tablet-landscape-vertical-unit-padding)";
                    break;
            }

            string style = "";

            if (Section.BackgroundColor.HasValue())
            {
                // BackgroundColor is a palette name; each derived property points at the matching
                // --cs-color-<name> variable or one of its suffixed variants.
                style += "--unit-color: var(--cs-color-" + Section.BackgroundColor + ");";
                style += "--background-color: var(--cs-color-" + Section.BackgroundColor + ");";
                style += "--background-color-rgb: var(--cs-color-" + Section.BackgroundColor + "-rgb);";
                style += "--background-color-tint: var(--cs-color-" + Section.BackgroundColor + "-tint);";
                style += "--background-color-shade: var(--cs-color-" + Section.BackgroundColor + "-shade);";
                style += "--border-color: var(--cs-color-" + Section.BackgroundColor + "-border);";
                style += "--bar-color: var(--cs-color-" + Section.BackgroundColor + "-contrast-rgb);";
                style += "--bar-color: var(--cs-color-" + Section.BackgroundColor + "-contrast-rgb);";
                style += "--accent-opacity: var(--cs-color-" + Section.BackgroundColor + "-accent-opacity);";
                style += "--underlay-opacity: var(--cs-color-" + Section.BackgroundColor + "-underlay-opacity);";
                style += "--overlay-opacity: var(--cs-color-" + Section.BackgroundColor + "-overlay-opacity);";

                // With no foreground color set, text takes the background's contrast color. A set
                // ForegroundColor supplies these four properties in the next block instead.
                if (Section.ForegroundColor.IsEmpty())
                {
                    style += "--color: var(--cs-color-" + Section.BackgroundColor + "-contrast);";
                    style += "--color-rgb: var(--cs-color-" + Section.BackgroundColor + "-contrast-rgb);";
                    style += "--foreground-color: var(--cs-color-" + Section.BackgroundColor + "-contrast);";
                    style += "--foreground-color-rgb: var(--cs-color-" + Section.BackgroundColor + "-contrast-rgb);";
                }
            }

            if (Section.ForegroundColor.HasValue())
            {
                style += "--color: var(--cs-color-" + Section.ForegroundColor + ");";
                style += "--color-rgb: var(--cs-color-" + Section.ForegroundColor + "-rgb);";
                style += "--foreground-color: var(--cs-color-" + Section.ForegroundColor + ");";
                style += "--foreground-color-rgb: var(--cs-color-" + Section.ForegroundColor + "-rgb);";
            }

            if (Section.WidgetColor.HasValue())
            {
                style += "--widget-background-color: var(--cs-color-" + Section.WidgetColor + ");";
                style += "--widget-background-color-rgb: var(--cs-color-" + Section.WidgetColor + "-rgb);";
                style += "--widget-background-color-tint: var(--cs-color-" + Section.WidgetColor + "-tint);";
                style += "--widget-background-color-shade: var(--cs-color-" + Section.WidgetColor + "-shade);";
                style += "--widget-color: var(--cs-color-" + Section.WidgetColor + "-contrast);";
                style += "--widget-color-rgb: var(--cs-color-" + Section.WidgetColor + "-contrast-rgb);";
            }

            if (Section.BackgroundPhoto.Entity != null)
            {
                // BackgroundPhoto itself must be non-null here, since only its Entity is checked.
                // The image URL gets ?size=large appended.
                style += "background-repeat: no-repeat;background-size: cover;background-position: center;background-image: url('" + Section.BackgroundPhoto.Entity.Url + "?size=large');";
            }

            string overlayStyle = "";

            // The overlay tints the photo with the section's background color at its overlay
            // opacity. Both variables it uses are defined only when BackgroundColor is set, hence
            // the double condition.
            if (Section.BackgroundPhoto.Entity != null && Section.BackgroundColor.HasValue())
            {
                overlayStyle += "background-color: rgba(var(--background-color-rgb), var(--overlay-opacity));";
            }

            // Only "shadow" and "shadow-with-gap" draw the top shadow div, and the latter adds
            // class "gap"; any other value draws nothing.
            if (Section.TopShadow == "shadow" || Section.TopShadow == "shadow-with-gap")
            {
                builder.AddContent(0, "        ");
                builder.OpenElement(1, "div");
                builder.AddAttribute(2, "cs-content-block-shadow-top", true);
                builder.AddAttribute(3, "class", Section.TopShadow == "shadow-with-gap" ? "gap" : "");
                builder.CloseElement();
                builder.AddMarkupContent(4, "\r\n");
            }

            builder.AddContent(5, "    ");
            // The nesting is cs-content-block, cs-unit, cs-outer-wrapper, cs-inner-wrapper, then
            // the grid. The vertical padding override goes on cs-unit and cs-inner-wrapper, and
            // the horizontal one on cs-outer-wrapper.
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "cs-content-block", true);
            builder.AddAttribute(8, "id", message._sectionId);
            builder.AddAttribute(9, "contentid", message._contentId);
            builder.AddAttribute(10, "class", sectionClass + " " + trackingClass);
            builder.AddAttribute(11, "style", style);
            builder.AddMarkupContent(12, "\r\n        ");
            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "cs-unit", true);
            // Trim drops the separating space when either part is empty.
            builder.AddAttribute(15, "style", (verticalPadding + " " + overlayStyle).Trim());
            builder.AddMarkupContent(16, "\r\n            ");
            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "cs-outer-wrapper", true);
            builder.AddAttribute(19, "style", horizontalPadding);
            builder.AddMarkupContent(20, "\r\n                ");
            builder.OpenElement(21, "div");
            builder.AddAttribute(22, "cs-inner-wrapper", true);
            builder.AddAttribute(23, "style", verticalPadding);
            builder.AddMarkupContent(24, "\r\n");

            // A scrollable section wraps the whole grid in one CsScroll; the lambda captures
            // message, which is complete by this point.
            if (Section.Scrollable)
            {
                builder.AddContent(25, "                        ");
                builder.OpenComponent<CsScroll>(26);
                builder.AddAttribute(27, "ChildContent", (RenderFragment)((RenderTreeBuilder scrollBuilder) => {
                    scrollBuilder.AddMarkupContent(28, "\r\n                            ");
                    scrollBuilder.AddContent(29, RenderSectionContent(message));
                    scrollBuilder.AddMarkupContent(30, "\r\n                        ");
                }));
                builder.CloseComponent();
                builder.AddMarkupContent(31, "\r\n");
            }
            else
            {
                builder.AddContent(32, RenderSectionContent(message));
            }

            builder.AddContent(33, "                ");
            // These four CloseElement calls close, from inner to outer, the inner wrapper, the
            // outer wrapper, cs-unit and cs-content-block divs.
            builder.CloseElement();
            builder.AddMarkupContent(34, "\r\n            ");
            builder.CloseElement();
            builder.AddMarkupContent(35, "\r\n        ");
            builder.CloseElement();
            builder.AddMarkupContent(36, "\r\n    ");
            builder.CloseElement();
            builder.AddMarkupContent(37, "\r\n");

            // Mirrors the top shadow, placed after the content block.
            if (Section.BottomShadow == "shadow" || Section.BottomShadow == "shadow-with-gap")
            {
                builder.AddContent(38, "        ");
                builder.OpenElement(39, "div");
                builder.AddAttribute(40, "cs-content-block-shadow-bottom", true);
                builder.AddAttribute(41, "class", Section.BottomShadow == "shadow-with-gap" ? "gap" : "");
                builder.CloseElement();
                builder.AddMarkupContent(42, "\r\n");
            }
        }

    }
}
