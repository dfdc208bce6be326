/*
 * Handles a click on an add divider in the block editor. It copies this divider's position and
 * type settings onto the given picker, then either adds the single applicable type directly or
 * opens the picker so the user can choose. Without a picker the click does nothing.
 */
using Garmerio.Components.UI;
using Halide;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Garmerio.Components.Backoffice.Editor {
  public partial class CsBlockAdd {
    [Inject] protected Microsoft.JSInterop.IJSRuntime JS { get; set; }

    [Parameter] public string CssClass { get; set; } = "";

    [Parameter] public List<Type> ApplicableTypes { get; set; }
    [Parameter] public Type UnitBaseType { get; set; }
    [Parameter] public CsContentProperties.FormProperty Property { get; set; }

    [Parameter] public string JsDividerId { get; set; }
    [Parameter] public bool HideTopLine { get; set; } = false;
    [Parameter] public bool HideBottomLine { get; set; } = false;
    [Parameter] public bool IsSectionDivider { get; set; } = false;
    [Parameter] public CsBlockAddPicker ContentPicker { get; set; }
    [Parameter] public string PropertyIndex { get; set; }
    [Parameter] public bool UseBottomAdd { get; set; } = false;

    /// <summary>
    /// The picker is overwritten on every click, so it keeps the drop id, index and types of the
    /// divider clicked last.
    /// </summary>
    private async Task AddClick(EventArgs args) {
      if(ContentPicker is not null) {
        ContentPicker.DropId = this.JsDividerId;
        ContentPicker.PropertyIndex = this.PropertyIndex;
        ContentPicker.UseBottomAdd = this.UseBottomAdd;
        ContentPicker.SetParams(this.UnitBaseType, this.ApplicableTypes, this.Property);

        //If we are only applicable for one add type, it's simply this type in the list that we should simply add:
        if(this.ApplicableTypes.Count == 1) {
          await ContentPicker.AddUnit(args, this.ApplicableTypes.First(), expandAdd: false);

        }
        else {
          await ContentPicker.ToggleAddUnit(args);
        }
      }
    }
  }

}
