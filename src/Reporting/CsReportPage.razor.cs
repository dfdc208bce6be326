/*
 * Renders a report dashboard: a header with either a title or a back link plus a role listbox,
 * then one grid item for each report type, each rendering a report component resolved from the
 * type's name. On the first render it loads member roles into a two-level option list behind an
 * "All" option, fetches report refresh times from the API, and then re-renders. Choosing a role
 * re-renders the page, so BuildReport recomputes the role filter (the selected role plus the roles
 * listed under it) and passes it to every report. Reports call back through ReportRefreshed, which
 * stamps the matching refresh time. RoleListbox is captured during render, so it stays null until
 * the listbox has rendered.
 */
using Garmerio.API.Models.Response;
using Garmerio.API.Models.User.Role;
using Garmerio.Components.FormInput;
using Garmerio.Components.Navigation;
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
using System.Threading.Tasks;

namespace Garmerio.Components.Reporting
{
    public class CsReportPage : ComponentBase
    {
        /// <summary>
        /// Set by the reference capture in BuildRenderTree; it stays null until Roles has loaded
        /// and the listbox has rendered, so every reader checks for null.
        /// </summary>
        protected CsListbox RoleListbox;
        /// <summary>
        /// Null until the first-render role load returns 200; while it is null the listbox is not
        /// rendered.
        /// </summary>
        protected List<ListboxOption> Roles;
        /// <summary>
        /// Null unless the report-times request returned 200; entries are matched to reports by
        /// Type.Name.
        /// </summary>
        protected EntityList<ReportTime> ReportTimes;

        [Inject] protected NavigationManager NavigationManager { get; set; }
        [Inject] protected IStateService StateService { get; set; }
        [Inject] protected IDataService DataService { get; set; }
        [Inject] protected IAPIRouteService APIRouteService { get; set; }
        [Inject] protected IClientRouteService ClientRouteService { get; set; }
        [Inject] protected IJSRuntime JS { get; set; }

        [Parameter] public string Title { get; set; }
        [Parameter] public string Icon { get; set; }
        /// <summary>
        /// Each type's Name must match a component named Cs{Name} in Garmerio.Components.Reporting,
        /// because BuildReport resolves it by that string.
        /// </summary>
        [Parameter] public List<Type> Reports { get; set; }
        [Parameter] public bool SingleMode { get; set; }

        /// <summary>
        /// Updates only the in-memory entry. The callback is created with this page as its
        /// receiver, so invoking it re-renders the page and BuildReport passes the new LastRefresh
        /// down.
        /// </summary>
        protected async Task ReportRefreshed(Type reportType)
        {
            ReportTime reportTime = ReportTimes?.FirstOrDefault(t => t.ReportType == reportType.Name);

            if (reportTime != null)
                reportTime.LastRefresh = DateTime.UtcNow;

            // Awaits an already completed task; no asynchronous work happens here.
            await Task.FromResult(false);
        }

        private RenderFragment BuildReport(Type reportType)
        {
            // When the "All" option is selected, this finds that option, whose Value is null, so
            // roles stays empty and means no role filter.
            ListboxOption roleOption = RoleListbox?.Options.FirstOrDefault(o => (Guid?)o.Value == (Guid?)RoleListbox.Value);
            List<Guid> roles = new List<Guid>();

            if (roleOption != null && roleOption.Value != null)
            {
                roles.Add((Guid)roleOption.Value);

                // Walks the options in list order, starts adding after the selected option, and
                // stops at the next option of equal or higher level. For example, with [All,
                // Sales(0), East(1), West(1), Support(0)], choosing Sales gives Sales, East and
                // West, while choosing East gives only East.
                bool include = false;
                foreach (ListboxOption option in RoleListbox.Options.Where(o => o.Value != null))
                {
                    if (include && option.Level <= roleOption.Level)
                        break;

                    if (include)
                        roles.Add((Guid)option.Value);
                    else if (option.Value == roleOption.Value)
                        include = true;
                }
            }

            // Stays null when the times have not loaded or no entry matches this report.
            DateTime? lastRefresh = null;

            if (ReportTimes != null)
            {
                ReportTime time = ReportTimes.FirstOrDefault(t => t.ReportType == reportType.Name);

                if (time != null)
                    lastRefresh = time.LastRefresh;
            }

            // The fragment captures roles and lastRefresh as they were computed for this render
            // pass.
            return builder =>
            {
                // A report type named "Sales" resolves to Garmerio.Components.Reporting.CsSales in
                // the Garmerio assembly.
                builder.OpenComponent(0, Type.GetType("Garmerio.Components.Reporting.Cs" + reportType.Name + ", Garmerio"));
                // Every resolved report component must accept these parameter names.
                builder.AddAttribute(1, "Roles", roles);
                builder.AddAttribute(2, "RoleList", RoleListbox);
                builder.AddAttribute(3, "LastRefresh", lastRefresh);
                builder.AddAttribute(4, "ReportRefreshed", EventCallback.Factory.Create<Type>(this, ReportRefreshed));
                builder.AddAttribute(5, "SingleMode", SingleMode);
                builder.AddAttribute(6, "ReportSection", Title);
                builder.CloseComponent();
            };
        }

