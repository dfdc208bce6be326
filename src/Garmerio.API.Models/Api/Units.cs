// The platform's model types, written from how their callers use them.
using System;
using Garmerio.API.Models.Attributes;
using Garmerio.Core.Models;
using Newtonsoft.Json;

namespace Garmerio.API.Models.Content
{
    /// <summary>A content block; the editor-only state (Expanded, ContentTab) travels with it.</summary>
    public class UnitBase : EditableContent
    {
        /// <summary>
        /// Disabled, Expanded and AdvancedExpanded have no field attribute and default to false.
        /// </summary>
        public bool Disabled { get; set; }
        public bool Expanded { get; set; }
        public bool AdvancedExpanded { get; set; }
        /// <summary>"content" or "settings": the editor tab shown.</summary>
        public string ContentTab { get; set; } = "content";
        /// <summary>A css class giving the block's outer margin.</summary>
        public string MarginSize { get; set; }
        /// <summary>
        /// Scrollable defaults to false here. TableUnit is the only unit whose attribute sets
        /// DefaultScrollable.
        /// </summary>
        public bool Scrollable { get; set; }

        /// <summary>
        /// These computed flags are marked JsonIgnore, so Newtonsoft leaves them out of the
        /// serialized block. Only SectionUnit and SpacerUnit override them, so a caller holding a
        /// UnitBase can read the kind without casting.
        /// </summary>
        [JsonIgnore] public virtual bool IsSection => false;
        [JsonIgnore] public virtual bool IsSpacer => false;
    }

    /// <summary>A block that can also sit inside a column.</summary>
    public class ContentUnitBase : UnitBase
    {
    }

    /// <summary>
    /// This is the only IsRootLevel unit, and it has no child list of its own. It derives from
    /// UnitBase, not ContentUnitBase, so it cannot go into a column list.
    /// </summary>
    [ContentUnit("Section", "Layout", IsLayoutBlock = true, IsRootLevel = true, IconClass = "fal fa-columns", IconColor = "dark", Description = "Starts a section; the blocks after it belong to it until the next section.")]
    public class SectionUnit : UnitBase
    {
        [JsonIgnore] public override bool IsSection => true;

        /// <summary>
        /// Labels and Values are parallel arrays matched by index: choosing "Vertical only" stores
        /// "vertical". Each default in these units is one of its field's Values.
        /// </summary>
        [RadioListField("Layout", 1, Labels = new[] { "Padded", "Vertical only", "Horizontal only", "None" }, Values = new object[] { "padded", "vertical", "horizontal", "none" }, Horizontal = true)]
        [IsContentSetting]
        public string SectionLayout { get; set; } = "padded";

        /// <summary>
        /// These are the same five spacing choices as TwoColumnUnit's Column Gap and Block Spacing;
        /// SpacerUnit's Size drops the None choice.
        /// </summary>
        [ListboxField("Block Spacing", 2, Labels = new[] { "None", "Paragraph", "Third", "Half", "Full" }, Values = new object[] { "none", "paragraph", "third", "half", "full" })]
        [IsContentSetting]
        public string BlockSpacing { get; set; } = "paragraph";

        /// <summary>
        /// These three section pickers are the only colour pickers with ShowNone set, and the only
        /// ones whose default is an empty string rather than a named colour.
        /// </summary>
        [ColorPickerField("Background Colour", 3, Labels = new[] { "Primary", "Secondary", "Blue", "Dark", "White", "Success", "Danger" }, Values = new object[] { "primary", "secondary", "blue", "dark", "white", "success", "danger" }, ShowNone = true)]
        [IsContentSetting]
        public string BackgroundColor { get; set; } = "";

        [ColorPickerField("Text Colour", 4, Labels = new[] { "Primary", "Secondary", "Blue", "Dark", "White", "Success", "Danger" }, Values = new object[] { "primary", "secondary", "blue", "dark", "white", "success", "danger" }, ShowNone = true)]
        [IsContentSetting]
        public string ForegroundColor { get; set; } = "";

        [ColorPickerField("Widget Colour", 5, Labels = new[] { "Primary", "Secondary", "Blue", "Dark", "White", "Success", "Danger" }, Values = new object[] { "primary", "secondary", "blue", "dark", "white", "success", "danger" }, ShowNone = true)]
        [IsContentSetting]
        public string WidgetColor { get; set; } = "";

