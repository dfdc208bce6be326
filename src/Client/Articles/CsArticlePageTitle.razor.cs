/*
 * Renders the heading block of an article page: the article name as an h1, a byline with the first
 * author and the publish date, a like/dislike control, the like and dislike counts, and an
 * optional source line. The whole tree is built by hand in BuildRenderTree from the Content
 * parameter as a grid of grid items. While Content is null it renders only an empty wrapper div.
 * When the like/dislike control reports an interaction, LikeDislikeInteraction stores the updated
 * article, rerenders, and passes the same item up through Interacted.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Garmerio.Services;
using Garmerio.API.Models.Content;
using Garmerio.API.Models.Interfaces;
using Garmerio.Core.Models;
using Garmerio.Components.UI;
using Garmerio.Components.Client.General;
using Garmerio.Components.Client.Community;
using Halide;

namespace Garmerio.Components.Client.Articles
{
    public class CsArticlePageTitle : ComponentBase
    {

        #region dependencies

        [Inject] protected NavigationManager NavigationManager { get; set; }

        [Inject] protected IStateService StateService { get; set; }

        [Inject] protected IDataService DataService { get; set; }

        [Inject] protected IAPIRouteService APIRouteService { get; set; }

        [Inject] protected IClientRouteService ClientRouteService { get; set; }

        [Inject] protected IJSRuntime JS { get; set; }

        #endregion


        #region parameters

        /// <summary>
        /// Article that fills every part of the title block. It is declared non-null, but
        /// BuildRenderTree still checks it and renders only the wrapper div when it is null.
        /// LikeDislikeInteraction overwrites it locally, and the next parameter set from the parent
        /// replaces that value again.
        /// </summary>
        [Parameter] public Article Content { get; set; } = null!;
        /// <summary>
        /// Element id for the wrapper div. SetParametersAsync assigns a fresh value before each
        /// parameter set, so the id only stays stable when the parent passes one in.
        /// </summary>
        [Parameter] public string? JsId { get; set; }
        /// <summary>
        /// When true, the like/dislike control is left out, while the title, byline, counts and
        /// source still render.
        /// </summary>
        [Parameter] public bool PreviewMode { get; set; } = false;
        
        /// <summary>
        /// Raised after a like or dislike with the item the like/dislike control reported, so the
        /// parent can update its own copy.
        /// </summary>
        [Parameter] public EventCallback<IInteractive> Interacted { get; set; }

        #endregion

        #region methods

        protected void Navigate(string url)
        {
            NavigationManager.NavigateTo(url);
        }

        /// <summary>
        /// Handler wired to the like/dislike control. It casts the reported item to Article, so an
        /// item of another IInteractive type throws an InvalidCastException before anything
        /// changes. The StateHasChanged rerender shows the new counts before the parent's
        /// Interacted callback is awaited.
        /// </summary>
        protected async Task LikeDislikeInteraction(
            IInteractive content
        )
        {
            Content = (Article)content;
            StateHasChanged();
            await Interacted.InvokeAsync(content);
        }

        #endregion

        #region lifecycle

        /// <summary>
        /// A new id is written first, and base.SetParametersAsync then copies the supplied
        /// parameters over it, so a JsId given by the parent wins. Without one, the id changes
        /// every time the parent renders this component.
        /// </summary>
        public override async Task SetParametersAsync(ParameterView parameters)
        {
            // generate ID
            JsId = Guid.NewGuid().GuidToId();

            await base.SetParametersAsync(parameters);
        }

        protected override async Task OnParametersSetAsync()
        {
            await base.OnParametersSetAsync();
        }

        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();

        }

        #endregion

        #region rendering

        /// <summary>
        /// Builds the markup by hand with fixed sequence numbers, which Blazor uses to match nodes
        /// between renders. Each number must stay constant for its call site so that diffing keeps
        /// working.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "cs-article-page-title", true);
            builder.AddAttribute(2, "id", JsId);

            // With no article, only the empty wrapper div is rendered.
            if (Content is not null)
            {
                builder.OpenComponent<CsGrid>(3);
                builder.AddAttribute(4, "RowGap", "1rem");
                builder.AddAttribute(5, "ChildContent", (RenderFragment)(grid =>
                {
                    // title
                    grid.OpenComponent<CsGridItem>(6);
                    grid.AddAttribute(7, "ChildContent", (RenderFragment)(titleItem =>
                    {
                        titleItem.OpenComponent<CsHeading>(8);
                        titleItem.AddAttribute(9, "HeadingTag", "h1");
                        titleItem.AddAttribute(10, "HeadingText", Content.Name);
                        titleItem.CloseComponent();
                    }));
                    grid.CloseComponent();

                    // byline, interactions and counts
                    grid.OpenComponent<CsGridItem>(11);
                    grid.AddAttribute(12, "ChildContent", (RenderFragment)(infoItem =>
                    {
                        infoItem.OpenComponent<CsGrid>(13);
                        infoItem.AddAttribute(14, "Cols", "1fr 1fr");
                        infoItem.AddAttribute(15, "TabpCols", "auto max-content max-content");
                        infoItem.AddAttribute(16, "TabpColGap", "2rem");
                        infoItem.AddAttribute(17, "RowGap", "1.5rem");
                        infoItem.AddAttribute(18, "VerticalAlignItems", "center");
                        infoItem.AddAttribute(19, "ChildContent", (RenderFragment)(infoGrid =>
                        {
                            infoGrid.OpenComponent<CsGridItem>(20);
                            infoGrid.AddAttribute(21, "ColStart", "1");
                            infoGrid.AddAttribute(22, "ColEnd", "-1");
                            infoGrid.AddAttribute(23, "TabpColStart", "1");
                            infoGrid.AddAttribute(24, "TabpColEnd", "1");
                            infoGrid.AddAttribute(25, "ChildContent", (RenderFragment)(bylineItem =>
                            {
                                // Only the first author is named. With a null or empty Author list
                                // the prefix is empty and the byline shows just the date. For
                                // authors A and B it reads "By A on " followed by the date.
                                var byAuthor = Content.Author is not null && Content.Author.Any()
                                    ? "By " + Content.Author.FirstOrDefault() + " on "
                                    : "";

                                bylineItem.OpenElement(26, "div");
                                bylineItem.AddAttribute(27, "class", "byline");
                                // DatePublished is read through .Value, so it must be set on any
                                // article this component renders. The format gives the abbreviated
                                // weekday, two-digit day, abbreviated month and four-digit year,
                                // joined by hyphens, with names taken from the current culture.
                                bylineItem.AddContent(28, byAuthor + Content.DatePublished.Value.ToString("ddd-dd-MMM-yyyy"));
                                bylineItem.CloseElement();
                            }));
                            infoGrid.CloseComponent();

                            infoGrid.OpenComponent<CsGridItem>(29);
                            infoGrid.AddAttribute(30, "TabpAlignItems", "end");
                            infoGrid.AddAttribute(31, "ChildContent", (RenderFragment)(likeItem =>
                            {
                                // In preview mode the grid item is still emitted but left empty,
                                // so the counts item keeps its place in the grid.
                                if (!PreviewMode)
                                {
                                    likeItem.OpenComponent<CsLikeDislike>(32);
                                    likeItem.AddAttribute(33, "Content", (IInteractive)Content);
                                    // Creating the callback with this as receiver makes Blazor
                                    // rerender this component after the handler completes, in
                                    // addition to the StateHasChanged call inside it.
                                    likeItem.AddAttribute(34, "Interacted", EventCallback.Factory.Create<IInteractive>(this, LikeDislikeInteraction));
                                    likeItem.CloseComponent();
                                }
                            }));
                            infoGrid.CloseComponent();

                            infoGrid.OpenComponent<CsGridItem>(35);
                            infoGrid.AddAttribute(36, "AlignItems", "end");
                            infoGrid.AddAttribute(37, "ChildContent", (RenderFragment)(countsItem =>
                            {
                                countsItem.OpenComponent<CsGrid>(38);
                                countsItem.AddAttribute(39, "Cols", "max-content max-content");
                                countsItem.AddAttribute(40, "ColGap", "1rem");
                                countsItem.AddAttribute(41, "ChildContent", (RenderFragment)(countsGrid =>
                                {
                                    countsGrid.OpenComponent<CsGridItem>(42);
                                    countsGrid.AddAttribute(43, "AlignItems", "end");
                                    countsGrid.AddAttribute(44, "ChildContent", (RenderFragment)(likesItem =>
                                    {
                                        likesItem.OpenComponent<CsCommunityLikes>(45);
                                        // Likes and dislikes are read from Content at render time,
                                        // so they reflect whichever article LikeDislikeInteraction
                                        // last stored.
                                        likesItem.AddAttribute(46, "Count", Content.Likes);
                                        likesItem.CloseComponent();
                                    }));
                                    countsGrid.CloseComponent();

                                    countsGrid.OpenComponent<CsGridItem>(47);
                                    countsGrid.AddAttribute(48, "AlignItems", "end");
                                    countsGrid.AddAttribute(49, "ChildContent", (RenderFragment)(dislikesItem =>
                                    {
                                        dislikesItem.OpenComponent<CsCommunityLikes>(50);
                                        // The same counter component shows dislikes instead of
                                        // likes when Dislike is true.
                                        dislikesItem.AddAttribute(51, "Dislike", true);
                                        dislikesItem.AddAttribute(52, "Count", Content.Dislikes);
                                        dislikesItem.CloseComponent();
                                    }));
                                    countsGrid.CloseComponent();
                                }));
                                countsItem.CloseComponent();
                            }));
                            infoGrid.CloseComponent();
                        }));
                        infoItem.CloseComponent();
                    }));
                    grid.CloseComponent();

                    // source
                    if (Content.Source is not null && Content.Source.Length > 0)
                    {
                        // The source row is added only when Source has at least one entry, and
                        // only the first entry is printed.
                        grid.OpenComponent<CsGridItem>(53);
                        grid.AddAttribute(54, "ChildContent", (RenderFragment)(sourceItem =>
                        {
                            sourceItem.OpenElement(55, "div");
                            sourceItem.AddAttribute(56, "class", "source");
                            sourceItem.AddContent(57, "Source: ");
                            sourceItem.AddContent(58, Content.Source.FirstOrDefault());

                            // The link is appended only when OriginalUrl passes HasValue. For
                            // source X the text then reads "Source: X (View Original)", with the
                            // link on "View Original".
                            if (Content.OriginalUrl.HasValue())
                            {
                                sourceItem.AddContent(59, " (");
                                sourceItem.OpenElement(60, "a");
                                sourceItem.AddAttribute(61, "href", Content.OriginalUrl);
                                // target _blank makes the browser open the original in a new tab
                                // or window instead of leaving the article page.
                                sourceItem.AddAttribute(62, "target", "_blank");
                                sourceItem.AddContent(63, "View Original");
                                sourceItem.CloseElement();
                                sourceItem.AddContent(64, ")");
                            }

                            sourceItem.CloseElement();
                        }));
                        grid.CloseComponent();
                    }
                }));
                builder.CloseComponent();
            }

            // Closes the wrapper div opened at the top, which is emitted whether or not Content is
            // null.
            builder.CloseElement();
        }

        #endregion
    }
} 
