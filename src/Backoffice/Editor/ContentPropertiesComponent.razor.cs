/*
 * Builds an editor form from whatever properties of the bound EditableContent carry an
 * EditableField-derived attribute, and renders one input control per property by reading that
 * attribute's settings. OnParametersSetAsync fills the Properties list by reflection,
 * BuildRenderTree and RenderProperty turn each entry into a control, and each rendered control is
 * captured back into its FormProperty so later renders reuse the control's current value.
 * Properties marked as UnitsField become a sortable list of unit editors with add points between
 * them. Drag-and-drop reordering is driven from JavaScript through the JSInvokable OnDropTop and
 * OnDropBottom methods, which rewrite SortOrder on the unit objects held by the content. The JS
 * drag helpers are started after the first render, and the unit add picker is only available to
 * the add points from the second render on.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Garmerio.Core.Models.Attributes;
using Garmerio.Components.UI;
using Garmerio.Components.FormInput;
using Garmerio.Services;
using Garmerio.API.Models.Content;
using Garmerio.API.Models;
using Garmerio.API.Models.Attributes;
using Garmerio.Core.Models;
using Fynydd.Halide;
using Microsoft.JSInterop;
using UnitBase = Garmerio.API.Models.Content.UnitBase;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Garmerio.Components.Backoffice.Editor {
    /// <summary>
    /// Blazor component with no markup file of its own; all output comes from the hand-written
    /// BuildRenderTree below.
    /// </summary>
    public class ContentPropertiesComponent : ComponentBase
    {
        [Inject]
        protected NavigationManager NavigationManager { get; set; }

        [Inject]
        protected IStateService StateService { get; set; }

        [Inject]
        protected IDataService DataService { get; set; }

        [Inject]
        protected IJSRuntime JS { get; set; }

        /// <summary>
        /// The content being edited; its editable properties are found by reflection, and its unit
        /// objects are changed in place when units are reordered or deleted.
        /// </summary>
        [Parameter]
        public EditableContent Content { get; set; }

        /// <summary>
        /// One entry per editable property, in the order reflection returned them rather than by
        /// SortOrder; the position in this list is the property index passed to and from
        /// JavaScript.
        /// </summary>
        public List<FormProperty> Properties = new List<FormProperty>();

        /// <summary>
        /// Pairs one reflected content property with its field attribute and with the control
        /// instances rendered for it.
        /// </summary>
        public class FormProperty
        {
            public PropertyInfo Property { get; set; }

            public EditableField Attributes { get; set; }

            public bool Required { get; set; }

            /// <summary>
            /// Reads the raw property value from the given content object, whatever its type.
            /// </summary>
            public object Instance(EditableContent instance) { return Property.GetValue(instance); }

            //Return the actual value to be assigned to the control, which, for non-primitive properties is the Entity property
            public object Value(EditableContent instance)
            {
                // A property type that exposes an Entity property is treated as a wrapper: the
                // control gets the wrapper's Entity value, or null when the wrapper itself is
                // null; any other property returns its raw value.
                if(Property.PropertyType.GetProperty("Entity") != null) { return Instance(instance) != null ? Property.PropertyType.GetProperty("Entity").GetValue(Instance(instance)) : null; }
                else { return Property.GetValue(instance); }
            }

            // May be different than what is bound
            // Like imagecropper
            public SfFormControlComponent Control;
            /// <summary>
            /// For units properties, maps each unit's Id string to its captured editor; entries
            /// start as null and are filled when the editor is rendered.
            /// </summary>
            public Dictionary<string, UnitEditorComponent> UnitControls = new Dictionary<string, UnitEditorComponent>();
        }

        /// <summary>
        /// Set by reference capture when a units property renders its picker, so it stays null
        /// until that render has happened.
        /// </summary>
        private UnitAddPickerComponent UnitAddPickerComponent { get; set; }

        /// <summary>
        /// The content object last processed, used to skip rebuilding Properties when the same
        /// content arrives again as a parameter.
        /// </summary>
        private EditableContent OldContent { get; set; }

        /// <summary>
        /// Copies the items of a units property into a new list holding the same unit objects, so
        /// SortOrder changes made through the list land on the content itself.
        /// </summary>
        private List<UnitBase> GetListOfUnits(PropertyInfo property)
        {
            dynamic units = property.GetValue(Content);
            List<UnitBase> listOfUnits = new List<UnitBase>();
            // Each item is cast to UnitBase; the loop uses the runtime enumerator of the dynamic
            // value.
            foreach (UnitBase item in units) { listOfUnits.Add(item); }
            return listOfUnits;
        }

        /// <summary>
        /// Removes a unit from the content, and its editor reference from the property entry, when
        /// a unit editor raises OnDeleteUnit.
        /// </summary>
        private async Task DeleteUnit(UnitBase unit)
        {
            Console.WriteLine("DELETE " + unit.Id.ToString());
            // Always acts on the first property whose attribute is a UnitsField, whichever units
            // property the deleted unit came from.
            FormProperty prop = Properties.Where(p => p.Attributes is UnitsField).First();
            var field = prop.Property.GetValue(Content);
            // The collection's own Remove method is found and called by reflection because the
            // property's element type is only known at run time.
            prop.Property.PropertyType.GetMethod("Remove").Invoke(field,new [] { unit });
            prop.UnitControls.Remove(unit.Id.ToString());
            // Writes the same collection object back to the property after the removal.
            prop.Property.SetValue(Content, field);
            StateHasChanged();
            // Returns an already completed task; the method does no awaiting of its own.
            await Task.FromResult<dynamic>(null);
        }

        /// <summary>
        /// Called from JavaScript when a unit is dropped on the divider above another unit, placing
        /// the dragged unit immediately before the drop target.
        /// </summary>
        [JSInvokable("OnDropTop")]
        public void OnDropTop(string dragElementId, string dropElementId, string propertyIndex)
        {
            PropertyInfo property = Properties[int.Parse(propertyIndex)].Property;
            // Element ids are expected to be leading 'w' characters followed by the unit's Guid as
            // 32 digits; anything after those 32 characters, such as a divider suffix, is cut off
            // before parsing.
            var dragUnitId = Guid.Parse(Strings.Left(dragElementId.TrimStart('w'), 32));
            var dropUnitId = Guid.Parse(Strings.Left(dropElementId.TrimStart('w'), 32));
            if (Strings.HasValue(dragElementId) && Strings.HasValue(dropElementId))
            {
                List<UnitBase> units = GetListOfUnits(property);
                int sortOrder = 0;

                // Renumbers every unit from zero in current order; the sort keys are read once
                // when the loop starts, so changing SortOrder inside it does not reorder the
                // iteration. Example: A0 B1 C2 D3 with D dropped on B gives A0 D1 B2 C3.
                foreach (UnitBase unit in units.OrderBy(u => u.SortOrder))
                {
                    // Reaching the drop target first hands the next number to the dragged unit, so
                    // it comes just before the target.
                    if (unit.Id == dropUnitId)
                    {
                        foreach (UnitBase u in units.Where(u => u.Id == dragUnitId))
                        { u.SortOrder = sortOrder; }
                        sortOrder++;
                    }
                    // The dragged unit is skipped at its old position because it was already
                    // numbered at the target; if it was dropped on itself it keeps its place.
                    if (unit.Id != dragUnitId)
                    {
                        foreach (UnitBase u in units.Where(u => u.Id == unit.Id))
                        { u.SortOrder = sortOrder; }
                        sortOrder++;
                    }
                }
                StateHasChanged();
            }
        }

        /// <summary>
        /// Called from JavaScript when a unit is dropped on the divider below a unit, placing the
        /// dragged unit immediately after the drop target.
        /// </summary>
        [JSInvokable("OnDropBottom")]
        public void OnDropBottom(string dragElementId, string dropElementId, string propertyIndex)
        {
            PropertyInfo property = Properties[int.Parse(propertyIndex)].Property;
            var dragUnitId = Guid.Parse(Strings.Left(dragElementId.TrimStart('w'), 32));
            var dropUnitId = Guid.Parse(Strings.Left(dropElementId.TrimStart('w'), 32));
            if (Strings.HasValue(dragElementId) && Strings.HasValue(dropElementId))
            {
                List<UnitBase> units = GetListOfUnits(property);
                int sortOrder = 0;

                foreach (UnitBase unit in units.OrderBy(u => u.SortOrder))
                {
                    // At the drop target, the target takes the next number and the dragged unit
                    // the one after it. Example: A0 B1 C2 D3 with A dropped below C gives B0 C1 A2
                    // D3.
                    if (unit.Id == dropUnitId)
                    {
                        foreach (UnitBase u in units.Where(u => u.Id == dropUnitId))
                        { u.SortOrder = sortOrder; }
                        sortOrder++;
                        foreach (UnitBase u in units.Where(u => u.Id == dragUnitId))
                        { u.SortOrder = sortOrder; }
                        sortOrder++;
                    }
                    // Both the drag and the drop units are skipped here because the branch above
                    // has already numbered them.
                    if (unit.Id != dragUnitId && unit.Id != dropUnitId)
                    {
                        foreach (UnitBase u in units.Where(u => u.Id == unit.Id))
                        { u.SortOrder = sortOrder; }
                        sortOrder++;
                    }
                }
                StateHasChanged();
            }
        }

        /// <summary>
        /// Receives the picker's notification after a unit was added: Item1 and Item2 are the
        /// dragged and drop element ids, Item3 the property index, and Item4 chooses placement
        /// below the target instead of above.
        /// </summary>
        public void UnitAdded(Tuple<string, string, string, bool> data)
        {
            StateHasChanged();
            // Reuses the drop handlers so the new unit is placed next to the add point it was
            // inserted from.
            if (data.Item4) { OnDropBottom(data.Item1, data.Item2, data.Item3); }
            else { OnDropTop(data.Item1, data.Item2, data.Item3); }
        }

        /// <summary>
        /// Collapses the unit add picker and clears its expanded items; when the picker has not
        /// been captured yet, nothing changes.
        /// </summary>
        public async Task ResetNewPage()
        {
            if (UnitAddPickerComponent != null) { UnitAddPickerComponent.AddUnitIsExpanded = false; UnitAddPickerComponent.ExpandedItems = new List<(string, bool)>(); }
            await Task.FromResult<dynamic>(null);
        }

        public void Refresh() { StateHasChanged(); }

        /// <summary>
        /// On the first render the JS drag helpers are started, then a second render is forced,
        /// which also hands the now captured picker to the add points.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool isFirstRender)
        {
            if (isFirstRender)
            {
                await JS.InvokeVoidAsync("JsHelpers.startDraggableUnits");
                StateHasChanged();
            }
        }

        /// <summary>
        /// Rebuilds Properties only when a Content different from the last processed one arrives,
        /// so captured controls survive re-renders of the same content.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            await base.OnParametersSetAsync();
            if (Content != null && Content != OldContent)
            {
                OldContent = Content;
                Properties.Clear();
                // Only attributes whose type derives from EditableField count; an attribute of
                // exactly EditableField itself is not matched.
                foreach (PropertyInfo p in Content.GetType().GetProperties().Where(p => p.GetCustomAttributes().Any(a => a.GetType().IsSubclassOf(typeof(EditableField)))))
                {
                    // When a property carries several matching attributes, the first one returned
                    // by reflection is used.
                    var attributes = (EditableField)p.GetCustomAttributes().First(a => a.GetType().IsSubclassOf(typeof(EditableField)));
                    Dictionary<string, UnitEditorComponent> unitControls = new Dictionary<string, UnitEditorComponent>();
                    // For units properties, each existing unit gets a placeholder entry keyed by
                    // its Id string; a null collection leaves the map empty, and two units with
                    // the same Id would make Add throw.
                    if (attributes is UnitsField)
                    {
                        var data = p.GetValue(Content);
                        if (data != null)
                        {
                            foreach (UnitBase unit in (IEnumerable)data)
                            { unitControls.Add(unit.Id.ToString(), null); }
                        }
                    }
                    // A property counts as required when it carries the Required attribute,
                    // independent of the field attribute.
                    Properties.Add(new FormProperty() { UnitControls = unitControls, Property = p, Attributes = attributes, Required = (p.GetCustomAttribute<Required>() != null) });
                }
                StateHasChanged();
            }
        }

        /// <summary>
        /// Runs before the first render, so ResetNewPage finds no captured picker and changes
        /// nothing at this point.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();
            await ResetNewPage();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Nothing is rendered until the content has an Id.
            if (Content != null && Content.Id.HasValue)
            {
                // Properties are shown by their attribute's SortOrder, while their index in
                // Properties stays the one used for JS calls.
                foreach (FormProperty property in Properties.OrderBy(p => p.Attributes.SortOrder))
                {
                    builder.OpenComponent<SfGridItemComponent>(0);
                    // A property with a separator label or description starts a new section; any
                    // other property is a plain editor row.
                    builder.AddAttribute(1, "CssClass", Strings.HasValue(property.Attributes.SeparatorLabel) || Strings.HasValue(property.Attributes.SeparatorDescription) ? "new-section" : "editor-row");
                    builder.AddAttribute(2, "ChildContent", (RenderFragment)(childBuilder => RenderProperty(childBuilder, property)));
                    builder.CloseComponent();
                }
            }
        }

        /// <summary>
        /// Renders an optional separator and then the control for one property, chosen by the exact
        /// type of its field attribute.
        /// </summary>
        private void RenderProperty(RenderTreeBuilder builder, FormProperty property)
        {
            // The separator wrapper is output when either a label or a description is set, and
            // gets the extra "units" class for units properties.
            if (Strings.HasValue(property.Attributes.SeparatorLabel) || Strings.HasValue(property.Attributes.SeparatorDescription))
            {
                builder.OpenElement(3, "div");
                builder.AddAttribute(4, "class", "editor-separator" + (property.Attributes is UnitsField ? " units" : ""));
                if (Strings.HasValue(property.Attributes.SeparatorLabel))
                {
                    builder.OpenElement(5, "h5");
                    // Label and description are added as markup, so any HTML in them is rendered
                    // rather than shown as text.
                    builder.AddContent(6, (MarkupString)property.Attributes.SeparatorLabel);
                    builder.CloseElement();
                }
                if (Strings.HasValue(property.Attributes.SeparatorDescription))
                {
                    builder.OpenElement(7, "p");
                    builder.AddContent(8, (MarkupString)property.Attributes.SeparatorDescription);
                    builder.CloseElement();
                }
                builder.CloseElement();
            }

            // Exact type comparison: an attribute of a type derived from one of the types below
            // matches no branch, and only the separator is rendered.
            Type fieldType = property.Attributes.GetType();

            if (fieldType == typeof(TextField))
            {
                var field = (TextField)property.Attributes;
                string slugRootUrl = null;
                // SlugRootField names another property of the content whose value, turned into a
                // string, becomes the slug root; a missing property or a null value leaves it
                // null.
                if (Strings.HasValue(field.SlugRootField))
                {
                    PropertyInfo slugRoot = Content.GetType().GetProperty(field.SlugRootField);
                    if (slugRoot != null && slugRoot.GetValue(Content) != null) { slugRootUrl = slugRoot.GetValue(Content).ToString(); }
                }
                builder.OpenComponent<SfTextboxComponent>(9);
                builder.AddAttribute(10, "TabpHorizontalLabelColumnWidthPct", field.TabpHorizontalLabelWidthPct);
                builder.AddAttribute(11, "TablHorizontalLabelColumnWidthPct", field.TablHorizontalLabelWidthPct);
                // Once the control has been captured its own current value is passed back, so a
                // re-render does not replace what the user typed with the value read from Content.
                builder.AddAttribute(12, "Value", property.Control != null ? ((SfTextboxComponent)property.Control).Value : (string)property.Value(Content));
                builder.AddAttribute(13, "Label", field.Label);
                builder.AddAttribute(14, "Help", field.Description);
                builder.AddAttribute(15, "SlugRootUrl", slugRootUrl);
                builder.AddAttribute(16, "Placeholder", field.Placeholder);
                // A length of zero means no limit and is passed as an empty string; for example a
                // MaxLength of 120 is passed as "120".
                builder.AddAttribute(17, "MinLength", field.MinLength != 0 ? field.MinLength.ToString() : string.Empty);
                builder.AddAttribute(18, "MaxLength", field.MaxLength != 0 ? field.MaxLength.ToString() : string.Empty);
                builder.AddAttribute(19, "Required", property.Required);
                builder.AddAttribute(20, "RequiredText", field.RequiredText);
                builder.AddAttribute(21, "AutoHeight", field.AutoHeight);
                builder.AddAttribute(22, "AllowEnter", field.AllowEnter);
                builder.AddAttribute(23, "NoFrame", field.NoFrame);
                builder.AddAttribute(24, "LabelMode", field.LabelMode);
                builder.AddAttribute(25, "RemSize", field.RemSize);
                builder.AddAttribute(26, "Rows", field.Rows);
                builder.AddAttribute(27, "Autocomplete", field.Autocomplete);
                builder.AddAttribute(28, "Autocorrect", field.Autocorrect);
                builder.AddAttribute(29, "Spellcheck", field.Spellcheck);
                builder.AddAttribute(30, "DefaultValue", field.DefaultValue);
                builder.AddAttribute(31, "Scale", field.Scale);
                builder.AddAttribute(32, "ReadOnly", field.ReadOnly);
                builder.AddAttribute(33, "InputType", field.InputType);
                builder.AddAttribute(34, "ValidationPattern", field.ValidationPattern);
                builder.AddAttribute(35, "ValidationText", field.ValidationText);
                // Keying on the FormProperty keeps the same control instance across re-renders and
                // reordering of the rows.
                builder.SetKey(property);
                // The captured control is what later renders read their Value from.
                builder.AddComponentReferenceCapture(36, control => property.Control = (SfTextboxComponent)control);
                builder.CloseComponent();
            }
            else if (fieldType == typeof(RichTextField))
            {
                var field = (RichTextField)property.Attributes;
                builder.OpenComponent<SfRichTextEditorComponent>(37);
                builder.AddAttribute(38, "TabpHorizontalLabelColumnWidthPct", field.TabpHorizontalLabelWidthPct);
                builder.AddAttribute(39, "TablHorizontalLabelColumnWidthPct", field.TablHorizontalLabelWidthPct);
                builder.AddAttribute(40, "Markup", property.Control != null ? ((SfRichTextEditorComponent)property.Control).Markup : (string)property.Value(Content));
                builder.AddAttribute(41, "Label", field.Label);
                builder.AddAttribute(42, "Help", field.Description);
                builder.AddAttribute(43, "Required", property.Required);
                builder.AddAttribute(44, "RequiredText", field.RequiredText);
                builder.AddAttribute(45, "ToolbarScale", (double?)field.ToolbarScale);
                builder.SetKey(property);
                builder.AddComponentReferenceCapture(46, control => property.Control = (SfRichTextEditorComponent)control);
                builder.CloseComponent();
            }
            else if (fieldType == typeof(NumericField))
            {
                var field = (NumericField)property.Attributes;
                double? value = null;
                object rawValue = property.Value(Content);
                // Any numeric property type is converted to double for the control, for example an
                // int of 5 becomes 5.0; a null value stays null.
                if (rawValue != null) { value = (double)Convert.ChangeType(rawValue, typeof(double)); }
                builder.OpenComponent<SfNumericInputComponent>(47);
                builder.AddAttribute(48, "TabpHorizontalLabelColumnWidthPct", field.TabpHorizontalLabelWidthPct);
                builder.AddAttribute(49, "TablHorizontalLabelColumnWidthPct", field.TablHorizontalLabelWidthPct);
                builder.AddAttribute(50, "Value", property.Control != null ? ((SfNumericInputComponent)property.Control).Value : value);
                builder.AddAttribute(51, "Label", field.Label);
                builder.AddAttribute(52, "Help", field.Description);
                builder.AddAttribute(53, "Placeholder", field.Placeholder);
                // double.MinValue and double.MaxValue mean no bound and are passed as null; any
                // other value is passed as is.
                builder.AddAttribute(54, "MinValue", field.MinValue != double.MinValue ? field.MinValue : (double?)null);
                builder.AddAttribute(55, "MaxValue", field.MaxValue != double.MaxValue ? field.MaxValue : (double?)null);
                // A step of zero means no step is set and is passed as null.
                builder.AddAttribute(56, "Step", field.Step != 0d ? field.Step : (double?)null);
                builder.AddAttribute(57, "IntegerOnly", field.IntegerOnly);
                builder.AddAttribute(58, "Required", property.Required);
                builder.AddAttribute(59, "RequiredText", field.RequiredText);
                builder.AddAttribute(60, "NoFrame", field.NoFrame);
                builder.AddAttribute(61, "RemSize", field.RemSize.ToString());
                builder.SetKey(property);
                builder.AddComponentReferenceCapture(62, control => property.Control = (SfNumericInputComponent)control);
                builder.CloseComponent();
            }
            else if (fieldType == typeof(CheckboxField))
            {
                var field = (CheckboxField)property.Attributes;
                builder.OpenComponent<SfCheckboxComponent>(63);
                builder.AddAttribute(64, "TabpHorizontalLabelColumnWidthPct", field.TabpHorizontalLabelWidthPct);
                builder.AddAttribute(65, "TablHorizontalLabelColumnWidthPct", field.TablHorizontalLabelWidthPct);
                // The property value is unboxed straight to bool until a control has been
                // captured.
                builder.AddAttribute(66, "Value", property.Control != null ? ((SfCheckboxComponent)property.Control).Value : (bool)property.Value(Content));
                builder.AddAttribute(67, "Label", field.Label);
                builder.AddAttribute(68, "Help", field.Description);
                builder.AddAttribute(69, "TrueLabel", field.TrueLabel);
                builder.AddAttribute(70, "FalseLabel", field.FalseLabel);
                builder.SetKey(property);
                builder.AddComponentReferenceCapture(71, control => property.Control = (SfCheckboxComponent)control);
                builder.CloseComponent();
            }
            else if (fieldType == typeof(RadioListField))
            {
                var field = (RadioListField)property.Attributes;
                // Values and labels are paired by position; values beyond the last label are
                // dropped, extra labels are ignored, and a repeated label makes Dictionary.Add
                // throw.
                object[] values = (object[])field.Values;
                Dictionary<string, object> radios = new Dictionary<string, object>();
                if (values != null && field.Labels != null)
                {
                    for (int index = 0; index < values.Length; index++)
                    {
                        if (field.Labels.Length > index) { radios.Add(field.Labels[index], values[index]); }
                    }
                }
                // With no label/value pair at all, the radio list is not rendered, leaving at most
                // the separator.
                if (radios.Count > 0)
                {
                    builder.OpenComponent<SfRadioListComponent>(72);
                    builder.AddAttribute(73, "TabpHorizontalLabelColumnWidthPct", field.TabpHorizontalLabelWidthPct);
                    builder.AddAttribute(74, "TablHorizontalLabelColumnWidthPct", field.TablHorizontalLabelWidthPct);
                    builder.AddAttribute(75, "Value", property.Control != null ? (object)((SfRadioListComponent)property.Control).Value : property.Value(Content));
                    builder.AddAttribute(76, "Radios", radios);
                    builder.AddAttribute(77, "Label", field.Label);
                    builder.AddAttribute(78, "Help", field.Description);
                    builder.AddAttribute(79, "Horizontal", field.Horizontal);
                    builder.AddAttribute(80, "Required", property.Required);
                    builder.AddAttribute(81, "RequiredText", field.RequiredText);
                    builder.SetKey(property);
                    builder.AddComponentReferenceCapture(82, control => property.Control = (SfRadioListComponent)control);
                    builder.CloseComponent();
                }
            }
            else if (fieldType == typeof(ListboxField))
            {
                // Options are built the same way as radios: paired by position and skipped
                // entirely when no pair exists.
                var field = (ListboxField)property.Attributes;
                object[] values = (object[])field.Values;
                Dictionary<string, object> options = new Dictionary<string, object>();
                if (values != null && field.Labels != null)
                {
                    for (int index = 0; index < values.Length; index++)
                    {
                        if (field.Labels.Length > index) { options.Add(field.Labels[index], values[index]); }
                    }
                }
                if (options.Count > 0)
                {
                    builder.OpenComponent<SfListboxComponent>(83);
                    builder.AddAttribute(84, "TabpHorizontalLabelColumnWidthPct", field.TabpHorizontalLabelWidthPct);
                    builder.AddAttribute(85, "TablHorizontalLabelColumnWidthPct", field.TablHorizontalLabelWidthPct);
                    builder.AddAttribute(86, "Value", property.Control != null ? (object)((SfListboxComponent)property.Control).Value : property.Value(Content));
                    builder.AddAttribute(87, "Options", options);
                    // The option type is taken from the value of the first option, so all values
                    // are expected to share that type.
                    builder.AddAttribute(88, "OptionType", options.First().Value.GetType());
                    builder.AddAttribute(89, "Label", field.Label);
                    builder.AddAttribute(90, "Help", field.Description);
                    builder.AddAttribute(91, "Required", property.Required);
                    builder.AddAttribute(92, "RequiredText", field.RequiredText);
                    builder.AddAttribute(93, "SelectText", "Select One");
                    builder.SetKey(property);
                    builder.AddComponentReferenceCapture(94, control => property.Control = (SfListboxComponent)control);
                    builder.CloseComponent();
                }
            }
            else if (fieldType == typeof(ColorPickerField))
            {
                var field = (ColorPickerField)property.Attributes;
                object[] values = (object[])field.Values;
                Dictionary<string, string> options = new Dictionary<string, string>();
                if (values != null && field.Labels != null)
                {
                    for (int index = 0; index < values.Length; index++)
                    {
                        // Colour option values are passed as their string form.
                        if (field.Labels.Length > index) { options.Add(field.Labels[index], values[index].ToString()); }
                    }
                }
                if (options.Count > 0)
                {
                    builder.OpenComponent<SfColorPickerComponent>(95);
                    builder.AddAttribute(96, "TabpHorizontalLabelColumnWidthPct", field.TabpHorizontalLabelWidthPct);
                    builder.AddAttribute(97, "TablHorizontalLabelColumnWidthPct", field.TablHorizontalLabelWidthPct);
                    // A null stored colour value is passed on as null.
                    builder.AddAttribute(98, "Value", property.Control != null ? ((SfColorPickerComponent)property.Control).Value : property.Value(Content)?.ToString());
                    builder.AddAttribute(99, "Options", options);
                    builder.AddAttribute(100, "ShowNone", field.ShowNone);
                    builder.AddAttribute(101, "Label", field.Label);
                    builder.AddAttribute(102, "Help", field.Description);
                    builder.AddAttribute(103, "Required", property.Required);
                    builder.AddAttribute(104, "RequiredText", field.RequiredText);
                    builder.SetKey(property);
                    builder.AddComponentReferenceCapture(105, control => property.Control = (SfColorPickerComponent)control);
                    builder.CloseComponent();
                }
            }
            else if (fieldType == typeof(FileField))
            {
                var field = (FileField)property.Attributes;
                // A property whose type is built from PropertyItem<> takes at most one file, and
                // this sets MaxFiles on the attribute object itself.
                if (property.Property.PropertyType.GetGenericTypeDefinition() == typeof(PropertyItem<>)) { field.MaxFiles = 1; }
                object rawValue = property.Value(Content);
                // A value that enumerates Media is treated as a list of files; any other non-null
                // value is cast to a single Media.
                List<Media> mediaList = rawValue is IEnumerable<Media> files ? files.ToList() : null;
                Media media = rawValue == null || mediaList != null ? null : (Media)rawValue;
                builder.OpenComponent<SfUploadComponent>(106);
                builder.AddAttribute(107, "TabpHorizontalLabelColumnWidthPct", field.TabpHorizontalLabelWidthPct);
                builder.AddAttribute(108, "TablHorizontalLabelColumnWidthPct", field.TablHorizontalLabelWidthPct);
                builder.AddAttribute(109, "Label", field.Label);
                builder.AddAttribute(110, "Help", field.Description);
                builder.AddAttribute(111, "FileTypeExtensions", field.FileTypeExtensions);
                builder.AddAttribute(112, "OriginalFileName", media != null ? media.Filename : string.Empty);
                builder.AddAttribute(113, "MaxFileSizeKb", field.MaxFileSizeKb);
                builder.AddAttribute(114, "MaxFileCount", field.MaxFiles);
                builder.AddAttribute(115, "Required", property.Required);
                builder.AddAttribute(116, "RequiredText", field.RequiredText);
                // Initial files are passed as (file name, size) pairs: the whole list, a one-item
                // list for a single file, or null when there is no file.
                builder.AddAttribute(117, "InitialFiles", mediaList != null ? mediaList.Select(m => (m.Filename, (long)m.FileSize)).ToList() : media == null ? null : new List<(string, long)> { (media.Filename, (long)media.FileSize) });
                builder.SetKey(property);
                builder.AddComponentReferenceCapture(118, control => property.Control = (SfUploadComponent)control);
                builder.CloseComponent();
            }
            else if (fieldType == typeof(ImageField))
            {
                var field = (ImageField)property.Attributes;
                object rawValue = property.Value(Content);
                Media media = rawValue == null ? null : (Media)rawValue;
                builder.OpenComponent<SfImageCropperComponent>(119);
                builder.AddAttribute(120, "TabpHorizontalLabelColumnWidthPct", field.TabpHorizontalLabelWidthPct);
                builder.AddAttribute(121, "TablHorizontalLabelColumnWidthPct", field.TablHorizontalLabelWidthPct);
                builder.AddAttribute(122, "Label", field.Label);
                builder.AddAttribute(123, "Help", field.Description);
                // Before a control exists, the preview shows the stored image with "?size=large"
                // appended, or an empty string when there is no image.
                builder.AddAttribute(124, "ImageSource", property.Control != null ? ((SfImageCropperComponent)property.Control).ImageSource : media != null ? media.Url + "?size=large" : string.Empty);
                // The cropper's original image uses "?size=original" only when the media has crop
                // data; otherwise it falls back to the large size, and to empty without media.
                builder.AddAttribute(125, "OriginalImageUrl", property.Control != null ? ((SfImageCropperComponent)property.Control).OriginalImageUrl : media != null && media.ImageCrop != null ? media.Url + "?size=original" : media != null ? media.Url + "?size=large" : string.Empty);
                builder.AddAttribute(126, "FileTypeExtensions", field.FileTypeExtensions);
                builder.AddAttribute(127, "OriginalFileName", media != null ? media.Filename : string.Empty);
                builder.AddAttribute(128, "MaxFileSizeKb", field.MaxFileSizeKb);
                builder.AddAttribute(129, "RequiredAspectRatio", (double?)field.RequiredAspectRatio);
                // The canvas sizes below are fixed rem values, not settings taken from the
                // attribute.
                builder.AddAttribute(130, "PreviewCanvasWidthRems", 10d);
                builder.AddAttribute(131, "PreviewCanvasHeightRems", 10d);
                builder.AddAttribute(132, "MaxCanvasWidthRems", 21d);
                builder.AddAttribute(133, "MaxCanvasHeightRems", 21d);
                builder.AddAttribute(134, "TabpMaxCanvasWidthRems", 60d);
                builder.AddAttribute(135, "TabpMaxCanvasHeightRems", 30d);
                builder.AddAttribute(136, "EnableCropping", field.EnableCropping);
                builder.AddAttribute(137, "UseSimplePicker", field.UseSimplePicker);
                builder.AddAttribute(138, "Required", property.Required);
                builder.AddAttribute(139, "RequiredText", field.RequiredText);
                builder.SetKey(property);
                builder.AddComponentReferenceCapture(140, control => property.Control = (SfImageCropperComponent)control);
                builder.CloseComponent();
            }
            else if (fieldType == typeof(UnitsField))
            {
                // The units property's value is enumerated directly, so a null collection throws
                // in the loop below.
                object rawUnits = property.Value(Content);
                // The units property is expected to be generic; its first type argument is the
                // base type that addable units must be or derive from.
                Type unitBaseType = property.Property.PropertyType.GetGenericArguments()[0];
                // Addable unit types are found by scanning the named models assembly for types
                // carrying the ContentUnit attribute that are the base type or derive from it.
                List<Type> applicableTypes = Assembly.Load("Garmerio.API.Models").GetTypes().Where(t => t.GetCustomAttribute<ContentUnit>() != null && (t == unitBaseType || t.IsSubclassOf(unitBaseType))).ToList();
                List<UnitBase> units = new List<UnitBase>();
                foreach (UnitBase unit in (IEnumerable)rawUnits) { units.Add(unit); }
                // The index in Properties, not the sorted render position, is what OnDropTop and
                // OnDropBottom use to find this property again.
                string propertyIndex = Properties.IndexOf(property).ToString();

                builder.OpenElement(141, "div");
                builder.AddAttribute(142, "class", "content-edit-unit-wrapper");
                if (units.Any())
                {
                    IOrderedEnumerable<UnitBase> orderedUnits = units.OrderBy(u => u.SortOrder);
                    // The bottom drop divider is named after the last unit in sort order.
                    string bottomDividerId = Strings.GuidToId(orderedUnits.Last().Id) + "-bottom-divider";
                    // A new .NET object reference is created on each render and handed to
                    // JavaScript with each divider registration.
                    DotNetObjectReference<ContentPropertiesComponent> componentReference = DotNetObjectReference.Create(this);
                    int unitIndex = 0;
                    foreach (UnitBase unit in orderedUnits)
                    {
                        string controlKey = unit.Id.ToString();
                        string topDividerId = Strings.GuidToId(unit.Id) + "-top-divider";
                        // Each unit's top divider is registered as a drop target for OnDropTop;
                        // the JS call is not awaited, so rendering goes on while it runs.
                        _ = JS.InvokeVoidAsync("JsHelpers.setDroppableUnit", topDividerId, "OnDropTop", propertyIndex, componentReference);
                        builder.OpenComponent<UnitAddComponent>(143);
                        builder.AddAttribute(144, "ContentPicker", UnitAddPickerComponent);
                        builder.AddAttribute(145, "ApplicableTypes", applicableTypes);
                        builder.AddAttribute(146, "JsDividerId", topDividerId);
                        builder.AddAttribute(147, "PropertyIndex", propertyIndex);
                        // The first unit's add point hides its top line.
                        builder.AddAttribute(148, "HideTopLine", unitIndex == 0);
                        builder.AddAttribute(149, "IsSectionDivider", unit.IsSection);
                        builder.CloseComponent();
                        builder.OpenComponent<UnitEditorComponent>(150);
                        builder.AddAttribute(151, "Content", unit);
                        builder.AddAttribute(152, "OnDeleteUnit", EventCallback.Factory.Create<UnitBase>(this, DeleteUnit));
                        // Keying on the unit keeps each editor attached to its unit when a reorder
                        // changes the rendering order.
                        builder.SetKey(unit);
                        // Stores the rendered editor under the unit's Id string, adding an entry
                        // for units added after the map was seeded.
                        builder.AddComponentReferenceCapture(153, control => property.UnitControls[controlKey] = (UnitEditorComponent)control);
                        builder.CloseComponent();
                        unitIndex++;
                    }
                    builder.OpenComponent<UnitAddComponent>(154);
                    builder.AddAttribute(155, "UseBottomAdd", true);
                    builder.AddAttribute(156, "ContentPicker", UnitAddPickerComponent);
                    builder.AddAttribute(157, "ApplicableTypes", applicableTypes);
                    builder.AddAttribute(158, "JsDividerId", bottomDividerId);
                    builder.AddAttribute(159, "PropertyIndex", propertyIndex);
                    builder.AddAttribute(160, "HideBottomLine", true);
                    builder.CloseComponent();
                    // The divider after the last unit takes drops through OnDropBottom, placing
                    // the dragged unit below the last one.
                    _ = JS.InvokeVoidAsync("JsHelpers.setDroppableUnit", bottomDividerId, "OnDropBottom", propertyIndex, componentReference);
                }
                else
                {
                    builder.OpenComponent<UnitAddComponent>(161);
                    builder.AddAttribute(162, "UseBottomAdd", true);
                    builder.AddAttribute(163, "ContentPicker", UnitAddPickerComponent);
                    builder.AddAttribute(164, "ApplicableTypes", applicableTypes);
                    // With no units, a single add point is shown with a freshly generated divider
                    // id on every render, and it is not registered as a drop target.
                    builder.AddAttribute(165, "JsDividerId", Strings.GuidToId(Guid.NewGuid()));
                    builder.AddAttribute(166, "PropertyIndex", propertyIndex);
                    builder.AddAttribute(167, "HideBottomLine", true);
                    builder.AddAttribute(168, "HideTopLine", true);
                    builder.CloseComponent();
                }
                builder.CloseElement();
                builder.AddMarkupContent(169, "\r\n                ");
                // The picker is rendered after the wrapper and captured into
                // UnitAddPickerComponent; the add points above only receive it on a later render,
                // which the first-render StateHasChanged triggers.
                builder.OpenComponent<UnitAddPickerComponent>(170);
                builder.AddAttribute(171, "CurrentCategory", "Text Blocks");
                // The picker reports an added unit through UnitAdded, which places it with the
                // drop handlers.
                builder.AddAttribute(172, "UnitAdded", EventCallback.Factory.Create<Tuple<string, string, string, bool>>(this, UnitAdded));
                builder.AddAttribute(173, "Content", Content);
                builder.AddAttribute(174, "ApplicableTypes", applicableTypes);
                builder.AddAttribute(175, "Properties", Properties);
                builder.AddAttribute(176, "UnitBaseType", unitBaseType);
                builder.SetKey(property);
                builder.AddComponentReferenceCapture(177, picker => UnitAddPickerComponent = (UnitAddPickerComponent)picker);
                builder.CloseComponent();
            }
        }

    }
}