        /// <summary>
        /// The background photo has no RequiredAspectRatio, unlike the square photo of a quote.
        /// </summary>
        [ImageField("Background Photo", 6)]
        [IsContentSetting]
        public PropertyItem<ContentImage> BackgroundPhoto { get; set; } = new PropertyItem<ContentImage>();

        /// <summary>
        /// The top and bottom shadows take the same three values, and both default to "none".
        /// </summary>
        [ListboxField("Top Shadow", 7, Labels = new[] { "None", "Shadow", "Shadow with gap" }, Values = new object[] { "none", "shadow", "shadow-with-gap" })]
        [IsContentSetting]
        public string TopShadow { get; set; } = "none";

        [ListboxField("Bottom Shadow", 8, Labels = new[] { "None", "Shadow", "Shadow with gap" }, Values = new object[] { "none", "shadow", "shadow-with-gap" })]
        [IsContentSetting]
        public string BottomShadow { get; set; } = "none";
    }

    /// <summary>
    /// Each column is a PropertyList&lt;ContentUnitBase&gt;, so only blocks derived from
    /// ContentUnitBase fit inside. SectionUnit, TwoColumnUnit itself, QuizUnit, SignatureUnit, the
    /// table row and cell, and CourseCompleteUnit derive from UnitBase and cannot be placed in a
    /// column.
    /// </summary>
    [ContentUnit("Two Columns", "Layout", IsLayoutBlock = true, IconClass = "fal fa-line-columns", IconColor = "dark", Description = "Two columns of blocks side by side.")]
    public class TwoColumnUnit : UnitBase
    {
        [UnitsField("Left Column", 1)]
        public PropertyList<ContentUnitBase> LeftColumn { get; set; } = new PropertyList<ContentUnitBase>();

        [UnitsField("Right Column", 2)]
        public PropertyList<ContentUnitBase> RightColumn { get; set; } = new PropertyList<ContentUnitBase>();

        /// <summary>
        /// ColumnGap and BlockSpacing share the five spacing values, and both default to
        /// "paragraph".
        /// </summary>
        [ListboxField("Column Gap", 3, Labels = new[] { "None", "Paragraph", "Third", "Half", "Full" }, Values = new object[] { "none", "paragraph", "third", "half", "full" })]
        [IsContentSetting]
        public string ColumnGap { get; set; } = "paragraph";

        [ListboxField("Block Spacing", 4, Labels = new[] { "None", "Paragraph", "Third", "Half", "Full" }, Values = new object[] { "none", "paragraph", "third", "half", "full" })]
        [IsContentSetting]
        public string BlockSpacing { get; set; } = "paragraph";
    }

    /// <summary>
    /// SpacerUnit derives from ContentUnitBase, so unlike SectionUnit it can sit in a column. It is
    /// one of three units with HideAdvancedOptions set, along with the table row and cell.
    /// </summary>
    [ContentUnit("Spacer", "Layout", IsLayoutBlock = true, IconClass = "fal fa-arrows-v", IconColor = "dark", Description = "Empty space between blocks.", HideAdvancedOptions = true)]
    public class SpacerUnit : ContentUnitBase
    {
        [JsonIgnore] public override bool IsSpacer => true;

        /// <summary>
        /// The size list has four choices and no None option, unlike the spacing lists on sections
        /// and columns.
        /// </summary>
        [ListboxField("Size", 1, Labels = new[] { "Paragraph", "Third", "Half", "Full" }, Values = new object[] { "paragraph", "third", "half", "full" })]
        public string SpacerSize { get; set; } = "paragraph";
    }

    [ContentUnit("Heading", "Text", IconClass = "fal fa-heading", IconColor = "primary", Description = "A heading.")]
    public class HeadingUnit : ContentUnitBase
    {
        [TextField("Heading", 1)]
        public string Title { get; set; }

        /// <summary>
        /// The Values are heading tag names from h1 to h4, with h2 as the default.
        /// </summary>
        [ListboxField("Style", 2, Labels = new[] { "Heading 1", "Heading 2", "Heading 3", "Heading 4" }, Values = new object[] { "h1", "h2", "h3", "h4" })]
        [IsContentSetting]
        public string HeadlineStyle { get; set; } = "h2";
    }

