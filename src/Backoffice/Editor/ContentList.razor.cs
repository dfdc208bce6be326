/*
 * Renders a backoffice page that lists content items of one type under a parent. It shows a
 * heading with an add link, a scrollable two-column grid of items, and a paging control. The
 * render tree is built by hand: BuildRenderTree wraps BuildList, and BuildList hands the rows to
 * BuildRows. The paging child is given ContentUpdated as a callback. Whenever that callback runs,
 * the supplied list replaces Content and the component re-renders. While Content is null a loading
 * indicator shows, and an empty list shows a message instead of the grid.
 */
using Garmerio.API.Models.Attributes;
using Garmerio.API.Models.Content;
using Garmerio.Components.UI;
using Garmerio.Components.Navigation;
using Fynydd.Halide;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Garmerio.Components.Backoffice.Editor
{
    public class ContentListComponent : ComponentBase
    {
        [Inject]
        protected NavigationManager NavigationManager { get; set; }

        [Inject]
        protected Garmerio.Services.IStateService StateService { get; set; }

        [Inject]
        protected Garmerio.Services.IDataService DataService { get; set; }

        [Inject]
        protected IJSRuntime JS { get; set; }

        [Inject]
        protected Garmerio.Services.IClientRouteService ClientRouteService { get; set; }

        [Inject]
        protected Garmerio.Services.IAPIRouteService APIRouteService { get; set; }

        [Parameter]
        public TreeComponent TreeComponent { get; set; }

        [Parameter]
        public Guid? RootContentId { get; set; }

        [Parameter]
        public Guid? ParentId { get; set; }

        [Parameter]
        public Type ParentType { get; set; }

        [Parameter]
        public string ParentProperty { get; set; }

        [Parameter]
        public Type ListType { get; set; }

        /// <summary>
        /// Stays null until the paging child first calls ContentUpdated. That null is what
        /// separates "not loaded yet" (the loading indicator) from "loaded but empty" (the
        /// message).
        /// </summary>
        protected List<EditableContent> Content{get;set;}

        /// <summary>
        /// Called through the EventCallback passed to ContentPagingComponent. It swaps in the
        /// supplied page of items and asks for a re-render so BuildRows draws them.
        /// </summary>
        private void ContentUpdated(List<EditableContent> content)
        {
            Content = content;
            StateHasChanged();
        }

        /// <summary>
        /// Sequence numbers are literal constants so Blazor's diffing can match frames between
        /// renders. Keep them literals and unique within each method when editing.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<SfGridComponent>(0);
            builder.AddAttribute(1, "RowGap", "2rem");
            builder.AddAttribute(2, "TabpRowGap", "2.25rem");
            builder.AddAttribute(3, "TabpColGap", "5%");
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(gridBuilder =>
            {
                gridBuilder.OpenComponent<SfGridItemComponent>(5);
                gridBuilder.AddAttribute(6, "ChildContent", (RenderFragment)BuildList);
                gridBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private void BuildList(RenderTreeBuilder builder)
        {
            // With no ListType nothing is rendered at all, not even the paging control.
            if (ListType == null)
            {
                return;
            }

            // The display name comes from the ListView attribute's ListName when present.
            // Otherwise it is the CLR type name, so an unattributed type Article gives "Article".
            var listView = ListType.GetCustomAttributes(typeof(ListView), false).FirstOrDefault() as ListView;
            string contentName = listView == null ? ListType.Name : listView.ListName;

            builder.OpenElement(7, "h1");
            builder.AddContent(8, Strings.PluralizeNoun(Strings.ApTitleCase(contentName, false), 0));
            builder.AddMarkupContent(9, "\r\n\r\n                ");
            builder.OpenElement(10, "a");
            // The add link builds its route from the list type, parent id, parent property and
            // root id. Passing false to NavigateTo keeps navigation client-side instead of forcing
            // a full page load.
            builder.AddAttribute<MouseEventArgs>(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
            {
                NavigationManager.NavigateTo(ClientRouteService.AddUrl(ListType, ParentId, ParentProperty, RootContentId), false);
            }));
            builder.AddMarkupContent(12, "<i class=\"fal fa-plus-circle\"></i>");
            builder.CloseElement();
            builder.CloseElement();

            if (Content != null)
            {
                if (Content.Any())
                {
                    builder.OpenComponent<SfScrollComponent>(13);
                    builder.AddAttribute(14, "ChildContent", (RenderFragment)(scrollBuilder =>
                    {
                        scrollBuilder.OpenComponent<SfGridComponent>(15);
                        scrollBuilder.AddAttribute(16, "Cols", "minmax(20rem, auto) minmax(10rem, auto)");
                        scrollBuilder.AddAttribute(17, "RowGap", "0.5rem");
                        scrollBuilder.AddAttribute(18, "ColGap", "3%");
                        // Rows are delegated to BuildRows, which gets the already resolved
                        // contentName so its link labels match the heading's source name.
                        scrollBuilder.AddAttribute(19, "ChildContent", (RenderFragment)(rowsBuilder => BuildRows(rowsBuilder, contentName)));
                        scrollBuilder.CloseComponent();
                    }));
                    builder.CloseComponent();
                }
                else
                {
                    builder.OpenElement(41, "p");
                    // The plural is formed by lowercasing the name and appending "s", so "Article"
                    // becomes "There are no articles yet."
                    builder.AddContent(42, "There are no ");
                    builder.AddContent(43, contentName.ToLower());
                    builder.AddContent(44, "s yet.");
                    builder.CloseElement();
                }
            }
            else
            {
                builder.OpenComponent<LoadingComponent>(45);
                builder.CloseComponent();
            }

            // The paging control sits outside the null and empty branches, so it is rendered in
            // every state. That includes while Content is still null, which lets it report items
            // back through ContentUpdated. It shows pages of 10 with 3 adjacent page buttons.
            builder.OpenComponent<ContentPagingComponent>(46);
            builder.AddAttribute(47, "ParentId", ParentId);
            builder.AddAttribute(48, "ParentProperty", ParentProperty);
            builder.AddAttribute(49, "ParentType", ParentType);
            builder.AddAttribute(50, "ListType", ListType);
            builder.AddAttribute<List<EditableContent>>(51, "ContentUpdated", EventCallback.Factory.Create<List<EditableContent>>(this, ContentUpdated));
            builder.AddAttribute(52, "PageSize", (int?)10);
            builder.AddAttribute(53, "AdjacentPageButtonCount", 3);
            builder.CloseComponent();
        }

        private void BuildRows(RenderTreeBuilder builder, string contentName)
        {
            // Each item emits two grid items, a name cell and a right-aligned links cell. These
            // fill the two columns set on the inner grid in BuildList, so each item takes exactly
            // one row.
            foreach (var item in Content)
            {
                builder.OpenComponent<SfGridItemComponent>(20);
                builder.AddAttribute(21, "ChildContent", (RenderFragment)(nameBuilder =>
                {
                    nameBuilder.OpenElement(22, "h3");
                    nameBuilder.AddContent(23, item.Name);
                    nameBuilder.CloseElement();
                }));
                builder.CloseComponent();
                builder.AddMarkupContent(24, "\r\n                                ");
                builder.OpenComponent<SfGridItemComponent>(25);
                builder.AddAttribute(26, "AlignItems", "Right");
                builder.AddAttribute(27, "ChildContent", (RenderFragment)(linksBuilder =>
                {
                    linksBuilder.OpenElement(28, "a");
                    // Each lambda captures the foreach variable item, which is a fresh variable
                    // per iteration in C#, so each link targets its own item's Id.
                    linksBuilder.AddAttribute<MouseEventArgs>(29, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                    {
                        // RootContentId.Value and ParentId.Value are read when the link is
                        // clicked, not when it is rendered. Both parameters must hold values by
                        // then, or Value throws.
                        NavigationManager.NavigateTo(ClientRouteService.EditUrl(RootContentId.Value, ParentId.Value, item.Id), false);
                    }));
                    linksBuilder.AddContent(30, "Edit ");
                    linksBuilder.AddContent(31, contentName);
                    linksBuilder.CloseElement();
                    linksBuilder.AddMarkupContent(32, "\r\n                                    ");
                    linksBuilder.OpenElement(33, "a");
                    linksBuilder.AddAttribute<MouseEventArgs>(34, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                    {
                        // Same route pattern as the edit link, but built by DeleteUrl for the
                        // item's Id.
                        NavigationManager.NavigateTo(ClientRouteService.DeleteUrl(RootContentId.Value, ParentId.Value, item.Id), false);
                    }));
                    linksBuilder.AddContent(35, "Delete ");
                    linksBuilder.AddContent(36, contentName);
                    linksBuilder.CloseElement();
                    linksBuilder.AddMarkupContent(37, "\r\n                                    ");
                    linksBuilder.OpenElement(38, "a");
                    linksBuilder.AddAttribute<MouseEventArgs>(39, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                    {
                        // VersionsUrl takes the same three ids as the edit and delete links.
                        NavigationManager.NavigateTo(ClientRouteService.VersionsUrl(RootContentId.Value, ParentId.Value, item.Id), false);
                    }));
                    linksBuilder.AddContent(40, "Version History");
                    linksBuilder.CloseElement();
                }));
                builder.CloseComponent();
            }
        }
    }
}
