/*
 * Renders the editor's save bar and runs the save, publish and unpublish workflows behind its
 * buttons. A save validates the title and then every property control. It then copies control
 * values onto the content object by reflection, turns image-cropper and upload state into image
 * and file entities, and posts the object to the content API. Each of these passes walks the
 * property list and then recurses into the nested property sets of units-field containers. On
 * success the result is cached, and the tree, the bound Content and the route are updated
 * depending on whether the item was new and has a parent. Failures produce an inline HTML message,
 * and the Saving, Publishing and Unpublishing flags stop Save from starting while an operation
 * runs.
 */
using Garmerio.API.Models;
using Garmerio.API.Models.Attributes;
using Garmerio.API.Models.Content;
using Garmerio.Components.FormInput;
using Garmerio.Components.Navigation;
using Garmerio.Components.UI;
using Garmerio.Core.Models;
using Garmerio.Models;
using Garmerio.Services;
using Fynydd.Halide;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using static Garmerio.Components.FormInput.SfImageCropperComponent;

namespace Garmerio.Components.Backoffice.Editor
{
    /// <summary>
    /// The render tree is built by hand. ContentProperties and Title are passed as functions, so
    /// Save reads the current component instances at the moment it runs rather than the ones that
    /// existed when the parameters were set.
    /// </summary>
    public class ContentSaveComponent : ComponentBase
    {
        [Inject]
        protected NavigationManager NavigationManager { get; set; }

        [Inject]
        protected IStateService StateService { get; set; }

        [Inject]
        protected IDataService DataService { get; set; }

        [Inject]
        protected IClientRouteService ClientRouteService { get; set; }

        [Inject]
        protected IAPIRouteService APIRouteService { get; set; }

        [Parameter]
        public Func<ContentPropertiesComponent> ContentProperties { get; set; }

        [Parameter]
        public EditableContent Content { get; set; }

        [Parameter]
        public string ParentProperty { get; set; }

        [Parameter]
        public Func<SfTextboxComponent> Title { get; set; }

        [Parameter]
        public TreeComponent TreeComponent { get; set; }

        [Parameter]
        public string RootContentId { get; set; }

        [Parameter]
        public string ParentId { get; set; }

        [Parameter]
        public EventCallback<EditableContent> ContentUpdated { get; set; }

        /// <summary>
        /// These fields hold plain new instances until BuildRenderTree's reference captures replace
        /// them with the rendered buttons that StateService relabels.
        /// </summary>
        SfButtonComponent SaveButton = new SfButtonComponent();
        SfButtonComponent PublishButton = new SfButtonComponent();
        SfButtonComponent UnpublishButton = new SfButtonComponent();



        /// <summary>
        /// Save sets exactly one of Saving or Publishing from its publish argument. Both are read
        /// by Save's entry guard and by the button classes in BuildRenderTree.
        /// </summary>
        private bool Saving { get; set; }
        /// <summary>
        /// The error flags are set only on a failed post and cleared at the end of Save, so the
        /// error class lasts about the one-second delay.
        /// </summary>
        private bool SavingError { get; set; }
        private bool Publishing { get; set; }
        private bool PublishingError { get; set; }
        private bool Unpublishing { get; set; }

        /// <summary>
        /// Holds raw HTML that is rendered as a MarkupString, and an empty value hides the error
        /// row entirely.
        /// </summary>
        string errorMessage = ""; 


