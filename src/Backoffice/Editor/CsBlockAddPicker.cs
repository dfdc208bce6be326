/*
 * Renders a collapsible drawer that lets an editor add a new block to a list property of a content
 * entity. The candidate block types come from ApplicableTypes and are described by their
 * ContentUnit attribute: layout blocks are shown at the top, and the remaining blocks are grouped
 * by category under a clickable category list. Clicking a panel calls AddUnit, which builds the
 * block by reflection and appends it to the list on Content. AddUnit then registers an editor for
 * the block in Property.UnitControls, toggles the drawer through JavaScript and raises UnitAdded.
 * Nothing is listed until UnitBaseType, ApplicableTypes and Property are all set, either as
 * parameters or through SetParams.
 */
using static Garmerio.Components.Backoffice.Editor.CsContentProperties;
using Garmerio.API.Models.Attributes;
using Garmerio.API.Models.Content;
using Garmerio.Components.UI;
using Garmerio.Core.Models;
using Halide;
using static Halide.Encoders;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.JSInterop;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;

namespace Garmerio.Components.Backoffice.Editor
{
    public class CsBlockAddPicker : ComponentBase
    {
        [Inject] protected IJSRuntime JS { get; set; }
        [Inject] protected IHttpContextAccessor httpContextAccessor { get; set; }
        [Parameter] public FormProperty Property { get; set; }
        [Parameter] public List<Type> ApplicableTypes { get; set; }
        /// <summary>
        /// Only content blocks whose Category equals this value are shown, so the grid is empty if
        /// no applicable block has this category.
        /// </summary>
        [Parameter] public string CurrentCategory { get; set; } = "Text";
        [Parameter] public DataEntity Content { get; set; }
        [Parameter] public Type UnitBaseType { get; set; }
        /// <summary>
        /// Not a parameter; it is only passed back as the second item of the UnitAdded tuple.
        /// </summary>
        public string DropId { get; set; } = "";
        /// <summary>
        /// Not a parameter; it is only passed back as the third item of the UnitAdded tuple.
        /// </summary>
        public string PropertyIndex { get; set; } = "";
        [Parameter] public string CssClass { get; set; }
        /// <summary>
        /// Receives the new unit's id formatted with GuidToId, then DropId, PropertyIndex and
        /// UseBottomAdd, in that order.
        /// </summary>
        [Parameter] public EventCallback<Tuple<string, string, string, bool>> UnitAdded { get; set; }
        public bool UseBottomAdd { get; set; }

        public bool AddUnitIsExpanded { get; set; }
        public List<(string, bool)> ExpandedItems { get; set; } = new List<(string, bool)>();

        /// <summary>
        /// Made from a fresh Guid, so each picker instance has its own element id; it is used both
        /// as the root div's id and as the target passed to the JavaScript toggle.
        /// </summary>
        readonly string drawerId = Strings.GuidToId(Guid.NewGuid());

        /// <summary>
        /// Static and shared by every panel in every instance, since the plus icon markup never
        /// changes.
        /// </summary>
        static readonly RenderFragment AddIcon = builder =>
        {
            builder.AddMarkupContent(0, "<i class=\"fal fa-plus-circle\"></i>");
        };

        /// <summary>
        /// Each of the rendering fragments checks this, so a picker missing any of the three values
        /// renders headings but no block panels.
        /// </summary>
        bool CanListUnits => UnitBaseType != null && ApplicableTypes != null && Property != null;

        /// <summary>
        /// Lets a holder of a component reference set the three listing inputs directly, then
        /// queues a re-render so the panels appear.
        /// </summary>
        public void SetParams(Type UnitBaseType, List<Type> ApplicableTypes, FormProperty Property)
        {
            this.UnitBaseType = UnitBaseType;
            this.ApplicableTypes = ApplicableTypes;
            this.Property = Property;
            StateHasChanged();
        }

        /// <summary>
        /// Selects the clicked category rather than flipping anything; clicking the current
        /// category again leaves it selected. The await on a completed task finishes at once.
        /// </summary>
        async Task ToggleExpanded(string category)
        {
            CurrentCategory = category;
            StateHasChanged();
            await Task.FromResult((string)null);
        }