        /// <summary>
        /// Ignores its argument. The re-render it triggers reads RoleListbox.Value directly in
        /// BuildReport and BuildHeadingText.
        /// </summary>
        protected async Task RoleChanged(object role)
        {
            StateHasChanged();
            await Task.FromResult(false);
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            await base.OnAfterRenderAsync(firstRender);

            // The data loads after the first render, so that render shows no listbox and gives
            // reports an empty role list and a null lastRefresh.
            if (firstRender)
            {
                GetResult<EntityList<MemberRole>> roleResult = await StateService.Get<EntityList<MemberRole>>(nameof(MemberRole));

                if (roleResult.Response.Status.Code == 200)
                {
                    string teamName = StateService.GetContentName(typeof(MemberRole));
                    // The null-valued "All" option comes first and stands for every role; the
                    // listbox is given IncludeEmptySelection false, so this option takes that
                    // place.
                    Roles = new List<ListboxOption>
                    {
                        new ListboxOption("All " + Strings.PluralizeNoun(teamName), null)
                    };

                    // Root roles are ordered by name, and each is followed by its direct children
                    // at level 1. Roles more than one level below a root are not added.
                    // BuildReport's walk depends on this parent-then-children order.
                    foreach (MemberRole role in roleResult.ContentItem
                        .Where(r => r.ParentRole.Entity == null)
                        .OrderBy(r => r.Name))
                    {
                        Roles.Add(new ListboxOption(role.Name, role.Id, 0));

                        foreach (MemberRole child in roleResult.ContentItem
                        .Where(r => r.ParentRole.Entity != null && r.ParentRole.Entity.Id == role.Id)
                        .OrderBy(r => r.Name))
                        {
                            Roles.Add(new ListboxOption(child.Name, child.Id, 1));
                        }
                    }
                }

                // Runs whether or not the role load succeeded.
                APIResponse responseAPI = await DataService.GetAsync(APIRouteService.ReportTimesUrl());
                if (responseAPI.Status.Code == 200)
                {
                    // The cast throws if Result is not an EntityList<ReportTime>.
                    ReportTimes = (EntityList<ReportTime>)responseAPI.Result;
                }

                // State changed in OnAfterRenderAsync does not re-render on its own, so without
                // this call the loaded roles and times would not appear.
                StateHasChanged();
            }
        }