        /// <summary>
        /// Sends a GET to the unpublish URL when Content is published and to the publish URL
        /// otherwise. On a 200 it replaces Content with the returned item, caches it and notifies
        /// the parent. Unpublishing stays true until the end, so the Unpublish button keeps
        /// rendering, and its captured reference stays live for the delayed reset even after
        /// Content.Published turns false.
        /// </summary>
        private async Task TogglePublish()
        {
            Unpublishing = true;
            await StateService.SetButtonState(UnpublishButton, "Unpublishing", "busy", () => { StateHasChanged(); });

            var response = await DataService.GetAsync(Content.Published ? APIRouteService.UnpublishUrl(Content.Id) : APIRouteService.PublishUrl(Content.Id));
            if (response.Status.Code == 200)
            {
                Content = (EditableContent)response.Result;

                // Caching the new item lets later lookups through StateService get the updated
                // publish state instead of a stale copy.
                await StateService.CacheAdd(new GetResult<EditableContent> { ContentItem = Content, Response = response });

                await StateService.SetButtonState(UnpublishButton, "Unpublished", "done", () => { StateHasChanged(); });
                await ContentUpdated.InvokeAsync(Content);
            }
            else
            {
                await StateService.SetButtonState(UnpublishButton, "Could Not Unpublish", "error", () => { StateHasChanged(); });
            }
          

            // The result label stays visible for one second, and then the overload without a label
            // restores the button's default label.
            await Task.Delay(1000);
            await StateService.SetButtonState(UnpublishButton, () => { StateHasChanged(); });

            Unpublishing = false;
        }

        /// <summary>
        /// Returns true only if every control and every nested unit form validates. Each control's
        /// Validate is awaited before the results are combined, so one failure does not skip the
        /// later controls, and every control's validation still runs.
        /// </summary>
        private async Task<bool> Validate(ContentPropertiesComponent contentProperties)
        {
            var valid = true;

            // validate properties with controls
            foreach (var prop in contentProperties.Properties.Where(p => p.Control != null))
            {
                var propValid = await prop.Control.Validate();
                valid = propValid && valid;
            }

            // call Validate for all unit controls within a unit container
            foreach (var unitControl in contentProperties.Properties
                .Where(p => p.Attributes is UnitsField)
                    .SelectMany(p => p.UnitControls.Values))
            {
                // Each units-field entry holds its own ContentProperties. For example, a field
                // with two units validates both nested forms, and any units inside them recurse
                // further.
                var propValid = await Validate(unitControl.ContentProperties);
                valid = propValid && valid;
            }

            return valid;
        }

        /// <summary>
        /// Reads each control's public "Value" by reflection and writes it to the matching property
        /// on content, converting it to the property's type. For example, a value of "42" bound to
        /// an int? property is unwrapped to int and stored as 42.
        /// </summary>
        private void SetValues(EditableContent content, ContentPropertiesComponent contentProperties)
        {
            foreach (var prop in contentProperties.Properties.Where(p => p.Control != null))
            {
                // get value. if prop does not have "value" property (eg. SfText, SfPoints), skip it
                var valueProp = prop.Control.GetType().GetProperty("Value");
                if (valueProp == null)
                    continue;

                var value = valueProp.GetValue(prop.Control);

                // special handling for null values
                if (value == null)
                {
                    prop.Property.SetValue(content, null);
                }
                else if (prop.Property.PropertyType.IsGenericType && (prop.Property.PropertyType.GetGenericTypeDefinition() == typeof(Nullable<>)))
                {
                    var typeArgument = Nullable.GetUnderlyingType(prop.Property.PropertyType);
                    prop.Property.SetValue(content, Convert.ChangeType(value, typeArgument));
                }
                else
                {
                    // A value that cannot be converted makes Convert.ChangeType throw, and the
                    // exception propagates out of Save.
                    prop.Property.SetValue(content, Convert.ChangeType(value, prop.Property.PropertyType));
                }
            }

            // call SetValues for all unit controls within a unit container
            foreach (var unitControl in contentProperties.Properties
                .Where(p => p.Attributes is UnitsField)
                    .SelectMany(p => p.UnitControls.Values))
            {
                // Unit values are written into each unit control's own Content object, not into
                // the parent content.
                SetValues(unitControl.Content, unitControl.ContentProperties);
            }
        }

