/*
 * Builds a course outline tree that loads one level at a time. Each node holds display data,
 * progress counts and mode flags. LoadChildren asks the data service for the node's outline, turns
 * each returned content entity into a child node, and copies its services and modes to that child,
 * so each subtree loads under the same settings. In editing mode, LoadCourseMenuItems attaches
 * action entries, built by MakeMenuItem, to each new child. DataLoaded stops a node from being
 * fetched twice.
 */
using Garmerio.API.Models.Content;
using Garmerio.API.Models.Response;
using Garmerio.Core.Models;
using Garmerio.Services;
using Garmerio.Utility;
using Microsoft.AspNetCore.Components.Forms;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Garmerio.Models
{
    [Serializable]
    public class CourseTreeItem
    {
        /// <summary>
        /// These services are kept so they can be passed to every child node and used to build
        /// route URLs; children receive the same instances.
        /// </summary>
        IDataService DataService { get; }
        IStateService StateService { get; }
        IClientRouteService ClientRouteService { get; }
        IAPIRouteService APIRouteService { get; }
        public string Url { get; set; } = "";
        public string ContentType { get; set; } = "";
        public string Label { get; set; } = "";
        public string IconClass { get; set; } = "";
        /// <summary>
        /// Every node starts with a new Id and an empty Children list. Content nodes overwrite the
        /// Id in their initializer, while menu items keep the generated one.
        /// </summary>
        public CourseTreeItem( IDataService _DataService, IStateService _StateService, IClientRouteService _ClientRouteService, IAPIRouteService _APIRouteService )
        {
            DataService = _DataService;
            StateService = _StateService;
            ClientRouteService = _ClientRouteService;
            APIRouteService = _APIRouteService;
            Id = Guid.NewGuid();
            Children = new List<CourseTreeItem>();
        }
        public Guid? Id { get; set; }
        public Guid? ParentId { get; set; }
        public Guid? CourseId { get; set; }
        public int Depth { get; set; }
        public int SortOrder { get; set; }
        public bool IsMenuItem { get; set; }
        public bool EditingMode { get; set; }
        public bool MoveMode { get; set; }
        public string MovingId { get; set; }
        public string MovingFromId { get; set; }
        public bool HasChildren { get; set; }
        public bool Selected { get; set; }
        public bool PreviewMode { get; set; }
        public bool Accessible { get; set; }
        public List<CourseTreeItem> Children { get; set; }
        public bool DataLoaded { get; set; } = false;
        public bool ChildrenLoaded { get; set; } = false;
        public int LessonUnits { get; set; } = 0;
        public int TotalUnits { get; set; } = 0;
        public int CompletedUnits { get; set; } = 0;
        /// <summary>
        /// Only LessonUnits counts here, not TotalUnits.
        /// </summary>
        public bool HasUnits { get { return LessonUnits > 0; } }
        public double PercentComplete
        {
            get
            {
                // Gives a fraction from 0 to 1. For example, 3 of 4 units gives 0.75, and 5 of 4
                // is capped at 1. A zero total returns 0 before any division.
                if( TotalUnits == 0 || CompletedUnits == 0 )
                    return 0;
                else if( CompletedUnits > TotalUnits )
                    return 1;
                else
                    return ( (double)CompletedUnits / (double)TotalUnits );
            }
        }
        public bool Expanded { get; set; }
        public bool Unpublished { get; set; } = false;
        public bool IsCurrentItem { get; set; } = false;
        public bool HasMenuItems
        {
            get
            {
                // True when at least one child is a menu item.
                var menuItems = Children.Where(c => c.IsMenuItem);
                return menuItems != null && menuItems.Any();
            }
        }
        /// <summary>
        /// Adds five entries to childBranch, not to this node. The URLs use this node's CourseId,
        /// so CourseId must have a value.
        /// </summary>
        public void LoadCourseMenuItems( CourseTreeItem childBranch )
        {
            childBranch.Children.Add( MakeMenuItem( "{refresh}", "Refresh", childBranch.Id, 0, "fal fa-sync" ) );
            childBranch.Children.Add( MakeMenuItem( ClientRouteService.MoveUrl( CourseId.Value, childBranch.ParentId, childBranch.Id ), "Move Lesson", childBranch.Id, 1, "far fa-arrows" ) );
            childBranch.Children.Add( MakeMenuItem( ClientRouteService.SortUrl( CourseId.Value, childBranch.ParentId, childBranch.Id ), "Sort Items", childBranch.Id, 3, "far fa-sort-circle" ) );
            childBranch.Children.Add( MakeMenuItem( ClientRouteService.AddUrl( typeof( Lesson ), childBranch.Id, CourseId ), "Add Sub-Lesson", childBranch.Id, 6, "far fa-plus-circle" ) );
            childBranch.Children.Add( MakeMenuItem( ClientRouteService.ListUrl( typeof( Question ), childBranch.Id, CourseId ), "Question Bank", childBranch.Id, 3, "far fa-question-circle" ) );
        }
        public async Task LoadChildren()
        {
            // just to load things once
            if( DataLoaded == false )
            {
                // clear out any child content -- but not the menu items
                if( Children != null && Children.Count() > 0 )
                {
                    // The loop runs backwards so each RemoveAt leaves the indexes still to be
                    // visited unchanged. Menu items stay in place.
                    for( var i = Children.Count() - 1;i >= 0;i-- )
                    {
                        if( Children.ElementAt( i ).IsMenuItem == false)
                            Children.RemoveAt( i );
                    }
                }
                // The flag is set before the await, so a second call made while the request is
                // pending does nothing. A non-200 response resets it so a later call can retry.
                DataLoaded = true;
                APIResponse response = new APIResponse();
                // This placeholder is replaced by the awaited response.
                response.Status = new Status() {  Code = 0, Message = "Request failed after initialization" } ;
                var requestParameters = new Dictionary<string, object>()
                {
                    { "total", "all" }
                };
                // Id must have a value. ContentType selects the outline route for this node.
                response = await DataService.GetAsync( APIRouteService.ContentOutlineUrl( this.ContentType, this.Id.Value, CourseId ), requestParameters, unpublished: Unpublished );
                if( response.Status.Code == 200 )
                {
                    // Result is expected to be a List<DataEntity>, and each entry is cast to
                    // EditableContent in SortOrder order.
                    foreach( EditableContent x in ((List<DataEntity>)response.Result).OrderBy(o => o.SortOrder ) )
                    {
                        var content = x as CourseContent;
                        // Only CourseContent entries can report children. Other types give false.
                        bool hasChildren = content != null && content.Children.Any();
                        if( MoveMode )
                        {
                            // In move mode, the item being moved is left out of the tree. MovingId
                            // must parse as a Guid.
                            if( MoveMode && x.Id == Guid.Parse( this.MovingId ) )
                                continue;
                        }
                        // URL choice goes in this order: the view URL, then "/preview" appended,
                        // then the edit URL replacing it, then move mode clearing it. For example,
                        // preview together with editing ends up with the edit URL.
                        var url = ClientRouteService.ViewUrl( CourseId.Value, x.Id );
                        if( PreviewMode )
                        {
                            url += "/preview";
                        }
                        if( EditingMode )
                        {
                            url = ClientRouteService.EditUrl( CourseId.Value, this.Id, x.Id );
                        }
                        if( MoveMode )
                        {
                            url = "";
                        }
                        // The child copies course, modes, Unpublished and moving ids, and sits one
                        // level deeper than this node.
                        var childBranch = new CourseTreeItem( DataService, StateService, ClientRouteService, APIRouteService ) { Id = x.Id, ParentId = this.Id, CourseId = CourseId, Label = x.Name, Depth = Depth + 1, SortOrder = x.SortOrder, Unpublished = Unpublished, EditingMode = EditingMode, MoveMode = MoveMode, MovingId = MovingId, MovingFromId = MovingFromId, PreviewMode = PreviewMode, HasChildren = hasChildren };
                        childBranch.LessonUnits = x is Lesson ? ((Lesson)x).Units.Count() : 0;
                        childBranch.TotalUnits = content != null ? content.TotalUnits : 0;
                        childBranch.CompletedUnits = content != null ? content.CompletedUnits : 0;
                        // Entries that are not CourseContent get zero counts and are treated as
                        // accessible.
                        childBranch.Accessible = content != null ? content.Accessible : true;
                        // The runtime type name becomes this child's ContentType, which picks the
                        // outline route when the child loads its own children.
                        childBranch.ContentType = x.GetType().Name;
                        childBranch.Url = url;

                        // The menu entries are added before the child loads any content. The
                        // child's own LoadChildren keeps them when it clears old content.
                        if( EditingMode )
                            LoadCourseMenuItems( childBranch );
                        this.Children.Add( childBranch );
                    }
                    // ChildrenLoaded is set only after a 200 response.
                    ChildrenLoaded = true;
                }
                else
                {
                    DataLoaded = false;
                }
            }
        }
        /// <summary>
        /// Builds an entry one level below this node. It keeps its generated Id and has no
        /// CourseId, so it is not meant to be expanded as content.
        /// </summary>
        public CourseTreeItem MakeMenuItem( string url, string label, Guid? parentId, int sortOrder = 0, string iconClass = "" )
        {
            return new CourseTreeItem( DataService, StateService, ClientRouteService, APIRouteService ) { ParentId = parentId, Url = url, Label = label, IconClass = iconClass, Depth = Depth + 1, SortOrder = sortOrder, IsMenuItem = true };
        }
    }
}
