// The platform's model types, written from how their callers use them.
using System;
using Garmerio.Core.Models;

namespace Garmerio.API.Models.Attributes
{
    /// <summary>Describes a content block type for the block picker and the block editor.</summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class ContentUnit : Attribute
    {
        public ContentUnit() { }
        public ContentUnit(string blockName, string category)
        {
            BlockName = blockName;
            Category = category;
        }

        public string BlockName { get; set; }
        public string Description { get; set; }
        public string Category { get; set; }
        public string IconClass { get; set; }
        public string IconColor { get; set; }
        /// <summary>The picker's preview image; by default /_asset-cache/images/blocks/block.png, one blank placeholder for every block.</summary>
        public string PreviewImageUrl
        {
            get { return previewImageUrl ?? "/_asset-cache/images/blocks/block.png"; }
            set { previewImageUrl = value; }
        }
        private string previewImageUrl;
        /// <summary>The content type the block belongs to; null for any.</summary>
        public Type ApplicableType { get; set; }
        /// <summary>Content types the block is never offered for.</summary>
        public Type[] HideForTypes { get; set; }
        /// <summary>Offered only where a property holds exactly this block type.</summary>
        public bool SpecificUnit { get; set; }
        public bool IsLayoutBlock { get; set; }
        /// <summary>Starts a group of the blocks that follow it (a section).</summary>
        public bool IsRootLevel { get; set; }
        public bool DefaultScrollable { get; set; }
        public bool HideAdvancedOptions { get; set; }
    }

    /// <summary>Display name and icon of a content type.</summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class MetaData : Attribute
    {
        public MetaData() { }
        public MetaData(string name, string icon = null)
        {
            Name = name;
            Icon = icon;
        }

        public string Name { get; set; }
        public string Icon { get; set; }
        public string IconColor { get; set; }
        public string IconBackground { get; set; }
        public string IconBorder { get; set; }
        /// <summary>Name of a component that replaces the standard editor.</summary>
        public string CustomEditComponent { get; set; }
        /// <summary>Whether the editor shows the name box and prefixes new items with "New".</summary>
        public bool DisplayNameInEditor { get; set; } = true;
    }

    /// <summary>Names a list of content (on a type, or on a child-list property).</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property, Inherited = false)]
    public class ListView : Attribute
    {
        public ListView() { }
        public ListView(string listName, string icon = null)
        {
            ListName = listName;
            Icon = icon;
        }

        public string ListName { get; set; }
        public string Icon { get; set; }
    }

    /// <summary>How the back office lists a content type.</summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public class ListGrid : Attribute
    {
        public int PageSize { get; set; } = 10;
        public bool AllowNew { get; set; } = true;
        public string CustomNewLink { get; set; }
        /// <summary>Null sorts by the first ListColumn.</summary>
        public string DefaultSortField { get; set; }
        public bool DefaultSortAsc { get; set; } = true;
        /// <summary>Comma separated fields with weights searched by the list's search box, e.g. "Name:2,Excerpt:1"; null for the list's default.</summary>
        public string SearchFields { get; set; }
        public bool ShowEdit { get; set; } = true;
        public bool ShowDelete { get; set; } = true;
        public bool ShowVersions { get; set; } = true;
        public bool ShowDuplicate { get; set; } = true;
        public bool ShowNumbering { get; set; }
    }

    /// <summary>A property shown as a column of the back-office list.</summary>
    [AttributeUsage(AttributeTargets.Property, Inherited = true)]
    public class ListColumn : Attribute
    {
        public ListColumn() { }
        public ListColumn(string header, int order)
        {
            Header = header;
            Order = order;
        }

        public string Header { get; set; }
        /// <summary>Columns with the same order share one grid column.</summary>
        public int Order { get; set; }
        public string Width { get; set; } = "auto";
        public bool Sortable { get; set; } = true;
        public string SortField { get; set; }
        public string HorizontalAlign { get; set; } = "left";
        public string VerticalAlign { get; set; } = "center";
        public string Format { get; set; }
        public string TrueHtml { get; set; } = "<i class=\"fas fa-check\"></i>";
        public string FalseHtml { get; set; } = "";
        /// <summary>Shown when the value is empty.</summary>
        public string NoValueText { get; set; }
        /// <summary>Whether the value links to the item's editor.</summary>
        public bool IsEditLink { get; set; }
    }

    /// <summary>A property the back-office list can be sorted by.</summary>
    [AttributeUsage(AttributeTargets.Property, Inherited = true)]
    public class Sortable : Attribute
    {
        public Sortable() { }
        public Sortable(string label, int order, bool ascending = true)
        {
            Label = label;
            Order = order;
            Ascending = ascending;
        }

        public string Label { get; set; }
        public int Order { get; set; }
        public bool Ascending { get; set; } = true;
    }

    /// <summary>A type that can be created from its list.</summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class ListItem : Attribute
    {
    }