    [ContentUnit("Rich Text", "Text", IconClass = "fal fa-paragraph", IconColor = "primary", Description = "Formatted text.")]
    public class RichTextUnit : ContentUnitBase
    {
        [RichTextField("Text", 1)]
        public string Markup { get; set; }
    }

    [ContentUnit("Two Columns of Text", "Text", IconClass = "fal fa-columns", IconColor = "primary", Description = "Two columns of formatted text.")]
    public class TwoColumnRichTextUnit : ContentUnitBase
    {
        /// <summary>
        /// Markup1 holds the left column and Markup2 the right.
        /// </summary>
        [RichTextField("Left Column", 1)]
        public string Markup1 { get; set; }

        [RichTextField("Right Column", 2)]
        public string Markup2 { get; set; }
    }

    [ContentUnit("List", "Text", IconClass = "fal fa-list-ul", IconColor = "primary", Description = "A bulleted, numbered or checkbox list.")]
    public class ListUnit : ContentUnitBase
    {
        [RichTextField("List Items", 1, SimpleMode = true, Description = "One paragraph per item")]
        public string ListItems { get; set; }

        /// <summary>
        /// ListType and BulletColorTheme are content settings. UnitStyles, further down, has no
        /// field attribute.
        /// </summary>
        [RadioListField("List Type", 2, Labels = new[] { "Bullets", "Numbers", "Checkboxes" }, Values = new object[] { "bullet", "number", "checkbox" }, Horizontal = true)]
        [IsContentSetting]
        public string ListType { get; set; } = "bullet";

        [ColorPickerField("Bullet Colour", 3, Labels = new[] { "Primary", "Secondary", "Blue", "Dark", "White", "Success", "Danger" }, Values = new object[] { "primary", "secondary", "blue", "dark", "white", "success", "danger" })]
        [IsContentSetting]
        public string BulletColorTheme { get; set; } = "primary";

        /// <summary>Extra inline css of the block.</summary>
        public string UnitStyles { get; set; }
    }

    [ContentUnit("Note", "Text", IconClass = "fal fa-sticky-note", IconColor = "primary", Description = "A highlighted note with an icon.")]
    public class NoteUnit : ContentUnitBase
    {
        [RichTextField("Note", 1, SimpleMode = true)]
        public string Markup { get; set; }

        /// <summary>
        /// The stored value is the icon class itself, in the same form as the IconClass of the unit
        /// attributes. For example, choosing Warning stores "fal fa-exclamation-triangle".
        /// </summary>
        [ListboxField("Icon", 2, Labels = new[] { "Information", "Warning", "Tip", "Question" }, Values = new object[] { "fal fa-info-circle", "fal fa-exclamation-triangle", "fal fa-lightbulb", "fal fa-question-circle" })]
        [IsContentSetting]
        public string Icon { get; set; } = "fal fa-info-circle";

        /// <summary>
        /// The note colour defaults to blue, while the list, bar, attribution and quote card
        /// colours default to primary.
        /// </summary>
        [ColorPickerField("Colour", 3, Labels = new[] { "Primary", "Secondary", "Blue", "Dark", "White", "Success", "Danger" }, Values = new object[] { "primary", "secondary", "blue", "dark", "white", "success", "danger" })]
        [IsContentSetting]
        public string NoteColorTheme { get; set; } = "blue";
    }

    [ContentUnit("Statement A", "Text", IconClass = "fal fa-quote-right", IconColor = "primary", Description = "A large statement.")]
    public class StatementAUnit : ContentUnitBase
    {
        [RichTextField("Statement", 1, SimpleMode = true)]
        public string Markup { get; set; }
    }

    [ContentUnit("Statement B", "Text", IconClass = "fal fa-grip-lines-vertical", IconColor = "primary", Description = "A statement with a coloured bar.")]
    public class StatementBUnit : ContentUnitBase
    {
        [RichTextField("Statement", 1, SimpleMode = true)]
        public string Markup { get; set; }

        [ColorPickerField("Bar Colour", 2, Labels = new[] { "Primary", "Secondary", "Blue", "Dark", "White", "Success", "Danger" }, Values = new object[] { "primary", "secondary", "blue", "dark", "white", "success", "danger" })]
        [IsContentSetting]
        public string BarColor { get; set; } = "primary";
    }