        /// <summary>
        /// Flips the stored flag first, then sends the new state with the drawer id to
        /// JsHelpers.toggleUnit, so the flag and the page stay in step only if every toggle goes
        /// through here.
        /// </summary>
        public async Task ToggleAddUnit(EventArgs args)
        {
            AddUnitIsExpanded = !AddUnitIsExpanded;
            await JS.InvokeVoidAsync("JsHelpers.toggleUnit", drawerId.ToString(), AddUnitIsExpanded);
        }

        /// <summary>
        /// Reads the collection from Content by reflection and copies it into a typed list by
        /// casting each element. A null value fails at the foreach, and an element that is not a
        /// UnitBase fails at the cast.
        /// </summary>
        List<UnitBase> GetListOfUnits(System.Reflection.PropertyInfo property)
        {
            var units = property.GetValue(Content);

            var listUnits = new List<UnitBase>();
            foreach (var unit in ((System.Collections.IEnumerable)units))
            {
                listUnits.Add((UnitBase)unit);
            }

            return listUnits;
        }

        /// <summary>
        /// expandAdd defaults to true, and both panel click handlers pass true, so every add from
        /// the drawer also toggles it.
        /// </summary>
        public async Task AddUnit(EventArgs args, Type unitType, bool expandAdd = true)
        {
            var units = Property.Property.GetValue(Content);
            // The highest SortOrder decides the new unit's place, whatever the list order is. With
            // sort orders 0, 1 and 4 the new unit gets 5; with an empty list it gets 0.
            var lastPopulatedUnit = GetListOfUnits(Property.Property).OrderBy(o => o.SortOrder).LastOrDefault();

            // The type must carry ContentUnit, because its BlockName is read below to build the
            // unit's name.
            ContentUnit unitAttribute = unitType.GetCustomAttribute<ContentUnit>();
            var unit = (UnitBase)Activator.CreateInstance(unitType);
            unit.Id = Guid.NewGuid();
            // For a BlockName of "Image", a plain unit is named "New Image Block", a section "New
            // Image" and a spacer just "Image". The BlockName has StripHtml applied first.
            unit.Name = (unit.IsSpacer ? "" : "New ") + unitAttribute.BlockName.StripHtml() + (unit.IsSection ? "" : unit.IsSpacer ? "" : " Block");
            unit.SortOrder = lastPopulatedUnit == null ? 0 : lastPopulatedUnit.SortOrder + 1;
            unit.Expanded = true;
            // Looks up Add(T) on the property's own type, where T is its first generic argument;
            // for example, a List of TextUnit gives Add(TextUnit). The new unit is appended to the
            // existing collection instance.
            Property.Property.PropertyType.GetMethod("Add", new[] { Property.Property.PropertyType.GetGenericArguments()[0] }).Invoke(units, new object[] { unit });
            // Writes the same collection instance back to the property on Content.
            Property.Property.SetValue(Content, units);
            // Registers a new editor keyed by the unit's Id as a string, so the new block has an
            // editor entry when the parent handles UnitAdded.
            Property.UnitControls.Add(unit.Id.ToString(), new CsBlockEditor());
            if (expandAdd)
            {
                await ToggleAddUnit(args);
            }
            // Raised after the unit is in the collection and the drawer has been toggled, so
            // handlers see the updated list.
            await UnitAdded.InvokeAsync(new Tuple<string, string, string, bool>(unit.Id.GuidToId(), DropId, PropertyIndex, UseBottomAdd));
        }