        /// <summary>
        /// Returns the parsed Title, then " - ", then the selected option's label, or "All" plus
        /// the pluralized team name when nothing is selected.
        /// </summary>
        private string BuildHeadingText(string teamName)
        {
            // A non-null RoleListbox means Roles was non-null when it rendered, so Roles can be
            // queried here.
            string roleLabel = (RoleListbox != null && RoleListbox.Value != null)
                ? Roles.Where(r => (Guid?)r.Value == (Guid?)RoleListbox.Value).Select(r => r.Label).FirstOrDefault()
                : "All " + Strings.PluralizeNoun(teamName);

            return StateService.ParseContentField(Title) + " - " + roleLabel;
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            string teamName = StateService.GetContentName(typeof(MemberRole));

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "page-dashboard");
            builder.AddAttribute(2, "cs-report-page", true);
            builder.OpenComponent<CsGrid>(4);
            builder.AddAttribute(5, "Cols", "1fr");
            builder.AddAttribute(6, "RowGap", "2rem");
            builder.AddAttribute(7, "TabpRowGap", "2.5rem");
            builder.AddAttribute(8, "ChildContent", (RenderFragment)(pageGrid =>
            {
                pageGrid.OpenComponent<CsGridItem>(10);
                pageGrid.AddAttribute(11, "ChildContent", (RenderFragment)(headerItem =>
                {
                    headerItem.OpenComponent<CsGrid>(13);
                    headerItem.AddAttribute(14, "TabpCols", "auto auto");
                    headerItem.AddAttribute(15, "TablCols", "auto 24rem");
                    headerItem.AddAttribute(16, "ColGap", "2rem");
                    headerItem.AddAttribute(17, "RowGap", "1.5rem");
                    headerItem.AddAttribute(18, "ChildContent", (RenderFragment)(headerGrid =>
                    {
                        headerGrid.OpenComponent<CsGridItem>(20);
                        headerGrid.AddAttribute(21, "ChildContent", (RenderFragment)(titleItem =>
                        {
                            // In SingleMode a back link replaces the heading; SingleMode is also
                            // forwarded to each report.
                            if (!SingleMode)
                            {
                                titleItem.OpenComponent<CsHeading>(24);
                                titleItem.AddAttribute(25, "HeadingTag", "h1");
                                titleItem.AddAttribute(26, "HeadingIcon", Icon);
                                titleItem.AddAttribute(27, "HeadingText", BuildHeadingText(teamName));
                                titleItem.CloseComponent();
                            }
                            else
                            {
                                titleItem.OpenComponent<CsBackLink>(30);
                                titleItem.CloseComponent();
                            }
                        }));
                        headerGrid.CloseComponent();

                        headerGrid.OpenComponent<CsGridItem>(34);
                        headerGrid.AddAttribute(35, "TabpAlignItems", "end");
                        headerGrid.AddAttribute(36, "ChildContent", (RenderFragment)(roleItem =>
                        {
                            if (Roles != null)
                            {
                                roleItem.OpenComponent<CsListbox>(39);
                                roleItem.AddAttribute(40, "OptionType", typeof(Guid?));
                                roleItem.AddAttribute(41, "IncludeEmptySelection", false);
                                roleItem.AddAttribute(42, "MobileUseFullWidth", true);
                                roleItem.AddAttribute(43, "Options", Roles);
                                roleItem.AddAttribute(44, "ChangeEvent", EventCallback.Factory.Create<object>(this, RoleChanged));
                                // The reference is set after this render, so fragments built
                                // earlier in the same pass see the previous value.
                                roleItem.AddComponentReferenceCapture(45, value => RoleListbox = (CsListbox)value);
                                roleItem.CloseComponent();
                            }
                        }));
                        headerGrid.CloseComponent();
                    }));
                    headerItem.CloseComponent();
                }));
                pageGrid.CloseComponent();

                // Each report gets its own grid item. Sequence numbers 52–58 repeat on each pass
                // of the loop, so items are matched by position across renders.
                if (Reports != null)
                {
                    foreach (Type reportType in Reports)
                    {
                        pageGrid.OpenComponent<CsGridItem>(52);
                        pageGrid.AddAttribute(53, "ChildContent", (RenderFragment)(reportItem =>
                        {
                            reportItem.OpenElement(55, "div");
                            reportItem.AddAttribute(56, "class", "elastic-inner");
                            // BuildReport runs during render, so each report receives the current
                            // role filter and refresh time.
                            reportItem.AddContent(58, BuildReport(reportType));
                            reportItem.CloseElement();
                        }));
                        pageGrid.CloseComponent();
                    }
                }
            }));
            builder.CloseComponent();
            // Closes the outer div after the CsGrid that was opened inside it.
            builder.CloseElement();
        }
    }
}
