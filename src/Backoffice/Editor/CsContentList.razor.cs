using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using Garmerio.API.Models;
using Garmerio.API.Models.Attributes;
using Garmerio.Components.FormInput;
using Garmerio.Components.Navigation;
using Garmerio.Components.UI;
using Garmerio.Core.Models;
using Garmerio.Services;
using Garmerio.Shared.Services;
using Halide;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace Garmerio.Components.Backoffice.Editor {
  /// <summary>
  /// Lists items of ListType through a child CsContentPaging, which does the fetching and paging.
  /// This component owns the header (heading, add buttons, sort box, search box) and mirrors the
  /// pager's sort and paging state. Content is null while loading, an empty list when nothing
  /// matched, and otherwise the current page.
  /// </summary>
  public class CsContentList : ComponentBase, IDisposable {
    [Inject] protected NavigationManager NavigationManager { get; set; }
    [Inject] protected IStateService StateService { get; set; }
    [Inject] protected IDataService DataService { get; set; }
    [Inject] protected IJSRuntime JS { get; set; }
    [Inject] protected IClientRouteService ClientRouteService { get; set; }
    [Inject] protected IClientRoutes ClientRoutes { get; set; }
    [Inject] protected IAPIRouteService APIRouteService { get; set; }

    [Parameter] public CsTree CsTree { get; set; }
    [Parameter] public Guid? RootContentId { get; set; }
    [Parameter] public Guid? ParentId { get; set; }
    [Parameter] public Type ParentType { get; set; }
    [Parameter] public String ParentProperty { get; set; }
    [Parameter] public int Levels { get; set; }

    [Parameter] public Type ListType { get; set; }
    [Parameter] public RenderFragment<CsContentList> ListTemplate { get; set; }

    [Parameter] public RenderFragment LoadingTemplate { get; set; }
    [Parameter] public RenderFragment NoContentTemplate { get; set; }

    [Parameter] public bool InitializeData { get; set; } = true;

    [Parameter] public int? PageSize { get; set; }
    [Parameter] public string SortField { get; set; }
    [Parameter] public bool SortAsc { get; set; } = true;

    [Parameter] public int? Skip { get; set; }
    [Parameter] public int? Take { get; set; }

    [Parameter] public int AdjacentPageButtonCount { get; set; } = 2;

    [Parameter] public bool AllowAdd { get; set; } = true;
    [Parameter] public bool ShowHeader { get; set; } = true;
    [Parameter] public bool ShowSort { get; set; } = true;
    [Parameter] public bool UseQueryString { get; set; } = true;
    [Parameter] public bool UseQuerySearch { get; set; } = false;
    [Parameter] public bool UseCache { get; set; } = true;

    [Parameter] public string CssStyle { get; set; }
    [Parameter] public bool StartAtLastPage { get; set; }
    [Parameter] public bool FullWidthLoadingIndicator { get; set; } = true;
    [Parameter] public EventCallback<List<DataEntity>> ContentUpdated { get; set; }
    [Parameter] public string JSId { get; set; }
    [Parameter] public bool ShowUnpublished { get; set; }
    [Parameter] public Dictionary<string, string> QueryParams { get; set; } = new Dictionary<string, string>();
    [Parameter] public List<Guid> ExcludeItems { get; set; }

    [Parameter] public string Heading { get; set; }
    [Parameter] public string Icon { get; set; }

    [Parameter] public Action AddFunction { get; set; }

    public List<DataEntity> Content { get; set; }

    public CsTextbox Search;
    private List<ListboxOption> SortOptions {
      get;
      set;
    }
    public CsListbox SortBox;
    public CsContentPaging Pager;

    protected string JsId { get; set; }
    protected Type LastListType { get; set; }
    protected bool ShowAddTypes;
    protected Guid? LastParentId { get; set; }
    protected Type LastParentType { get; set; }
    protected String LastParentProperty { get; set; }

    private bool rendering = false;

    public Guid? ProcessingId { get; set; }


    public async Task SetQueryParams(Dictionary<string, string> query, bool resetStart = true, bool resetSort = true, bool resetSearch = true) {
      if (SortBox != null && SortOptions != null && SortOptions.Count > 0) {
        if (resetSort) {
          string sortVal = SortOptions.First().Value.ToString();
          await SortBox.SetValue(sortVal, false);

          string[] sortParts = sortVal.Split(':');
          SortField = sortParts[0];
          SortAsc = sortParts[1] == "true";
        } else {
          // Keeps the sort from the current URL. Without a "sort" parameter, the sort box is left
          // as it is.
          string search = ClientRouteService.GetQueryParam(ClientRouteService.FullCurrentRoute, "sort");
          string sortDir = ClientRouteService.GetQueryParam(ClientRouteService.FullCurrentRoute, "sortdir");

          if (search.HasValue()) {
            SortField = search;
            SortAsc = !sortDir.HasValue() || sortDir == "asc";
            await SortBox.SetValue(SortField + ":" + SortAsc.ToString().ToLower(), false);
          }
        }
      }

      if (resetSearch && Search != null) {
        await Search.SetValue(string.Empty);
      }

      // Stored so a later DoSearch without parameters reuses these query parameters.
      QueryParams = query;

      await Pager.SetQueryParams(query, resetStart, resetSearch, SortField, SortAsc);
    }

    public async Task DoSearch(string query = null, Dictionary<string, string> queryParams = null) {
      Content = null; StateHasChanged();

      if (query != null && Search != null) {
        await Search.SetValue(query);
      }

      // A null query falls back to the textbox value. Search is null when the header is hidden.
      await Pager.UpdateSearchQuery(query ?? (Search != null ? await Search.GetValue() : null), queryParams ?? QueryParams);
      await JS.InvokeVoidAsync("JsHelpers.setFocusBySelector", "#" + JsId + "-search input");
    }

    public async Task Sort(string field, bool? dir = null) {
      Content = null; StateHasChanged();

      SortField = field;
      // With no explicit direction, picking the field already sorted ascending flips it to
      // descending. Any other field starts ascending. This reads the pager's state, not ours.
      SortAsc = dir ?? (Pager.SortField == field && Pager.SortAsc ? false : true);

      await Pager.UpdateSort(SortField, SortAsc);
      StateHasChanged();
    }

    public async Task SortSelected(object value) {
      string[] parts = value.ToString().Split(':');

      await Sort(parts[0], parts[1] == "true");
    }

    public async Task FieldsUpdated(CsContentPaging pager) {
      // Keeps our copies in step with the pager. Without this, the next render would pass stale
      // SortField, Skip and Take back to the pager as parameters.
      SortField = pager.SortField;
      SortAsc = pager.SortAsc;
      Skip = pager.Skip;
      Take = pager.Take;

      await Task.FromResult<object>(null);
    }

    public async Task Navigate(string url) {
      string retUrl = await JS.InvokeAsync<string>("CoreHelpers.getUrl");

      // "ret" carries the current URL so the target page can link back here.
      url = ClientRouteService.SetQueryParam(url, "ret", retUrl);

      var retName = ParentType == null ? Strings.PluralizeNoun(StateService.GetContentName(ListType), 0) : Strings.PluralizeNoun(StateService.GetContentName(ParentType), 0);
      url = ClientRouteService.SetQueryParam(url, "retname", retName);

      NavigationManager.NavigateTo(url);
    }

    public async Task Decline(DataEntity item) {
      // Marks which item is busy so the list template can show it. It is cleared before the
      // reload.
      ProcessingId = item.Id; StateHasChanged();
      await DataService.DeleteAsync(APIRouteService.ContentUrl(item.GetType().Name, item.Id));

      ProcessingId = null;
      await Pager.Reload();
    }

    public async Task Approve(DataEntity item) {
      ProcessingId = item.Id; StateHasChanged();
      var originalItem = item;

      // Add live item
      var approveMethod = item.GetType().GetMethod("Approve");
      // The item's type must have a public parameterless Approve method that returns the live
      // DataEntity.
      item = (DataEntity)approveMethod.Invoke(item, new object[0]);
      var postResult = await DataService.PostAsync<DataEntity>(APIRouteService.ContentUrl(nameof(DataEntity)), item);

      // The draft is deleted only when posting the live item returns 200. On any other status, the
      // draft stays and can be approved again.
      if (postResult.Status.Code == 200) {
        // delete draft item
        await DataService.DeleteAsync(APIRouteService.ContentUrl(originalItem.GetType().Name, originalItem.Id));
      }

      ProcessingId = null;
      await Pager.Reload();
    }

    public async Task AddContent(Type addType = null) {
      if (addType != null) {
        await Navigate(ClientRoutes.AddUrl(addType, ParentId, ParentProperty, RootContentId));
      } else {
        ShowAddTypes = !ShowAddTypes;

        StateHasChanged();
      }
    }

    private async Task ContentUpdatedEvent(List<DataEntity> content) {
      Content = content;
      StateHasChanged();
      await ContentUpdated.InvokeAsync(content);
    }

    private async Task ContentLoading(bool loading) {
      if (loading) {
        Content = null; StateHasChanged();
      }

      await Task.FromResult<object>(null);
    }

    /// <summary>
    /// A new parent id must reach the pager before Reset so the reload uses it. Without one, the
    /// current position is simply re-fetched.
    /// </summary>
    public async Task Refresh(Guid? parentId = null) {
      if (parentId != null) {
        ParentId = parentId;
        Pager.SetParentId(parentId);
      }

      Content = null;
      StateHasChanged();

      if (parentId != null) {
        await Pager.Reset(true);
      }

      else {
        await Pager.UpdateData();
      }
    }

    public async Task Reset(bool emptySearch = true, bool resetSort = true, bool updateData = true) {
      if (emptySearch && Search != null) { await Search.SetValue(string.Empty); }

      if (resetSort && SortBox != null && SortOptions != null && SortOptions.Count > 0) {
        string sortVal = SortOptions.First().Value.ToString();
        await SortBox.SetValue(sortVal, false);

        string[] sortParts = sortVal.Split(':');
        SortField = sortParts[0];
        SortAsc = sortParts[1] == "true";
      }

      await Pager.Reset(updateData);
    }


    public async Task PrevPage() {
      await Pager.PrevPage();
    }

    public async Task NextPage() {
      await Pager.NextPage();
    }


    protected override async Task OnAfterRenderAsync(bool isFirstRender) {
      await base.OnAfterRenderAsync(isFirstRender);

      // Search exists only when the header is shown.
      if (rendering && ShowHeader) {
        rendering = false;

        await Search.SetValue(ClientRouteService.GetQueryParam(ClientRouteService.FullCurrentRoute, "search"));

        if (SortBox != null && SortField.HasValue()) {
          await SortBox.SetValue(SortField + ":" + SortAsc.ToString().ToLower(), false);
        }

        await JS.InvokeVoidAsync("JsHelpers.setFocusBySelector", "#" + JsId + "-search input");

        // Re-renders so the heading reflects the search text just restored.
        StateHasChanged();
      }
    }

    protected override async Task OnParametersSetAsync() {
      await base.OnParametersSetAsync();

      // Parameters are set again on every parent render, so the sort options and reset state are
      // rebuilt only when the list type or the parent actually changes. The Last* values record
      // what was used last time.
      if (ListType != LastListType ||
        ParentId != LastParentId ||
        ParentType != LastParentType ||
        ParentProperty != LastParentProperty) {

        // Search and SortBox are captured only after the header renders. This flag lets
        // OnAfterRenderAsync fill them from the query string once, after the change.
        rendering = true;

        LastListType = ListType;
        LastParentId = ParentId;
        LastParentType = ParentType;
        LastParentProperty = ParentProperty;

        SortOptions = new List<ListboxOption>();
        // Only properties marked Sortable become options, ordered by Sortable.Order. The first
        // option is the default sort.
        var properties = ListType.GetProperties().Where(p => p.GetCustomAttribute<Sortable>() != null).OrderBy(p => p.GetCustomAttribute<Sortable>().Order);

        foreach (PropertyInfo property in properties) {
          Sortable sortable = property.GetCustomAttribute<Sortable>();
          // SortSelected, Reset and SetQueryParams split this value on ':' and read index 1. A
          // value without a colon would throw there.
          SortOptions.Add(new ListboxOption(sortable.Label, property.Name + ":" + sortable.Ascending.ToString().ToLower()));
        }

        if (SortOptions.Count > 0) {
          string search = ClientRouteService.GetQueryParam(ClientRouteService.FullCurrentRoute, "sort");
          string sortDir = ClientRouteService.GetQueryParam(ClientRouteService.FullCurrentRoute, "sortdir");

          // Sort values use the form "Field:true|false". For example, ?sort=Title&sortdir=desc
          // gives "Title:false", and a missing sortdir means ascending. With no sort parameter,
          // the first option is used.
          string[] sortParts = (search.HasValue() ? search + ":" + (sortDir == null || sortDir == "asc").ToString().ToLower() : SortOptions.First().Value.ToString()).Split(':');

          SortField = sortParts[0];
          SortAsc = sortParts[1] == "true";
        }

        Content = null;

        // JSId is generated only when the caller supplies none.
        if (!JSId.HasValue()) {
          JSId = Guid.NewGuid().GuidToId();
        }
      }
    }

    /// <summary>
    /// Clears the list on navigation so the loading indicator shows until the pager reports data
    /// for the new location.
    /// </summary>
    private void LocationChanged(object sender, LocationChangedEventArgs e) {
      Content = null; StateHasChanged();
    }

    protected async override Task OnInitializedAsync() {
      await base.OnInitializedAsync();

      // Per-instance id for the search box and its focus selector. This is separate from JSId,
      // which ids the outer div.
      JsId = Guid.NewGuid().GuidToId();

      // Must be matched by the removal in Dispose. Otherwise the navigation manager keeps calling
      // into a disposed component.
      NavigationManager.LocationChanged += LocationChanged;
    }

    public void Dispose() {
      NavigationManager.LocationChanged -= LocationChanged;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder) {
      ListView listView = null;
      ListGrid listGrid = null;

      if (ListType != null) {
        listView = ListType.GetCustomAttribute<ListView>();
        listGrid = ListType.GetCustomAttribute<ListGrid>();
      }

      string contentName = ListType != null ? StateService.GetContentName(ListType) : string.Empty;

      builder.OpenElement(0, "div");
      builder.AddAttribute(1, "cs-content-list", true);
      builder.AddAttribute(2, "style", CssStyle);
      builder.AddAttribute(3, "id", JSId);
      builder.OpenComponent<CsGrid>(4);
      builder.AddAttribute(5, "RowGap", "2rem");
      builder.AddAttribute(6, "TabpRowGap", "2.25rem");
      builder.AddAttribute(7, "TabpColGap", "5%");
      // Sequence numbers are fixed literals so Blazor's diffing can match frames between renders.
      // They must stay constant and not be reused within a fragment.
      builder.AddAttribute(8, "ChildContent", (RenderFragment)(grid => {
        if (ShowHeader) {
          grid.OpenComponent<CsGridItem>(9);
          grid.AddAttribute(10, "ChildContent", (RenderFragment)(header => BuildHeader(header, listView, listGrid, contentName)));
          grid.CloseComponent();
        }

        grid.OpenComponent<CsGridItem>(11);
        grid.AddAttribute(12, "ChildContent", (RenderFragment)(body => BuildBody(body, contentName)));
        grid.CloseComponent();
      }));
      builder.CloseComponent();
      builder.CloseElement();
    }

    private void BuildHeader(RenderTreeBuilder builder, ListView listView, ListGrid listGrid, string contentName) {
      if (ListType == null) {
        return;
      }

      // Candidate add types are ListType and its subclasses that carry ListItem directly, since
      // inherited attributes are ignored. The value is null when adding is not allowed.
      var addTypes = (AllowAdd ? Assemblies.GetDataTypes(null).Where(t => (t == ListType || t.IsSubclassOf(ListType)) && t.GetCustomAttributes(typeof(ListItem), false).Any()) : null);

      builder.OpenComponent<CsGrid>(20);
      builder.AddAttribute(21, "Cols", "1fr");
      builder.AddAttribute(22, "RowGap", "1rem");
      builder.AddAttribute(23, "TabpCols", "auto auto 20rem");
      builder.AddAttribute(24, "TabpRowGap", "2.5rem");
      builder.AddAttribute(25, "TabpColGap", "2rem");
      builder.AddAttribute(26, "ChildContent", (RenderFragment)(grid => {
        grid.OpenComponent<CsGridItem>(27);
        grid.AddAttribute(28, "ChildContent", (RenderFragment)(item => BuildHeading(item, listView, listGrid, contentName, addTypes)));
        grid.CloseComponent();

        grid.OpenComponent<CsGridItem>(29);
        grid.AddAttribute(30, "AlignItems", "right");
        grid.AddAttribute(31, "ChildContent", (RenderFragment)(item => {
          if (ShowSort && SortOptions != null && SortOptions.Count > 0) {
            item.OpenComponent<CsListbox>(32);
            item.AddAttribute(33, "Options", SortOptions);
            item.AddAttribute(34, "IncludeEmptySelection", false);
            item.AddAttribute(35, "OptionType", typeof(String));
            item.AddAttribute(36, "ChangeEvent", EventCallback.Factory.Create<object>(this, SortSelected));
            item.AddComponentReferenceCapture(37, value => SortBox = (CsListbox)value);
            item.CloseComponent();
          }
        }));
        grid.CloseComponent();

        grid.OpenComponent<CsGridItem>(38);
        grid.AddAttribute(39, "ChildContent", (RenderFragment)(item => {
          item.OpenComponent<CsTextbox>(40);
          item.AddAttribute(41, "Id", JsId + "-search");
          item.AddAttribute(42, "InputType", "search");
          item.AddAttribute(43, "AutoHeight", false);
          item.AddAttribute(44, "Autocorrect", false);
          item.AddAttribute(45, "Autocomplete", false);
          item.AddAttribute(46, "Spellcheck", false);
          item.AddAttribute(47, "PressEnterEvent", EventCallback.Factory.Create<string>(this, (string s) => DoSearch(s)));
          item.AddComponentReferenceCapture(48, value => Search = (CsTextbox)value);
          item.CloseComponent();
        }));
        grid.CloseComponent();
      }));
      builder.CloseComponent();
    }

    private void BuildHeading(RenderTreeBuilder builder, ListView listView, ListGrid listGrid, string contentName, IEnumerable<Type> addTypes) {
      string headingIcon = Icon.HasValue() ? Icon : "";
      string headingText = Heading.HasValue() ? StateService.ParseContentField(Heading) : Strings.PluralizeNoun(contentName.ApTitleCase(false), 0) ?? "";

      Action addFunc = AddFunction;
      string addIcon = "fa-plus-circle";

      // While a search is active, the heading shows the search text and the add button clears the
      // search instead. The text is HTML-encoded before being wrapped in markup.
      if (Search != null && Search.Value.HasValue()) {
        headingIcon = "fal fa-search";
        headingText = $"Searching <em>{(MarkupString)WebUtility.HtmlEncode(Search.Value).Crop(5, StringCropType.WordBefore, " ", " &hellip; ")}</em>";
        addFunc = async () => await DoSearch(string.Empty);
        addIcon = "fa-times-circle";
      }

      else {
        if (listView != null && !headingIcon.HasValue() && listView.Icon.HasValue()) { headingIcon = listView.Icon; }

        // A CustomNewLink on ListGrid takes precedence over the built-in add.
        if (listGrid != null && listGrid.CustomNewLink.HasValue()) {
          addFunc = () => {
            NavigationManager.NavigateTo(listGrid.CustomNewLink);
          };
        }

        else if (listGrid != null && listGrid.AllowNew && addTypes != null && addTypes.Any() && addFunc == null) {
          addFunc = async () => {
            await AddContent((addTypes.Count() == 1 ? addTypes.First() : null));
          };
        }
      }

      // Without an add action, the heading is rendered with no button.
      if (AllowAdd && addFunc != null) {
        builder.OpenComponent<CsHeading>(50);
        builder.AddAttribute(51, "HeadingTag", "h1");
        builder.AddAttribute(52, "HeadingIcon", headingIcon);
        builder.AddAttribute(53, "HeadingText", headingText);
        builder.AddAttribute(54, "AddFunc", addFunc);
        builder.AddAttribute(55, "AddIcon", addIcon);
        builder.CloseComponent();
      }

      else {
        builder.OpenComponent<CsHeading>(56);
        builder.AddAttribute(57, "HeadingTag", "h1");
        builder.AddAttribute(58, "HeadingIcon", headingIcon);
        builder.AddAttribute(59, "HeadingText", headingText);
        builder.CloseComponent();
      }

      if (ShowAddTypes) {
        builder.OpenElement(60, "ul");
        builder.AddAttribute(61, "class", "add-types");

        foreach (var type in addTypes) {
          var category = (MetaData)type.GetCustomAttributes(typeof(MetaData), false).FirstOrDefault();
          var label = category != null ? category.Name : type.Name;

          builder.OpenElement(62, "li");
          builder.OpenElement(63, "a");
          builder.AddAttribute(64, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Navigate(ClientRoutes.AddUrl(type, ParentId, ParentProperty, RootContentId))));
          builder.AddContent(65, label);
          builder.CloseElement();
          builder.CloseElement();
        }

        builder.CloseElement();
      }
    }

    private void BuildBody(RenderTreeBuilder builder, string contentName) {
      if (ListType == null) {
        return;
      }

      // Content is only set from the pager's callbacks, so Pager is captured by the time the empty
      // branch reads its SearchQuery.
      if (Content != null) {
        if (Content.Any()) {
          if (ListTemplate == null) {
            builder.AddMarkupContent(70, "<p>There is no list template defined</p>");
          }

          else {
            builder.AddContent(71, ListTemplate(this));
          }
        }

        else {
          if (NoContentTemplate == null) {
            if (Pager.SearchQuery.HasValue()) {
              builder.OpenElement(72, "p");
              builder.AddContent(73, "No ");
              builder.AddContent(74, Strings.PluralizeNoun(contentName.ToLower(), 0));
              builder.AddContent(75, " match that criteria.");
              builder.CloseElement();
            }

            else {
              builder.AddMarkupContent(76, "<p>There is nothing to show.</p>");
            }
          }

          else {
            builder.AddContent(77, NoContentTemplate);
          }
        }
      }

      else if (LoadingTemplate == null) {
        builder.OpenComponent<CsLoading>(78);
        builder.AddAttribute(79, "FullWidth", FullWidthLoadingIndicator);
        builder.CloseComponent();
      }

      else {
        builder.AddContent(80, LoadingTemplate);
      }

      // The pager is rendered even while loading, because it is what loads the data and reports it
      // back through ContentUpdated and ContentLoading.
      builder.OpenComponent<CsContentPaging>(81);
      builder.AddAttribute(82, "InitializeData", InitializeData);
      builder.AddAttribute(83, "UseCache", UseCache);
      builder.AddAttribute(84, "ExcludeItems", ExcludeItems);
      builder.AddAttribute(85, "ShowUnpublished", ShowUnpublished);
      builder.AddAttribute(86, "QueryParams", QueryParams);
      builder.AddAttribute(87, "StartAtLastPage", StartAtLastPage);
      builder.AddAttribute(88, "ParentId", ParentId);
      builder.AddAttribute(89, "ParentProperty", ParentProperty);
      builder.AddAttribute(90, "ParentType", ParentType);
      builder.AddAttribute(91, "ListType", ListType);
      builder.AddAttribute(92, "ContentUpdated", EventCallback.Factory.Create<List<DataEntity>>(this, ContentUpdatedEvent));
      builder.AddAttribute(93, "ContentLoading", EventCallback.Factory.Create<bool>(this, ContentLoading));
      builder.AddAttribute(94, "PageSize", PageSize);
      builder.AddAttribute(95, "Skip", Skip);
      builder.AddAttribute(96, "Take", Take);
      builder.AddAttribute(97, "Levels", Levels);
      builder.AddAttribute(98, "SortField", SortField);
      builder.AddAttribute(99, "SortAsc", SortAsc);
      builder.AddAttribute(100, "AdjacentPageButtonCount", AdjacentPageButtonCount);
      builder.AddAttribute(101, "FieldsUpdated", EventCallback.Factory.Create<CsContentPaging>(this, FieldsUpdated));
      builder.AddAttribute(102, "UseQueryString", UseQueryString);
      builder.AddAttribute(103, "UseQuerySearch", UseQuerySearch);
      // Pager is null until the first render completes. Public methods that call it assume the
      // component has rendered.
      builder.AddComponentReferenceCapture(104, value => Pager = (CsContentPaging)value);
      builder.CloseComponent();
    }
  }
}
