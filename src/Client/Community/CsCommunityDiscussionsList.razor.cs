/*
 * Renders a search box and a sort listbox above a paged list of the posts that belong to the
 * discussable `Content`, showing each post in a `CsCommunityDiscussionPanel`, and shows a loading
 * indicator while `Content` is null. The controls do not hold list state themselves: pressing
 * Enter in the search box goes through `SearchChange` to the captured `ContentList`, and picking a
 * sort option goes through `SortChange`, which parses the option value into `SortField` and
 * `SortAsc` before asking the list to re-sort. When `Content` is a `UserBase`, the labels switch
 * to private discussions and the list query carries a private filter.
 */
using Garmerio.Services;
using Garmerio.Components.FormInput;
using System.Collections.Generic;

using Garmerio.Core.Models;
using Garmerio.API.Models;

using Microsoft.AspNetCore.Components;
using System.Threading.Tasks;
using Garmerio.API.Models.Community;
using Garmerio.Components.Backoffice.Editor;
using Garmerio.API.Models.User;
using Garmerio.API.Models.Common.Types;
using Garmerio.Components.FormData;
using Garmerio.Extensions;
using Microsoft.JSInterop;
using Garmerio.Components.UI;
using Microsoft.AspNetCore.Components.Rendering;
using System;

namespace Garmerio.Components.Client.Community
{
    public class CsCommunityDiscussionsList : ComponentBase
    {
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

        /// <summary>
        /// Must be a `DataEntity` as well as an `IDiscussable`, because the render casts it to read
        /// its name; its runtime type and `Id` become the parent the post list is loaded from.
        /// </summary>
        [Parameter]
        public API.Models.Interfaces.IDiscussable Content { get; set; }

        /// <summary>
        /// Set by the reference captures in `BuildRenderTree` once the components are rendered;
        /// `SortChange` and `SearchChange` dereference `ContentList` directly.
        /// </summary>
        protected CsTextbox SearchBox { get; set; }
        protected CsListbox Filters { get; set; }
        protected CsContentList ContentList { get; set; }

        /// <summary>
        /// Starts as newest first, the same ordering as the `"DateCreated.desc"` option; these two
        /// values are also passed to `CsContentList` as its initial sort on every render.
        /// </summary>
        protected string SortField { get; set; } = nameof(DataEntity.DateCreated);
        protected bool SortAsc { get; set; } = false;
        /// <summary>
        /// Option values have the form `Field.direction`, and the text before the first dot names
        /// the field. For example, `"Name.asc"` gives `IndexOf` 4, so `SortField` is `"Name"` and
        /// `SortAsc` is true. `"DateCreated.desc"` gives `"DateCreated"` and false, and any suffix
        /// other than exactly `"asc"` sorts descending.
        /// </summary>
        public async Task SortChange(CsFormControl list)
        {
            string sortOption = (string)((CsListbox)list).Value;

            SortField = sortOption.Substring(0, sortOption.IndexOf('.'));
            SortAsc = sortOption.Substring(sortOption.IndexOf('.') + 1) == "asc";

            // The properties are updated before sorting so that a later re-render passes
            // `CsContentList` the same field and direction it was just told to use, rather than
            // the old ones.
            await ContentList.Sort(SortField, SortAsc);
        }
        /// <summary>
        /// Receives the text entered when Enter is pressed and forwards it unchanged; the list does
        /// the searching.
        /// </summary>
        public async Task SearchChange(string search)
        {
            await ContentList.DoSearch(search);
        }

        /// <summary>
        /// Each value uses `nameof` on `DataEntity`, so the field part matches a real property
        /// name, and the `.asc`/`.desc` suffix is what `SortChange` splits off.
        /// </summary>
        public List<ListboxOption> filterValues = new List<ListboxOption>()
        {
            new ListboxOption("Newest First", $"{nameof(DataEntity.DateCreated)}.desc"),
            new ListboxOption("Oldest First", $"{nameof(DataEntity.DateCreated)}.asc"),
            new ListboxOption("Ordered A-Z", $"{nameof(DataEntity.Name)}.asc"),
            new ListboxOption("Ordered Z-A", $"{nameof(DataEntity.Name)}.desc")
        };