    /// <summary>The fields every quote block has.</summary>
    public class QuoteUnitBase : ContentUnitBase
    {
        /// <summary>
        /// The four Quote units get these three fields by inheritance. QuoteUnitBase itself carries
        /// no ContentUnit attribute.
        /// </summary>
        [RichTextField("Quote", 1, SimpleMode = true)]
        public string Markup { get; set; }

        [TextField("Attribution", 2)]
        public string Attribution { get; set; }

        /// <summary>
        /// The quote photo must be square (aspect ratio 1), like the topic thumbnail and the system
        /// sender avatar.
        /// </summary>
        [ImageField("Photo", 3, RequiredAspectRatio = 1)]
        public PropertyItem<ContentImage> Photo { get; set; } = new PropertyItem<ContentImage>();
    }

    /// <summary>
    /// QuoteAUnit, QuoteCUnit and QuoteDUnit add no fields, so they differ only in their
    /// ContentUnit attribute; QuoteBUnit alone adds AttributionColor.
    /// </summary>
    [ContentUnit("Quote A", "Quotes", IconClass = "fal fa-quote-left", IconColor = "secondary", Description = "A quote with a photo.")]
    public class QuoteAUnit : QuoteUnitBase
    {
    }

    [ContentUnit("Quote B", "Quotes", IconClass = "fal fa-quote-left", IconColor = "secondary", Description = "A quote with a coloured attribution.")]
    public class QuoteBUnit : QuoteUnitBase
    {
        [ColorPickerField("Attribution Colour", 4, Labels = new[] { "Primary", "Secondary", "Blue", "Dark", "White", "Success", "Danger" }, Values = new object[] { "primary", "secondary", "blue", "dark", "white", "success", "danger" })]
        [IsContentSetting]
        public string AttributionColor { get; set; } = "primary";
    }

    [ContentUnit("Quote C", "Quotes", IconClass = "fal fa-quote-left", IconColor = "secondary", Description = "A quote in a card.")]
    public class QuoteCUnit : QuoteUnitBase
    {
    }

    [ContentUnit("Quote D", "Quotes", IconClass = "fal fa-quote-left", IconColor = "secondary", Description = "A quote over a photo.")]
    public class QuoteDUnit : QuoteUnitBase
    {
    }

    [ContentUnit("Quote Carousel", "Quotes", IconClass = "fal fa-comments", IconColor = "secondary", Description = "Quotes shown one at a time.")]
    public class QuoteCarouselUnit : ContentUnitBase
    {
        /// <summary>
        /// The list is typed as QuoteBUnit, so every quote in the carousel has text, an
        /// attribution, a square photo and its own attribution colour.
        /// </summary>
        [UnitsField("Quotes", 1)]
        public PropertyList<QuoteBUnit> Quotes { get; set; } = new PropertyList<QuoteBUnit>();

        [ColorPickerField("Card Colour", 2, Labels = new[] { "Primary", "Secondary", "Blue", "Dark", "White", "Success", "Danger" }, Values = new object[] { "primary", "secondary", "blue", "dark", "white", "success", "danger" })]
        [IsContentSetting]
        public string QuoteCardColorTheme { get; set; } = "primary";
    }

    /// <summary>
    /// ImageFullWidthUnit is also the item type of the image grid and carousel lists below, so each
    /// image there has its own caption, size and corner setting.
    /// </summary>
    [ContentUnit("Image", "Images", IconClass = "fal fa-image", IconColor = "success", Description = "A photo across the page.")]
    public class ImageFullWidthUnit : ContentUnitBase
    {
        [ImageField("Photo", 1)]
        public PropertyItem<ContentImage> Photo { get; set; } = new PropertyItem<ContentImage>();

        [RichTextField("Caption", 2, SimpleMode = true)]
        public string Caption { get; set; }

        [ListboxField("Size", 3, Labels = new[] { "Thin", "Small", "Medium", "Large", "Fill", "Fit" }, Values = new object[] { "thin", "small", "medium", "large", "fill", "fit" })]
        [IsContentSetting]
        public string Size { get; set; } = "medium";

        [CheckboxField("Rounded corners", 4)]
        [IsContentSetting]
        public bool UseRoundedCorners { get; set; }

        /// <summary>Extra inline css of the block.</summary>
        public string UnitStyles { get; set; }
    }

    [ContentUnit("Image Grid", "Images", IconClass = "fal fa-th", IconColor = "success", Description = "Photos in a grid.")]
    public class ImageGridUnit : ContentUnitBase
    {
        [UnitsField("Images", 1)]
        public PropertyList<ImageFullWidthUnit> Images { get; set; } = new PropertyList<ImageFullWidthUnit>();