        /// <summary>
        /// For every image cropper whose property holds a PropertyItem&lt;ContentImage&gt;, the
        /// item is mutated in place. A NoPhoto status leaves it untouched. Deleted clears the
        /// entity and the cropper's default URL. Any other status attaches a new image built from
        /// the cropper's file name, crop box and raw bytes. A null property value is skipped, so
        /// the item object must already exist on content.
        /// </summary>
        private void PreprocessImages(EditableContent content, ContentPropertiesComponent contentProperties)
        {
            // set image properties
            foreach (var prop in contentProperties.Properties.Where(p => p.Control is SfImageCropperComponent))
            {
                var origProp = prop.Property.GetValue(content);
                var cropper = (SfImageCropperComponent)prop.Control;

                if (origProp != null)
                {
                    if (origProp is PropertyItem<ContentImage> propItem && cropper.Status != CropperStatus.NoPhoto)
                    {
                        if (cropper.Status == CropperStatus.Deleted)
                        {
                            propItem.Entity = null;
                            cropper.DefaultImageUrl = string.Empty;
                        }
                        else
                        {
                            // The crop is stored as [left, top, width, height] in natural image
                            // pixels. For example, a mask at 10,20 sized 300x200 gives {10, 20,
                            // 300, 200}.
                            propItem.Entity = new ContentImage
                            {
                                Filename = cropper.FileName,
                                ImageCrop = new int[] {
                                                cropper.ImageCropInfo.NaturalCropMaskLeft,
                                                cropper.ImageCropInfo.NaturalCropMaskTop,
                                                cropper.ImageCropInfo.NaturalCropMaskWidth,
                                                cropper.ImageCropInfo.NaturalCropMaskHeight },
                                FileData = cropper.ImageSourceBytes
                            };
                        }
                    }
                }
            }

            // call PreprocessImages for all unit controls within a unit container
            foreach (var unitControl in contentProperties.Properties
                            .Where(p => p.Attributes is UnitsField)
                                .SelectMany(p => p.UnitControls.Values))
            {
                PreprocessImages(unitControl.Content, unitControl.ContentProperties);
            }
        }

        /// <summary>
        /// Runs after a successful save of an existing item. It points each cropper at the stored
        /// image's URL from the saved content and reverts it, so the cropper shows the saved image
        /// rather than the local edit. Properties whose entity is null, such as a deleted image,
        /// leave the cropper as PreprocessImages set it.
        /// </summary>
        private async Task PostprocessImages(EditableContent content, ContentPropertiesComponent contentProperties)
        {
            // set image properties
            foreach (var prop in contentProperties.Properties.Where(p => p.Control is SfImageCropperComponent))
            {
                var origProp = prop.Property.GetValue(content);
                var cropper = (SfImageCropperComponent)prop.Control;

                if (origProp != null)
                {
                    if (origProp is PropertyItem<ContentImage> propItem && propItem.Entity != null)
                    {
                        cropper.DefaultImageUrl = propItem.Entity.Url;
                        await cropper.Revert();
                    }
                }
            }


            // call PostprocessImages for all unit controls within a unit container
            foreach (var unitControl in contentProperties.Properties
                            .Where(p => p.Attributes is UnitsField)
                                .SelectMany(p => p.UnitControls.Values))
            {
                await PostprocessImages(unitControl.Content, unitControl.ContentProperties);
            }
        }

