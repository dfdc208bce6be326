/*
 * Renders the divider with a plus charm that sits between content units, and passes clicks on to a
 * picker supplied by the parent. AddClick first copies this divider's id, property index and
 * bottom-add flag onto the picker. With exactly one applicable type it then adds that unit
 * directly; with more it opens the picker instead.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

using Tewr.Blazor.FileReader;
using System.Threading.Tasks;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Garmerio.Components.Backoffice.Editor {
    public class UnitAddComponent : ComponentBase {
        [Inject] protected IJSRuntime JS { get; set; }

        [Parameter] public List<Type> ApplicableTypes { get; set; }
        [Parameter] public string JsDividerId { get; set; }
        [Parameter] public bool HideTopLine { get; set; }
        [Parameter] public bool HideBottomLine { get; set; }
        [Parameter] public bool IsSectionDivider { get; set; }
        [Parameter] public UnitAddPickerComponent ContentPicker { get; set; }
        [Parameter] public string PropertyIndex { get; set; }
        [Parameter] public bool UseBottomAdd { get; set; }

        /// <summary>
        /// Does nothing when no picker is supplied. The three assignments come before the add or
        /// toggle call so the picker already holds this divider's values when that call runs.
        /// </summary>
        private async Task AddClick( EventArgs args ) {
            if ( ContentPicker != null ) {
                ContentPicker.DropId = this.JsDividerId;
                ContentPicker.PropertyIndex = this.PropertyIndex;
                ContentPicker.UseBottomAdd = this.UseBottomAdd;

                // For example, a list with one type skips the picker and adds that type at once,
                // while two or more types open the picker.
                if ( this.ApplicableTypes.Count() == 1 ) {
                    await ContentPicker.AddUnit( args, this.ApplicableTypes.First(), false );
                }
                else {
                    await ContentPicker.ToggleAddUnit( null );
                }
            }
        }

        protected override void BuildRenderTree( RenderTreeBuilder builder ) {
            builder.OpenElement( 0, "div" );
            builder.AddAttribute( 1, "sf-top-unit-divider", true );
            // The id is JsDividerId, the same value the picker receives as DropId on click.
            builder.AddAttribute( 2, "id", this.JsDividerId );
            builder.AddAttribute( 3, "class", this.IsSectionDivider ? "is-section" : "" );

            builder.OpenElement( 4, "div" );
            // Section dividers always hide the top line, whatever HideTopLine says.
            builder.AddAttribute( 5, "class", "top-line" + ( ( this.HideTopLine || this.IsSectionDivider ) ? " hidden" : "" ) );
            builder.CloseElement();

            builder.OpenElement( 7, "div" );
            builder.AddAttribute( 8, "class", "add-charm" );
            builder.OpenElement( 9, "a" );
            builder.AddAttribute( 10, "onclick", EventCallback.Factory.Create<MouseEventArgs>( this, args => AddClick( args ) ) );
            builder.AddMarkupContent( 11, "<i class=\"fal fa-plus fa-fw\"></i>" );
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement( 13, "div" );
            builder.AddAttribute( 14, "class", "bottom-line" + ( this.HideBottomLine ? " hidden" : "" ) );
            builder.CloseElement();

            builder.CloseElement();
        }

    }
}