        /// <summary>
        /// The column count is stored as the string "2", "3" or "4", not as a number, so code that
        /// needs an int must parse it.
        /// </summary>
        [ListboxField("Columns", 2, Labels = new[] { "2", "3", "4" }, Values = new object[] { "2", "3", "4" })]
        [IsContentSetting]
        public string DesktopColumns { get; set; } = "3";
    }

    [ContentUnit("Image Carousel", "Images", IconClass = "fal fa-images", IconColor = "success", Description = "Photos shown one at a time.")]
    public class ImageCarouselUnit : ContentUnitBase
    {
        [UnitsField("Images", 1)]
        public PropertyList<ImageFullWidthUnit> Images { get; set; } = new PropertyList<ImageFullWidthUnit>();

        /// <summary>
        /// The slide count is stored the same way, as the string "1", "2" or "3", with "1" as the
        /// default.
        /// </summary>
        [ListboxField("Visible Slides", 2, Labels = new[] { "1", "2", "3" }, Values = new object[] { "1", "2", "3" })]
        [IsContentSetting]
        public string VisibleSlideCount { get; set; } = "1";
    }

    [ContentUnit("Embed", "Media", IconClass = "fal fa-code", IconColor = "blue", Description = "Markup from another site, such as a video player.")]
    public class EmbedUnit : ContentUnitBase
    {
        /// <summary>
        /// The field shows six rows that grow with their content and accept Enter. Spellcheck and
        /// autocorrect are off.
        /// </summary>
        [TextField("Embed Code", 1, Rows = 6, AutoHeight = true, AllowEnter = true, Spellcheck = false, Autocorrect = false)]
        public string EmbedCode { get; set; }
    }

    [ContentUnit("Video", "Media", IconClass = "fab fa-vimeo-v", IconColor = "blue", Description = "A Vimeo video.")]
    public class VimeoUnit : ContentUnitBase
    {
        /// <summary>
        /// Only the Vimeo id is stored, as plain text.
        /// </summary>
        [TextField("Vimeo Video Id", 1, Spellcheck = false, Autocorrect = false)]
        public string VimeoId { get; set; }
    }

    [ContentUnit("File", "Media", IconClass = "fal fa-file-download", IconColor = "blue", Description = "A file to download.")]
    public class FileAttachmentUnit : ContentUnitBase
    {
        /// <summary>
        /// Each file may be up to 100 MB.
        /// </summary>
        [FileField("File", 1, MaxFileSizeMb = 100)]
        public PropertyItem<ContentFile> File { get; set; } = new PropertyItem<ContentFile>();

        [TextField("File Name", 2, Description = "Shown instead of the file's own name")]
        public string FileName { get; set; }
    }

    [ContentUnit("Files", "Media", IconClass = "fal fa-copy", IconColor = "blue", Description = "Several files to download.")]
    public class FileAttachmentsUnit : ContentUnitBase
    {
        /// <summary>
        /// Each entry is a full FileAttachmentUnit, so every file in the set has its own display
        /// name and its own 100 MB limit.
        /// </summary>
        [UnitsField("Files", 1)]
        public PropertyList<FileAttachmentUnit> Files { get; set; } = new PropertyList<FileAttachmentUnit>();
    }

    [ContentUnit("Flashcard", "Interactive", IconClass = "fal fa-repeat", IconColor = "secondary", Description = "A card with a front and a back.")]
    public class FlashcardUnit : ContentUnitBase
    {
        /// <summary>
        /// The front and back each pair a rich-text field, an image and an image style of "icon" or
        /// "full"; both styles default to "icon".
        /// </summary>
        [RichTextField("Front", 1, SimpleMode = true)]
        public string FrontText { get; set; }

        [ImageField("Front Image", 2)]
        public PropertyItem<ContentImage> FrontImage { get; set; } = new PropertyItem<ContentImage>();

        [RadioListField("Front Image Style", 3, Labels = new[] { "Icon", "Full" }, Values = new object[] { "icon", "full" }, Horizontal = true)]
        public string FrontImageStyle { get; set; } = "icon";

        [RichTextField("Back", 4, SimpleMode = true)]
        public string BackText { get; set; }

