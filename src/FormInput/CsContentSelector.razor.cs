/*
 * Backs a modal content picker. OpenModal resets the selection and shows the overlay and
 * name-input elements by adding a CSS class through JS interop, using element ids built from a
 * per-instance id. SelectItem and DeselectItem then edit SelectedItems within the MaxPickerCount
 * limit. SaveChoice passes the list to ItemSelected and closes the modal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Garmerio.Components.Backoffice.Editor;
using Garmerio.Components.FormInput;
using Garmerio.Components.Navigation;
using Garmerio.Components.UI;
using Garmerio.Core.Models;
using Halide;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace Garmerio.Components.FormInput
{

public partial class CsContentSelector : ComponentBase
{
    [Inject]
    protected IJSRuntime JS { get; set; }

    [Parameter]
    public DataEntity ItemRoot { get; set; }

    [Parameter]
    public System.Type ItemType { get; set; }

    [Parameter]
    public List<DataEntity> PreSelectedItems { get; set; }

    [Parameter]
    public bool ShowLinkName { get; set; }

    [Parameter]
    public bool ShowUnpublished { get; set; }

    [Parameter]
    public List<Guid> ExcludeItems { get; set; }

    /// <summary>
    /// 0 means no limit, 1 means each pick replaces the previous one, and any other value caps the
    /// count: with 3, a fourth distinct item is silently ignored.
    /// </summary>
    [Parameter]
    public int MaxPickerCount { get; set; }

    [Parameter]
    public EventCallback<List<DataEntity>> ItemSelected { get; set; }

    [Parameter]
    public string CssClass { get; set; } = "";
    
    [Parameter]
    public string ConfirmButtonLabel { get; set; } = "";

    protected CsTree Tree { get; set; }

    protected CsTextbox LinkTextField { get; set; }

    /// <summary>
    /// Set once in OnInitializedAsync; element ids are this value plus "-overlay" or "-name-input".
    /// </summary>
    private string JsId { get; set; }
    private bool loading { get; set; }
    /// <summary>
    /// Stays null until OpenModal runs, so OpenModal must be called before SelectItem or
    /// DeselectItem.
    /// </summary>
    protected List<DataEntity> SelectedItems { get; set; }

    private bool ModalOpen = false;
    
    public string GetLinkText()
    {
        return LinkTextField?.Value;
    }
    
    public async Task SetLinkText(string value)
    {
        LinkTextField.SetValue(value);
        await Task.FromResult(0);
    }
    
    public async Task SelectItem(DataEntity item)
    {
        // Single-pick mode skips the duplicate check, so re-picking the current item just replaces
        // it with itself.
        if(MaxPickerCount == 1)
        {
            SelectedItems.Clear();
            SelectedItems.Add(item);

            StateHasChanged();
        }
        else if (!SelectedItems.Any(i => i.Id == item.Id))
        {
            if(MaxPickerCount == 0 || SelectedItems.Count < MaxPickerCount)
            {
                SelectedItems.Add(item);
                StateHasChanged();
            }
        }

        await Task.FromResult(0);
    }

    public async Task DeselectItem(DataEntity item)
    {
        // List.Remove matches by Equals, while SelectItem tests duplicates by Id.
        SelectedItems.Remove(item);
        StateHasChanged();
        await Task.FromResult(0);
    }

    public async Task SaveChoice()
    {
        // An empty or missing selection does nothing and leaves the modal open.
        if (SelectedItems != null && SelectedItems.Count > 0)
        {
            await ItemSelected.InvokeAsync(SelectedItems);
            await CloseModal();
        }
    }

    public async Task OpenModal()
    {
        // A new list on every open keeps later picks from changing the list already handed to
        // ItemSelected.
        SelectedItems = new List<DataEntity>();

        if(Tree != null)
        {
            Tree.ClearSelections();
        }
        
        ModalOpen = true;

        StateHasChanged();
        
        // The interop calls are not awaited, so the method returns before the classes are applied.
        JS.InvokeVoidAsync("CoreHelpers.addClass", $"{JsId}-overlay", "show");
        JS.InvokeVoidAsync("CoreHelpers.addClass", $"{JsId}-name-input", "show");

        await Task.FromResult(0);
    }

    public async Task CloseModal()
    {
        ModalOpen = false;

        JS.InvokeVoidAsync("CoreHelpers.removeClass", $"{JsId}-overlay", "show");
        JS.InvokeVoidAsync("CoreHelpers.removeClass", $"{JsId}-name-input", "show");

        await Task.FromResult(0);
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        await base.OnAfterRenderAsync(firstRender);

        if (firstRender)
        {
            StateHasChanged();
            loading = false;
        }
    }

    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync();
        JsId = Guid.NewGuid().GuidToId();
        loading = true;
    }
}
}
