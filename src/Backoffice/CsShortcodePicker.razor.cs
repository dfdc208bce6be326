/*
 * Code-behind for a Blazor modal where the user picks one of a list of types and copies a
 * shortcode to the clipboard through JavaScript interop. OpenModal can replace Types, selects its
 * first entry and adds a "show" class to two elements whose ids start with JsId, and CloseModal
 * removes that class again. JsId is set during initialization, so opening or closing needs that
 * step to have run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Garmerio.API.Models.Attributes;
using Garmerio.Components.UI;
using Garmerio.Services;
using Halide;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;


namespace Garmerio.Components.Backoffice
{

public partial class CsShortcodePicker : ComponentBase
{

  // ------------------------------------------------------ PARAMETERS


  [Parameter]
  public string CssClass { get; set; } = "";



  // ------------------------------------------------------ INJECT


  [Inject]
  protected IJSRuntime JS { get; set; }

  [Inject]
  protected IStateService StateService { get; set; }



  // ------------------------------------------------------ PARAMETERS


  [Parameter]
  public List<Type> Types { get; set; }



  // ------------------------------------------------------ VARIABLES


  private bool ModalOpen = false;
  /// <summary>
  /// Built from a new GUID for each component instance; the overlay and input element ids are this
  /// value plus "-overlay" and "-name-input".
  /// </summary>
  private string JsId { get; set; }
  private bool loading { get; set; }
  /// <summary>
  /// Null when Types is null or empty.
  /// </summary>
  private Type CurrentType;



  // ------------------------------------------------------ STATE CONTROL


  protected async Task SelectType (Type type)
  {

    CurrentType = type;

    StateHasChanged();

    await Task.FromResult(new object());

  }



  // ------------------------------------------------------ COPY


  public async Task CopyShortcode (string shortcode)
  {

    await JS.InvokeVoidAsync("JsHelpers.copyText", shortcode);

    // This runs only after the interop call returns, so if copying throws, the modal stays open.
    await CloseModal();

  }



  // ------------------------------------------------------ MODAL


  public async Task OpenModal (List<Type>? types = null)
  {

    // A null argument keeps the current Types, so the picker can reopen with its parameter list.
    if (types != null) Types = types;
    // The selection resets to the first type on every open.
    CurrentType = Types?.FirstOrDefault();

    ModalOpen = true;

    StateHasChanged();

    JS.InvokeVoidAsync("CoreHelpers.addClass", JsId + "-overlay", "show");
    JS.InvokeVoidAsync("CoreHelpers.addClass", JsId + "-name-input", "show");

    await Task.FromResult(new object());

  }


  public async Task CloseModal ()
  {

    ModalOpen = false;

    JS.InvokeVoidAsync("CoreHelpers.removeClass", JsId + "-overlay", "show");
    JS.InvokeVoidAsync("CoreHelpers.removeClass", JsId + "-name-input", "show");

    await Task.FromResult(new object());

  }



  // ------------------------------------------------------ INITIALIZATION


  protected override async Task OnAfterRenderAsync (bool firstRender)
  {

    await base.OnAfterRenderAsync(firstRender);

    if (firstRender)
    {

      StateHasChanged();

      // Initialization sets this to true, and it is cleared only on the first render.
      loading = false;

    }

  }


  protected override async Task OnInitializedAsync()
  {

    await base.OnInitializedAsync();

    JsId = Strings.GuidToId(Guid.NewGuid());

    loading = true;

  }
}
}
