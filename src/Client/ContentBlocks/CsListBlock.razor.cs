/*
 * Code-behind for a Razor component that takes a ListUnit through its Content parameter and builds
 * on the lifecycle of CsRenderComponent.
 */
using System;
using Garmerio.API.Models.Content;
using Microsoft.AspNetCore.Components;
using System.Threading.Tasks;
using Halide;
using Microsoft.JSInterop;

namespace Garmerio.Components.Client.ContentBlocks {
  public partial class CsListBlock : CsRenderComponent {
    [Inject] protected IJSRuntime JS { get; set; }
    [Parameter] public ListUnit Content { get; set; }

    /// <summary>
    /// Awaits an already completed task and does not call the base method, so nothing runs after
    /// any render.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool isFirstRender) {
      await Task.FromResult<object>(null);
    }

    protected override async Task OnInitializedAsync() {
      await base.OnInitializedAsync();
    }
  }
}
