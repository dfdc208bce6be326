/*
 * Renders the back-office editor for one content item: a title textbox, preview links, a
 * publish-status badge, the item's property editors and a save component. The render tree is built
 * by hand, and the child component instances are captured into properties during rendering.
 * OnNameChange uses the captured properties component to find the Slug textbox, so slug syncing
 * only works once that component has rendered. OnParametersSetAsync fills previewToken, and the
 * preview links read it on each render. The save component hands the saved item back through
 * ContentUpdated, which swaps Content and re-renders.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Fynydd.Halide;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Garmerio.API.Models.Content;
using Garmerio.Components.FormInput;
using Garmerio.Components.Navigation;
using Garmerio.Components.UI;
using Garmerio.Core.Models;
using Garmerio.API.Models.Attributes;
using Garmerio.Services;
using Microsoft.JSInterop;


namespace Garmerio.Components.Backoffice.Editor
{
    /// <summary>
    /// Writes its markup in C# through BuildRenderTree rather than Razor markup, so every element
    /// and attribute below carries a fixed sequence number.
    /// </summary>
    public class ContentEditComponent : ComponentBase
    {
        [Inject] protected NavigationManager NavigationManager { get; set; }
        [Inject] protected IStateService StateService { get; set; }
        [Inject] protected IDataService DataService { get; set; }
        [Inject] protected IClientRouteService ClientRouteService { get; set; }
        [Inject] protected IAPIRouteService APIRouteService { get; set; }
        [Inject] protected IJSRuntime JS { get; set; }

        [Parameter] public string LayoutId { get; set; }
        [Parameter] public TreeComponent TreeComponent { get; set; }
        [Parameter] public string RootContentId { get; set; }
        [Parameter] public string ContentType { get; set; }
        [Parameter] public EditableContent Content { get; set; }
        [Parameter] public string ParentId { get; set; }
        [Parameter] public string ParentProperty { get; set; }
        /// <summary>
        /// Passed to ContentSaveComponent as an EventCallback. It replaces the edited item with the
        /// one the save returned, then forces a re-render so every child gets the new instance.
        /// </summary>
        public void ContentUpdated(EditableContent content)
        {
            Content = content;

            StateHasChanged();
        }

        /// <summary>
        /// Returns null for any content that is neither CourseContent nor PageContent, and callers
        /// treat null as "no slug". A root item (no ParentId) whose type carries TreeRoot gets its
        /// slug placed into the attribute's template. For example, the template "courses/{name}"
        /// with the name "Intro" yields "courses/" followed by "Intro".MakeSlug().
        /// </summary>
        string MakeSlug(string name)
        {
            string slug = null;

            if (Content is CourseContent || Content is PageContent)
            {
                // The attribute is checked for first so that the later GetCustomAttribute call has
                // something to return before SlugTemplate is read.
                if (!Strings.HasValue(ParentId) && Content.GetType().GetCustomAttributes(typeof(TreeRoot), false).Any())
                {
                    var treeRootAttribute = Content.GetType().GetCustomAttribute<TreeRoot>();

                    slug = treeRootAttribute.SlugTemplate.Replace("{name}", name.MakeSlug());
                }
                else
                {
                    slug = name.MakeSlug();
                }
            }

            return slug;
        }

        /// <summary>
        /// Keeps the slug following the title only while the user has not edited the slug by hand.
        /// </summary>
        public async Task OnNameChange(string value)
        {
            var slugProperty =
                ContentProperties.Properties.FirstOrDefault(p => p.Property.Name == "Slug");
            if (slugProperty != null)
            {
                // Compares the slug built from the old name with the slug box's current value, so
                // this must run before Content.Name is overwritten. For example, if the name is
                // "About" and the box still holds MakeSlug("About"), autoSlug is true and renaming
                // to "About Us" rewrites the box. A hand-typed slug makes this false and leaves
                // the box alone.
                var autoSlug = !(MakeSlug(Content.Name) != ((SfTextboxComponent) slugProperty.Control).Value);
                Content.Name = value;
                var slug = MakeSlug(value);
                // An emptied title, or content for which MakeSlug returns null, leaves the slug
                // unchanged.
                if (autoSlug && value.HasValue() && slug != null)
                {
                    await ((SfTextboxComponent) slugProperty.Control).SetValue(slug);
                }
            }
            else
            {
                Content.Name = value;
            }
        }

        /// <summary>
        /// Captured from the title textbox during rendering and handed to the save component
        /// through a Func, so the save reads whichever instance is current when it runs.
        /// </summary>
        private SfTextboxComponent Title { get; set; }

        /// <summary>
        /// Runs on every parameter change, not only on the first render.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            await base.OnParametersSetAsync();
            
            // With no content to edit, navigates to the root item's edit URL. `new Guid` throws if
            // RootContentId is not a valid GUID string.
            if (Content == null)
                NavigationManager.NavigateTo(ClientRouteService.EditUrl(new Guid(RootContentId)), false);
            else
                this.ContentType = this.Content.GetType().Name.ToLower();

            // When the user is not authenticated, previewToken keeps its previous value, which may
            // be null. PreviewOnClick turns null into an empty path segment.
            if (StateService.IsAuthenticated)
                previewToken = StateService.CurrentAccessToken.PackageAndEncode();
        }

        private string previewToken { get; set; }

        public ContentPropertiesComponent ContentProperties { get; set; }
        public ContentSaveComponent ContentSaveComponent { get; set; }
        public ContentPublishStatusComponent ContentPublishStatus { get; set; }

        /// <summary>
        /// Renders nothing until both Content and RootContentId are set, which matches the redirect
        /// in OnParametersSetAsync. Sequence numbers must stay constant between renders so the diff
        /// can match elements; gaps in the numbering are harmless.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (Content == null || RootContentId == null)
                return;

            builder.OpenComponent<SfGridComponent>(0);
            builder.AddAttribute(1, "RowGap", "2rem");
            builder.AddAttribute(2, "TabpRowGap", "2rem");
            builder.AddAttribute(3, "ColGap", "5%");
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(layout =>
            {
                layout.OpenComponent<ContentPublishStatusComponent>(5);
                layout.AddAttribute(6, "CourseContent", Content);
                layout.AddComponentReferenceCapture(7, value => ContentPublishStatus = (ContentPublishStatusComponent)value);
                layout.CloseComponent();

                layout.OpenComponent<SfGridItemComponent>(9);
                layout.AddAttribute(10, "CssClass", "editor-name-field");
                layout.AddAttribute(11, "ChildContent", (RenderFragment)RenderNameField);
                layout.CloseComponent();

                layout.OpenComponent<ContentPropertiesComponent>(84);
                layout.AddAttribute(85, "Content", Content);
                layout.AddComponentReferenceCapture(86, value => ContentProperties = (ContentPropertiesComponent)value);
                layout.CloseComponent();

                layout.OpenComponent<ContentSaveComponent>(88);
                layout.AddAttribute(89, "ParentId", ParentId);
                layout.AddAttribute(90, "Content", Content);
                // Passed as a Func because the component reference is only assigned after
                // rendering, and it is still null while this attribute is built on the first
                // render.
                layout.AddAttribute(91, "ContentProperties", new Func<ContentPropertiesComponent>(() => ContentProperties));
                layout.AddAttribute(92, "ParentProperty", ParentProperty);
                layout.AddAttribute(93, "ContentUpdated", EventCallback.Factory.Create<EditableContent>(this, ContentUpdated));
                layout.AddAttribute(94, "RootContentId", RootContentId);
                layout.AddAttribute(95, "Title", new Func<SfTextboxComponent>(() => Title));
                layout.AddAttribute(96, "TreeComponent", TreeComponent);
                layout.AddComponentReferenceCapture(97, value => this.ContentSaveComponent = (ContentSaveComponent)value);
                layout.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Builds a two-item grid. By default the charms sit in row 1 above the title in row 2; the
        /// Tabp-prefixed settings place both in row 1 across 80fr/20fr columns.
        /// </summary>
        private void RenderNameField(RenderTreeBuilder builder)
        {
            builder.OpenComponent<SfGridComponent>(12);
            builder.AddAttribute(13, "Cols", "1fr");
            builder.AddAttribute(14, "TabpCols", "80fr 20fr");
            builder.AddAttribute(15, "RowGap", "2rem");
            builder.AddAttribute(16, "ColGap", "2rem");
            builder.AddAttribute(17, "ChildContent", (RenderFragment)(grid =>
            {
                grid.OpenComponent<SfGridItemComponent>(18);
                grid.AddAttribute(19, "RowStart", "2");
                grid.AddAttribute(20, "TabpRowStart", "1");
                grid.AddAttribute(21, "VerticalAlignItems", "flex-start");
                grid.AddAttribute(22, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<SfTextboxComponent>(23);
                    item.AddAttribute(24, "Placeholder", "Add a Title");
                    item.AddAttribute(25, "Label", "");
                    item.AddAttribute(26, "MinLength", "1");
                    item.AddAttribute(27, "MaxLength", "150");
                    item.AddAttribute(28, "Required", true);
                    item.AddAttribute(29, "NoFrame", true);
                    item.AddAttribute(30, "RemSize", 1.75);
                    item.AddAttribute(31, "RequiredText", "Title is required");
                    // Shows Content.Name, and edits flow back through OnNameChange, which writes
                    // Content.Name itself.
                    item.AddAttribute(32, "Value", Content.Name);
                    item.AddAttribute(33, "ValueChanged", EventCallback.Factory.Create<string>(this, OnNameChange));
                    item.AddComponentReferenceCapture(34, value => Title = (SfTextboxComponent)value);
                    item.CloseComponent();
                }));
                grid.CloseComponent();

                grid.OpenComponent<SfGridItemComponent>(36);
                grid.AddAttribute(37, "RowStart", "1");
                grid.AddAttribute(38, "TabpRowStart", "1");
                grid.AddAttribute(39, "TabpAlignItems", "flex-end");
                grid.AddAttribute(40, "VerticalAlignItems", "flex-start");
                grid.AddAttribute(41, "ChildContent", (RenderFragment)RenderCharms);
                grid.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Builds a four-column row of three preview links (phone, tablet, desktop window sizes)
        /// followed by the publish-state badge.
        /// </summary>
        private void RenderCharms(RenderTreeBuilder builder)
        {
            builder.OpenElement(42, "div");
            builder.AddAttribute(43, "class", "charms");
            builder.OpenComponent<SfGridComponent>(44);
            builder.AddAttribute(45, "Cols", "repeat(4, 1fr)");
            builder.AddAttribute(46, "RowGap", "1rem");
            builder.AddAttribute(47, "ColGap", "1.5rem");
            builder.AddAttribute(48, "ChildContent", (RenderFragment)(grid =>
            {
                grid.OpenComponent<SfGridItemComponent>(49);
                grid.AddAttribute(50, "AlignItems", "center");
                grid.AddAttribute(51, "ChildContent", RenderPreviewLink("Mobile phone preview", "mobilepreview",
                    "width=375, height=812, directories=no, location=no, menubar=no, resizable=no, scrollbars=1, status=no, toolbar=no",
                    "<i class=\"fal fa-mobile-alt\"></i>"));
                grid.CloseComponent();

                grid.OpenComponent<SfGridItemComponent>(58);
                grid.AddAttribute(59, "AlignItems", "center");
                grid.AddAttribute(60, "ChildContent", RenderPreviewLink("Tablet (portrait) preview", "tabletpreview",
                    "width=540, height=720, directories=no, location=no, menubar=no, resizable=no, scrollbars=1, status=no, toolbar=no",
                    "<i class=\"fal fa-tablet-alt\"></i>"));
                grid.CloseComponent();

                grid.OpenComponent<SfGridItemComponent>(67);
                grid.AddAttribute(68, "AlignItems", "center");
                grid.AddAttribute(69, "ChildContent", RenderPreviewLink("Desktop/notebook preview", "desktoppreview",
                    "width=1024, height=768, directories=no, location=no, menubar=no, resizable=no, scrollbars=1, status=no, toolbar=no",
                    "<i class=\"fal fa-desktop\"></i>"));
                grid.CloseComponent();

                grid.OpenComponent<SfGridItemComponent>(76);
                grid.AddAttribute(77, "AlignItems", "center");
                grid.AddAttribute(78, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenElement(79, "span");
                    // There are three badge states. Published with the current version published
                    // gives "published-widget" and a solid check. Published with a newer saved
                    // version gives "published-widget saved" and a regular check. Not published
                    // gives "unpublished-widget" and a pen.
                    item.AddAttribute(80, "class", (Content.Published ? "published-widget" : "unpublished-widget") + (Content.Published && !Content.VersionPublished ? " saved" : ""));
                    item.OpenElement(81, "i");
                    item.AddAttribute(82, "class", Content.Published && Content.VersionPublished ? "fas fa-check" : Content.Published && !Content.VersionPublished ? "far fa-check" : "fas fa-pen");
                    item.CloseElement();
                    item.CloseElement();
                }));
                grid.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();
        }

        /// <summary>
        /// Each preview link reuses sequence numbers 52–56. This works because each fragment
        /// renders inside its own grid item component.
        /// </summary>
        private RenderFragment RenderPreviewLink(string title, string windowName, string features, string icon)
        {
            return builder =>
            {
                builder.OpenElement(52, "a");
                builder.AddAttribute(53, "class", "preview-widget");
                builder.AddAttribute(54, "title", title);
                // Set as a plain string, so it becomes an inline browser handler rather than a
                // Blazor event. The trailing "return false" stops the anchor from navigating.
                builder.AddAttribute(55, "onclick", PreviewOnClick(windowName, features));
                // The icon is inserted as raw markup, so it must be well-formed HTML.
                builder.AddMarkupContent(56, icon);
                builder.CloseElement();
            };
        }

        /// <summary>
        /// The URL is ClientPrefix, then "preview/", the escaped token, the escaped root id and the
        /// content id, separated by slashes. For example, prefix "/app/", a null token and root
        /// "r1" give "/app/preview//r1/" followed by the id. windowName and features are placed
        /// into the script unescaped.
        /// </summary>
        private string PreviewOnClick(string windowName, string features)
        {
            var url = ClientRouteService.ClientPrefix + "preview/" + Uri.EscapeDataString(previewToken ?? string.Empty) + "/" + Uri.EscapeDataString(RootContentId ?? string.Empty) + "/" + Content.Id.ToString();

            return "window.open('" + url + "', '" + windowName + "', '" + features + "'); return false;";
        }
    }
}
