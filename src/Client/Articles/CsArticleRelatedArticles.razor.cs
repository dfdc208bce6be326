/*
 * Shows up to five other articles that share tags with the current one, each as a clickable title
 * with a byline. OnParametersSetAsync runs a tag search through StateService only when a different
 * Content arrives, and it stores the results in RelatedArticles. BuildRenderTree reads that list
 * and shows one of three things: a loading indicator while the list is null, a "No related"
 * message when nothing is left after removing the current article, or the links.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Garmerio.Services;
using Garmerio.Shared.Services;
using Garmerio.API.Models.Content;
using Garmerio.API.Models.Interfaces;
using Garmerio.Core.Models;
using Garmerio.Components.UI;
using Halide;

namespace Garmerio.Components.Client.Articles
{
    public class CsArticleRelatedArticles : ComponentBase
    {

        #region dependencies

        [Inject] protected NavigationManager NavigationManager { get; set; }

        [Inject] protected IStateService StateService { get; set; }

        [Inject] protected IDataService DataService { get; set; }

        [Inject] protected IAPIRouteService APIRouteService { get; set; }

        [Inject] protected IClientRouteService ClientRouteService { get; set; }

        [Inject] protected IClientRoutes ClientRoutes { get; set; }

        [Inject] protected IJSRuntime JS { get; set; }

        #endregion


        #region parameters

        [Parameter] public Article Content { get; set; } = null!;
        [Parameter] public string? JsId { get; set; }

        #endregion
        
        #region observables

        /// <summary>
        /// The article the current RelatedArticles were fetched for. Comparing against it stops
        /// parent rerenders that pass the same Content from searching again.
        /// </summary>
        protected Article? LastContent { get; set; }     

        /// <summary>
        /// Null only while a search is pending, which BuildRenderTree shows as a loading indicator.
        /// After each search it holds the results or an empty list.
        /// </summary>
        protected EntityList<Article>? RelatedArticles { get; set; }

        #endregion

        #region methods

        private void Navigate(string url)
        {
            NavigationManager.NavigateTo(url);
        }

        #endregion

        #region lifecycle

        public override async Task SetParametersAsync(ParameterView parameters)
        {
            // generate ID
            JsId = Guid.NewGuid().GuidToId();

            await base.SetParametersAsync(parameters);
        }

        protected override async Task OnParametersSetAsync()
        {
            await base.OnParametersSetAsync();
            
            if (Content != LastContent)
            {
                // refresh related articles if changed content
                LastContent = Content;
                // Clearing the list first means that the render Blazor performs while the search
                // below is awaited shows the loading indicator, not the previous article's links.
                RelatedArticles = null;
                
                // do search of related articles, based on tags
                if (Content.Tags is not null && Content.Tags.Length > 0)
                {
                    // All tags go into one space-separated string, so tags "x" and "y" are sent as
                    // "x y". BuildRenderTree later shows at most five results after dropping the
                    // current article.
                    var result = 
                        await StateService.Search<EntityList<Article>>(
                            "Article", 
                            "Tags:1", 
                            string.Join(' ', Content.Tags),
                            null,
                            null,
                            false,
                            0,
                            6);
                    
                    // Results are kept only for status 200. Any other status leaves the list null,
                    // and the fallback below turns it into an empty list.
                    if (result.Response.Status.Code == 200)
                        RelatedArticles = result.ContentItem;
                }

                // Articles without tags, and failed searches, end with an empty list. That renders
                // as the "No related" message rather than a loading indicator that never ends.
                if (RelatedArticles is null)
                    RelatedArticles = new EntityList<Article>();
            }
        }

        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();
        }
        #endregion

        #region rendering

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The display name for the Article type supplies both the heading text and the
            // empty-result message.
            var contentName = StateService.GetContentName(typeof(Article), false);

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "cs-article-related-articles", true);
            builder.AddAttribute(2, "id", JsId);

            builder.OpenComponent<CsHeading>(3);
            builder.AddAttribute(4, "ShowBottomMargin", true);
            builder.AddAttribute(5, "HeadingTag", "h3");
            builder.AddAttribute(6, "HeadingIcon", "fal fa-share-alt");
            builder.AddAttribute(7, "HeadingText", "Related " + contentName.PluralizeNoun(0));
            builder.CloseComponent();

            if (RelatedArticles is not null)
            {
                // exclude the article being viewed
                var otherArticles = RelatedArticles.Where(a => a.Id != Content.Id);

                if (otherArticles.Any())
                {
                    builder.OpenComponent<CsGrid>(8);
                    builder.AddAttribute(9, "RowGap", "1.5rem");
                    builder.AddAttribute(10, "ChildContent", (RenderFragment)(grid =>
                    {
                        // Only the first five remaining matches are rendered, in the order the
                        // search returned them.
                        foreach (var article in otherArticles.Take(5))
                        {
                            grid.OpenComponent<CsGridItem>(11);
                            grid.AddAttribute(12, "ChildContent", (RenderFragment)(item =>
                            {
                                item.OpenElement(13, "p");
                                item.OpenElement(14, "a");
                                // The lambda captures this iteration's article, so each link
                                // navigates to its own article page. article.Id is read with
                                // .Value when the link is clicked, so it must be set.
                                item.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                                    NavigationManager.NavigateTo(ClientRoutes.ArticlePageUrl(article.Id.Value))));
                                item.AddAttribute(16, "class", "url");
                                item.AddContent(17, article.Name);
                                item.CloseElement();
                                item.CloseElement();

                                item.OpenElement(18, "div");
                                item.AddAttribute(19, "class", "byline");
                                item.AddContent(20, "by ");
                                // A null Author prints nothing between "by " and " on ", unlike
                                // the page title, which drops the whole prefix. DatePublished must
                                // be set, because .Value is read.
                                item.AddContent(21, article.Author?.FirstOrDefault());
                                item.AddContent(22, " on ");
                                item.AddContent(23, article.DatePublished.Value.ToString("ddd-dd-MMM-yyyy"));
                                item.CloseElement();
                            }));
                            grid.CloseComponent();
                        }
                    }));
                    builder.CloseComponent();
                }
                else
                {
                    builder.OpenElement(24, "p");
                    builder.AddContent(25, "No related ");
                    builder.AddContent(26, contentName.ToLower().PluralizeNoun(0));
                    builder.CloseElement();
                }
            }
            else
            {
                builder.OpenComponent<CsLoading>(27);
                builder.CloseComponent();
            }

            builder.CloseElement();
        }

        #endregion

    }
}