        /// <summary>
        /// Builds the root div with the drawer id and the classes "collapsed" plus CssClass. Inside
        /// it are a click overlay and the drawer itself, which holds layout blocks, a heading and
        /// the categorised content section.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Created anew on each render and filled during rendering by CategoryList;
            // ContentBlocks then reads the same contentUnits list, so it only sees the entries
            // CategoryList has added.
            var categories = new List<string>();
            var contentUnits = new List<(ContentUnit, Type)>();

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "cs-block-add-picker", true);
            builder.AddAttribute(2, "id", drawerId);
            builder.AddAttribute(3, "class", "collapsed " + CssClass);

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "overlay");
            // Stops the overlay click from reaching enclosing elements, so only this picker's
            // toggle handles it.
            builder.AddEventStopPropagationAttribute(6, "onclick", true);
            builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, args => ToggleAddUnit(args)));
            builder.CloseElement();

            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "drawer-wrapper");
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "drawer");

            builder.OpenComponent<CsGrid>(12);
            builder.AddAttribute(13, "Cols", "1fr");
            builder.AddAttribute(14, "RowGap", "2rem");
            builder.AddAttribute(15, "TabpRowGap", "3rem");
            // The three grid items render top to bottom: layout blocks, the "Add Content Block"
            // heading, then the category list and block grid.
            builder.AddAttribute(16, "ChildContent", (RenderFragment)(drawer =>
            {
                drawer.OpenComponent<CsGridItem>(17);
                drawer.AddAttribute(18, "ChildContent", LayoutBlocks());
                drawer.CloseComponent();

                drawer.OpenComponent<CsGridItem>(19);
                drawer.AddAttribute(20, "ChildContent", Heading("h2", "Add Content Block"));
                drawer.CloseComponent();

                drawer.OpenComponent<CsGridItem>(21);
                drawer.AddAttribute(22, "ChildContent", ContentSection(categories, contentUnits));
                drawer.CloseComponent();
            }));
            builder.CloseComponent();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Static because it uses only its arguments; it wraps CsHeading with the given tag and
        /// text.
        /// </summary>
        static RenderFragment Heading(string tag, string text) => builder =>
        {
            builder.OpenComponent<CsHeading>(0);
            builder.AddAttribute(1, "HeadingTag", tag);
            builder.AddAttribute(2, "HeadingText", text);
            builder.CloseComponent();
        };

        /// <summary>
        /// Always shows the "Add Layout Block" heading. Below it, it adds one panel for each
        /// applicable type whose ContentUnit has IsLayoutBlock set; unlike CategoryList, it applies
        /// no SpecificUnit or HideForTypes filter.
        /// </summary>
        RenderFragment LayoutBlocks() => builder =>
        {
            builder.OpenComponent<CsGrid>(0);
            builder.AddAttribute(1, "RowGap", "2rem");
            builder.AddAttribute(2, "TabpCols", "1fr 1fr");
            builder.AddAttribute(3, "TabpColGap", "2rem");
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(grid =>
            {
                grid.OpenComponent<CsGridItem>(5);
                grid.AddAttribute(6, "TabpCol", "1/-1");
                grid.AddAttribute(7, "ChildContent", Heading("h2", "Add Layout Block"));
                grid.CloseComponent();

                if (CanListUnits)
                {
                    foreach (var unitType in ApplicableTypes)
                    {
                        var contentUnit = unitType.GetCustomAttribute<ContentUnit>();
                        if (contentUnit != null && contentUnit.IsLayoutBlock)
                        {
                            grid.OpenComponent<CsGridItem>(8);
                            grid.AddAttribute(9, "ChildContent", LayoutBlockPanel(unitType, contentUnit));
                            grid.CloseComponent();
                        }
                    }
                }
            }));
            builder.CloseComponent();
        };

        /// <summary>
        /// The whole panel is clickable and adds that type through AddUnit. Inside it, a
        /// three-column grid shows the icon, the name and description, and the plus icon.
        /// </summary>
        RenderFragment LayoutBlockPanel(Type unitType, ContentUnit contentUnit) => builder =>
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "block-panel");
            builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, args => AddUnit(args, unitType, true)));

            builder.OpenComponent<CsGrid>(3);
            builder.AddAttribute(4, "Cols", "4rem auto 2rem");
            builder.AddAttribute(5, "ColGap", "2rem");
            builder.AddAttribute(6, "ChildContent", (RenderFragment)(grid =>
            {
                grid.OpenComponent<CsGridItem>(7);
                grid.AddAttribute(8, "VerticalAlignItems", "center");
                grid.AddAttribute(9, "AlignItems", "center");
                grid.AddAttribute(10, "CssClass", "icon");
                grid.AddAttribute(11, "ChildContent", (RenderFragment)(icon =>
                {
                    icon.OpenElement(12, "i");
                    icon.AddAttribute(13, "class", contentUnit.IconClass);
                    icon.CloseElement();
                }));
                grid.CloseComponent();

                grid.OpenComponent<CsGridItem>(14);
                grid.AddAttribute(15, "ChildContent", (RenderFragment)(text =>
                {
                    text.OpenComponent<CsHeading>(16);
                    text.AddAttribute(17, "HeadingTag", "h3");
                    text.AddAttribute(18, "HeadingText", contentUnit.BlockName);
                    text.CloseComponent();
                    text.OpenElement(19, "p");
                    // The description is added as a MarkupString, so any HTML in it is rendered as
                    // markup rather than shown as text.
                    text.AddContent(20, (MarkupString)contentUnit.Description);
                    text.CloseElement();
                }));
                grid.CloseComponent();

                grid.OpenComponent<CsGridItem>(21);
                grid.AddAttribute(22, "VerticalAlignItems", "center");
                grid.AddAttribute(23, "AlignItems", "end");
                grid.AddAttribute(24, "CssClass", "add-icon");
                grid.AddAttribute(25, "ChildContent", AddIcon);
                grid.CloseComponent();
            }));
            builder.CloseComponent();

            builder.CloseElement();
        };

        /// <summary>
        /// Lays out a two-column grid with category names on the left and block panels on the
        /// right. Both sides get the same lists, so the panel grid depends on the filtering done in
        /// CategoryList.
        /// </summary>
        RenderFragment ContentSection(List<string> categories, List<(ContentUnit, Type)> contentUnits) => builder =>
        {
            builder.OpenComponent<CsGrid>(0);
            builder.AddAttribute(1, "Cols", "5rem auto");
            builder.AddAttribute(2, "ColGap", "1.5rem");
            builder.AddAttribute(3, "TabpCols", "9rem auto");
            builder.AddAttribute(4, "TabpColGap", "2rem");
            builder.AddAttribute(5, "TablCols", "12rem auto");
            builder.AddAttribute(6, "ChildContent", (RenderFragment)(grid =>
            {
                grid.OpenComponent<CsGridItem>(7);
                grid.AddAttribute(8, "ChildContent", CategoryList(categories, contentUnits));
                grid.CloseComponent();

                grid.OpenComponent<CsGridItem>(9);
                grid.AddAttribute(10, "ChildContent", (RenderFragment)(blocks =>
                {
                    blocks.OpenComponent<CsGrid>(11);
                    blocks.AddAttribute(12, "Cols", "1fr");
                    blocks.AddAttribute(13, "ColGap", "2rem");
                    blocks.AddAttribute(14, "RowGap", "2.5rem");
                    blocks.AddAttribute(15, "TabpCols", "repeat(3, 1fr)");
                    blocks.AddAttribute(16, "TablCols", "repeat(3, 1fr)");
                    blocks.AddAttribute(17, "ChildContent", ContentBlocks(contentUnits));
                    blocks.CloseComponent();
                }));
                grid.CloseComponent();
            }));
            builder.CloseComponent();
        };

        /// <summary>
        /// Filters the applicable types, records each type that is kept into contentUnits and
        /// collects distinct category names. It then renders one clickable h4 for each category, in
        /// alphabetical order.
        /// </summary>
        RenderFragment CategoryList(List<string> categories, List<(ContentUnit, Type)> contentUnits) => builder =>
        {
            if (!CanListUnits)
            {
                return;
            }

            foreach (var unitType in ApplicableTypes)
            {
                var contentUnit = unitType.GetCustomAttribute<ContentUnit>();
                // A type without ContentUnit is dropped. A type marked SpecificUnit is kept only
                // when it is exactly UnitBaseType.
                if (contentUnit == null || (contentUnit.SpecificUnit && unitType != UnitBaseType))
                {
                    continue;
                }

                // Hides the type when the content's runtime type equals, or derives from, any type
                // in HideForTypes.
                if (contentUnit.HideForTypes != null && contentUnit.HideForTypes.Any(t => t == Content.GetType() || Content.GetType().IsSubclassOf(t)))
                {
                    continue;
                }

                contentUnits.Add((contentUnit, unitType));
                // Layout categories, meaning any name starting with "Layout", get no heading here,
                // and neither does a null category. Their units are still added to contentUnits,
                // but they appear in the grid only if CurrentCategory matches their category.
                if (contentUnit.Category != null && !categories.Contains(contentUnit.Category) && !contentUnit.Category.StartsWith("Layout"))
                {
                    categories.Add(contentUnit.Category);
                }
            }

            foreach (var category in categories.OrderBy(o => o))
            {
                builder.OpenElement(0, "h4");
                // Clicking a heading makes it the current category and re-renders, which moves the
                // "current" class and changes the block grid.
                builder.AddAttribute(1, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleExpanded(category)));
                builder.AddAttribute(2, "class", CurrentCategory == category ? "current" : "");
                builder.AddContent(3, category);
                builder.CloseElement();
            }
        };

        /// <summary>
        /// Shows only the recorded units whose category equals CurrentCategory, ordered by
        /// BlockName.
        /// </summary>
        RenderFragment ContentBlocks(List<(ContentUnit, Type)> contentUnits) => builder =>
        {
            if (!CanListUnits)
            {
                return;
            }

            foreach (var tupleItem in contentUnits.Where(o => o.Item1.Category == CurrentCategory).OrderBy(o => o.Item1.BlockName))
            {
                builder.OpenComponent<CsGridItem>(0);
                builder.AddAttribute(1, "ChildContent", ContentBlockPanel(tupleItem));
                builder.CloseComponent();
            }
        };

        /// <summary>
        /// The outer div takes the click that adds the type. It holds an image panel with a preview
        /// and the plus icon, followed by a text panel with the name and description.
        /// </summary>
        RenderFragment ContentBlockPanel((ContentUnit, Type) tupleItem) => builder =>
        {
            var contentUnit = tupleItem.Item1;

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, args => AddUnit(args, tupleItem.Item2, true)));

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "block-panel");
            builder.OpenComponent<CsGrid>(4);
            builder.AddAttribute(5, "Cols", "auto 2.5rem");
            builder.AddAttribute(6, "ColGap", "1rem");
            builder.AddAttribute(7, "ChildContent", (RenderFragment)(grid =>
            {
                grid.OpenComponent<CsGridItem>(8);
                grid.AddAttribute(9, "VerticalAlignItems", "center");
                grid.AddAttribute(10, "AlignItems", "center");
                grid.AddAttribute(11, "CssClass", "photo");
                grid.AddAttribute(12, "ChildContent", (RenderFragment)(photo =>
                {
                    photo.OpenElement(13, "img");
                    // Appends a cb query value from Storage.MakeCacheBuster to the preview URL,
                    // computed from that URL and the current HttpContext.
                    photo.AddAttribute(14, "src", contentUnit.PreviewImageUrl + "?cb=" + Storage.MakeCacheBuster(contentUnit.PreviewImageUrl, httpContextAccessor.HttpContext, ""));
                    photo.CloseElement();
                }));
                grid.CloseComponent();

                grid.OpenComponent<CsGridItem>(15);
                grid.AddAttribute(16, "VerticalAlignItems", "center");
                grid.AddAttribute(17, "AlignItems", "end");
                grid.AddAttribute(18, "CssClass", "add-icon");
                grid.AddAttribute(19, "ChildContent", AddIcon);
                grid.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "text-panel");
            builder.OpenElement(22, "p");
            // The name and description are both added as MarkupString, so HTML in them is rendered
            // as markup.
            builder.AddContent(23, (MarkupString)contentUnit.BlockName);
            builder.CloseElement();
            builder.OpenElement(24, "small");
            builder.AddContent(25, (MarkupString)contentUnit.Description);
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        };
    }
}
