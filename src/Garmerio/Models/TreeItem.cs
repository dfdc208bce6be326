/*
 * Represents one node of a lazily loaded course content tree. Its children are either data nodes
 * fetched from the API or synthetic menu and list entries that link to actions. LoadChildren
 * fetches the outline for this node's ContentType and Id and builds a child per returned entity,
 * copying this node's services and mode flags. In editing mode it then calls LoadMenuItems on each
 * child, which appends action entries built by MakeMenuItem. Data children and action entries
 * share one Children list and are told apart by IsMenuItem and IsListItem, so each loader removes
 * only its own kind before refilling.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Garmerio.API.Models.Attributes;
using Garmerio.API.Models.Content;
using Garmerio.API.Models.Response;
using Garmerio.Core.Models;
using Garmerio.Extensions;
using Garmerio.Services;
using Garmerio.Shared.Services;
using Halide;
using Microsoft.AspNetCore.Http;
using Attribute = System.Attribute;

namespace Garmerio.Models
{
    [Serializable]
    public class TreeItem
    {

        /// <summary>
        /// These services are passed unchanged to every node created from this one, so the whole
        /// tree shares one set.
        /// </summary>
        private IDataService DataService { get; }
        private IStateService StateService { get; }
        private IClientRouteService ClientRouteService { get; }
        private IClientRoutes ClientRoutes { get; }
        private IAPIRouteService APIRouteService { get; }

        public TreeItem(IDataService _DataService, IStateService _StateService, IClientRouteService _ClientRouteService, IClientRoutes _ClientRoutes, IAPIRouteService _APIRouteService)
        {
            DataService = _DataService;
            StateService = _StateService;
            ClientRouteService = _ClientRouteService;
            ClientRoutes = _ClientRoutes;
            APIRouteService = _APIRouteService;
            Id = Guid.NewGuid();
            Children = new List<TreeItem>();
        }
        
        /// <summary>
        /// The constructor assigns a fresh Guid, and LoadChildren overwrites it with the entity Id
        /// for data nodes.
        /// </summary>
        public Guid? Id { get; set; }
        public Guid? ParentId { get; set; }
        public Guid? CourseId { get; set; }
        
        public string Url { get; set; } = "";
        public string Label { get; set; } = "";
        public DataEntity Content { get; set; }
        public string IconClass { get; set; } = "";
        public int Depth { get; set; }
        public int SortOrder { get; set; }
        public DateTime DateCreated { get; set; }

        public bool IsMenuItem { get; set; }
        public bool IsListItem { get; set; }
        public bool EditingMode { get; set; }
        public bool MoveMode { get; set; }
        public string MovingId { get; set; }
        public string MovingFromId { get; set; }
        public bool SelectMode { get; set; }
        public List<DataEntity> PreSelectedItems { get; set; }
        public Type SelectType { get; set; }

        public bool HasChildren { get; set; }
        public bool Selected { get; set; }
        public bool PreviewMode { get; set; }
        public bool Accessible { get; set; }
        public List<TreeItem> Children { get; set; }
        public bool DataLoaded { get; set; }
        public bool ChildrenLoaded { get; set; }
        public int NumUnits { get; set; }
        public int TotalUnits { get; set; }
        public int CompletedUnits { get; set; }
        public bool HasUnits => NumUnits > 0;

        /// <summary>
        /// Returns 0 unless both counts are non-zero, and caps the result at 1. For example, 3 of 4
        /// gives 0.75, and 5 of 4 gives 1.
        /// </summary>
        public double PercentComplete
        {
            get
            {
                if (TotalUnits != 0 && CompletedUnits != 0)
                {
                    if (CompletedUnits <= TotalUnits)
                        return (double) CompletedUnits / (double) TotalUnits;
                    return 1;
                }

                return 0;
            }
        }

        public Type ContentType { get; set; }
        public bool Expanded { get; set; }
        public bool Unpublished { get; set; }
        public bool IsCurrentItem { get; set; }

        /// <summary>
        /// Both of these throw if Children has been set to null.
        /// </summary>
        public bool HasMenuItems => Children.Where(c => c.IsMenuItem).Any();
        public bool HasListitems => Children.Where(c => c.IsListItem).Any();

        /// <summary>
        /// Rebuilds the action entries of childBranch without touching its data children. CourseId
        /// must have a value, and childBranch must have Content and ContentType set.
        /// </summary>
        public void LoadMenuItems(TreeItem childBranch, bool isRoot = false)
        {
            if (childBranch.Children != null && childBranch.Children.Any())
            {
                // Iterates backwards so that RemoveAt does not shift indexes that are still to be
                // visited.
                for (var i = childBranch.Children.Count - 1; i >= 0; i--)
                {
                    if (childBranch.Children.ElementAt(i).IsMenuItem || childBranch.Children.ElementAt(i).IsListItem) childBranch.Children.RemoveAt(i);
                }
            }

            // Entries get consecutive SortOrder values starting at 0 in the order added. With
            // isRoot the move entry is left out, so the sort entry gets 1 instead of 2.
            var sortOrder = 0;
            childBranch.Children.Add(MakeMenuItem("{refresh}", "Refresh", childBranch.Id, sortOrder++, "fal fa-sync"));
            if (!isRoot) childBranch.Children.Add(MakeMenuItem(ClientRoutes.MoveUrl(CourseId.Value, isRoot ? null : childBranch.ParentId, isRoot ? null : childBranch.Id), "Move Item", childBranch.Id, sortOrder++, "fal fa-arrows"));
            childBranch.Children.Add(MakeMenuItem(ClientRoutes.SortUrl(CourseId.Value, isRoot ? null : childBranch.ParentId, isRoot ? null : childBranch.Id), "Sort Children", childBranch.Id, sortOrder++, "fal fa-sort-circle"));
            childBranch.Children.Add(MakeMenuItem(ClientRoutes.DuplicateUrl(CourseId.Value, isRoot ? null : childBranch.ParentId, isRoot ? null : childBranch.Id), "Duplicate " + childBranch.Content.GetType().Name, childBranch.Id, sortOrder++, "fal fa-copy"));
            IEnumerable<Type> allTypes = DataService.GetApplicableTypes();

            IEnumerable<System.Reflection.PropertyInfo> props = DataService.GetApplicableProperties(childBranch.ContentType);

            // Each property is expected to be generic; its first type argument names the element
            // type that can be added or listed.
            foreach (var prop in props)
            {
                var genericType = prop.PropertyType.GetGenericArguments()[0];

                // A TreeView property yields one "Add" entry per applicable type equal to or
                // derived from the element type. Each such type needs a MetaData attribute for its
                // label.
                var addable = (TreeView)Attribute.GetCustomAttribute(prop, typeof(TreeView));
                if (addable != null)
                {
                    //is an addable sub type of designated type
                    foreach (var t in allTypes.Where(t => t == genericType || t.IsSubclassOf(genericType)))
                    {
                        var meta = (MetaData) Attribute.GetCustomAttribute(t, typeof(MetaData));
                        childBranch.Children.Add(MakeMenuItem(ClientRoutes.AddUrl(t, childBranch.Id, courseId:CourseId), "Add " + meta.Name, childBranch.Id, sortOrder, "fal fa-plus-circle"));
                        sortOrder++;
                    }

                    // TreeView properties are handled fully above, so they never also get a list
                    // entry.
                    continue;
                }

                // Any property without TreeView is assumed to carry ListView and becomes a list
                // entry (IsListItem) pointing at the child list URL.
                var list = (ListView)Attribute.GetCustomAttribute(prop, typeof(ListView));
                childBranch.Children.Add(MakeMenuItem(ClientRoutes.ChildListUrl(childBranch.Id.Value, childBranch.ContentType, prop.Name, CourseId.Value), list.ListName, childBranch.Id, sortOrder, list.Icon, true));
                sortOrder++;
            }
        }

        /// <summary>
        /// Only applies in select mode. A node is disabled when it is already pre-selected by Id,
        /// or when SelectType is set and Content is neither that type nor derived from it. Content
        /// must be non-null whenever SelectType is set.
        /// </summary>
        public bool Disabled => SelectMode && ((PreSelectedItems != null && PreSelectedItems.Any(i => i.Id == Id)) || (SelectType != null && Content.GetType() != SelectType && !Content.GetType().IsSubclassOf(SelectType)));

        /// <summary>
        /// Fetches and rebuilds this node's data children once; later calls do nothing until
        /// DataLoaded is reset. Completion-content nodes never load children.
        /// </summary>
        public async Task LoadChildren()
        {
            if (Content is CourseCompletionContent) return;
            if (!DataLoaded)
            {
                // Keeps menu and list entries and removes only data children, so editing actions
                // survive a reload.
                if (Children != null && Children.Any())
                {
                    for (var i = Children.Count - 1; i >= 0; i--)
                    {
                        if(!Children.ElementAt(i).IsMenuItem && !Children.ElementAt(i).IsListItem) Children.RemoveAt(i);
                    }
                }
                // Set before the await so a second call during the fetch does not start another
                // load; it is reset to false if the request fails.
                DataLoaded = true;
                // Placeholder result, which the awaited call below always replaces.
                APIResponse response = new APIResponse() {Status = new Status() {Code = 0, Message = "Request failed after initialization"}};
                Dictionary<string, object> args = new Dictionary<string, object> { { "total", "all" } };
                // The node's Unpublished flag asks for the unpublished outline.
                response = await DataService.GetAsync(APIRouteService.ContentOutlineUrl(ContentType.Name, Id.Value, CourseId), args, unpublished: Unpublished);
                
                
                if (response.Status.Code == 200)
                {
                    // The result is cast to a list of DataEntity and each element to
                    // EditableContent, then ordered by SortOrder.
                    foreach (EditableContent o in ((List<DataEntity>)response.Result).OrderBy(o => o.SortOrder))
                    {
                        CourseContent course = o as CourseContent;
                        // In move mode MovingId must parse as a Guid, or Guid.Parse throws.
                        if (MoveMode && (!MoveMode || o.Id == Guid.Parse(MovingId))) continue; //if in move mode and this item is being moved, skip this iteration
                        // Order matters here: preview appends "/preview" to the view URL, editing
                        // then replaces the whole URL, and move mode blanks it last.
                        var url = o.Url.HasValue() ? o.Url : $"{ClientRoutes.ViewUrl(CourseId.Value, o.Id)}";

                        if (PreviewMode) url += "/preview";

                        if (EditingMode) url = ClientRoutes.EditUrl(CourseId.Value, Id, o.Id);
                        if (MoveMode) url = "";

                        // Each child copies this node's mode flags and services so that its own
                        // LoadChildren behaves the same way one level deeper. DateCreated must
                        // have a value.
                        TreeItem child = new TreeItem(DataService, StateService, ClientRouteService, ClientRoutes, APIRouteService)
                        {
                            Id = o.Id,
                            ParentId = Id,
                            CourseId = CourseId,
                            Label = o.Name,
                            Content = o,
                            Depth = Depth + 1,
                            SortOrder = o.SortOrder,
                            DateCreated = o.DateCreated.Value,
                            Unpublished = Unpublished,
                            EditingMode = EditingMode,
                            MoveMode = MoveMode,
                            MovingId = MovingId,
                            MovingFromId = MovingFromId,
                            PreviewMode = PreviewMode,
                            SelectMode = SelectMode,
                            SelectType = SelectType,
                            PreSelectedItems = PreSelectedItems,
                            HasChildren = DataService.EntityHasChildren(o),
                            NumUnits = o is Lesson lesson ? lesson.NumUnits : 0,
                            TotalUnits = course != null ? course.TotalUnits : 0,
                            CompletedUnits = course != null ? course.CompletedUnits : 0,
                            Accessible = course == null || course.Accessible,
                            ContentType = o.GetType(),
                            Url = url
                        };
                        var newChild = child;
                        // Action entries are added to the new child only in editing mode, using
                        // this node's CourseId and services.
                        if (EditingMode) LoadMenuItems(newChild);
                        Children.Add(newChild); 
                        
                    }

                    // For a course outside move and select modes, a completion-content node is
                    // appended after the fetched children.
                    var cEl = Content as Course;
                    if (cEl != null && cEl.Id.HasValue && cEl.CompletionContent.Entity != null && !MoveMode && !SelectMode)
                    {
                        // Fetched with this node's Unpublished flag. A failed fetch leaves the
                        // node out, and the load still counts as successful.
                        response = await DataService.GetAsync(APIRouteService.ContentUrl(nameof(DataEntity), cEl.CompletionContent.Entity.Id), unpublished: Unpublished);
                        
                        if(response.Status.Code == 200) {
                            // SortOrder int.MaxValue keeps it last. Learners can open it only at
                            // PercentComplete 1, while editors can always open it.
                            var ccc = (CourseCompletionContent)response.Result;
                                    Children.Add(
                            new TreeItem(DataService, StateService, ClientRouteService, ClientRoutes, APIRouteService)
                            {
                                Id = ccc.Id,
                                ParentId = Id,
                                CourseId = CourseId,
                                Label = EditingMode ? "Course Completion Content" : "Certificate of Completion",
                                Content = ccc,
                                Depth = Depth + 1,
                                SortOrder = int.MaxValue,
                                DateCreated = ccc.DateCreated.Value,
                                Unpublished = Unpublished,
                                EditingMode = EditingMode,
                                NumUnits = 0,
                                TotalUnits = 0,
                                Accessible = EditingMode || cEl.PercentComplete == 1,
                                ContentType = typeof(CourseCompletionContent),
                                Url = !EditingMode ? ClientRoutes.ViewUrl(CourseId.Value, ccc.Id) :  ClientRoutes.EditUrl(CourseId.Value, CourseId, ccc.Id)
                            }
                        );
                        }
                    }
                    // Set only after a successful outline fetch, so it distinguishes loaded
                    // children from an attempt that failed.
                    ChildrenLoaded = true;
                }
                else
                {
                    // Clearing this lets the next LoadChildren call retry, even though the data
                    // children were already removed.
                    DataLoaded = false;
                }

            }
        }

        /// <summary>
        /// Builds a synthetic action node one level below this one. It gets a fresh Id and no
        /// Content or CourseId, and it is flagged as exactly one of menu item or list item.
        /// </summary>
        public TreeItem MakeMenuItem(string url, string label, Guid? parentId, int sortOrder = 0, string iconClass = "", bool isListItem = false)
        {
            var item = new TreeItem(DataService, StateService, ClientRouteService, ClientRoutes, APIRouteService)
            {
                ParentId = parentId,
                Url = url,
                Label = label,
                IconClass = iconClass,
                Depth = Depth + 1,
                SortOrder = sortOrder,
                IsMenuItem = !isListItem,
                IsListItem = isListItem,
                Accessible = true
            };
            return item;
        }

    }
}