    /// <summary>A type that roots a content tree, with the slug template of its address.</summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class TreeRoot : Attribute
    {
        public TreeRoot() { }
        public TreeRoot(string slugTemplate)
        {
            SlugTemplate = slugTemplate;
        }

        /// <summary>"{name}" is replaced with the slug of the item's name.</summary>
        public string SlugTemplate { get; set; } = "{name}";
    }

    /// <summary>A child property whose items are shown and added in the content tree.</summary>
    [AttributeUsage(AttributeTargets.Property, Inherited = true)]
    public class TreeView : Attribute
    {
    }

    /// <summary>A type whose editor offers a preview link.</summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public class CanPreview : Attribute
    {
    }

    public enum CustomActionType
    {
        NewContent
    }

    /// <summary>An extra button of the save panel.</summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class CustomAction : Attribute
    {
        public CustomAction() { }
        public CustomAction(CustomActionType type, string label, string style = "")
        {
            Type = type;
            Label = label;
            Style = style;
        }

        public CustomActionType Type { get; set; }
        public string Label { get; set; }
        public string Style { get; set; }
    }

    /// <summary>A field shown in the settings group of the editor.</summary>
    [AttributeUsage(AttributeTargets.Property, Inherited = true)]
    public class IsContentSetting : Attribute
    {
    }

    /// <summary>A field only administrators see.</summary>
    [AttributeUsage(AttributeTargets.Property, Inherited = true)]
    public class AdminOnly : Attribute
    {
    }

    /// <summary>A field that must have a value.</summary>
    [AttributeUsage(AttributeTargets.Property, Inherited = true)]
    public class Required : Attribute
    {
    }

    /// <summary>The square thumbnail image of a type.</summary>
    [AttributeUsage(AttributeTargets.Property, Inherited = true)]
    public class SquareThumbnail : Attribute
    {
    }

    /// <summary>The card thumbnail image of a type.</summary>
    [AttributeUsage(AttributeTargets.Property, Inherited = true)]
    public class CardThumbnail : Attribute
    {
    }

    /// <summary>A field whose text may hold short codes, naming the types whose short codes it offers.</summary>
    [AttributeUsage(AttributeTargets.Property, Inherited = true)]
    public class ShortCodeSupport : Attribute
    {
        public ShortCodeSupport() { }
        public ShortCodeSupport(params Type[] types)
        {
            Types = types;
        }

        public Type[] Types { get; set; }
    }

    /// <summary>A short code a type (or one of its properties) offers to rich text.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property, AllowMultiple = true, Inherited = true)]
    public class ShortCode : Attribute
    {
        public ShortCode() { }
        public ShortCode(string code, string label, int order = 0)
        {
            Code = code;
            Label = label;
            Order = order;
        }

        /// <summary>The text to paste, e.g. "{{Course}}".</summary>
        public string Code { get; set; }
        /// <summary>What the code is replaced with, described for the picker.</summary>
        public string Label { get; set; }
        public int Order { get; set; }
    }

    /// <summary>Base of the editor field attributes: order and the separator shown above the field.</summary>
    [AttributeUsage(AttributeTargets.Property, Inherited = true)]
    public class EditableField : Attribute
    {
        public int SortOrder { get; set; }
        public string Label { get; set; }
        public string Description { get; set; }
        public string RequiredText { get; set; }
        public string SeparatorLabel { get; set; }
        public string SeparatorDescription { get; set; }
        public double TabpHorizontalLabelWidthRem { get; set; }
        public double TablHorizontalLabelWidthRem { get; set; }
    }

    public class TextField : EditableField
    {
        public TextField() { }
        public TextField(string label, int sortOrder = 0)
        {
            Label = label;
            SortOrder = sortOrder;
        }

        public string Placeholder { get; set; }
        public string DefaultValue { get; set; }
        public string InputType { get; set; } = "text";
        public int MinLength { get; set; }
        public int MaxLength { get; set; }
        public int Rows { get; set; } = 1;
        public double Scale { get; set; } = 1;
        public double RemSize { get; set; }
        public bool AutoHeight { get; set; }
        public bool AllowEnter { get; set; }
        public bool NoFrame { get; set; }
        public bool LabelMode { get; set; }
        public bool ReadOnly { get; set; }
        public bool Autocomplete { get; set; } = true;
        public bool Autocorrect { get; set; } = true;
        public bool Spellcheck { get; set; } = true;
        public string ValidationPattern { get; set; }
        public string ValidationText { get; set; }
        /// <summary>Name of the property whose value is the root of this slug field's address.</summary>
        public string SlugRootField { get; set; }
    }

    public class RichTextField : EditableField
    {
        public RichTextField() { }
        public RichTextField(string label, int sortOrder = 0)
        {
            Label = label;
            SortOrder = sortOrder;
        }

        public double ToolbarScale { get; set; } = 1;
        public bool SimpleMode { get; set; }
        public bool TableMode { get; set; }
    }