        [ImageField("Back Image", 5)]
        public PropertyItem<ContentImage> BackImage { get; set; } = new PropertyItem<ContentImage>();

        [RadioListField("Back Image Style", 6, Labels = new[] { "Icon", "Full" }, Values = new object[] { "icon", "full" }, Horizontal = true)]
        public string BackImageStyle { get; set; } = "icon";
    }

    [ContentUnit("Flashcards", "Interactive", IconClass = "fal fa-layer-group", IconColor = "secondary", Description = "A set of flashcards.")]
    public class FlashcardListUnit : ContentUnitBase
    {
        [UnitsField("Cards", 1)]
        public PropertyList<FlashcardUnit> Cards { get; set; } = new PropertyList<FlashcardUnit>();

        /// <summary>
        /// Stacked defaults to false, and it is a content setting.
        /// </summary>
        [CheckboxField("Stacked", 2, Description = "Show the cards as a stack instead of a carousel")]
        [IsContentSetting]
        public bool Stacked { get; set; }
    }

    /// <summary>
    /// Only this unit and CourseCompleteUnit set ApplicableType. This unit derives from UnitBase,
    /// so it cannot sit in a column.
    /// </summary>
    [ContentUnit("Quiz", "Interactive", IconClass = "fal fa-question-square", IconColor = "secondary", Description = "A quiz drawn from the lesson's question bank.", ApplicableType = typeof(Lesson))]
    public class QuizUnit : UnitBase
    {
        /// <summary>
        /// The count is nullable with MinValue 1: an unset count stays null, and a set count is at
        /// least one.
        /// </summary>
        [NumericField("Number of Questions", 1, IntegerOnly = true, MinValue = 1, Description = "Questions drawn from the question bank")]
        public int? NumQuizQuestions { get; set; }

        [CheckboxField("Reveal answers", 2, Description = "Show whether each answer was right as it is given")]
        [IsContentSetting]
        public bool RevealAnswers { get; set; }

        /// <summary>The signed-in member's quizzes of this lesson.</summary>
        public EntityList<Quiz> Quizzes { get; set; } = new EntityList<Quiz>();
    }

    /// <summary>
    /// There is a title and a description for each state, unsigned and signed. Only the unsigned
    /// state has a button, whose text defaults to "Sign".
    /// </summary>
    [ContentUnit("Signature", "Interactive", IconClass = "fal fa-signature", IconColor = "secondary", Description = "Asks the member to sign that they have read the page.")]
    public class SignatureUnit : UnitBase
    {
        [RichTextField("Title (unsigned)", 1, SimpleMode = true)]
        public string UnsignedTitle { get; set; }

        [RichTextField("Description (unsigned)", 2, SimpleMode = true)]
        public string UnsignedDescription { get; set; }

        [TextField("Button Text", 3)]
        public string UnsignedButtonText { get; set; } = "Sign";

        [RichTextField("Title (signed)", 4, SimpleMode = true)]
        public string SignedTitle { get; set; }

        [RichTextField("Description (signed)", 5, SimpleMode = true)]
        public string SignedDescription { get; set; }
    }

    [ContentUnit("Table", "Text", DefaultScrollable = true, IconClass = "fal fa-table", IconColor = "primary", Description = "A table of rows and cells.")]
    public class TableUnit : ContentUnitBase
    {
        /// <summary>
        /// A table is a list of TableRowUnit, and each row is a list of TableCellUnit. Rows and
        /// cells derive from UnitBase, so they cannot be placed in a column list.
        /// </summary>
        [UnitsField("Rows", 1)]
        public PropertyList<TableRowUnit> TableRows { get; set; } = new PropertyList<TableRowUnit>();

        /// <summary>
        /// The six colour pickers form three pairs (body, heading and footer), each with a fill and
        /// a line colour. Their names match RowStyle's values: body, heading and footer.
        /// </summary>
        [ColorPickerField("Cell Colour", 2, Labels = new[] { "Primary", "Secondary", "Blue", "Dark", "White", "Success", "Danger" }, Values = new object[] { "primary", "secondary", "blue", "dark", "white", "success", "danger" })]
        [IsContentSetting]
        public string CellBackgroundColor { get; set; } = "white";

        [ColorPickerField("Line Colour", 3, Labels = new[] { "Primary", "Secondary", "Blue", "Dark", "White", "Success", "Danger" }, Values = new object[] { "primary", "secondary", "blue", "dark", "white", "success", "danger" })]
        [IsContentSetting]
        public string LineColor { get; set; } = "dark";

