/*
 * Data holder with settable properties and no behaviour, bundling section identifiers, spacing
 * strings, units to render, index positions, editable content and a CsSectionBlock reference.
 * Nothing here keeps these values consistent with one another.
 */
using System;
using System.Collections.Generic;

namespace Garmerio.Components.Client.ContentBlocks
{
    public class FragmentMessage
    {
        public string _sectionId { get; set; }
        public string _contentId { get; set; }
        public string _sectionBlockSpacing { get; set; }
        public string _tabpSectionBlockSpacing { get; set; }
        public string _tablSectionBlockSpacing { get; set; }
        public List<API.Models.Content.UnitBase> UnitList { get; set; }
        public int nextSectionIndex { get; set; }
        public int Index { get; set; }
        public bool PreviewMode { get; set; }
        public API.Models.Content.EditableContent Content { get; set; }
        public CsSectionBlock SectionBlock { get; set; }
    }
}