    public class NumericField : EditableField
    {
        public NumericField() { }
        public NumericField(string label, int sortOrder = 0)
        {
            Label = label;
            SortOrder = sortOrder;
        }

        public string Placeholder { get; set; }
        public string InputType { get; set; } = "text";
        public double MinValue { get; set; } = double.MinValue;
        public double MaxValue { get; set; } = double.MaxValue;
        /// <summary>0 means no step.</summary>
        public double Step { get; set; }
        public bool IntegerOnly { get; set; }
        public bool NoFrame { get; set; }
        public double RemSize { get; set; }
    }

    public class UrlField : EditableField
    {
        public UrlField() { }
        public UrlField(string label, int sortOrder = 0)
        {
            Label = label;
            SortOrder = sortOrder;
        }

        public string Placeholder { get; set; }
        public bool NoFrame { get; set; }
        public double RemSize { get; set; }
    }

    public class DateField : EditableField
    {
        public DateField() { }
        public DateField(string label, int sortOrder = 0)
        {
            Label = label;
            SortOrder = sortOrder;
        }

        public string Placeholder { get; set; }
        public bool ShowTimePicker { get; set; }
    }

    public class TagField : EditableField
    {
        public TagField() { }
        public TagField(string label, int sortOrder = 0)
        {
            Label = label;
            SortOrder = sortOrder;
        }

        public string Placeholder { get; set; }
        /// <summary>0 means no limit.</summary>
        public int MaxItems { get; set; }
        /// <summary>The type whose values are suggested; the edited type when null.</summary>
        public Type ContentType { get; set; }
    }

    public class CheckboxField : EditableField
    {
        public CheckboxField() { }
        public CheckboxField(string label, int sortOrder = 0)
        {
            Label = label;
            SortOrder = sortOrder;
        }

        public string TrueLabel { get; set; } = "Yes";
        public string FalseLabel { get; set; } = "No";
    }

    public class RadioListField : EditableField
    {
        public RadioListField() { }
        public RadioListField(string label, int sortOrder = 0)
        {
            Label = label;
            SortOrder = sortOrder;
        }

        /// <summary>Paired by position with Values.</summary>
        public string[] Labels { get; set; }
        public object[] Values { get; set; }
        public bool Horizontal { get; set; }
        public bool Multiselect { get; set; }
    }

    public class ListboxField : EditableField
    {
        public ListboxField() { }
        public ListboxField(string label, int sortOrder = 0)
        {
            Label = label;
            SortOrder = sortOrder;
        }

        /// <summary>Paired by position with Values.</summary>
        public string[] Labels { get; set; }
        public object[] Values { get; set; }
    }

    public class ColorPickerField : EditableField
    {
        public ColorPickerField() { }
        public ColorPickerField(string label, int sortOrder = 0)
        {
            Label = label;
            SortOrder = sortOrder;
        }

        /// <summary>Paired by position with Values (colour names).</summary>
        public string[] Labels { get; set; }
        public object[] Values { get; set; }
        public bool ShowNone { get; set; }
    }

    public class FileField : EditableField
    {
        public FileField() { }
        public FileField(string label, int sortOrder = 0)
        {
            Label = label;
            SortOrder = sortOrder;
        }

        public string[] FileTypeExtensions { get; set; }
        public int MaxFileSizeMb { get; set; } = 20;
        public int MaxFiles { get; set; } = 1;
    }

    public class ImageField : EditableField
    {
        public ImageField() { }
        public ImageField(string label, int sortOrder = 0)
        {
            Label = label;
            SortOrder = sortOrder;
        }

        public string[] FileTypeExtensions { get; set; } = new[] { "jpg", "jpeg", "png", "gif" };
        public int MaxFileSizeMb { get; set; } = 10;
        /// <summary>Width over height; 0 for any.</summary>
        public double RequiredAspectRatio { get; set; }
        public bool EnableCropping { get; set; } = true;
        public bool UseSimplePicker { get; set; }
    }

    public class ContentPickerField : EditableField
    {
        public ContentPickerField() { }
        public ContentPickerField(string label, params Type[] itemTypes)
        {
            Label = label;
            ItemTypes = itemTypes;
        }

        /// <summary>The types offered.</summary>
        public Type[] ItemTypes { get; set; }
        /// <summary>The item whose descendants are offered; all items when null.</summary>
        public DataEntity ItemRoot { get; set; }
        /// <summary>0 means no limit.</summary>
        public int MaxItems { get; set; }
        public bool ExcludeSelf { get; set; }
        public int TabpColumnCount { get; set; } = 2;
        public int TablColumnCount { get; set; } = 3;
    }

    /// <summary>A list of content blocks edited with the block editor.</summary>
    public class UnitsField : EditableField
    {
        public UnitsField() { }
        public UnitsField(string label, int sortOrder = 0)
        {
            Label = label;
            SortOrder = sortOrder;
        }
    }
}
