/*
 * Renders the editor for one content unit: a drag bar, then a div holding a name textbox, the
 * content properties editor and the shared editor, all built by hand with a RenderTreeBuilder. The
 * unit comes in through the Content parameter, and the name textbox writes edits straight back
 * into it. On initialization the component subscribes to the state service's units-change event so
 * that each change re-renders it, and Dispose removes that handler. After the first render it
 * reads the unit type's ContentUnit attribute and asks JavaScript to show or hide the unit's
 * element according to Content.Expanded.
 */
namespace Garmerio.Components.Backoffice.Editor;

using System;
using System.Reflection;
using System.Threading.Tasks;
using Garmerio.API.Models.Content;
using Garmerio.Components.FormInput;
using Garmerio.Components.UI;
using Garmerio.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;

public class UnitEditorComponent : ComponentBase, IDisposable
{
#nullable disable
    /// <summary>
    /// Gets or sets the state service.
    /// </summary>
    [Inject]
    protected IStateService StateService { get; set; }

    [Inject]
    protected IJSRuntime JS { get; set; }

    public Type ContentType;

    /// <summary>
    /// Generated once per component instance. The drag bar receives it and the outer div uses it as
    /// its HTML id, which pairs the two and lets the JavaScript toggle find the element.
    /// </summary>
    private string PairingId = Fynydd.Halide.Strings.GuidToId(Guid.NewGuid());

    private string previewUrl { get; set; } = "";

    public SfTextboxComponent UnitName { get; set; }

    [Parameter]
    public UnitBase Content { get; set; }

    [Parameter]
    public EventCallback<UnitBase> OnDeleteUnit { get; set; }

    public ContentPropertiesComponent ContentProperties { get; set; }
    public SharedEditorComponent SharedProperties { get; set; }
    public UnitDragbarComponent DragBar { get; set; }

    protected override async Task OnAfterRenderAsync(bool isFirstRender)
    {
        // This block runs only on the first render, and only when Content is set. Later renders,
        // and a first render with null Content, skip the attribute lookup and the JavaScript call.
        if (isFirstRender && Content is not null)
        {
            // The runtime type of Content is inspected rather than UnitBase, so each unit subclass
            // supplies its own attribute values.
            var contentUnitAttr = Content
                .GetType()
                .GetCustomAttribute<API.Models.Attributes.ContentUnit>();

            previewUrl = contentUnitAttr.PreviewImageUrl;

            // The div with id PairingId exists in the DOM only after rendering, which is why this
            // call sits here and not in an earlier lifecycle method.
            await JS.InvokeVoidAsync("JsHelpers.toggleUnit", PairingId, Content.Expanded);

            // On the re-render this triggers, isFirstRender is false, so the block does not
            // repeat.
            StateHasChanged();
        }

        await Task.FromResult(0);
    }

    protected override async Task OnParametersSetAsync()
    {
        await base.OnParametersSetAsync();
    }

    protected override void OnInitialized()
    {
        // Dispose must remove this same delegate; otherwise the service keeps a reference to this
        // instance and keeps invoking it.
        StateService.OnUnitsChange += StateHasChanged;

        base.OnInitialized();
    }

