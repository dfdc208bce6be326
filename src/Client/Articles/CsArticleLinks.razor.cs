/*
 * Collects the distinct links found in an article's rich-text units and shows them as a headed
 * list. OnParametersSetAsync scans every property marked RichTextField on each unit of Content
 * with an anchor-tag regex and stores (href, link text) pairs in Links. It rebuilds them only when
 * the Content reference differs from LastContent. BuildRenderTree then reads Links: null renders
 * just the heading, an empty list renders a "No … links" message, and otherwise each pair becomes
 * a grid item with a short label and a new-tab anchor.
 */
using Garmerio.API.Models.Content;
using Garmerio.Components.UI;
using Garmerio.Core.Models;
using Garmerio.Services;
using Halide;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Text.RegularExpressions;

namespace Garmerio.Components.Client.Articles
{
    public class CsArticleLinks : ComponentBase
    {
        # region "Objects"

        // Required injected objects
        [Inject]
        protected NavigationManager NavigationManager { get; set; }
        [Inject]
        protected IStateService StateService { get; set; }
        [Inject]
        protected IDataService DataService { get; set; }
        [Inject]
        protected IAPIRouteService APIRouteService { get; set; }
        [Inject]
        protected IClientRouteService ClientRouteService { get; set; }
        [Inject]
        protected IJSRuntime JS { get; set; }

        // Common parameters
        [Parameter]
        public Article Content { get; set; }
        [Parameter]
        public string JsId { get; set; }

        # endregion

        # region "Methods"

        // Support methods
        private void Navigate(string url)
        {
            NavigationManager.NavigateTo(url, false);
        }

        # endregion

        # region "Rendering"

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The article type's display name feeds both the heading text and the empty-list
            // message, so the two always change together.
            var contentName = StateService.GetContentName(typeof(Article), false);

            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "cs-article-links", true);
            builder.AddAttribute(3, "id", JsId);
            builder.OpenComponent<CsHeading>(5);
            builder.AddAttribute(6, "ShowBottomMargin", true);
            builder.AddAttribute(7, "HeadingTag", "h3");
            builder.AddAttribute(8, "HeadingIcon", "fal fa-link");
            builder.AddAttribute(9, "HeadingText", contentName + " Links");
            builder.CloseComponent();

            // Links stays null until OnParametersSetAsync has scanned a non-null Content. In that
            // state only the wrapper div and heading render, with neither the grid nor the empty
            // message.
            if (Links != null)
            {
                if (Links.Count > 0)
                {
                    builder.OpenComponent<CsGrid>(12);
                    builder.AddAttribute(13, "RowGap", "1.5rem");
                    builder.AddAttribute(14, "ChildContent", (RenderFragment)(grid =>
                    {
                        foreach (var link in Links)
                        {
                            var match = Regex.Match(link.Item2, "^(?:https?:\\/\\/)?(?:[^@\\n]+@)?(?:www\\.)?([^:\\/\\n?]+)");

                            // Sequence numbers are fixed per source position so the renderer can
                            // diff items between renders, which means every loop iteration reuses
                            // the same numbers.
                            grid.OpenComponent<CsGridItem>(17);
                            grid.AddAttribute(18, "ChildContent", (RenderFragment)(item =>
                            {
                                item.OpenElement(20, "div");
                                item.AddAttribute(21, "class", "text");
                                item.AddContent(23, match.Success ? match.Groups[1].Value : link.Item2);
                                item.CloseElement();
                                item.OpenElement(26, "a");
                                // Item1 is the href captured from the editor markup, and it is
                                // also used as the anchor's visible text.
                                item.AddAttribute(27, "href", link.Item1);
                                item.AddAttribute(28, "target", "_blank");
                                item.AddAttribute(29, "class", "url");
                                item.AddContent(30, link.Item1);
                                item.CloseElement();
                            }));
                            grid.CloseComponent();
                        }
                    }));
                    builder.CloseComponent();
                }
                else
                {
                    builder.OpenElement(36, "p");
                    builder.AddContent(37, "No ");
                    builder.AddContent(38, contentName.ToLower());
                    builder.AddContent(39, " links");
                    builder.CloseElement();
                }
            }

            builder.CloseElement();
        }

        # endregion

        # region "Overrides"

        protected Article LastContent { get; set; }
        /// <summary>
        /// Each tuple is (href, link text). The element names given where the list is created are
        /// not part of this property's type, so code reads Item1 and Item2.
        /// </summary>
        protected List<(string, string)> Links { get; set; }

        // Runs before initialization of any kind; prepares some objects.
        public override async Task SetParametersAsync(ParameterView parameters)
        {
            // Setup unique ID for JS
            JsId = Strings.GuidToId(Guid.NewGuid());

            // Continue with base tasks
            await base.SetParametersAsync(parameters);
        }

        // Runs when a parent component provides new parameters.
        protected override async Task OnParametersSetAsync()
        {
            await base.OnParametersSetAsync();

            // Only run links once
            if (Content != LastContent)
            {
                // LastContent is recorded before scanning, so the scan runs once per distinct
                // Content reference. Passing the same Article instance again keeps the existing
                // Links, while a new instance rebuilds them even if its data is equal.
                LastContent = Content;
                Links = new List<(string title, string url)>();

                // Matches a whole anchor element whose href is double-quoted and starts with
                // "http" or "/". Group 1 is the href, group 2 only that leading "http" or "/", and
                // group 3 the inner text, which cannot contain "<", so anchors wrapping nested
                // tags are skipped. An anchor with href "/shop" and text "Shop" yields ("/shop",
                // "Shop").
                var regexLink = new Regex("\\<a[^>]*href=\\\"((http|\\/)[^\\\"]+)\\\"[^>]*\\>([^<]+)\\<\\/a\\>");

                foreach (var unit in Content.Units)
                {
                    // Reflection keeps only properties carrying the RichTextField attribute, so
                    // any unit type contributes links by marking its editor fields. Each such
                    // property is read as a string below.
                    var props = unit.GetType().GetProperties()
                        .Where(p => p.GetCustomAttribute<API.Models.Attributes.RichTextField>() != null);
                    foreach (var prop in props)
                    {
                        var editor = (string)prop.GetValue(unit);
                        // Rich-text fields without a value are skipped before matching.
                        if (editor.HasValue())
                        {
                            foreach (Match match in regexLink.Matches(editor))
                            {
                                // Duplicates are found by a case-insensitive href comparison, so
                                // the first occurrence's text wins. For example, "/Shop" found
                                // after "/shop" is ignored.
                                if (!Links.Any(l => l.Item1.ToLower() == match.Groups[1].Value.ToLower()))
                                    Links.Add((match.Groups[1].Value, match.Groups[3].Value));
                            }
                        }
                    }
                }
            }
        }

        // Runs after initialization of the Blazor component; use this to handle tasks that
        // should only execute when the component is loaded.
        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();
        }

        # endregion
    }
}
