/*
 * Renders one section of a page, using a flat UnitList in which section units and content units
 * are interleaved. Index is the section's position in that list. The section covers the units
 * after Index up to the next section unit, or up to the end of the list when no later section
 * exists. It turns the section's settings into CSS custom properties and nested wrapper elements.
 * It then places every enabled unit of the range into a grid cell, ordered by SortOrder. Each
 * unit's component type is resolved by name through GetComponentName, and that type is also read
 * by reflection for its ScrollToComplete constant, which decides the "scroll" class.
 */
using Garmerio.API.Models.Content;
using Garmerio.Core.Models;
using Fynydd.Halide;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace Garmerio.Components.Client.ContentBlocks
{
    public class SectionComponent : RenderComponent
    {
        #region Parameters

        /// <summary>
        /// Content's Id is passed to every child unit as its CurrentPageId.
        /// </summary>
        [Parameter] public EditableContent Content { get; set; }

        [Parameter] public SectionUnit Section { get; set; }        

        [Parameter] public bool PreviewMode { get; set; }

        /// <summary>
        /// Section units appear in this list too, and their positions mark the range boundaries.
        /// </summary>
        [Parameter] public List<UnitBase> UnitList { get; set; }

        [Parameter] public int Index { get; set; }

        #endregion

        #region Lifecyle Hooks

        protected override async Task OnInitializedAsync()
            => await base.OnInitializedAsync();

        #endregion

        #region Methods

        /// <summary>
        /// Maps a unit type to its component type by name, e.g. RichTextUnit to RichTextComponent
        /// in assembly Garmerio; every Unit in the name is removed, not only the suffix.
        /// </summary>
        protected string GetComponentName(UnitBase unit)
        {
            return $"Garmerio.Components.Client.ContentBlocks.{unit.GetType().Name.Replace("Unit", "")}Component, Garmerio";
        }

        /// <summary>
        /// The returned fragment resolves and opens the unit's component each time it renders.
        /// Because it sets Content, TreeComponent, OnComplete, CurrentPageId and SectionId by name,
        /// the target component must declare a Content parameter and inherit the rest from
        /// RenderComponent. The section's own OnComplete is forwarded, so a child's completion
        /// reaches this section's parent.
        /// </summary>
        private RenderFragment BuildUnit(UnitBase unit, string sectionId, Guid currentPageId)
        {
            return delegate (RenderTreeBuilder b)
            {
                string componentName = GetComponentName(unit);
                // Type.GetType returns null for a unit with no matching component, which then
                // renders nothing.
                if (Type.GetType(componentName) == null)
                    return;
                b.OpenComponent(0, Type.GetType(componentName));
                b.AddAttribute(1, "Content", unit);
                b.AddAttribute(2, "TreeComponent", TreeComponent);
                b.AddAttribute(3, "OnComplete", EventCallback.Factory.Create<UnitBase>(unit, OnComplete));
                b.AddAttribute(4, "CurrentPageId", currentPageId);
                b.AddAttribute(5, "SectionId", sectionId);
                b.CloseComponent();
            };
        }

        #endregion

        #region Render Blocks

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            if (Content is not null && Section is not null && UnitList is not null)
            {
                // The section's own type name is mapped the same way as a unit's, for example
                // SectionUnit to SectionComponent.
                Type sectionUnit = Type.GetType(GetComponentName(Section));

                // The result is "" when no component type is found, and "unit" in preview mode or
                // when ScrollToComplete is false. Otherwise it is "unit scroll".
                string sectionAnimation = sectionUnit is not null ? "unit" + (!PreviewMode && (bool)sectionUnit.GetField("ScrollToComplete", BindingFlags.FlattenHierarchy | BindingFlags.Public | BindingFlags.Static).GetValue(null) ? " scroll" : "") : "";

                // Get section bounds
                int nextSectionIndex = UnitList.IndexOf(UnitList.Last());
                // This selects the section units that come after this section. For example, with
                // [S0, A, B, S3, C] and Index 0, the first match is S3, so nextSectionIndex is 3.
                IEnumerable<UnitBase> nextSection = UnitList.Where(u => u.IsSection && UnitList.IndexOf(u) > Index);

                // With no later section, nextSectionIndex keeps the last index. For Index 3 in the
                // list above, that is 4, so C belongs to the section.
                if (nextSection is not null && nextSection.Count() > 0)
                    nextSectionIndex = UnitList.IndexOf(nextSection.First());

                // Get section style names
                string sectionId = Strings.GuidToId(Section.Id.Value);
                // For example, SectionUnit gives the class "units-section".
                string selector = $"units-{Section.GetType().Name.Replace("Unit", "").ToLower()}";
                // A SectionLayout of "none" or "horizontal" zeroes the vertical unit padding. This
                // padding string is applied to sf-unit and sf-inner-wrapper, while the matching
                // child string is applied to sf-outer-wrapper.
                string verticalPadding = Section.SectionLayout == "none" || (Section.SectionLayout == "horizontal")
                    ? "--vertical-unit-padding: 0;"
                    : "";
                string verticalPaddingChild = Section.SectionLayout == "none" || (Section.SectionLayout == "horizontal")
                    ? "--vertical-unit-padding: 0;"
                    : "";

                // Get section style values
                string blockSpacingZero = "0";
                string blockSpacingTabp = "0";
                string blockSpacingTabl = "0";

                // BlockSpacing becomes the grid row gap for the three breakpoints. "third" and
                // "half" divide each breakpoint's vertical padding variable by 3 or 2. An
                // unmatched value keeps the initial "0".
                switch (Section.BlockSpacing)
                {
                    case "none":
                        blockSpacingZero = "0";
                        blockSpacingTabp = "0";
                        blockSpacingTabl = "0";
                        break;

                    case "paragraph":
                        blockSpacingZero = "var(--paragraph-bottom-margin)";
                        blockSpacingTabp = "var(--paragraph-bottom-margin)";
                        blockSpacingTabl = "var(--paragraph-bottom-margin)";
                        break;

                    case "third":
                        blockSpacingZero = "calc(var(--zero-vertical-unit-padding) / 3)";
                        blockSpacingTabp = "calc(var(--tablet-portrait-vertical-unit-padding) / 3)";
                        blockSpacingTabl = "calc(var(--tablet-landscape-vertical-unit-padding) / 3)";
                        break;

                    case "half":
                        blockSpacingZero = "calc(var(--zero-vertical-unit-padding) / 2)";
                        blockSpacingTabp = "calc(var(--tablet-portrait-vertical-unit-padding) / 2)";
                        blockSpacingTabl = "calc(var(--tablet-landscape-vertical-unit-padding) / 2)";
                        break;

                    case "full":
                        blockSpacingZero = "var(--zero-vertical-unit-padding)";
                        blockSpacingTabp = "var(--tablet-portrait-vertical-unit-padding)";
                        blockSpacingTabl = "var(--tablet-landscape-vertical-unit-padding)";
                        break;
                }

                string style = "";

                // A background colour name sets a full family of variables from the --sf-color-
                // palette. For example, "blue" sets --background-color: var(--sf-color-blue) and
                // --color: var(--sf-color-blue-contrast).
                if (Section.BackgroundColor.HasValue())
                {
                    style += $"--unit-color: var(--sf-color-{Section.BackgroundColor});";
                    style += $"--background-color: var(--sf-color-{Section.BackgroundColor});";
                    style += $"--background-color-rgb: var(--sf-color-{Section.BackgroundColor}-rgb);";
                    style += $"--background-color-tint: var(--sf-color-{Section.BackgroundColor}-tint);";
                    style += $"--background-color-shade: var(--sf-color-{Section.BackgroundColor}-shade);";
                    style += $"--color: var(--sf-color-{Section.BackgroundColor}-contrast);";
                    style += $"--color-rgb: var(--sf-color-{Section.BackgroundColor}-contrast-rgb);";
                    style += $"--border-color: var(--sf-color-{Section.BackgroundColor}-border);";
                    style += $"--bar-color: var(--sf-color-{Section.BackgroundColor}-contrast-rgb);";
                    style += $"--bar-color: var(--sf-color-{Section.BackgroundColor}-contrast-rgb);";
                    style += $"--accent-opacity: var(--sf-color-{Section.BackgroundColor}-accent-opacity);";
                    style += $"--underlay-opacity: var(--sf-color-{Section.BackgroundColor}-underlay-opacity);";
                    style += $"--overlay-opacity: var(--sf-color-{Section.BackgroundColor}-overlay-opacity);";
                }

                if (Section.ForegroundColor.HasValue())
                {
                    style += $"--foreground-color: var(--sf-color-{Section.ForegroundColor});";
                    style += $"--foreground-color-rgb: var(--sf-color-{Section.ForegroundColor}-rgb);";
                }

                if (Section.WidgetColor.HasValue())
                {
                    style += $"--widget-background-color: var(--sf-color-{Section.WidgetColor});";
                    style += $"--widget-background-color-rgb: var(--sf-color-{Section.WidgetColor}-rgb);";
                    style += $"--widget-background-color-tint: var(--sf-color-{Section.WidgetColor}-tint);";
                    style += $"--widget-background-color-shade: var(--sf-color-{Section.WidgetColor}-shade);";
                    style += $"--widget-color: var(--sf-color-{Section.WidgetColor}-contrast);";
                    style += $"--widget-color-rgb: var(--sf-color-{Section.WidgetColor}-contrast-rgb);";
                }

                // The background photo covers the outer wrapper, and "?size=large" is appended to
                // the URL.
                if (Section.BackgroundPhoto.Entity is not null)
                {
                    style += $"background-repeat: no-repeat;" +
                            $"background-size: cover;" +
                            $"background-position: center;" +
                            $"background-image: url('{Section.BackgroundPhoto.Entity.Url}?size=large');";
                }

                string style2 = "";

                // The overlay is used only when there is both a photo and a colour. It is painted
                // on the inner sf-unit element, so the background colour at overlay-opacity tints
                // the photo on the outer div.
                if (Section.BackgroundPhoto.Entity is not null && Section.BackgroundColor.HasValue())
                {
                    style2 += "background-color: rgba(var(--background-color-rgb), var(--overlay-opacity));";
                }

                // Five nested elements are opened here: the outer div, sf-unit, sf-outer-wrapper,
                // sf-inner-wrapper and the grid div. They are closed in reverse order after the
                // loop.
                __builder.OpenElement(0, "div");
                __builder.AddAttribute(1, "id", sectionId);
                __builder.AddAttribute(2, "class", "content-view-unit-wrapper " + selector + " " + sectionAnimation);
                __builder.AddAttribute(3, "style", style);

                __builder.OpenElement(4, "sf-unit");
                __builder.AddAttribute(5, "style", (verticalPadding + " " + style2).Trim());

                __builder.OpenElement(6, "sf-outer-wrapper");
                __builder.AddAttribute(7, "style", verticalPaddingChild);

                __builder.OpenElement(8, "sf-inner-wrapper");
                __builder.AddAttribute(9, "style", verticalPadding);

                __builder.OpenElement(10, "div");
                __builder.AddAttribute(11, "css-grid", true);
                // The row-gap variables carry the spacing values chosen by BlockSpacing.
                __builder.AddAttribute(12, "style", "--sf-row-gap: " + blockSpacingZero + "; --sf-tabp-row-gap: " + blockSpacingTabp + "; --sf-tabl-row-gap: " + blockSpacingTabl);

                // Sections and disabled units are excluded. Only positions after Index up to
                // nextSectionIndex are kept, and the kept units are ordered by SortOrder rather
                // than by list position.
                foreach (UnitBase u in UnitList.Where(u => !u.IsSection && !u.Disabled && UnitList.IndexOf(u) > Index && UnitList.IndexOf(u) <= nextSectionIndex).OrderBy(o => o.SortOrder))
                {
                    Type unitType = Type.GetType(GetComponentName(u));

                    // Each unit's own component type decides whether its cell gets "unit" or "unit
                    // scroll", using the same rule as the section. Preview mode suppresses
                    // "scroll".
                    string sectionAnimation2 = unitType is not null ? "unit" + (!PreviewMode && (bool)unitType.GetField("ScrollToComplete", BindingFlags.FlattenHierarchy | BindingFlags.Public | BindingFlags.Static).GetValue(null) ? " scroll" : "") : "";

                    string unitId = Strings.GuidToId(u.Id.Value);

                    __builder.OpenElement(13, "div");
                    __builder.AddAttribute(14, "css-grid-cell", true);

                    __builder.OpenElement(15, "div");
                    __builder.AddAttribute(16, "id", unitId);
                    __builder.AddAttribute(17, "class", "units-" + u.GetType().Name.Replace("Unit", "").ToLower() + " " + sectionAnimation2);
                    // The section's id and the page content's Id are passed down into each unit.
                    __builder.AddContent(18, BuildUnit(u, sectionId,Content.Id.Value));
                    __builder.CloseElement();
                    __builder.CloseElement();
                }

                // These five closes end the grid div, sf-inner-wrapper, sf-outer-wrapper, sf-unit
                // and the outer div.
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
            }
        }

        #endregion
    }
}