    public void Dispose()
    {
        StateService.OnUnitsChange -= StateHasChanged;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // A unit whose Id has no value renders nothing at all.
        if (Content is not null && Content.Id.HasValue)
        {
            // The sequence numbers are constants per call site, which Blazor uses to diff renders.
            // Keep them unique and unchanged when editing this method.
            builder.OpenComponent<UnitDragbarComponent>(0);
            builder.AddAttribute(1, "PairingId", PairingId);
            builder.AddAttribute(2, "OnDeleteUnit", EventCallback.Factory.Create<UnitBase>(this, OnDeleteUnit));
            builder.AddAttribute(3, "Content", Content);
            // Keying on the Content object keeps each drag bar instance tied to its unit when a
            // surrounding list is reordered, rather than to its position.
            builder.SetKey(Content);
            builder.AddComponentReferenceCapture(4, value => DragBar = (UnitDragbarComponent)value);
            builder.CloseComponent();
            builder.AddMarkupContent(5, "\r\n    ");

            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "id", PairingId);
            // For example, Disabled and IsSpacer both true give "content-edit-unit disabled
            // is-spacer".
            builder.AddAttribute(8, "class", "content-edit-unit"
                + (Content.Disabled ? " disabled" : "")
                + (Content.IsSection ? " is-section" : "")
                + (Content.IsSpacer ? " is-spacer" : ""));

            builder.OpenElement(9, "div");

            builder.OpenComponent<SfGridComponent>(10);
            builder.AddAttribute(11, "RowGap", "0");
            builder.AddAttribute(12, "TabpRowGap", "0");
            builder.AddAttribute(13, "TabpColGap", "0");
            builder.AddAttribute(14, "ChildContent", new RenderFragment(gridBuilder =>
            {
                gridBuilder.OpenComponent<SfGridItemComponent>(15);
                gridBuilder.AddAttribute(16, "CssClass", "editor-row name");
                gridBuilder.AddAttribute(17, "ChildContent", new RenderFragment(itemBuilder =>
                {
                    itemBuilder.OpenComponent<SfTextboxComponent>(18);
                    itemBuilder.AddAttribute(19, "TabpHorizontalLabelColumnWidthPct", 30d);
                    itemBuilder.AddAttribute(20, "TablHorizontalLabelColumnWidthPct", 20d);
                    itemBuilder.AddAttribute(21, "Label", "Name");
                    itemBuilder.AddAttribute(22, "Help", "Label for the editor");
                    itemBuilder.AddAttribute(23, "Value", Content.Name);
                    // The edit goes directly into Content. Because this component is the
                    // callback's receiver, it re-renders afterwards.
                    itemBuilder.AddAttribute(24, "ValueChanged", EventCallback.Factory.Create<string>(this, new Action<string>(value => Content.Name = value)));
                    itemBuilder.AddComponentReferenceCapture(25, value => UnitName = (SfTextboxComponent)value);
                    itemBuilder.CloseComponent();
                }));
                gridBuilder.CloseComponent();
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(26, "\r\n            ");

            builder.OpenComponent<SfGridComponent>(27);
            builder.AddAttribute(28, "RowGap", "0");
            builder.AddAttribute(29, "TabpRowGap", "0");
            builder.AddAttribute(30, "TabpColGap", "0");
            builder.AddAttribute(31, "ChildContent", new RenderFragment(gridBuilder =>
            {
                gridBuilder.OpenComponent<ContentPropertiesComponent>(32);
                // ContentPropertiesComponent takes an EditableContent, so the unit is cast and
                // must derive from that type.
                gridBuilder.AddAttribute(33, "Content", (EditableContent)Content);
                gridBuilder.SetKey(Content);
                gridBuilder.AddComponentReferenceCapture(34, value => ContentProperties = (ContentPropertiesComponent)value);
                gridBuilder.CloseComponent();
                gridBuilder.AddMarkupContent(35, "\r\n                ");

                gridBuilder.OpenComponent<SfGridItemComponent>(36);
                gridBuilder.AddAttribute(37, "ChildContent", new RenderFragment(itemBuilder =>
                {
                    itemBuilder.OpenComponent<SharedEditorComponent>(38);
                    // The same delete callback is passed to both the drag bar and the shared
                    // editor, so either one can raise the parent's delete.
                    itemBuilder.AddAttribute(39, "OnDeleteUnit", EventCallback.Factory.Create<UnitBase>(this, OnDeleteUnit));
                    itemBuilder.AddAttribute(40, "Content", Content);
                    itemBuilder.SetKey(Content);
                    itemBuilder.AddComponentReferenceCapture(41, value => SharedProperties = (SharedEditorComponent)value);
                    itemBuilder.CloseComponent();
                }));
                gridBuilder.CloseComponent();
            }));
            builder.CloseComponent();

            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
