/*
 * Code-behind for a Razor component that takes a NoteUnit through its Content parameter and leaves
 * initialization to CsRenderComponent.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;

using Garmerio.API.Models.Content;
using Halide;

namespace Garmerio.Components.Client.ContentBlocks {
  public partial class CsNoteBlock : CsRenderComponent {
    [Parameter] public NoteUnit Content { get; set; }

    protected override async Task OnInitializedAsync() {
      await base.OnInitializedAsync();
    }
  }
}