        /// <summary>
        /// Builds one wrapping div whose content depends only on whether `Content` is set: either
        /// the toolbar-and-list grid or a loading component.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "cs-community-discussions-list", true);
            builder.AddMarkupContent(2, "\r\n");

            // `Content` may not be assigned yet on the first render, so the null case falls
            // through to the loading indicator at the end instead of building the list.
            if (Content != null)
            {
                // The name appears in the search placeholder, for example "Search General...". For
                // a user profile it becomes "Search private discussions..." instead.
                string name = ((DataEntity)Content).GetName();
                if (Content is UserBase)
                {
                    name = "private discussions";
                }

                builder.AddContent(3, "        ");
                builder.OpenComponent<CsGrid>(4);
                builder.AddAttribute(5, "RowGap", "1.5rem");
                builder.AddAttribute(6, "ChildContent", (RenderFragment)(outerGrid =>
                {
                    outerGrid.AddMarkupContent(7, "\r\n            ");
                    outerGrid.OpenComponent<CsGridItem>(8);
                    outerGrid.AddAttribute(9, "ChildContent", (RenderFragment)(toolbarItem =>
                    {
                        toolbarItem.AddMarkupContent(10, "\r\n                ");
                        toolbarItem.OpenComponent<CsGrid>(11);
                        toolbarItem.AddAttribute(12, "TabpCols", "auto auto");
                        toolbarItem.AddAttribute(13, "TabpColGap", "1.5rem");
                        toolbarItem.AddAttribute(14, "RowGap", "1.5rem");
                        toolbarItem.AddAttribute(15, "ChildContent", (RenderFragment)(toolbarGrid =>
                        {
                            toolbarGrid.AddMarkupContent(16, "\r\n                    ");
                            toolbarGrid.OpenComponent<CsGridItem>(17);
                            toolbarGrid.AddAttribute(18, "ChildContent", (RenderFragment)(searchItem =>
                            {
                                searchItem.AddMarkupContent(19, "\r\n                        ");
                                searchItem.OpenComponent<CsTextbox>(20);
                                searchItem.AddAttribute(21, "AllowEnter", true);
                                searchItem.AddAttribute(22, "InputType", "search");
                                searchItem.AddAttribute(23, "Width", "20rem");
                                // Creating the callback with `this` as the receiver makes this
                                // component re-render after `SearchChange` completes.
                                searchItem.AddAttribute(24, "PressEnterEvent", EventCallback.Factory.Create<string>(this, SearchChange));
                                searchItem.AddAttribute(25, "Placeholder", "Search " + name + "...");
                                searchItem.AddComponentReferenceCapture(26, value => SearchBox = (CsTextbox)value);
                                searchItem.CloseComponent();
                                searchItem.AddMarkupContent(27, "\r\n                    ");
                            }));
                            toolbarGrid.CloseComponent();
                            toolbarGrid.AddMarkupContent(28, "\r\n                    ");
                            toolbarGrid.OpenComponent<CsGridItem>(29);
                            toolbarGrid.AddAttribute(30, "TabpAlignItems", "end");
                            toolbarGrid.AddAttribute(31, "ChildContent", (RenderFragment)(sortItem =>
                            {
                                sortItem.AddMarkupContent(32, "\r\n                        ");
                                sortItem.OpenComponent<CsListbox>(33);
                                sortItem.AddAttribute(34, "Options", filterValues);
                                sortItem.AddAttribute(35, "Width", "20rem");
                                sortItem.AddAttribute(36, "IncludeEmptySelection", false);
                                // A change of selection hands the listbox itself to `SortChange`,
                                // which reads its `Value` as the option string.
                                sortItem.AddAttribute(37, "OnChange", EventCallback.Factory.Create<CsFormControl>(this, SortChange));
                                sortItem.AddAttribute(38, "DefaultValue", (object)SortField);
                                sortItem.AddComponentReferenceCapture(39, value => Filters = (CsListbox)value);
                                sortItem.CloseComponent();
                                sortItem.AddMarkupContent(40, "\r\n                    ");
                            }));
                            toolbarGrid.CloseComponent();
                            toolbarGrid.AddMarkupContent(41, "\r\n                ");
                        }));
                        toolbarItem.CloseComponent();
                        toolbarItem.AddMarkupContent(42, "\r\n            ");
                    }));
                    outerGrid.CloseComponent();
                    outerGrid.AddMarkupContent(43, "\r\n            ");

                    // For a user, the list request includes `filter=private`. For any other parent
                    // no extra query parameters are sent.
                    Dictionary<string, string> queryParams = Content is UserBase
                        ? new Dictionary<string, string> { { "filter", "private" } }
                        : null;

                    outerGrid.OpenComponent<CsContentList>(44);
                    // The list keeps its paging and search state out of the page URL and may reuse
                    // cached results.
                    outerGrid.AddAttribute(45, "UseQueryString", false);
                    outerGrid.AddAttribute(46, "UseCache", true);
                    outerGrid.AddAttribute(47, "ListType", typeof(Post));
                    outerGrid.AddAttribute(48, "QueryParams", queryParams);
                    // `ParentType`, `ParentId` and `ParentProperty` together scope the list to the
                    // `Posts` of this `Content`, fetched five at a time with no header and no add
                    // button.
                    outerGrid.AddAttribute(49, "ParentType", Content.GetType());
                    outerGrid.AddAttribute(50, "ParentId", (Guid?)Content.Id);
                    outerGrid.AddAttribute(51, "ParentProperty", "Posts");
                    outerGrid.AddAttribute(52, "ShowHeader", false);
                    outerGrid.AddAttribute(53, "Levels", 1);
                    outerGrid.AddAttribute(54, "PageSize", (int?)5);
                    outerGrid.AddAttribute(55, "AllowAdd", false);
                    outerGrid.AddAttribute(56, "SortField", SortField);
                    outerGrid.AddAttribute(57, "SortAsc", SortAsc);
                    // The template receives the `CsContentList` itself and renders whatever page
                    // it currently holds, so sorting, searching and paging inside the list are
                    // reflected here without this component tracking the items.
                    outerGrid.AddAttribute(58, "ListTemplate", (RenderFragment<CsContentList>)(list => listBuilder =>
                    {
                        listBuilder.AddMarkupContent(59, "\r\n                    ");
                        listBuilder.OpenComponent<CsGrid>(60);
                        listBuilder.AddAttribute(61, "RowGap", "1.5rem");
                        listBuilder.AddAttribute(62, "ChildContent", (RenderFragment)(postsGrid =>
                        {
                            postsGrid.AddMarkupContent(63, "\r\n");
                            // Every entity is cast to `Post`, relying on `ListType` being `Post`;
                            // any other entity type in `list.Content` would throw here.
                            foreach (DataEntity entity in list.Content)
                            {
                                Post post = (Post)entity;
                                postsGrid.AddContent(64, "                            ");
                                postsGrid.OpenComponent<CsGridItem>(65);
                                postsGrid.AddAttribute(66, "ChildContent", (RenderFragment)(postItem =>
                                {
                                    postItem.AddMarkupContent(67, "\r\n                                ");
                                    postItem.OpenComponent<CsCommunityDiscussionPanel>(68);
                                    postItem.AddAttribute(69, "Content", post);
                                    // Each panel also gets the discussable that owns the post.
                                    postItem.AddAttribute(70, "Parent", Content);
                                    postItem.CloseComponent();
                                    postItem.AddMarkupContent(71, "\r\n                            ");
                                }));
                                postsGrid.CloseComponent();
                                postsGrid.AddMarkupContent(72, "\r\n");
                            }
                            postsGrid.AddContent(73, "                    ");
                        }));
                        listBuilder.CloseComponent();
                        listBuilder.AddMarkupContent(74, "\r\n                ");
                    }));
                    // Keeps `ContentList` pointing at the rendered list instance, which is what
                    // the sort and search handlers call into.
                    outerGrid.AddComponentReferenceCapture(75, value => ContentList = (CsContentList)value);
                    outerGrid.CloseComponent();
                    outerGrid.AddMarkupContent(76, "\r\n        ");
                }));
                builder.CloseComponent();
                builder.AddMarkupContent(77, "\r\n");
            }
            else
            {
                // Shown until `Content` is supplied; the toolbar and list are not built at all in
                // this state.
                builder.AddContent(78, "        ");
                builder.OpenComponent<CsLoading>(79);
                builder.CloseComponent();
                builder.AddMarkupContent(80, "\r\n");
            }

            // Closes the div opened at the top, which both branches share.
            builder.CloseElement();
        }
    }
}