        /// <summary>
        /// Turns upload controls into file entities. The stored value is replaced only when new
        /// bytes were uploaded or the control started with no files. For example, a control with
        /// one initial file and no new upload is skipped and keeps its file, while a control with
        /// no initial files and nothing uploaded clears the entity to null.
        /// </summary>
        private void ProcessFiles(EditableContent content, ContentPropertiesComponent contentProperties)
        {
            // set file properties
            foreach (var prop in contentProperties.Properties.Where(p => p.Control is SfUploadComponent))
            {
                var origProp = prop.Property.GetValue(content);

                if (origProp != null)
                {
                    var cropper = (SfUploadComponent)prop.Control;

                    if (cropper.FileSourceBytes.Count() > 0 || cropper.InitialFiles == null || cropper.InitialFiles.Count() == 0)
                    {
                        if (origProp is PropertyItem<ContentFile> propItem)
                        {
                            // A single-file property takes only the first uploaded file.
                            propItem.Entity = cropper.FileSourceBytes.Count() == 0 ? null : new ContentFile
                            {
                                Filename = cropper.FileList.First().Name,
                                FileData = cropper.FileSourceBytes.First()
                            };
                        }
                        else if (origProp is PropertyList<ContentFile> propList)
                        {
                            // A list property is rebuilt from scratch. It pairs FileList and
                            // FileSourceBytes by position, so FileList must have at least as many
                            // entries as FileSourceBytes.
                            propList.Clear();
                            for (int i = 0; i < cropper.FileSourceBytes.Count(); i++)
                            {
                                propList
                                    .Add(new ContentFile
                                    {
                                        Filename = cropper.FileList.ElementAt(i).Name,
                                        FileData = cropper.FileSourceBytes.ElementAt(i)
                                    });
                            }
                        }
                    }
                }
            }

            // call ProcessFiles for all unit controls within a unit container
            foreach (var unitControl in contentProperties.Properties
                            .Where(p => p.Attributes is UnitsField)
                                .SelectMany(p => p.UnitControls.Values))
            {
                ProcessFiles(unitControl.Content, unitControl.ContentProperties);
            }
        }

