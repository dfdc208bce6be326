/*
 * Renders a drawer that lists unit types grouped by category and, when one is clicked, appends a
 * new unit of that type to the edited content and tells the parent about it. BuildRenderTree reads
 * ApplicableTypes for types that carry a ContentUnit attribute and builds two columns: category
 * headings and the unit buttons for CurrentCategory. Clicking a heading calls ToggleExpanded,
 * which changes CurrentCategory and re-renders. Clicking a unit button calls AddUnit, which works
 * through reflection on the content property marked with UnitsField, then may call ToggleAddUnit
 * and raises UnitAdded. The JS helper is reached through drawerId, which is shared by the markup
 * and the interop call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Fynydd.Halide;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Garmerio.API.Models.Attributes;
using ContentType = Garmerio.API.Models.Attributes.ContentType;
using Garmerio.API.Models.Content;
using Garmerio.Core.Extensions;
using Garmerio.Core.Models;
using Garmerio.API.Models;
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;
using System.Reflection;
using Garmerio.Core.Helpers;
using Garmerio.Core.Models.Attributes;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Forms;

namespace Garmerio.Components.Backoffice.Editor
{
    public class UnitAddPickerComponent : ComponentBase
    {
        [Inject]
        protected Microsoft.JSInterop.IJSRuntime JS { get; set; }
        [Parameter] public List<ContentPropertiesComponent.FormProperty> Properties { get; set; }
        [Parameter] public List<Type> ApplicableTypes { get; set; }
        [Parameter] public EditableContent Content { get; set; }
        [Parameter] public Type UnitBaseType { get; set; }
        [Parameter] public string CurrentCategory { get; set; }
        /// <summary>
        /// The tuple holds, in order: the new unit's id as produced by GuidToId, DropId,
        /// PropertyIndex and UseBottomAdd.
        /// </summary>
        [Parameter] public EventCallback<Tuple<string, string, string, bool>> UnitAdded { get; set; }

        public bool UseBottomAdd { get; set; }
        public bool AddUnitIsExpanded { get; set; }

        /// <summary>
        /// Sets the category whose units are listed. CurrentCategory is also a parameter, so a
        /// parent re-render that passes a value replaces the one set here.
        /// </summary>
        private async Task ToggleExpanded(string category)
        {
            CurrentCategory = category;
            StateHasChanged();
            await Task.FromResult<object>(null);
        }
        /// <summary>
        /// Flips the flag first and then passes the new state to the JS helper. The rendered class
        /// stays "add-unit-picker collapsed" on every render, so any visible opening depends on
        /// that call.
        /// </summary>
        public async Task ToggleAddUnit(EventArgs args)
        {
            AddUnitIsExpanded = !AddUnitIsExpanded;
            await JS.InvokeVoidAsync("JsHelpers.toggleUnit", drawerId.ToString(), AddUnitIsExpanded);
        }
        /// <summary>
        /// Copies the property's collection into a list. A null value throws in the foreach, and an
        /// element that is not a UnitBase throws on the cast.
        /// </summary>
        private List<UnitBase> GetListOfUnits(System.Reflection.PropertyInfo property)
        {
            var val = property.GetValue(Content);
            var units = new List<UnitBase>();

            foreach (UnitBase unit in (System.Collections.IEnumerable)val)
            {
                units.Add(unit);
            }
            return units;
        }
        public async Task AddUnit(EventArgs args, Type unitType, bool expandAdd = true)
        {
            // First throws if no form property has a UnitsField attribute. Only the first such
            // property receives the new unit.
            var component = Properties.Where(p => p.Attributes is UnitsField).First();
            var unitlist   = component.Property.GetValue(Content);
            // The new unit's SortOrder is one past the highest existing value, or 0 for an empty
            // list. For example, orders 0, 1 and 4 give 5.
            var lastUnit = GetListOfUnits(component.Property).OrderBy(o => o.SortOrder).LastOrDefault();
            var unitProp = unitType.GetCustomAttribute<ContentUnit>();

            var unit = (UnitBase)Activator.CreateInstance(unitType);
            unit.Id = Guid.NewGuid();
            // For a description of "Hero", a plain unit is named "New Hero Block", a section "New
            // Hero", and a spacer "Hero". HTML is stripped here, but the picker shows the same
            // description as raw markup.
            unit.Name = (unit.IsSpacer ? "" : "New ") + unitProp.Description.StripHtml().ToString() + (unit.IsSection ? "" : (unit.IsSpacer ? "" : " Block"));
            unit.SortOrder = lastUnit == null ? 0 : lastUnit.SortOrder + 1;
            unit.Expanded = true;
            // Finds Add(T) on the property's declared type, where T is its first generic argument,
            // for example List<T>, and calls it on the existing collection object. That object is
            // then written back.
            component.Property.PropertyType.GetMethod("Add", new[] { component.Property.PropertyType.GetGenericArguments()[0] }).Invoke(unitlist, new object[] { unit });
            component.Property.SetValue(Content, unitlist);
            // The editor entry is keyed by the same id string as the unit, so the two can be
            // matched later.
            component.UnitControls.Add(unit.Id.ToString(), new UnitEditorComponent());
            // A click from the picker passes true, which flips AddUnitIsExpanded and so changes
            // the drawer state after the add.
            if (expandAdd)
            {
                await ToggleAddUnit(args);
            }
            await UnitAdded.InvokeAsync(new Tuple<string, string, string, bool>(unit.Id.GuidToId(), DropId, PropertyIndex, UseBottomAdd));
        }
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            // These locals are filled inside the category fragment and read by the unit-list
            // fragment. The unit list therefore shows entries only after the category fragment has
            // run in the same render.
            var categories = new List<string>();
            var contentUnits = new List<(ContentUnit, Type)>();
		    __builder.OpenElement(0, "div");
		    __builder.AddAttribute(1, "id", drawerId);
		    __builder.AddAttribute(2, "class", "add-unit-picker collapsed");
		    __builder.OpenElement(3, "div");
		    __builder.AddAttribute(4, "class", "overlay");
		    // Stopping propagation keeps a click on the overlay from reaching outer handlers. The
		    // click itself toggles the drawer.
		    __builder.AddEventStopPropagationAttribute(5, "onclick", true);
		    __builder.AddAttribute(6, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, (MouseEventArgs args) => {
    return ToggleAddUnit(args)
	;}
));
		    __builder.CloseElement();
		    __builder.AddMarkupContent(7, "\r\n    ");
		    __builder.OpenElement(8, "div");
		    __builder.AddAttribute(9, "class", "drawer-wrapper");
		    __builder.OpenElement(10, "div");
		    __builder.AddAttribute(11, "class", "drawer");
		    __builder.OpenComponent<Garmerio.Components.UI.SfGridComponent>(12);
		    __builder.AddAttribute(13, "Cols", "9rem auto");
		    __builder.AddAttribute(14, "ColGap", "1.5rem");
		    __builder.AddAttribute(15, "TabpCols", "12rem auto");
		    __builder.AddAttribute(16, "TabpColGap", "2rem");
		    __builder.AddAttribute(17, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
		        __builder2.OpenComponent<Garmerio.Components.UI.SfGridItemComponent>(18);
		        __builder2.AddAttribute(19, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
		            foreach (var applicableType in ApplicableTypes)
		            {
		                    var unitProperty = applicableType.GetCustomAttribute<ContentUnit>();
		                    if (unitProperty != null)
		                    {
		                        // A type flagged SpecificUnit appears only when it is exactly
		                        // UnitBaseType. Other attributed types always appear.
		                        if (!unitProperty.SpecificUnit || applicableType == UnitBaseType)
		                        {
		                            contentUnits.Add((unitProperty, applicableType));
		                            if (!categories.Contains(unitProperty.Category)) categories.Add(unitProperty.Category);
		                        }
		                    }
		                }

		            // Categories are sorted by ordinal-insensitive default string order and
		            // deduplicated through the Contains check above.
		            foreach (var category in categories.OrderBy(o => o))
		            {
		            var opened = false;
		                    // The first time a category is seen, its open state is stored. Only
		                    // "Text Blocks" starts open. Later renders reuse the stored flag
		                    // rather than recomputing it.
		                    if (ExpandedItems.Where(e => e.Item1 == category).Count() == 0)
		                    {
		                        if(category == "Text Blocks")
		                            opened = true;
		                        ExpandedItems.Add((category, opened));
		                    }
		                    else
		                    {
		                        opened = ExpandedItems.Where(e => e.Item1 == category).First().Item2;
		                    }
		__builder3.OpenElement(20, "div");
		__builder3.AddAttribute(21, "class", $"editor-separator-collapsible {(opened ? "open":"")}");
		                __builder3.OpenElement(22, "div");
		                __builder3.AddAttribute(23, "class", "editor-separator");
		                __builder3.OpenElement(24, "h4");
		                // Each heading captures its own category, so a click selects that category
		                // and not the last one in the loop.
		                __builder3.AddAttribute(25, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => ToggleExpanded(category)));
		                __builder3.AddAttribute(26, "class", (CurrentCategory == category ? "current" : ""));
		                __builder3.AddContent(27, category);
		                __builder3.CloseElement();
		                __builder3.CloseElement();
		__builder3.CloseElement();
		            }
		        }

		));
		        __builder2.CloseComponent();
		        __builder2.AddMarkupContent(28, "\r\n                ");
		        __builder2.OpenComponent<Garmerio.Components.UI.SfGridItemComponent>(29);
		        __builder2.AddAttribute(30, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
		            __builder3.OpenComponent<Garmerio.Components.UI.SfGridComponent>(31);
		            __builder3.AddAttribute(32, "Cols", "1fr");
		            __builder3.AddAttribute(33, "ColGap", "1.5rem");
		            __builder3.AddAttribute(34, "RowGap", "1.5rem");
		            __builder3.AddAttribute(35, "TabpCols", "repeat(4, 1fr)");
		            __builder3.AddAttribute(36, "TablCols", "repeat(6, 1fr)");
		            __builder3.AddAttribute(37, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
		                // Only units in the selected category are listed, ordered by description.
		                // If CurrentCategory matches no category, the grid is empty.
		                foreach (var tupleItem in contentUnits.Where(o => o.Item1.Category == CurrentCategory).OrderBy(o => o.Item1.Description))
		                {
		                    __builder4.OpenComponent<Garmerio.Components.UI.SfGridItemComponent>(38);
		                    __builder4.AddAttribute(39, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
		                        __builder5.OpenElement(40, "div");
		                        __builder5.AddAttribute(41, "class", "unit");
		                        __builder5.AddAttribute(42, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, (MouseEventArgs args) => AddUnit(args, tupleItem.Item2, true)));
		                        __builder5.OpenElement(43, "div");
		                        __builder5.AddAttribute(44, "class", "icon");
		                        // IconColor forms CSS variable names. For example, "blue" gives
		                        // var(--sf-color-blue) as the background and
		                        // var(--sf-color-blue-contrast) as the icon colour.
		                        __builder5.AddAttribute(45, "style", "background-color: var(--sf-color-" + tupleItem.Item1.IconColor + ");");
		                        __builder5.OpenElement(46, "i");
		                        __builder5.AddAttribute(47, "class", tupleItem.Item1.IconClass);
		                        __builder5.AddAttribute(48, "style", "color: var(--sf-color-" + tupleItem.Item1.IconColor + "-contrast);");
		                        __builder5.CloseElement();
		                        __builder5.CloseElement();
		                        __builder5.AddMarkupContent(49, "\r\n                                    ");
		                        __builder5.OpenElement(50, "small");
		                        // The description is cast to MarkupString, so its HTML is rendered
		                        // rather than escaped.
		                        __builder5.AddContent(51, (Microsoft.AspNetCore.Components.MarkupString)tupleItem.Item1.Description);
		                        __builder5.CloseElement();
		                        __builder5.CloseElement();
		                    }

		                    ));
		                    __builder4.CloseComponent();
		                }
		            }

		            ));
		            __builder3.CloseComponent();
		        }

		        ));
		        __builder2.CloseComponent();
		    }

		    ));
		    __builder.CloseComponent();
		    __builder.CloseElement();
		    __builder.CloseElement();
		    __builder.CloseElement();
        }

        /// <summary>
        /// DropId and PropertyIndex are not used by this component except to be passed back
        /// unchanged in UnitAdded.
        /// </summary>
        public string DropId { get; set; } = "";
        public string PropertyIndex { get; set; } = "";
        /// <summary>
        /// Holds one open flag per category name and lives as long as the component, so category
        /// open states survive re-renders.
        /// </summary>
        public List<(string, bool)> ExpandedItems { get; set; } = new List<(string, bool)>();
        /// <summary>
        /// Generated once per component instance, so the element id and the JS toggle call always
        /// refer to the same drawer.
        /// </summary>
        private string drawerId = Strings.GuidToId(Guid.NewGuid());
    }
}