        [ColorPickerField("Heading Colour", 4, Labels = new[] { "Primary", "Secondary", "Blue", "Dark", "White", "Success", "Danger" }, Values = new object[] { "primary", "secondary", "blue", "dark", "white", "success", "danger" })]
        [IsContentSetting]
        public string HeadingBackgroundColor { get; set; } = "primary";

        [ColorPickerField("Heading Line Colour", 5, Labels = new[] { "Primary", "Secondary", "Blue", "Dark", "White", "Success", "Danger" }, Values = new object[] { "primary", "secondary", "blue", "dark", "white", "success", "danger" })]
        [IsContentSetting]
        public string HeadingLineColor { get; set; } = "dark";

        [ColorPickerField("Footer Colour", 6, Labels = new[] { "Primary", "Secondary", "Blue", "Dark", "White", "Success", "Danger" }, Values = new object[] { "primary", "secondary", "blue", "dark", "white", "success", "danger" })]
        [IsContentSetting]
        public string FooterBackgroundColor { get; set; } = "secondary";

        [ColorPickerField("Footer Line Colour", 7, Labels = new[] { "Primary", "Secondary", "Blue", "Dark", "White", "Success", "Danger" }, Values = new object[] { "primary", "secondary", "blue", "dark", "white", "success", "danger" })]
        [IsContentSetting]
        public string FooterLineColor { get; set; } = "dark";

        /// <summary>
        /// LineSize offers None as well as three sizes, with thin as the default.
        /// </summary>
        [ListboxField("Line Size", 8, Labels = new[] { "None", "Thin", "Medium", "Thick" }, Values = new object[] { "none", "thin", "medium", "thick" })]
        [IsContentSetting]
        public string LineSize { get; set; } = "thin";

        [ListboxField("Cell Padding", 9, Labels = new[] { "Small", "Medium", "Large" }, Values = new object[] { "small", "medium", "large" })]
        [IsContentSetting]
        public string CellPadding { get; set; } = "medium";
    }

    /// <summary>
    /// TableRowUnit and TableCellUnit are the only units with SpecificUnit set, and both hide the
    /// advanced options.
    /// </summary>
    [ContentUnit("Row", "Table", SpecificUnit = true, IconClass = "fal fa-grip-lines", IconColor = "primary", Description = "A row of a table.", HideAdvancedOptions = true)]
    public class TableRowUnit : UnitBase
    {
        [UnitsField("Cells", 1)]
        public PropertyList<TableCellUnit> RowCells { get; set; } = new PropertyList<TableCellUnit>();

        /// <summary>
        /// RowStyle defaults to "body". Heading and footer rows use the same cell type as body
        /// rows.
        /// </summary>
        [RadioListField("Row Style", 2, Labels = new[] { "Body", "Heading", "Footer" }, Values = new object[] { "body", "heading", "footer" }, Horizontal = true)]
        public string RowStyle { get; set; } = "body";
    }

    [ContentUnit("Cell", "Table", SpecificUnit = true, IconClass = "fal fa-square", IconColor = "primary", Description = "A cell of a table row.", HideAdvancedOptions = true)]
    public class TableCellUnit : UnitBase
    {
        [RichTextField("Content", 1, SimpleMode = true, TableMode = true)]
        public string CellContent { get; set; }

        /// <summary>
        /// Both spans default to 1, which is also their MinValue, so a new cell starts at the
        /// smallest span allowed.
        /// </summary>
        [NumericField("Column Span", 2, IntegerOnly = true, MinValue = 1)]
        public int ColSpan { get; set; } = 1;

        [NumericField("Row Span", 3, IntegerOnly = true, MinValue = 1)]
        public int RowSpan { get; set; } = 1;
    }

    /// <summary>
    /// This block is tied to CourseCompletionContent through ApplicableType. ShowFinalScore
    /// defaults to false.
    /// </summary>
    [ContentUnit("Certificate", "Completion", IconClass = "fal fa-award", IconColor = "success", Description = "The course completion certificate.", ApplicableType = typeof(CourseCompletionContent))]
    public class CourseCompleteUnit : UnitBase
    {
        [CheckboxField("Show final score", 1)]
        public bool ShowFinalScore { get; set; }
    }
}