        /// <summary>
        /// Does nothing while any save, publish or unpublish is in progress. originalContent keeps
        /// the item being saved, because the Content parameter can change during the awaits. The
        /// later Content == originalContent checks decide whether the editor still holds that item
        /// before the code navigates or replaces it.
        /// </summary>
        protected async Task Save(bool publish = false)
        {
            if (!Saving && !Publishing && !Unpublishing)
            {
                var originalContent = Content;

                Saving = !publish;
                Publishing = publish;
                errorMessage = "";
                await StateService.SetButtonState(publish ? PublishButton : SaveButton, "Preparing...", "busy", () => { StateHasChanged(); });

                // Property validation runs only if the title is valid, so a bad title stops the
                // field controls from validating.
                var valid = (await Title().Validate());

                if (valid)
                {
                    // validate properties on the form
                    valid = await Validate(ContentProperties());
                }

                if (valid)
                {
                    // All three passes mutate originalContent in place, in this order. As a
                    // result, the copied values stay on the object even if the post fails.
                    SetValues(originalContent, ContentProperties());
                    PreprocessImages(originalContent, ContentProperties());
                    ProcessFiles(originalContent, ContentProperties());

                    var response = new API.Models.Response.APIResponse();
                    response.Status = new API.Models.Response.Status { Code = 0, Message = "Request failed after initialization" };

                    // Posts with a null id, passing the publish flag, parent id and
                    // ParentProperty. The progress callback relabels the button: a pct of 0 shows
                    // "Saving Progress", and a pct of 45 shows "Saving Progress 45%", or
                    // "Publishing 45%" when publishing.
                    response = await DataService.PostAsync(
                        APIRouteService.ContentUrl(nameof(EditableContent), null),
                        originalContent, publish: publish, parent: originalContent.ParentId, parentProperty: ParentProperty, progressFunc: async (pct) =>
                        {
                            await StateService.SetButtonState(
                                publish ? PublishButton : SaveButton,
                                ((publish ? "Publishing" : "Saving Progress") + (pct == 0 ? "" : " " + pct.ToString() + "%")),
                                "busy",
                                () => { StateHasChanged(); });
                        });

                    if (response.Status.Code == 200)
                    {
                        var content = (EditableContent)response.Result;

                        // The returned item takes the parent id known to the editor, which the
                        // tree and route logic below rely on.
                        content.ParentId = originalContent.ParentId;

                        await StateService.SetButtonState(publish ? PublishButton : SaveButton, "Finishing", "busy", () => { StateHasChanged(); });

                        await StateService.CacheAdd(new GetResult<EditableContent> { ContentItem = content, Response = response });

                        // Existing items refresh in place. New items instead navigate to their
                        // edit route.
                        if (!originalContent.IsNewItem)
                        {
                            await PostprocessImages(content, ContentProperties());

                            // For a child item still being edited, the parent's tree branch is
                            // resynced and the route moves to the nested edit URL of root, parent
                            // and item. Otherwise, the tree label is updated to the new name, and
                            // Content is swapped only if it still holds the saved item.
                            if (content.ParentId.HasValue && Content == originalContent)
                            {
                                if (TreeComponent != null)
                                    await TreeComponent.RunSync(content.ParentId.Value);

                                NavigationManager.NavigateTo(ClientRouteService.EditUrl(Guid.Parse(RootContentId), content.ParentId, content.Id));
                            }
                            else
                            {
                                if (TreeComponent != null)
                                {
                                    TreeComponent.SetBranchLabel(content.Id.Value, content.Name);
                                    StateService.UpdateTreeState();
                                }

                                if (Content == originalContent)
                                    Content = content;
                            }

                            // ContentUpdated fires only for existing items. New items leave the
                            // editor by navigating away.
                            await ContentUpdated.InvokeAsync(content);
                        }
                        else
                        {
                            // A new top-level item navigates to its own edit URL. A new child
                            // forces its parent node to reload its children so the item appears in
                            // the tree, then navigates to the nested edit route. That navigation
                            // happens only when a TreeComponent is present.
                            if (!content.ParentId.HasValue && Content == originalContent)
                            {
                                NavigationManager.NavigateTo(ClientRouteService.EditUrl(content.Id.Value));
                            }
                            else if (Content == originalContent)
                            {
                                if (TreeComponent != null)
                                {
                                    var parentNode = await TreeComponent.GetItemByIdAsync(TreeComponent.RootContent, content.ParentId.Value);
                                    // Clearing DataLoaded makes LoadChildren fetch the branch
                                    // again, and HasChildren keeps the parent node expandable now
                                    // that it has at least this child.
                                    parentNode.DataLoaded = false;
                                    parentNode.HasChildren = true;
                                    await parentNode.LoadChildren();
                                    StateService.UpdateTreeState();
                                    TreeComponent.Refresh();

                                    NavigationManager.NavigateTo(ClientRouteService.EditUrl(Guid.Parse(RootContentId), content.ParentId.Value, content.Id));
                                }
                            }
                        }

                        errorMessage = "";
                        await StateService.SetButtonState(publish ? PublishButton : SaveButton, (publish ? "Published " : "Progress Saved"), "done", () => { StateHasChanged(); });
                    }
                    else
                    {
                        // The server message and status code are shown inline, the message HTML-encoded, e.g. "...
                        // failed (500)".
                        errorMessage = "<sf-row sf-error><strong>There was an error during save:</strong> " + System.Net.WebUtility.HtmlEncode(response.Status.Message) + " (" + response.Status.Code + ")</span></sf-row>";
                        // Only the button that started the operation gets the error class.
                        SavingError = !publish;
                        PublishingError = publish;
                        await StateService.SetButtonState(publish ? PublishButton : SaveButton, "Progress Not Saved", "error", () => { StateHasChanged(); });
                    }

                    // The done or error label shows for one second on both success and failure
                    // before the button returns to its default.
                    await Task.Delay(1000);
                    await StateService.SetButtonState(publish ? PublishButton : SaveButton, () => { StateHasChanged(); });
                }
                else
                {
                    // On a validation failure, nothing is posted, and the button resets at once
                    // without the one-second delay.
                    errorMessage = "<sf-row><strong>You may have missed some fields. Please check and try again.</strong></sf-row>";
                    await StateService.SetButtonState(publish ? PublishButton : SaveButton, () => { StateHasChanged(); });
                }

                // This cleanup runs on every path that passed the entry guard. StateHasChanged
                // then re-renders so the button classes reflect the cleared flags.
                SavingError = false;
                PublishingError = false;
                Saving = false;
                Publishing = false;
                StateHasChanged();
            }
        }

