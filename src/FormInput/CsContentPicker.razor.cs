/*
 * A Blazor form control for picking a list of DataEntity items and validating that list. The user
 * picks through content selectors: one per entry in ItemTypes, or a single one rooted at ItemRoot.
 * Selectors hand their choices to ContentSelected, which appends new items with increasing
 * SortOrder values. RemoveItem and the JavaScript drag-and-drop callback OnDrop edit the same
 * Value list and its SortOrder values, and BuildRenderTree draws the items as cards in SortOrder
 * order. BuildRenderTree also captures each selector into the ContentSelector array, whose length
 * OnParametersSetAsync keeps equal to ItemTypes. A loading placeholder shows until the first
 * render finishes; at that point the JS helpers are wired to the wrapper's generated id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using Garmerio.Components.UI;
using Garmerio.Core.Models;
using Halide;

namespace Garmerio.Components.FormInput
{
    public class CsContentPicker : CsFormControl
    {
        [Inject] protected IJSRuntime JS { get; set; }

        /// <summary>Set the field's value to this when the control is initialized.</summary>
        [Parameter] public List<DataEntity> DefaultValue { get; set; }
        /// <summary>
        /// Passed to every selector; when ItemTypes is null and this is set, a single selector
        /// without an item type is rendered instead.
        /// </summary>
        [Parameter] public DataEntity ItemRoot { get; set; }
        /// <summary>[The picked content] The types of content that the client can pick. A content selector is created for each type.</summary>
        [Parameter] public Type[] ItemTypes { get; set; }
        /// <summary>
        /// When true, Validate fails on a null or empty Value and shows RequiredText; the flag is
        /// also passed to the label.
        /// </summary>
        [Parameter] public bool Required { get; set; }
        [Parameter] public string RequiredText { get; set; }
        /// <summary>[Picked content] Have the ContentPicker pick from unpublished content.</summary>
        [Parameter] public bool ShowUnpublished { get; set; }
        [Parameter] public List<Guid> ExcludeItems { get; set; } // Don't show items in this list in the picker.
        /// <summary>[Picked content] Make these items non-removable.</summary>
        [Parameter] public List<Guid> UnremovableItems { get; set; }
        [Parameter] public List<Guid> RequiredItemSet { get; set; } // Require that one of the items in the set is selected.
        /// <summary>
        /// Used for the item-set failure message, falling back to RequiredText when null.
        /// </summary>
        [Parameter] public string RequiredItemSetText { get; set; }
        [Parameter] public string CssClass { get; set; } = "";
        /// <summary>[Picked content] The component only accepts this many items. (0 means no limit)</summary>
        [Parameter] public int MaxPickerCount { get; set; } = 1;
        /// <summary>[Picked content] The currently selected items.</summary>
        [Parameter] public List<DataEntity> Value { get; set; }
        /// <summary>
        /// Becomes the grid's TabpCols as repeat(n, 1fr); for example 3 gives "repeat(3, 1fr)".
        /// TablColumnCount feeds TablCols the same way.
        /// </summary>
        [Parameter] public int TabpColumnCount { get; set; } = 1;
        [Parameter] public int TablColumnCount { get; set; } = 1;
        /// <summary>
        /// Invoked with Value by RunChangeEvents, i.e. after RemoveItem and on Validate when
        /// refreshContent is true.
        /// </summary>
        [Parameter] public EventCallback<List<DataEntity>> ChangeEvent { get; set; }

        /// <summary>
        /// Generated once in OnInitializedAsync; used as the wrapper element id and to scope the JS
        /// selectors such as "#id .dropable".
        /// </summary>
        private string JsId { get; set; }
        /// <summary>
        /// True from initialization until the first render completes; while true, the grid shows a
        /// placeholder instead of cards.
        /// </summary>
        private bool loading { get; set; }
        /// <summary>
        /// Slots are filled by reference capture during rendering. The array starts with one slot
        /// so the ItemRoot-only selector can store itself at index 0.
        /// </summary>
        protected CsContentSelector[] ContentSelector { get; set; } = new CsContentSelector[1];
        /// <summary>
        /// Rebuilt from scratch by SetAttributes and spread onto the wrapper div.
        /// </summary>
        private Dictionary<string, object> WrapperAttributes { get; set; } = new Dictionary<string, object>(); // Stores the wrapper properties.

        /// <summary>
        /// Rendered in the validation span below the grid.
        /// </summary>
        private string ErrorMessage = "";
        public bool Valid { get; set; } = true;

        /// <summary>
        /// Callback from each selector. It appends only items whose Id is not already in Value and
        /// gives each one SortOrder equal to the current count, so with two items present, two new
        /// ones get 2 and 3. It marks the control dirty but does not run the change events.
        /// </summary>
        public async Task ContentSelected(List<DataEntity> items)
        {
            if (Value == null) Value = new List<DataEntity>();
            foreach (var item in items) {
                if (!Value.Any(i => i.Id == item.Id)) {
                    item.SortOrder = Value.Count;
                    Value.Add(item);
                }
            }
            Dirty = true;
            await Task.FromResult(0);
        }
        /// <summary>
        /// Clears first because Dictionary.Add throws on a duplicate key when this is called again.
        /// An invalid control gets an empty "invalid" attribute as a marker.
        /// </summary>
        public void SetAttributes()
        {
            WrapperAttributes.Clear();
            WrapperAttributes.Add("class", CssClass);
            if (!Valid) WrapperAttributes.Add("invalid", "");
        }
        /// <summary>
        /// Replaces the list reference as given, with no duplicate check or SortOrder renumbering,
        /// and does not run the change events.
        /// </summary>
        public async Task SetValue(List<DataEntity> value)
        {
            Value = value;
            Dirty = true;
            StateHasChanged();
            await Task.FromResult(0);
        }
        private void ResetState()
        {
            ErrorMessage = "";
            Valid = true;
            SetAttributes();
        }
        /// <summary>
        /// List.Remove matches by the item's Equals. Removal leaves a gap in SortOrder, which
        /// Validate closes later.
        /// </summary>
        private async Task RemoveItem(object item)
        {
            Value.Remove((DataEntity)item);
            Dirty = true;
            await RunChangeEvents();
            StateHasChanged();
        }
        /// <summary>
        /// ChangeEvent receives the list first, then the inherited OnChange receives this control.
        /// </summary>
        private async Task RunChangeEvents()
        {
            await ChangeEvent.InvokeAsync(Value);
            await OnChange.InvokeAsync(this);
        }
        /// <summary>
        /// The base-class entry point always refreshes, so the change events run before checking.
        /// </summary>
        public override async Task<bool> Validate()
        {
            return await Validate(true);
        }
        /// <summary>
        /// Order matters: state is reset, the change events optionally run, the Required check
        /// runs, and the item-set check runs only if still valid, so the Required message wins.
        /// SortOrder is then renumbered and the attributes are rebuilt to reflect Valid.
        /// </summary>
        public async Task<bool> Validate(bool refreshContent = true)
        {
            ResetState();
            if (refreshContent) {
                await RunChangeEvents();
            }
            if (Required) {
                if (Value == null || Value.Count == 0) {
                    Valid = false;
                    ErrorMessage = RequiredText;
                }
            }
            if (Valid && RequiredItemSet != null && RequiredItemSet.Count > 0) {
                // Passes when any picked Id is in the set; for example, set {A, B} with picked {C,
                // B} is valid. A null Value fails.
                if (Value == null || !Value.Select(v => v.Id.Value).Intersect(RequiredItemSet).Any()) {
                    Valid = false;
                    ErrorMessage = RequiredItemSetText ?? RequiredText;
                }
            }
            if (Value != null && Value.Count > 0) {
                // Reset the sort order of items to remove any gaps caused by item deletion.
                var ordered = Value.OrderBy(v => v.SortOrder);
                // The OrderBy query is re-evaluated by each Count and ElementAt call, so it
                // re-sorts after every assignment. The new values keep the same relative order, so
                // orders 0, 2, 3 become 0, 1, 2.
                for (int i = 0; i < ordered.Count(); i++) ordered.ElementAt(i).SortOrder = i;
            }
            SetAttributes();
            StateHasChanged();
            return Valid;
        }
        protected override async Task OnParametersSetAsync()
        {
            await base.OnParametersSetAsync();
            // Create a content selector for each item type.
            if (ItemTypes != null && (ContentSelector.Length != ItemTypes.Length)) {
                ContentSelector = new CsContentSelector[ItemTypes.Length];
                StateHasChanged();
            }
        }
        /// <summary>
        /// Only on the first render: the placeholder is dropped and the JS drag/drop helpers are
        /// registered. These helpers need the rendered element with id JsId to exist.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            await base.OnAfterRenderAsync(firstRender);
            if (firstRender) {
                loading = false;
                DotNetObjectReference<CsContentPicker> objRef = DotNetObjectReference.Create(this);
                // Registers the droppable units under the wrapper with the callback name OnDrop
                // and a reference to this component; no property index is used here.
                JS.InvokeVoidAsync("JsHelpers.setDroppableUnit", $"#{JsId} .dropable", "OnDrop", null /* No property index */, objRef);
                JS.InvokeVoidAsync("JsHelpers.startDraggableUnits", $"#{JsId} .draggable");
                StateHasChanged();
            }
        }
        /// <summary>
        /// Element ids have leading 'w' characters stripped, and the next 32 characters are parsed
        /// as a Guid; ids that fail to parse are ignored. The drag and drop items must both be in
        /// Value.
        /// </summary>
        [JSInvokable]
        public void OnDrop(string dragElementId, string dropElementId, string propertyIndex)
        {
            // Move the unit.
            if (Value != null && Value.Count > 0) {
                // Get the dragged and dropped units.
                if (Guid.TryParse(dragElementId.TrimStart("w").Left(32), out Guid dragId) && Guid.TryParse(dropElementId.TrimStart("w").Left(32), out Guid dropId)) {
                    // Dropping an item on itself leaves the order unchanged.
                    if (dragId != dropId) {
                        var dragItem = Value.FirstOrDefault(e => e.Id == dragId);
                        var dropItem = Value.FirstOrDefault(e => e.Id == dropId);
                        if (dragItem != null && dropItem != null) {
                            // The dragged item takes the drop target's SortOrder, and the items
                            // between shift by one. Example with A0 B1 C2 D3, dragging A onto C: A
                            // becomes 2, B and C move down, giving B0 C1 A2 D3. The shift assumes
                            // distinct SortOrder values.
                            int fromSortOrder = dragItem.SortOrder;
                            dragItem.SortOrder = dropItem.SortOrder;
                            foreach (var item in Value) {
                                if (item.Id != dragItem.Id) {
                                    // Moving later: items in (from, to] move up one place.
                                    // Dragging D onto B moves the other way (see the next branch).
                                    if (fromSortOrder < dragItem.SortOrder) {
                                        if (item.SortOrder > fromSortOrder && item.SortOrder <= dragItem.SortOrder) {
                                            item.SortOrder -= 1;
                                        }
                                    }
                                    else if (fromSortOrder > dragItem.SortOrder) {
                                        // Moving earlier: items in [to, from) move down one place.
                                        // Example with A0 B1 C2 D3, dragging D onto B: B becomes
                                        // 2, C becomes 3, D becomes 1, giving A D B C.
                                        if (item.SortOrder >= dragItem.SortOrder && item.SortOrder < fromSortOrder) {
                                            item.SortOrder += 1;
                                        }
                                    }
                                }
                            }
                            StateHasChanged();
                        }
                    }
                }
            }
        }
        /// <summary>
        /// DefaultValue, when given, replaces Value by reference, so later edits to Value also
        /// change that list. Otherwise Value is guaranteed non-null.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();
            JsId = Guid.NewGuid().GuidToId();
            loading = true;
            ResetState();
            if (DefaultValue != null) Value = DefaultValue;
            else {
                if (Value == null) Value = new List<DataEntity>();
            }
        }
        /// <summary>
        /// Sequence numbers are fixed per call site, as Blazor diffing requires. The label receives
        /// the inherited layout parameters, and InputTemplate holds the grid and validation
        /// message.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "cs-content-picker", true);
            builder.AddAttribute(2, "cs-form-control", true);
            builder.AddAttribute(3, "id", JsId);
            builder.AddMultipleAttributes(4, WrapperAttributes);
            builder.OpenComponent<CsInputLabel>(5);
            builder.AddAttribute(6, "Content", Content);
            builder.AddAttribute(7, "FieldName", FieldName);
            builder.AddAttribute(8, "Label", Label);
            builder.AddAttribute(9, "Help", Help);
            builder.AddAttribute(10, "Required", Required);
            builder.AddAttribute(11, "HorizontalLabelColumnWidthRem", HorizontalLabelColumnWidthRem);
            builder.AddAttribute(12, "PhabHorizontalLabelColumnWidthRem", PhabHorizontalLabelColumnWidthRem);
            builder.AddAttribute(13, "TabpHorizontalLabelColumnWidthRem", TabpHorizontalLabelColumnWidthRem);
            builder.AddAttribute(14, "TablHorizontalLabelColumnWidthRem", TablHorizontalLabelColumnWidthRem);
            builder.AddAttribute(15, "NoteHorizontalLabelColumnWidthRem", NoteHorizontalLabelColumnWidthRem);
            builder.AddAttribute(16, "DeskHorizontalLabelColumnWidthRem", DeskHorizontalLabelColumnWidthRem);
            builder.AddAttribute(17, "ElasHorizontalLabelColumnWidthRem", ElasHorizontalLabelColumnWidthRem);
            builder.AddAttribute(18, "HorizontalColGap", HorizontalColGap);
            builder.AddAttribute(19, "PhabHorizontalColGap", PhabHorizontalColGap);
            builder.AddAttribute(20, "TabpHorizontalColGap", TabpHorizontalColGap);
            builder.AddAttribute(21, "TablHorizontalColGap", TablHorizontalColGap);
            builder.AddAttribute(22, "NoteHorizontalColGap", NoteHorizontalColGap);
            builder.AddAttribute(23, "DeskHorizontalColGap", DeskHorizontalColGap);
            builder.AddAttribute(24, "ElasHorizontalColGap", ElasHorizontalColGap);
            builder.AddAttribute(25, "HorizontalRowGap", HorizontalRowGap);
            builder.AddAttribute(26, "PhabHorizontalRowGap", PhabHorizontalRowGap);
            builder.AddAttribute(27, "TabpHorizontalRowGap", TabpHorizontalRowGap);
            builder.AddAttribute(28, "TablHorizontalRowGap", TablHorizontalRowGap);
            builder.AddAttribute(29, "NoteHorizontalRowGap", NoteHorizontalRowGap);
            builder.AddAttribute(30, "DeskHorizontalRowGap", DeskHorizontalRowGap);
            builder.AddAttribute(31, "ElasHorizontalRowGap", ElasHorizontalRowGap);
            builder.AddAttribute(32, "InputTemplate", (RenderFragment)(inputBuilder => {
                inputBuilder.OpenElement(33, "div");
                inputBuilder.AddAttribute(34, "cs-wrapper", true);
                inputBuilder.OpenComponent<CsGrid>(35);
                inputBuilder.AddAttribute(36, "Cols", "1fr");
                inputBuilder.AddAttribute(37, "RowGap", "1rem");
                inputBuilder.AddAttribute(38, "TabpColGap", "1rem");
                inputBuilder.AddAttribute(39, "TabpCols", $"repeat({TabpColumnCount}, 1fr)");
                inputBuilder.AddAttribute(40, "TablCols", $"repeat({TablColumnCount}, 1fr)");
                inputBuilder.AddAttribute(41, "ChildContent", (RenderFragment)(gridBuilder => {
                    // The placeholder is an empty cell plus a full-width card containing a
                    // spinner.
                    if (loading) {
                        gridBuilder.OpenComponent<CsGridItem>(42);
                        gridBuilder.AddAttribute(43, "ChildContent", (RenderFragment)(itemBuilder => {
                            itemBuilder.AddContent(44, "\u00A0");
                        }));
                        gridBuilder.CloseComponent();
                        gridBuilder.OpenComponent<CsGridItem>(45);
                        gridBuilder.AddAttribute(46, "ColStart", "1");
                        gridBuilder.AddAttribute(47, "ColEnd", "-1");
                        gridBuilder.AddAttribute(48, "ChildContent", (RenderFragment)(itemBuilder => {
                            itemBuilder.OpenElement(49, "div");
                            itemBuilder.AddAttribute(50, "cs-content-card", true);
                            itemBuilder.AddAttribute(51, "class", "add-card");
                            itemBuilder.OpenElement(52, "div");
                            itemBuilder.AddAttribute(53, "class", "cs-add-content");
                            itemBuilder.OpenComponent<CsLoading>(54);
                            itemBuilder.AddAttribute(55, "RemSize", 1.5);
                            itemBuilder.AddAttribute(56, "InnerPadding", "1rem 1rem");
                            itemBuilder.AddAttribute(57, "ShowDottedLine", false);
                            itemBuilder.CloseComponent();
                            itemBuilder.CloseElement();
                            itemBuilder.CloseElement();
                        }));
                        gridBuilder.CloseComponent();
                    }
                    else {
                        if (Value != null) {
                            // Cards are drawn in SortOrder order. Each grid item's Id comes from
                            // item.Id via GuidToId and is what OnDrop parses back, and its classes
                            // match the JS selectors.
                            foreach (var item in Value.OrderBy(i => i.SortOrder)) {
                                gridBuilder.OpenComponent<CsGridItem>(58);
                                gridBuilder.AddAttribute(59, "CssClass", "draggable dropable");
                                gridBuilder.AddAttribute(60, "Id", item.Id.GuidToId());
                                gridBuilder.AddAttribute(61, "ChildContent", (RenderFragment)(itemBuilder => {
                                    itemBuilder.OpenComponent<CsContentCard>(62);
                                    itemBuilder.AddAttribute(63, "Content", item);
                                    itemBuilder.AddAttribute(64, "RemoveItem", EventCallback.Factory.Create<DataEntity>(this, RemoveItem));
                                    itemBuilder.AddAttribute(65, "SelectRemoves", true);
                                    // Ids listed in UnremovableItems get a card without removal.
                                    itemBuilder.AddAttribute(66, "Removable", UnremovableItems == null || !UnremovableItems.Contains(item.Id.Value));
                                    itemBuilder.CloseComponent();
                                }));
                                gridBuilder.CloseComponent();
                            }
                        }
                        if (ItemTypes != null && ContentSelector != null) {
                            // Add cards show when Value is null, MaxPickerCount is 0, or the count
                            // is below it; with a limit of 1 and one item picked, they are hidden.
                            if (Value == null || MaxPickerCount == 0 || Value.Count < MaxPickerCount) {
                                gridBuilder.OpenComponent<CsGridItem>(67);
                                gridBuilder.AddAttribute(68, "ColStart", "1");
                                gridBuilder.AddAttribute(69, "ColEnd", "-1");
                                gridBuilder.AddAttribute(70, "ChildContent", (RenderFragment)(itemBuilder => {
                                    for (int t = 0; t < ItemTypes.Length; t++) {
                                        int index = t;
                                        // Slots stay null until their selector has rendered and
                                        // been captured, so add cards can appear one render later.
                                        if (ContentSelector[index] != null) {
                                            itemBuilder.OpenComponent<CsContentCard>(71);
                                            itemBuilder.AddAttribute(72, "AddMode", true);
                                            itemBuilder.AddAttribute(73, "ContentType", ItemTypes[index]);
                                            // Each add card opens the modal of the selector for
                                            // the same type index.
                                            itemBuilder.AddAttribute(74, "AddItem", EventCallback.Factory.Create(this, ContentSelector[index].OpenModal));
                                            itemBuilder.CloseComponent();
                                        }
                                    }
                                }));
                                gridBuilder.CloseComponent();
                            }
                        }
                    }
                }));
                inputBuilder.CloseComponent();
                inputBuilder.CloseElement();
                inputBuilder.OpenElement(75, "span");
                inputBuilder.AddAttribute(76, "cs-validation-message", true);
                inputBuilder.AddContent(77, ErrorMessage);
                inputBuilder.CloseElement();
            }));
            builder.CloseComponent();
            builder.CloseElement();
            // Selectors are rendered after and outside the wrapper div. Each receives Value as
            // PreSelectedItems and reports picks through ContentSelected.
            if (ItemTypes != null && ContentSelector != null) {
                // One content selector per item type.
                for (int t = 0; t < ItemTypes.Length; t++) {
                    int index = t;
                    builder.OpenComponent<CsContentSelector>(78);
                    builder.AddAttribute(79, "ExcludeItems", ExcludeItems);
                    builder.AddAttribute(80, "ShowUnpublished", ShowUnpublished);
                    builder.AddAttribute(81, "MaxPickerCount", MaxPickerCount);
                    builder.AddAttribute(82, "ItemType", ItemTypes[index]);
                    builder.AddAttribute(83, "ItemRoot", ItemRoot);
                    builder.AddAttribute(84, "ItemSelected", EventCallback.Factory.Create<List<DataEntity>>(this, ContentSelected));
                    builder.AddAttribute(85, "PreSelectedItems", Value);
                    // Keying by index ties each selector instance to its type slot across
                    // re-renders.
                    builder.SetKey(index);
                    // Uses the per-iteration copy of the index, so each lambda writes its own
                    // slot.
                    builder.AddComponentReferenceCapture(86, selector => ContentSelector[index] = (CsContentSelector)selector);
                    builder.CloseComponent();
                }
            }
            else if (ItemRoot != null) {
                // Used when ItemTypes is null. This selector is captured into slot 0, but no add
                // cards are drawn for it, because the grid requires ItemTypes.
                builder.OpenComponent<CsContentSelector>(87);
                builder.AddAttribute(88, "ExcludeItems", ExcludeItems);
                builder.AddAttribute(89, "ShowUnpublished", ShowUnpublished);
                builder.AddAttribute(90, "MaxPickerCount", MaxPickerCount);
                builder.AddAttribute(91, "ItemRoot", ItemRoot);
                builder.AddAttribute(92, "ItemSelected", EventCallback.Factory.Create<List<DataEntity>>(this, ContentSelected));
                builder.AddAttribute(93, "PreSelectedItems", Value);
                builder.AddComponentReferenceCapture(94, selector => ContentSelector[0] = (CsContentSelector)selector);
                builder.CloseComponent();
            }
        }
    }
}
