/*
 * Renders one picker card from its parameters alone; the card keeps no state of its own. Click
 * turns a click into at most one callback. A disabled card does nothing. An add card adds;
 * otherwise a card that removes on select removes when Removable, and any other card toggles its
 * selection. BuildRenderTree writes the markup by hand, choosing between an add card and a content
 * card with its thumbnail, its name and an icon matching what a click would do. StateService
 * supplies only the add label's content name.
 */
using System;
using System.Threading.Tasks;
using Garmerio.Core.Models;
using Garmerio.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Garmerio.Components.UI
{
    /// <summary>
    /// A card for one entity in the content pickers: its thumbnail and name, and the action the
    /// picker offers (select or deselect, remove), or in AddMode a card that adds a new item of
    /// ContentType.
    /// </summary>
    public class CsContentCard : ComponentBase
    {
        /// <summary>
        /// This is used only for the add card's label.
        /// </summary>
        [Inject] protected IStateService StateService { get; set; }

        [Parameter] public DataEntity Content { get; set; }
        [Parameter] public bool ShowBorders { get; set; }
        [Parameter] public bool Selected { get; set; }
        [Parameter] public bool Disabled { get; set; }
        /// <summary>
        /// The default of true lets a SelectRemoves card remove unless turned off.
        /// </summary>
        [Parameter] public bool Removable { get; set; } = true;
        [Parameter] public bool SelectRemoves { get; set; }
        [Parameter] public bool AddMode { get; set; }
        [Parameter] public Type ContentType { get; set; }
        [Parameter] public EventCallback<DataEntity> SelectItem { get; set; }
        [Parameter] public EventCallback<DataEntity> DeselectItem { get; set; }
        [Parameter] public EventCallback<DataEntity> RemoveItem { get; set; }
        [Parameter] public EventCallback AddItem { get; set; }

        /// <summary>
        /// A disabled card ignores clicks. A card that removes on select removes itself when it
        /// can; otherwise a click toggles its selection.
        /// </summary>
        protected async Task Click()
        {
            // The Disabled check comes first, so add cards ignore clicks too.
            if (Disabled) return;
            // A SelectRemoves card that is not Removable does nothing; it never falls through to
            // select.
            if (AddMode) await AddItem.InvokeAsync();
            else if (SelectRemoves) { if (Removable) await RemoveItem.InvokeAsync(Content); }
            else if (Selected) await DeselectItem.InvokeAsync(Content);
            else await SelectItem.InvokeAsync(Content);
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The sequence numbers are fixed per source position and distinct across branches, so
            // Blazor's diff can match elements between renders.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "cs-content-card", true);
            // For example, ShowBorders and Selected give "borders selected "; the trailing space
            // is harmless.
            builder.AddAttribute(2, "class", (ShowBorders ? "borders " : "") + (Selected ? "selected " : "") + (Disabled ? "disabled " : "") + (AddMode ? "add" : ""));
            // The handler is on the whole card, so the remove icon, which has none of its own,
            // acts through Click.
            builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Click));
            if (AddMode)
            {
                builder.OpenElement(4, "i");
                builder.AddAttribute(5, "class", "fal fa-plus-circle");
                builder.CloseElement();
                builder.OpenElement(6, "span");
                // A null ContentType gives just "Add ".
                builder.AddContent(7, "Add " + (ContentType != null ? StateService.GetContentName(ContentType) : ""));
                builder.CloseElement();
            }
            else if (Content != null)
            {
                builder.OpenComponent<CsThumbnail>(8);
                builder.AddAttribute(9, "Content", Content);
                builder.CloseComponent();
                builder.OpenElement(10, "span");
                builder.AddContent(11, Content.Name);
                builder.CloseElement();
                // The icon follows Click's order: a cross where a click removes, otherwise a check
                // when selected. A card that is neither removable nor selected shows no icon.
                if (SelectRemoves && Removable)
                {
                    builder.OpenElement(12, "i");
                    builder.AddAttribute(13, "class", "fal fa-times remove");
                    builder.CloseElement();
                }
                else if (Selected)
                {
                    builder.OpenElement(14, "i");
                    builder.AddAttribute(15, "class", "fal fa-check selected");
                    builder.CloseElement();
                }
            }
            // With Content null outside AddMode, the card is an empty div.
            builder.CloseElement();
        }
    }
}