        /// <summary>
        /// Returns the flags and the error message to idle, and resets the Save and Publish buttons
        /// to their default labels.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();

            Saving = false;
            Publishing = false;
            SavingError = false;
            PublishingError = false;
            errorMessage = "";

            await SaveButton.ResetToDefaultState();
            await PublishButton.ResetToDefaultState();
        }

        /// <summary>
        /// Sequence numbers are fixed per source position, including inside conditional branches,
        /// because Blazor's diff matches elements by them. They must stay unique and unchanged when
        /// items are added or moved.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<SfGridItemComponent>(0);
            builder.AddAttribute(1, "CssClass", "save-bar");
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(barBuilder =>
            {
                barBuilder.OpenComponent<SfGridComponent>(3);
                // Produces one column per rendered grid item. For example, a published existing
                // item gives "min-content min-content min-content auto min-content min-content":
                // Save, Publish, Unpublish, the spacer, Version History and Delete.
                barBuilder.AddAttribute(4, "TabpCols", "min-content min-content " + (Content.Published || Unpublishing ? "min-content" : "") + " auto " + (!Content.IsNewItem ? "min-content min-content" : ""));
                barBuilder.AddAttribute(5, "RowGap", "1rem");
                barBuilder.AddAttribute(6, "ColGap", "1rem");
                barBuilder.AddAttribute(7, "ChildContent", (RenderFragment)(gridBuilder =>
                {
                    gridBuilder.OpenComponent<SfGridItemComponent>(8);
                    gridBuilder.AddAttribute(9, "ChildContent", (RenderFragment)(itemBuilder =>
                    {
                        itemBuilder.OpenComponent<SfButtonComponent>(10);
                        itemBuilder.AddAttribute(11, "OnClickEvent", EventCallback.Factory.Create<MouseEventArgs>(this, () => Save(false)));
                        // Error takes priority over active, which takes priority over disabled, so
                        // Save is marked disabled while a publish runs, and the Publish button
                        // mirrors this.
                        itemBuilder.AddAttribute(12, "ButtonClass", SavingError ? "error" : Saving ? "active" : Publishing ? "disabled" : "");
                        itemBuilder.AddAttribute(13, "DefaultLabel", "Save Progress");
                        itemBuilder.AddComponentReferenceCapture(14, value => { SaveButton = (SfButtonComponent)value; });
                        itemBuilder.CloseComponent();
                    }));
                    gridBuilder.CloseComponent();
                    // Whitespace markup between grid items.
                    gridBuilder.AddMarkupContent(15, "\r\n        ");
                    gridBuilder.OpenComponent<SfGridItemComponent>(16);
                    gridBuilder.AddAttribute(17, "ChildContent", (RenderFragment)(itemBuilder =>
                    {
                        itemBuilder.OpenComponent<SfButtonComponent>(18);
                        itemBuilder.AddAttribute(19, "OnClickEvent", EventCallback.Factory.Create<MouseEventArgs>(this, () => Save(true)));
                        itemBuilder.AddAttribute(20, "ButtonClass", PublishingError ? "error" : Publishing ? "active" : Saving ? "disabled" : "");
                        itemBuilder.AddAttribute(21, "DefaultLabel", "Save and Publish");
                        itemBuilder.AddComponentReferenceCapture(22, value => { PublishButton = (SfButtonComponent)value; });
                        itemBuilder.CloseComponent();
                    }));
                    gridBuilder.CloseComponent();

                    // The button stays while Unpublishing is true, so TogglePublish can still
                    // reset it after Content reports unpublished.
                    if (Content.Published || Unpublishing)
                    {
                        gridBuilder.OpenComponent<SfGridItemComponent>(23);
                        gridBuilder.AddAttribute(24, "ChildContent", (RenderFragment)(itemBuilder =>
                        {
                            itemBuilder.OpenComponent<SfButtonComponent>(25);
                            itemBuilder.AddAttribute(26, "OnClickEvent", EventCallback.Factory.Create<MouseEventArgs>(this, TogglePublish));
                            // Marked disabled while a save or publish is running, and shown as
                            // secondary otherwise.
                            itemBuilder.AddAttribute(27, "ButtonClass", Saving || Publishing ? "disabled" : "secondary");
                            itemBuilder.AddAttribute(28, "DefaultLabel", "Unpublish");
                            itemBuilder.AddComponentReferenceCapture(29, value => { UnpublishButton = (SfButtonComponent)value; });
                            itemBuilder.CloseComponent();
                        }));
                        gridBuilder.CloseComponent();
                    }

                    // An empty item fills the auto column and pushes the history and delete
                    // buttons to the far end.
                    gridBuilder.OpenComponent<SfGridItemComponent>(30);
                    gridBuilder.CloseComponent();

                    // Version History and Delete appear only for items that already exist.
                    if (!Content.IsNewItem)
                    {
                        gridBuilder.OpenComponent<SfGridItemComponent>(31);
                        gridBuilder.AddAttribute(32, "ChildContent", (RenderFragment)(itemBuilder =>
                        {
                            itemBuilder.OpenComponent<SfButtonComponent>(33);
                            itemBuilder.AddAttribute(34, "OnClickEvent", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                            {
                                // For a child item, the route uses the root, the parent and the
                                // item ids. For a top-level item, it uses the item's own id as the
                                // root, with null parent and child ids.
                                NavigationManager.NavigateTo(ClientRouteService.VersionsUrl(
                                    Strings.HasValue(ParentId) ? Guid.Parse(RootContentId) : Content.Id.Value,
                                    Strings.HasValue(ParentId) ? (Guid?)Guid.Parse(ParentId) : null,
                                    Strings.HasValue(ParentId) ? Content.Id : null));
                            }));
                            itemBuilder.AddAttribute(35, "DefaultLabel", "Version History");
                            itemBuilder.CloseComponent();
                        }));
                        gridBuilder.CloseComponent();
                        gridBuilder.AddMarkupContent(36, "\r\n            ");
                        gridBuilder.OpenComponent<SfGridItemComponent>(37);
                        gridBuilder.AddAttribute(38, "ChildContent", (RenderFragment)(itemBuilder =>
                        {
                            itemBuilder.OpenComponent<SfButtonComponent>(39);
                            itemBuilder.AddAttribute(40, "OnClickEvent", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                            {
                                // Builds the same three-part route as Version History, but for the
                                // delete page.
                                NavigationManager.NavigateTo(ClientRouteService.DeleteUrl(
                                    Strings.HasValue(ParentId) ? Guid.Parse(RootContentId) : Content.Id.Value,
                                    Strings.HasValue(ParentId) ? (Guid?)Guid.Parse(ParentId) : null,
                                    Strings.HasValue(ParentId) ? Content.Id : null));
                            }));
                            itemBuilder.AddAttribute(41, "ButtonClass", "dangerous");
                            itemBuilder.AddAttribute(42, "DefaultLabel", "Delete");
                            itemBuilder.CloseComponent();
                        }));
                        gridBuilder.CloseComponent();
                    }
                }));
                barBuilder.CloseComponent();
            }));
            builder.CloseComponent();

            // The error row renders only when a message is set. It is inserted as raw markup,
            // which is why Save HTML-encodes the server message before embedding it.
            if (!string.IsNullOrEmpty(errorMessage))
            {
                builder.OpenComponent<SfGridItemComponent>(43);
                builder.AddAttribute(44, "ChildContent", (RenderFragment)(errorBuilder =>
                {
                    errorBuilder.AddContent(45, (MarkupString)errorMessage);
                }));
                builder.CloseComponent();
            }
        }
    }
}
