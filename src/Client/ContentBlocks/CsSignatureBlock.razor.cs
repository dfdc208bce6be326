/*
 * Shows a signature prompt for the current page and records the current user's signature through
 * the API. OnParametersSetAsync fetches the signed state whenever CurrentPageId changes and treats
 * status 200 as signed. Until that fetch finishes, and while Content is null, only a loading
 * indicator renders. Sign calls the sign route; on status 200 it marks the block signed and raises
 * OnComplete with the unit. While that request is pending, the Signing flag swaps the button for a
 * loading indicator.
 */
using Garmerio.API.Models.Content;
using Garmerio.API.Models.Response;
using Garmerio.Components.UI;
using Garmerio.Services;
using Halide;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;
using System.Web;

namespace Garmerio.Components.Client.ContentBlocks
{
    public class CsSignatureBlock : CsRenderComponent
    {
        /// <summary>
        /// Read by CsSectionBlock through reflection; false keeps the " scroll" class off this
        /// block's wrapper.
        /// </summary>
        public const bool ScrollToComplete = false;

        [Inject]
        protected IStateService StateService { get; set; }
        [Inject]
        protected IDataService DataService { get; set; }

        [Inject]
        protected IAPIRouteService APIRouteService { get; set; }

        [Parameter]
        public SignatureUnit Content { get; set; }

        /// <summary>
        /// Signed, Signing and Loaded select which branch BuildRenderTree draws; LastPageId records
        /// which page Signed was loaded for.
        /// </summary>
        protected bool Signed;
        protected bool Signing;

        protected bool Loaded;
        protected Guid? LastPageId;


        #region Actions


        protected async Task Sign()
        {
            // Set and rendered before the request, so the button is replaced by CsLoading and
            // cannot be clicked again until the request ends. CurrentPageId must have a value
            // here.
            Signing = true;
            StateHasChanged();

            APIResponse response = await DataService.GetAsync(APIRouteService.SignUrl(CurrentPageId.Value));

            // OnComplete is raised only on success, after Signed is set. Any other status leaves
            // Signed false, so once Signing is cleared the button shows again.
            if (response.Status.Code == 200)
            {
                Signed = true;
                await OnComplete.InvokeAsync(Content);
            }

            Signing = false;
            StateHasChanged();
        }
        #endregion


        #region Lifecycle

        protected override async Task OnParametersSetAsync()
        {
            await base.OnParametersSetAsync();

            // Parameters can be set again without a page change; comparing with LastPageId limits
            // the fetch to once per page. A null CurrentPageId leaves the earlier state as it is.
            if (CurrentPageId != null && CurrentPageId != LastPageId)
            {
                LastPageId = CurrentPageId;
                // Clearing Loaded first shows the loading indicator, rather than the previous
                // page's signed state, while the request runs.
                Loaded = false;
                StateHasChanged();

                APIResponse response = await DataService.GetAsync(APIRouteService.SignatureUrl(CurrentPageId.Value));
                // Status 200 from the signature route means signed; any other code is read as
                // unsigned.
                Signed = response.Status.Code == 200;

                Loaded = true;
                StateHasChanged();
            }
        }

        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();
        }


        #endregion

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "cs-signature-block", true);
            builder.AddMarkupContent(2, "\r\n");

            // The loading branch covers both missing Content and a fetch still in progress.
            if (Content != null && Loaded)
            {
                if (Signed)
                {
                    if (Content.SignedTitle.HasValue())
                    {
                        builder.AddContent(3, "                ");
                        builder.OpenElement(4, "h2");
                        // Titles, descriptions and the button text are rendered as raw HTML
                        // through MarkupString.
                        builder.AddContent(5, (MarkupString)Content.SignedTitle);
                        builder.CloseElement();
                        builder.AddMarkupContent(6, "\r\n");
                    }

                    if (Content.SignedDescription.HasValue())
                    {
                        builder.AddContent(7, (MarkupString)Content.SignedDescription);
                    }

                    builder.AddContent(8, "            ");
                    builder.OpenElement(9, "p");
                    builder.AddAttribute(10, "class", "signature");
                    // The signature line shows the current user's full name from StateService, not
                    // a name stored with the page.
                    builder.AddContent(11, StateService.CurrentUser.FullName);
                    builder.CloseElement();
                    builder.AddMarkupContent(12, "\r\n");
                }
                else
                {
                    if (Content.UnsignedTitle.HasValue())
                    {
                        builder.AddContent(13, "                ");
                        builder.OpenElement(14, "h2");
                        builder.AddContent(15, (MarkupString)Content.UnsignedTitle);
                        builder.CloseElement();
                        builder.AddMarkupContent(16, "\r\n");
                    }

                    if (Content.UnsignedDescription.HasValue())
                    {
                        builder.AddContent(17, (MarkupString)Content.UnsignedDescription);
                    }

                    if (Signing)
                    {
                        builder.AddContent(18, "                ");
                        builder.OpenComponent<CsLoading>(19);
                        builder.CloseComponent();
                        builder.AddMarkupContent(20, "\r\n");
                    }
                    else
                    {
                        builder.AddContent(21, "                ");
                        builder.OpenElement(22, "p");
                        builder.OpenElement(23, "button");
                        builder.AddAttribute(24, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Sign()));
                        builder.AddContent(25, (MarkupString)Content.UnsignedButtonText);
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.AddMarkupContent(26, "\r\n");
                    }
                }
            }
            else
            {
                builder.AddContent(27, "        ");
                builder.OpenComponent<CsLoading>(28);
                builder.CloseComponent();
                builder.AddMarkupContent(29, "\r\n");
            }

            builder.CloseElement();
        }
    }
}
