/*
 * Serializable node of a display tree that carries its label, URL, icon and CSS classes, depth,
 * scale and flags for publishing, expansion, moving and adding children. One Children list mixes
 * ordinary nodes with entries flagged IsMenuItem, and the derived properties filter on that flag.
 * HasChildren counts only ordinary nodes, and HasMenuItems counts only menu entries. Nothing is
 * loaded here; callers fill Children and set the flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Garmerio.API.Models.Attributes;
using Halide;

namespace Garmerio.Models
{
    [Serializable]
    public class SfTreeListItem
    {

        /// <summary>
        /// Each node gets a fresh random Id and an empty Children list, so the derived properties
        /// work before anything is added.
        /// </summary>
        public SfTreeListItem()
        {
            Id = Guid.NewGuid();
            Children = new List<SfTreeListItem>();
        }
        public Guid Id { get; set; }
        public Guid? ParentId { get; set; }
        public Guid? ContentId { get; set; }
        public bool Published { get; set; } = true;
        public string IconClass { get; set; } = "";
        public string CssClass { get; set; } = "";
        public string DisclosureOpenIconClass { get; set; } = "";
        public string DisclosureClosedIconClass { get; set; } = "";
        public int Depth { get; set; }
        public string Label { get; set; } = "";
        public string Url { get; set; } = "";
        public List<SfTreeListItem> Children { get; set; }
        public bool NoDisclosure { get; set; }
        public double Scale { get; set; } = 1.0;
        public bool CanAddChildren { get; set; } = true;
        public bool CanBeMoved { get; set; } = true;
        public bool Expanded { get; set; } = true;
        public bool Subdued { get; set; }

        public bool IsMenuItem { get; set; }
        public bool ShowingMenuItems { get; set; }
        public bool Reloading { get; set; }

        public bool HasIcon
        {
            get { return IconClass.HasValue(); }
        }

        public bool LockDepth { get; set; }
        public bool ToBeDeleted { get; set; }

        public bool HasChildren
        {
            get
            {
                // Menu entries are excluded. Children must be non-null, because Where is called on
                // it directly.
                IEnumerable<SfTreeListItem> children = Children.Where(c => !c.IsMenuItem);
                return children != null && children.Any();
            }
        }

        public bool HasDisclosure
        {
            // A node that is empty but has CanAddChildren set still shows a disclosure unless
            // NoDisclosure is set.
            get { return !NoDisclosure && (HasChildren || CanAddChildren); }
        }

        public bool HasMenuItems
        {
            get
            {
                IEnumerable<SfTreeListItem> children = Children.Where(c => c.IsMenuItem);
                return children != null && children.Any();
            }
        }

        /// <summary>
        /// True only when url passes HasValue and equals Url under case-sensitive comparison.
        /// </summary>
        public bool IsCurrentPage(string url)
        {
            var isCurrentPage = false;
            if (url.HasValue() && url == Url)
            {
                isCurrentPage = true;
            }
            return isCurrentPage;
        }

        /// <summary>
        /// Compares Id only, so a different instance with the same Id matches; a null item gives
        /// false.
        /// </summary>
        public bool IsCurrentPage(SfTreeListItem item)
        {
            var isCurrentPage = false;
            if (item != null && item.Id == Id)
            {
                isCurrentPage = true;
            }
            return isCurrentPage;
        }
    }
}
