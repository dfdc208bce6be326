/*
 * Renders an editing form for any DataEntity by reflecting over its public properties that carry
 * an attribute derived from EditableField, drawing one input control per property and, for
 * units-type properties, a nested CsBlockEditor per unit. OnParametersSetAsync rebuilds the
 * FormProperty list only when an entity with a different Id arrives. BuildRenderTree then draws
 * those properties in SortOrder, grouping content and settings fields under separator headings,
 * while reference captures store each rendered control back on its FormProperty. The public
 * methods Validate, ClearListValues, SetValues, PreprocessImages, ProcessFiles and
 * PostprocessImages each handle this level's controls and then recurse into every unit editor's
 * own CsContentProperties. Drag-and-drop reordering arrives from JavaScript through OnDropTop and
 * OnDropBottom, which rewrite the units' SortOrder values and re-render.
 */
using Garmerio.API.Models.Attributes;
using Garmerio.API.Models.Content;
using Garmerio.API.Models.Interfaces;
using Garmerio.API.Models.Requests;
using Garmerio.API.Models.Settings;
using Garmerio.API.Models.User;
using Garmerio.API.Models.User.Role;
using Garmerio.Components.FormInput;
using Garmerio.Components.UI;
using Garmerio.Core.Models;
using Garmerio.Core.Models.Attributes;
using Garmerio.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace Garmerio.Components.Backoffice.Editor
{
    /// <summary>
    /// The markup is built in code in BuildRenderTree rather than from a template, so every element
    /// and component gets a fixed literal sequence number that the diff algorithm uses to match old
    /// and new render output.
    /// </summary>
    public class CsContentProperties : ComponentBase
    {
        #region"Component Parameters"
        /// <summary>
        /// When true, the first render asks the JavaScript helper to make every element matching
        /// "[cs-block-dragbar].draggable" draggable; drops then come back through OnDropTop and
        /// OnDropBottom.
        /// </summary>
        [Parameter]
        public bool AllowDragables { get; set; } = true;

        /// <summary>
        /// Controls whether separators use the "-collapsible" class, whether their headings toggle
        /// their group on click, and whether a separator for a hidden property also gets the "hide"
        /// class.
        /// </summary>
        [Parameter]
        public bool CollapsibleSections { get; set; } = true;
        #endregion

        #region"Injected Services"
        [Inject]
        protected NavigationManager NavigationManager { get; set; }

        [Inject]
        protected IClientRouteService ClientRouteService { get; set; }

        /// <summary>
        /// Supplies the Okta settings, label and help parsing through ParseContentField, and the
        /// current user for content-picker exclusions and role limits.
        /// </summary>
        [Inject]
        protected IStateService StateService { get; set; }

        /// <summary>
        /// Its CurrentUser is what IsHiddenProperty checks for admin rights on AdminOnly
        /// properties.
        /// </summary>
        [Inject]
        protected IDataService DataService { get; set; }

        /// <summary>
        /// Used without awaiting to register draggable and droppable elements, passing a
        /// DotNetObjectReference so the script can call the JSInvokable drop handlers.
        /// </summary>
        [Inject]
        protected IJSRuntime JS { get; set; }
        #endregion

        #region"Child Components"
        /// <summary>
        /// Captured by reference when the picker at the top of BuildRenderTree renders; it is null
        /// until then, and every CsBlockAdd in the units lists receives this same instance.
        /// </summary>
        protected CsBlockAddPicker CsBlockAddPicker { get; set; }
        #endregion

        #region"Private Variables"
        /// <summary>
        /// The entity the current Properties list was built from; OnParametersSetAsync compares its
        /// Id with the incoming Content to decide whether to rebuild.
        /// </summary>
        private DataEntity _oldContent;
        /// <summary>
        /// Id of the separator group being rendered; each following field row gets it as a CSS
        /// class, which is what the collapsible heading's click handler toggles.
        /// </summary>
        private string _groupId = "";
        /// <summary>
        /// Number of content-group rows rendered so far in this pass; zero means the next content
        /// item is the first and gets spacing classes instead of a top line.
        /// </summary>
        private int _contentFieldCount;
        /// <summary>
        /// Same counter as ContentFieldCount, kept for fields marked IsContentSetting.
        /// </summary>
        private int _settingsFieldCount;
        /// <summary>
        /// True right after a content-group separator, so the next content row is drawn without its
        /// own line.
        /// </summary>
        private bool _contentLastWasSection;
        private bool _settingsLastWasSection;
        /// <summary>
        /// Loaded on the first render; until then it is null and the NewPassword field is never
        /// skipped.
        /// </summary>
        private AuthenticationOktaSettings _oktaSettings;
        /// <summary>
        /// Set when the property list has just been rebuilt so that OnAfterRenderAsync triggers
        /// exactly one more render after the new child controls have been captured.
        /// </summary>
        private bool _reRendering;
        #endregion

        #region"Public Variables"
        /// <summary>
        /// The entity being edited; when null nothing is rendered, and only a change of its Id
        /// rebuilds the field list.
        /// </summary>
        [Parameter]
        public DataEntity Content { get; set; }

        /// <summary>
        /// Passed down to rich-text editors, content pickers and nested unit editors.
        /// </summary>
        [Parameter]
        public bool ShowUnpublished { get; set; }

        /// <summary>
        /// Property names to hide, compared case-insensitively with the reflected property name;
        /// hidden rows are still rendered but carry the "hide" class.
        /// </summary>
        [Parameter]
        public string[] HideProperties { get; set; }

        /// <summary>
        /// One entry per editable property of Content, in reflection order; a property's position
        /// in this list is sent to JavaScript as propertyIndex and used by the drop handlers to
        /// look it up again, so the list must not be reordered between render and drop.
        /// </summary>
        public List<FormProperty> Properties = new List<FormProperty>();

        /// <summary>
        /// True only until the first OnParametersSetAsync finishes, whatever Content was at that
        /// time.
        /// </summary>
        private bool _firstLoad = true;
        #endregion

        #region "Properties"
        /// <summary>
        /// Written only in OnParametersSetAsync when an entity with a new Id is received.
        /// </summary>
        private DataEntity OldContent
        {
            get
            {
                return this._oldContent;
            }
            set
            {
                this._oldContent = value;
            }
        }

        /// <summary>
        /// Reset to an empty string at the start of each render and replaced by a fresh id at each
        /// separator.
        /// </summary>
        private string GroupId
        {
            get
            {
                return this._groupId;
            }
            set
            {
                this._groupId = value;
            }
        }

        private int ContentFieldCount
        {
            get
            {
                return this._contentFieldCount;
            }
            set
            {
                this._contentFieldCount = value;
            }
        }

        private int SettingsFieldCount
        {
            get
            {
                return this._settingsFieldCount;
            }
            set
            {
                this._settingsFieldCount = value;
            }
        }

        private bool ContentLastWasSection
        {
            get
            {
                return this._contentLastWasSection;
            }
            set
            {
                this._contentLastWasSection = value;
            }
        }

        private bool SettingsLastWasSection
        {
            get
            {
                return this._settingsLastWasSection;
            }
            set
            {
                this._settingsLastWasSection = value;
            }
        }
        #endregion

        #region "Local Methods"
        /// <summary>
        /// Reads the units collection of Content through the reflected property and copies its
        /// items into a new List&lt;UnitBase&gt;; enumerating through dynamic lets this work
        /// whatever the collection's element type is. The drop handlers change SortOrder on these
        /// items and then re-render.
        /// </summary>
        private List<UnitBase> GetListOfUnits(PropertyInfo property)
        {
            dynamic unitList = property.GetValue(Content);

            List<UnitBase> unitBaseList = new List<UnitBase>();
            foreach (dynamic u in unitList)
            {
                unitBaseList.Add(u);
            }

            return unitBaseList;
        }
        #endregion

        #region"Child Callbacks"
        /// <summary>
        /// Called by a CsBlockEditor through its OnDeleteUnit callback; removes the unit from the
        /// entity's collection, forgets its editor and re-renders.
        /// </summary>
        protected async Task DeleteUnit(CsBlockEditor unitEditor)
        {
            Console.WriteLine("DELETE " + unitEditor.Content.Id.ToString());
            var contentList = unitEditor.Property.Property.GetValue(Content);
            // The collection type is only known at runtime, so its Remove method is looked up and
            // invoked by reflection with the unit object the editor holds.
            unitEditor.Property.Property.PropertyType.GetMethod("Remove").Invoke(contentList, new object[] { unitEditor.Content });
            // Dropping the editor from UnitControls matters because Validate, SetValues and the
            // image and file passes walk UnitControls.Values and would otherwise still recurse
            // into the deleted unit.
            unitEditor.Property.UnitControls.Remove(unitEditor.Content.Id.ToString());
            // Writes the same collection instance back to the property after the removal.
            unitEditor.Property.Property.SetValue(Content, contentList);
            this.StateHasChanged();
            await Task.FromResult(0);
        }

        /// <summary>
        /// Called from JavaScript when a unit is dropped on another unit's top divider; it places
        /// the dragged unit directly before the drop target and renumbers SortOrder from zero.
        /// Example: A=0, B=1, C=2, D=3 with D dropped on B's top gives A=0, D=1, B=2, C=3, because
        /// A takes 0, reaching B assigns D 1 and then B 2, C takes 3, and D is skipped when its own
        /// turn comes.
        /// </summary>
        [JSInvokable]
        public void OnDropTop(string dragElementId, string dropElementId, string propertyIndex)
        {
            // propertyIndex is the position in Properties that RenderField passed to the script as
            // a string.
            var property = Properties[Int32.Parse(propertyIndex)].Property;

            // TrimStart removes any leading 'w' characters and Left keeps only the first 32
            // characters, which Guid.Parse must be able to read as a GUID written without hyphens;
            // suffixes such as "-top-divider" that RenderField adds to divider ids fall outside
            // those 32 characters.
            Guid dragUnitId = Guid.Parse(Halide.Strings.Left(dragElementId.TrimStart('w'), 32));
            Guid dropUnitId = Guid.Parse(Halide.Strings.Left(dropElementId.TrimStart('w'), 32));

            if (Halide.Strings.HasValue(dragElementId) && Halide.Strings.HasValue(dropElementId))
            {
                List<UnitBase> unitList = GetListOfUnits(property);
                int idx = 0;

                // OrderBy sorts its whole source before yielding the first item, so the SortOrder
                // values rewritten inside this loop do not change the order being walked.
                foreach (var unit in unitList.OrderBy(u => u.SortOrder))
                {
                    if (unit.Id == dropUnitId)
                    {
                        // Matching by Id with Where, rather than by the loop variable, writes the
                        // new index onto every list entry carrying that Id.
                        foreach (var di in unitList.Where(u => u.Id == dragUnitId))
                        {
                            di.SortOrder = idx;
                        }

                        idx++;
                    }

                    // The dragged unit is skipped in its old place because it was already numbered
                    // when the loop reached the drop target.
                    if (unit.Id != dragUnitId)
                    {
                        foreach (var un in unitList.Where(u => u.Id == unit.Id))
                        {
                            un.SortOrder = idx;
                        }

                        idx++;
                    }
                }

                StateHasChanged();
            }
        }

        /// <summary>
        /// Mirror of OnDropTop that places the dragged unit directly after the drop target.
        /// Example: A=0, B=1, C=2, D=3 with A dropped on C's bottom gives B=0, C=1, A=2, D=3,
        /// because A is skipped, B takes 0, reaching C numbers C 1 and A 2, and D takes 3.
        /// </summary>
        [JSInvokable]
        public void OnDropBottom(string dragElementId, string dropElementId, string propertyIndex)
        {
            var property = Properties[Int32.Parse(propertyIndex)].Property;

            Guid dragUnitId = Guid.Parse(Halide.Strings.Left(dragElementId.TrimStart('w'), 32));
            Guid dropUnitId = Guid.Parse(Halide.Strings.Left(dropElementId.TrimStart('w'), 32));

            if (Halide.Strings.HasValue(dragElementId) && Halide.Strings.HasValue(dropElementId))
            {
                List<UnitBase> unitList = GetListOfUnits(property);
                int idx = 0;

                foreach (var unit in unitList.OrderBy(u => u.SortOrder))
                {
                    // The drop target and the dragged unit are both numbered here, target first,
                    // which is why the general branch below skips both of them.
                    if (unit.Id == dropUnitId)
                    {
                        foreach (var uo in unitList.Where(u => u.Id == dropUnitId))
                        {
                            uo.SortOrder = idx;
                        }
                        idx++;

                        foreach (var ud in unitList.Where(u => u.Id == dragUnitId))
                        {
                            ud.SortOrder = idx;
                        }
                        idx++;
                    }

                    if (unit.Id != dragUnitId && unit.Id != dropUnitId)
                    {
                        foreach (var un in unitList.Where(u => u.Id == unit.Id))
                        {
                            un.SortOrder = idx;
                        }
                        idx++;
                    }
                }

                StateHasChanged();
            }
        }

        /// <summary>
        /// Callback from the picker; Item1 and Item2 are passed on as the drag and drop element ids
        /// and Item3 as the property index, while Item4 chooses placement after the drop target
        /// (true) or before it (false).
        /// </summary>
        public void UnitAdded(Tuple<string, string, string, bool> data)
        {
            // Renders before reordering; the drop handler renders again once the SortOrder values
            // are set.
            this.StateHasChanged();
            if (data.Item4)
            {
                OnDropBottom(data.Item1, data.Item2, data.Item3);
            }
            else
            {
                OnDropTop(data.Item1, data.Item2, data.Item3);
            }
        }
        #endregion

        #region"Public Functions"
        /// <summary>
        /// Collapses the add-unit picker and clears its expanded items; when called from
        /// OnInitializedAsync no render has happened yet, the picker reference is still null, and
        /// nothing changes.
        /// </summary>
        public async Task ResetNewPage()
        {
            if (CsBlockAddPicker is not null)
            {
                CsBlockAddPicker.AddUnitIsExpanded = false;
                CsBlockAddPicker.ExpandedItems = new();
            }

            await Task.FromResult(0);
        }
        
        /// <summary>
        /// Lets a parent force a re-render, for example after changing Content fields in place.
        /// </summary>
        public void Refresh()
        {
            StateHasChanged();
        }

        /// <summary>
        /// Runs Validate on every captured control at this level and then on every nested unit
        /// editor's form, and returns true only if all of them pass.
        /// </summary>
        public async Task<bool> Validate()
        {
            bool valid = true;

            foreach (var prop in Properties.Where(p => p.Control is not null))
            {
                // Each control is awaited before its result is combined, so every control
                // validates and can show its own message even after an earlier one has failed.
                var childValid = await prop.Control.Validate();
                // The non-short-circuit & keeps valid false once any child returns false: true &
                // false gives false, and later trues cannot restore it.
                valid = childValid & valid;
            }

            // Unit editors are reached through the UnitControls dictionary of each units-type
            // property, so only units that were rendered and captured are validated.
            foreach (var unitEditor in Properties.Where(p => p.Attributes is UnitsField).SelectMany(p => p.UnitControls.Values))
            {
                var childValid = await unitEditor.ContentProperties.Validate();
                valid = childValid & valid;
            }

            return valid;
        }

        /// <summary>
        /// Clears all list-type propertties.  Called before values are set, so that all values are fresh on a new GET.
        /// That will make sure that removed items are removed. 
        /// </summary>
        public void ClearListValues(DataEntity content)
        {
            // Only properties that have a rendered control are cleared, so a list property whose
            // control never rendered keeps its items.
            foreach (var prop in Properties.Where(p => p.Control is not null))
            {
                // Only properties whose generic type definition is EntityList, PropertyList or
                // PointerList count as list wrappers; plain arrays and other generics are left
                // alone.
                if (prop.Property.PropertyType.IsGenericType &&
                    new Type[] { typeof(EntityList<>), typeof(PropertyList<>), typeof(PointerList<>) }
                    .Contains(prop.Property.PropertyType.GetGenericTypeDefinition()))
                {
                    // Clear is invoked by reflection on the wrapper object read from the given
                    // entity; this has to come before SetValues because SetValues appends picker
                    // selections with Add rather than replacing the list.
                    prop.Property.PropertyType.GetMethod("Clear").Invoke(prop.Property.GetValue(content), new object[0]);
                }
            }

            // Each unit editor clears the lists of its own unit entity, not of this component's
            // Content.
            foreach (var unitEditor in Properties.Where(p => p.Attributes is UnitsField).SelectMany(p => p.UnitControls.Values))
            {
                unitEditor.ContentProperties.ClearListValues(unitEditor.Content);
            }
        }

        /// <summary>
        /// Copies each captured control's Value into the matching property of the given entity by
        /// reflection, choosing the conversion by the property's type, then repeats the copy for
        /// every nested unit editor against that unit's entity.
        /// </summary>
        public void SetValues(DataEntity content)
        {
            foreach (var prop in Properties.Where(p => p.Control is not null))
            {
                // Controls without a public Value property are skipped entirely, so their
                // properties keep whatever the entity already held.
                var valueProperty = prop.Control.GetType().GetProperty("Value");
                if (valueProperty is not null)
                {
                    var value = valueProperty.GetValue(prop.Control);
                    var valueType = value?.GetType();

                    // Single-item wrappers (EntityItem, PropertyItem, PointerItem) are written
                    // through their Entity property rather than by replacing the wrapper.
                    var isObject =
                        prop.Property.PropertyType.IsGenericType &&
                        new Type[]
                            { typeof(EntityItem<>), typeof(PropertyItem<>), typeof(PointerItem<>) }
                            .Contains(prop.Property.PropertyType.GetGenericTypeDefinition());

                    // List wrappers (EntityList, PropertyList, PointerList) receive items one by
                    // one through their Add method.
                    var isObjectList =
                        prop.Property.PropertyType.IsGenericType &&
                        new Type[]
                            { typeof(EntityList<>), typeof(PropertyList<>), typeof(PointerList<>) }
                            .Contains(prop.Property.PropertyType.GetGenericTypeDefinition());

                    if (isObject || isObjectList)
                    {
                        // Content pickers return a List<DataEntity> even for single-item fields,
                        // so only its first element is stored; an empty list stores null through
                        // FirstOrDefault.
                        if (isObject &&
                            (
                                valueType == typeof(List<DataEntity>) ||
                                valueType == typeof(DataEntity) ||
                                valueType.IsSubclassOf(typeof(DataEntity))
                            )
                        )
                        {
                            prop.Property.PropertyType.GetProperty("Entity")
                                .SetValue(
                                    prop.Instance(content),
                                    valueType == typeof(List<DataEntity>)
                                        ? ((List<DataEntity>)value).FirstOrDefault()
                                        : value
                                );
                        }

                        // Only a List<DataEntity> value fills a list wrapper; any other value type
                        // leaves the list as ClearListValues left it.
                        if (isObjectList && valueType == typeof(List<DataEntity>))
                        {
                            // Looks up Add by its parameter type, the wrapper's single generic
                            // argument, so the overload that takes one item is chosen.
                            var addMethod =
                                prop.Property.PropertyType
                                .GetMethod(
                                    "Add", 
                                    new Type[] 
                                    { 
                                        prop.Property.PropertyType.GetGenericArguments()[0] 
                                    }
                                );
                            foreach (var de in (List<DataEntity>)value)
                            {
                                addMethod.Invoke(prop.Instance(content), new[] { de });
                            }
                        }
                    }
                    else
                    {
                        // A null control value clears the property whatever its type.
                        if (value is null)
                        {
                            prop.Property.SetValue(content, null);
                        }
                        else if (prop.Property.PropertyType.IsArray)
                        {
                            // An array value is copied into a new array of the property's own
                            // element type, since the control's array and the property's array can
                            // have different static element types.
                            if (value.GetType().IsArray)
                            {
                                // Here we're going to simply copy the array over.  It is statically typed, so 
                                // we have to brute force it.
                                int size = (int)value.GetType().GetProperty("Length").GetValue(value);
                                Array targetArray = Array.CreateInstance(prop.Property.PropertyType.GetElementType(), size);
                                Array.Copy((Array)value, targetArray, size);
                                prop.Property.SetValue(content, targetArray);
                            }
                            else
                            {
                                // Single object assigned directly to an array.  Probably just a tag or something that
                                // works off a list.  Just copy it as an array.
                                var array = Array.CreateInstance(prop.Property.PropertyType.GetElementType(), 1);
                                array.SetValue(value, 0);
                                prop.Property.SetValue(content, array);
                            }
                        }
                        else if (prop.Property.PropertyType.IsGenericType &&
                                prop.Property.PropertyType.GetGenericTypeDefinition() == typeof(Nullable<>))
                        {
                            // Nullable properties are converted to their underlying type; for
                            // example a control value of 3.0 for an int? property becomes 3, and
                            // 2.5 becomes 2 because Convert rounds half to even.
                            Type underlyingType = Nullable.GetUnderlyingType(prop.Property.PropertyType);
                            prop.Property.SetValue(content, Convert.ChangeType(value, underlyingType));

                        }
                        else
                        {
                            // All other properties go through Convert.ChangeType to the property
                            // type, for example the string "12" for an int property becomes 12.
                            object convertValue = value;

                            // Some controls will return an array - we only want a single item from this.
                            if (value.GetType().IsArray)
                            {
                                // An empty array leaves convertValue null, which
                                // Convert.ChangeType returns as null for reference target types
                                // and refuses for value types.
                                convertValue = null;

                                // Takes the first element and stops; a value of {5, 7} for an int
                                // property stores 5.
                                foreach (var v in (dynamic)value)
                                {
                                    convertValue = v;
                                    break;
                                }
                            }

                            prop.Property.SetValue(content, Convert.ChangeType(convertValue, prop.Property.PropertyType));
                        }
                    }
                }
            }

            // Runs after this level's properties so each nested unit form writes into its own unit
            // entity.
            foreach (var unitEditor in Properties.Where(p => p.Attributes is UnitsField).SelectMany(p => p.UnitControls.Values))
            {
                unitEditor.ContentProperties.SetValues(unitEditor.Content);
            }
        }

        /// <summary>
        /// Turns each image cropper's state into the PropertyItem&lt;ContentImage&gt; entity on the
        /// given entity before it is sent; a Deleted status clears the image and the cropper's
        /// default URL, any other status except None stores a new ContentImage with the file name,
        /// the bytes and the crop rectangle.
        /// </summary>
        public void PreprocessImages(DataEntity content)
        {
            foreach (FormProperty property in Properties.Where(p => p.Control is CsImageCropper))
            {
                var oldValue = property.Property.GetValue(content);
                var value = property.Control as CsImageCropper;
                // Only a non-null PropertyItem<ContentImage> wrapper is updated; other property
                // shapes for an image field are left untouched.
                if (oldValue is not null)
                {
                    if (oldValue is PropertyItem<ContentImage> imagePropItem)
                    {
                        // None leaves the current image entity as it is.
                        if (value.Status != CsImageCropper.CropperStatus.None)
                        {
                            if (value.Status == CsImageCropper.CropperStatus.Deleted)
                            {
                                imagePropItem.Entity = null;
                                value.DefaultImageUrl = string.Empty;
                            }
                            else
                            {
                                // ImageCrop holds left, top, width and height in that order, all
                                // taken from the cropper's natural-size crop mask values.
                                imagePropItem.Entity = new ContentImage()
                                {
                                    Filename = value.FileName,
                                    ImageCrop = new int[]
                                    {
                                        value.ImageCropInfo.NaturalCropMaskLeft,
                                        value.ImageCropInfo.NaturalCropMaskTop,
                                        value.ImageCropInfo.NaturalCropMaskWidth,
                                        value.ImageCropInfo.NaturalCropMaskHeight
                                    },
                                    FileData = value.ImageSourceBytes
                                };
                            }
                        }
                    }
                }
            }

            // Nested unit editors prepare their own images against their own unit entities.
            foreach (var unitEditor in Properties.Where(p => p.Attributes is UnitsField).SelectMany(p => p.UnitControls.Values))
            {
                unitEditor.ContentProperties.PreprocessImages(unitEditor.Content);
            }
        }

        /// <summary>
        /// For each image cropper whose PropertyItem&lt;ContentImage&gt; holds an entity, points
        /// the cropper's default URL at that entity's Url and reverts the cropper so it shows that
        /// stored image, then does the same inside every nested unit editor.
        /// </summary>
        public async Task PostprocessImages(DataEntity content)
        {
            foreach (FormProperty property in Properties.Where(p => p.Control is CsImageCropper))
            {
                var oldValue = property.Property.GetValue(content);
                var value = property.Control as CsImageCropper;
                if (oldValue is not null)
                {
                    if (oldValue is PropertyItem<ContentImage> imagePropItem)
                    {
                        // With no entity, as after a Deleted status in PreprocessImages, the
                        // cropper is left as it is.
                        if (imagePropItem.Entity is not null)
                        {
                            value.DefaultImageUrl = imagePropItem.Entity.Url;
                            await value.Revert();
                        }
                    }
                }
            }

            foreach (var unitEditor in Properties.Where(p => p.Attributes is UnitsField).SelectMany(p => p.UnitControls.Values))
            {
                await unitEditor.ContentProperties.PostprocessImages(unitEditor.Content);
            }
        }

        /// <summary>
        /// Writes upload controls' chosen files into PropertyItem&lt;ContentFile&gt; or
        /// PropertyList&lt;ContentFile&gt; properties of the given entity, then repeats for every
        /// nested unit editor.
        /// </summary>
        public void ProcessFiles(DataEntity content)
        {
            foreach (FormProperty property in Properties.Where(p => p.Control is CsUpload))
            {
                var oldValue = property.Property.GetValue(content);
                if (oldValue is not null)
                {
                    var cs = property.Control as CsUpload;

                    // The property changes only when new bytes were picked or the control started
                    // with no existing files; an upload that showed existing files and received
                    // nothing new keeps the stored value. Example: no initial files and no bytes
                    // sets a single item's Entity to null.
                    if (cs.FileSourceBytes.Count > 0 || cs.InitialFiles == null || cs.InitialFiles.Count == 0)
                    {
                        if (oldValue is PropertyItem<ContentFile> filePropItem)
                        {
                            // A single-item property takes the first chosen file, or null when
                            // none was picked.
                            filePropItem.Entity = cs.FileSourceBytes.Count == 0
                                ? null
                                : new ContentFile()
                                {
                                    Filename = cs.FileList.First().Name,
                                    FileData = cs.FileSourceBytes.First()
                                };
                        }
                        else if (oldValue is PropertyList<ContentFile> fileList)
                        {
                            // The list is rebuilt from scratch, pairing FileList and
                            // FileSourceBytes by index, so both must hold the same files in the
                            // same order.
                            fileList.Clear();
                            for (int i = 0; i < cs.FileSourceBytes.Count; i++)
                            {
                                fileList.Add(new ContentFile()
                                {
                                    Filename = cs.FileList.ElementAt(i).Name,
                                    FileData = cs.FileSourceBytes.ElementAt(i)
                                });
                            }
                        }
                    }
                }
            }

            foreach (var unitEditor in Properties.Where(p => p.Attributes is UnitsField).SelectMany(p => p.UnitControls.Values))
            {
                unitEditor.ContentProperties.ProcessFiles(unitEditor.Content);
            }
        }
        #endregion

        #region"Life Cycle"
        /// <summary>
        /// On the first render loads the Okta settings, starts the draggable script without
        /// awaiting it, and renders again so the loaded settings take effect; later renders trigger
        /// one extra render only when the property list was just rebuilt.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool isFirstRender)
        {
            await base.OnAfterRenderAsync(isFirstRender); 

            if (isFirstRender)
            {
                // BuildRenderTree reads these settings to decide whether to skip the NewPassword
                // field for members.
                this._oktaSettings = await StateService.GetSetting<AuthenticationOktaSettings>();

                if (this.AllowDragables)
                {
                    JS.InvokeVoidAsync("JsHelpers.startDraggableUnits", "[cs-block-dragbar].draggable");
                }
                this.StateHasChanged();
            }
            else if (_reRendering)
            {
                // The flag is cleared before StateHasChanged, otherwise every render would request
                // another one without end.
                _reRendering = false;
                this.StateHasChanged();
            }
        }

        /// <summary>
        /// Rebuilds Properties only for a first entity or one with a different Id; a new instance
        /// with the same Id keeps the existing FormProperty objects and captured controls, so
        /// controls keep showing the user's unsaved values.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            await base.OnParametersSetAsync();

            if (Content is not null)
            {
                if (OldContent is null || Content.Id != OldContent.Id)
                {
                    OldContent = Content;

                    // Clearing also drops every captured control and unit editor reference;
                    // RenderField recaptures them on the next render.
                    this.Properties.Clear();

                    // IsSubclassOf is strict, so a property marked with EditableField itself
                    // rather than a derived attribute is not shown.
                    foreach (var property in ((object)this.Content).GetType().GetProperties().Where(p => p.GetCustomAttributes().Any(a => a.GetType().IsSubclassOf(typeof(EditableField)))))
                    {
                        // When a property carries several such attributes, only the first one
                        // returned by reflection is used.
                        EditableField attributes = (EditableField)property.GetCustomAttributes().First(a => a.GetType().IsSubclassOf(typeof(EditableField)));

                        Dictionary<string, CsBlockEditor> unitControls = new Dictionary<string, CsBlockEditor>();

                        // For units-type properties the dictionary is seeded with each unit's Id
                        // as key and a null editor; the reference capture in RenderField fills in
                        // the editor.
                        if (attributes is UnitsField)
                        {
                            dynamic unitCollection = property.GetValue(Content);
                            if (unitCollection != null)
                            {
                                foreach (UnitBase unit in unitCollection)
                                {
                                    // These blocks can start off collapsed - unless it's the first time
                                    // the page is loaded.  That way, we don't clobber anything that the 
                                    // editor has already open and messed with.
                                    if (_firstLoad)
                                    {
                                        // Only while _firstLoad is true is each unit set to
                                        // collapsed; later entity changes leave Expanded as it is.
                                        unit.Expanded = false;
                                    }
                                    // Dictionary.Add throws on a duplicate key, so two units with
                                    // the same Id in one collection stop the rebuild.
                                    unitControls.Add(unit.Id.ToString(), null);
                                }
                            }
                        }

                        Properties.Add(new FormProperty() { 
                            UnitControls = unitControls,
                            Property = property,
                            Attributes = attributes,
                            Required = property.GetCustomAttribute<Required>() is not null
                        });
                    }

                    // Asks OnAfterRenderAsync for one more render so the new controls can be
                    // rendered with their captured references.
                    _reRendering = true;

                    StateHasChanged();
                }
            }

            // Cleared even when Content is null, so units are collapsed only if an entity arrived
            // on the very first parameter set.
            _firstLoad = false;
        }

        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();

            await ResetNewPage();
        }
        #endregion

        #region"Rendering"
        /// <summary>
        /// Resets the per-render layout state, renders the shared add-unit picker, then renders
        /// each property in Attributes.SortOrder with a separator before it when it defines a label
        /// or description; ties in SortOrder keep Properties order because OrderBy is stable.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (Content is null)
            {
                return;
            }

            // These counters and flags are rebuilt from scratch on every render, so the spacing
            // classes depend only on the order of this pass.
            GroupId = "";
            ContentFieldCount = 0;
            SettingsFieldCount = 0;
            ContentLastWasSection = false;
            SettingsLastWasSection = false;

            builder.AddContent(0, "    ");
            builder.OpenComponent<CsBlockAddPicker>(1);
            builder.AddAttribute(2, "CurrentCategory", "Text");
            // The picker reports a chosen unit type back through UnitAdded, which reorders the new
            // unit into place.
            builder.AddAttribute(3, "UnitAdded", EventCallback.Factory.Create<Tuple<string, string, string, bool>>(this, UnitAdded));
            builder.AddAttribute(4, "Content", Content);
            builder.AddComponentReferenceCapture(5, value => CsBlockAddPicker = (CsBlockAddPicker)value);
            builder.CloseComponent();
            builder.AddMarkupContent(6, "\r\n");

            foreach (var property in Properties.OrderBy(p => p.Attributes.SortOrder))
            {
                // Passwords are managed by Okta when it is in use.
                if (Content is Member && _oktaSettings is not null && _oktaSettings.UseOkta && property.Property.Name == "NewPassword")
                {
                    continue;
                }

                // Hidden rows are rendered with a "hide" class rather than left out, so their
                // controls still exist for Validate and SetValues.
                bool hidden = IsHiddenProperty(property);
                // The lambdas passed as ChildContent run later, when the child component renders,
                // so they use this local copy rather than GroupId, which later separators
                // overwrite.
                string groupId = GroupId;
                // Properties marked IsContentSetting are laid out in the settings group; all
                // others in the content group, each with its own counters.
                string group = property.Property.GetCustomAttribute<IsContentSetting>() is not null ? "settings-group" : "content-group";

                if (Halide.Strings.HasValue(property.Attributes.SeparatorLabel) || Halide.Strings.HasValue(property.Attributes.SeparatorDescription))
                {
                    // A new random group id is made at each separator on each render, so the
                    // classes tying rows to their heading are regenerated every pass.
                    GroupId = Halide.Strings.GuidToId(Guid.NewGuid());
                    groupId = GroupId;

                    builder.AddContent(7, "            ");
                    builder.OpenComponent<CsGridItem>(8);
                    // Example: a visible Title property opening the content group while
                    // CollapsibleSections is on and no content field has been drawn gives
                    // "new-section separator-title no-line content-group no-space".
                    builder.AddAttribute(9, "CssClass",
                        "new-section" +
                        (CollapsibleSections && hidden ? " hide" : "") +
                        " separator-" + property.Property.Name.ToLower() +
                        " no-line " + group +
                        (group == "content-group" && ContentFieldCount == 0 ? " no-space" : "") +
                        (group == "settings-group" && SettingsFieldCount == 0 ? " no-space" : ""));
                    builder.AddAttribute(10, "ChildContent", (RenderFragment)(b => RenderSeparator(b, property, groupId)));
                    builder.CloseComponent();
                    builder.AddMarkupContent(69, "\r\n");

                    // Records that the next row in this group follows a separator so it is drawn
                    // without a line.
                    if (group == "content-group")
                    {
                        ContentLastWasSection = true;
                    }
                    else if (group == "settings-group")
                    {
                        SettingsLastWasSection = true;
                    }
                }

                // The exact type check means only ContentPickerField itself, not a subclass, spans
                // the full grid width from column 1 to -1.
                bool isContentPicker = property.Attributes.GetType() == typeof(ContentPickerField);

                builder.AddContent(70, "        ");
                builder.OpenComponent<CsGridItem>(71);
                builder.AddAttribute(72, "TabpColStart", isContentPicker ? "1" : "");
                builder.AddAttribute(73, "TabpColEnd", isContentPicker ? "-1" : "");
                // Example: the first content field Title with no separator before it and an empty
                // group id gives " editor-row field-title content-group no-line add-space"; a row
                // directly after a content separator gets " no-line" instead.
                builder.AddAttribute(74, "CssClass",
                    groupId + " editor-row field-" + property.Property.Name.ToLower() + " " + group +
                    (group == "content-group" && !ContentLastWasSection && ContentFieldCount == 0
                        ? " no-line add-space"
                        : group == "content-group" && ContentLastWasSection ? " no-line" : "") +
                    (group == "settings-group" && !SettingsLastWasSection && SettingsFieldCount == 0
                        ? " no-line add-space"
                        : group == "settings-group" && SettingsLastWasSection ? " no-line" : "") +
                    (hidden ? " hide" : ""));
                builder.AddAttribute(75, "ChildContent", (RenderFragment)(b => RenderField(b, property)));
                builder.CloseComponent();
                builder.AddMarkupContent(370, "\r\n");

                // Counting happens after the row is emitted, so the classes above see the counts
                // of earlier rows only.
                if (group == "content-group")
                {
                    ContentFieldCount++;
                    ContentLastWasSection = false;
                }
                else if (group == "settings-group")
                {
                    SettingsFieldCount++;
                    SettingsLastWasSection = false;
                }
            }
        }

        /// <summary>
        /// A property is hidden when listed in HideProperties, or when it has AdminOnly and the
        /// current user is neither super admin nor in any role marked Administrator; with no user
        /// or no roles an AdminOnly property is hidden.
        /// </summary>
        private bool IsHiddenProperty(FormProperty property)
        {
            if (HideProperties is not null && HideProperties.Any(p => p.ToLower() == property.Property.Name.ToLower()))
            {
                return true;
            }

            // Properties without AdminOnly are visible to everyone unless listed in
            // HideProperties.
            if (property.Property.GetCustomAttribute<AdminOnly>() is null)
            {
                return false;
            }

            var user = DataService.CurrentUser as Garmerio.API.Models.User.User;
            if (user is null || user.Roles is null)
            {
                return true;
            }

            return !user.SuperAdmin && !user.Roles.Any(r => ((UserRole)r).Administrator);
        }

        /// <summary>
        /// Draws a separator block: the class is "editor-separator" or
        /// "editor-separator-collapsible" plus " units" for units fields, followed by the label row
        /// if a label exists and the description paragraph if one exists.
        /// </summary>
        private void RenderSeparator(RenderTreeBuilder builder, FormProperty property, string groupId)
        {
            builder.AddMarkupContent(11, "\r\n                ");
            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "editor-separator" + (CollapsibleSections ? "-collapsible" : "") + (property.Attributes is UnitsField ? " units" : ""));
            builder.AddMarkupContent(14, "\r\n");

            if (Halide.Strings.HasValue(property.Attributes.SeparatorLabel))
            {
                // The two branches differ only in the label renderer; the collapsible one adds a
                // click handler bound to this group's id.
                if (CollapsibleSections)
                {
                    builder.AddContent(15, "                            ");
                    builder.OpenComponent<CsGrid>(16);
                    builder.AddAttribute(17, "CssClass", "separator");
                    builder.AddAttribute(18, "Cols", "minmax(0, max-content) auto");
                    builder.AddAttribute(19, "ColGap", "0.5rem");
                    builder.AddAttribute(20, "ChildContent", (RenderFragment)(b => RenderCollapsibleSeparatorLabel(b, property, groupId)));
                    builder.CloseComponent();
                    builder.AddMarkupContent(41, "\r\n");
                }
                else
                {
                    builder.AddContent(42, "                            ");
                    builder.OpenComponent<CsGrid>(43);
                    builder.AddAttribute(44, "CssClass", "separator");
                    builder.AddAttribute(45, "Cols", "minmax(0, max-content) auto");
                    builder.AddAttribute(46, "ColGap", "0.5rem");
                    builder.AddAttribute(47, "ChildContent", (RenderFragment)(b => RenderSeparatorLabel(b, property)));
                    builder.CloseComponent();
                    builder.AddMarkupContent(62, "\r\n");
                }
            }

            if (Halide.Strings.HasValue(property.Attributes.SeparatorDescription))
            {
                builder.AddContent(63, "                        ");
                builder.OpenElement(64, "p");
                // The description is cast to MarkupString, so it is inserted as HTML markup rather
                // than as encoded text.
                builder.AddContent(65, (MarkupString)property.Attributes.SeparatorDescription);
                builder.CloseElement();
                builder.AddMarkupContent(66, "\r\n");
            }

            builder.AddContent(67, "                ");
            builder.CloseElement();
            builder.AddMarkupContent(68, "\r\n            ");
        }

        /// <summary>
        /// Renders the heading and horizontal rule for a collapsible separator; clicking the
        /// heading toggles "hide" on every element with the group's class and rotates the chevron,
        /// which starts rotated by 90 degrees.
        /// </summary>
        private void RenderCollapsibleSeparatorLabel(RenderTreeBuilder builder, FormProperty property, string groupId)
        {
            builder.AddMarkupContent(21, "\r\n                                ");
            builder.OpenComponent<CsGridItem>(22);
            builder.AddAttribute(23, "VerticalAlignItems", "center");
            builder.AddAttribute(24, "ChildContent", (RenderFragment)(b =>
            {
                b.AddMarkupContent(25, "\r\n                                    ");
                b.OpenElement(26, "h5");
                // The handler targets the class the field rows got from their groupId and the icon
                // id built just below, so both ids must come from the same groupId value.
                b.AddAttribute(27, "onclick", "CoreHelpers.toggleClassBySelector('." + groupId + "', 'hide'); CoreHelpers.toggleClass('" + groupId + "-disclosure', 'fa-rotate-90');");
                b.OpenElement(28, "span");
                b.AddAttribute(29, "class", "disclosure");
                b.OpenElement(30, "i");
                b.AddAttribute(31, "id", groupId + "-disclosure");
                b.AddAttribute(32, "class", "fas fa-chevron-right fa-rotate-90");
                b.CloseElement();
                b.CloseElement();
                b.AddContent(33, (MarkupString)property.Attributes.SeparatorLabel);
                b.CloseElement();
                b.AddMarkupContent(34, "\r\n                                ");
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(35, "\r\n                                ");
            builder.OpenComponent<CsGridItem>(36);
            builder.AddAttribute(37, "VerticalAlignItems", "center");
            builder.AddAttribute(38, "ChildContent", (RenderFragment)(b => b.AddMarkupContent(39, "\r\n                                    <hr>\r\n                                ")));
            builder.CloseComponent();
            builder.AddMarkupContent(40, "\r\n                            ");
        }

        /// <summary>
        /// Same layout as the collapsible label but with a plain heading and no click handler.
        /// </summary>
        private void RenderSeparatorLabel(RenderTreeBuilder builder, FormProperty property)
        {
            builder.AddMarkupContent(48, "\r\n                                ");
            builder.OpenComponent<CsGridItem>(49);
            builder.AddAttribute(50, "VerticalAlignItems", "center");
            builder.AddAttribute(51, "ChildContent", (RenderFragment)(b =>
            {
                b.AddMarkupContent(52, "\r\n                                    ");
                b.OpenElement(53, "h5");
                b.AddContent(54, (MarkupString)property.Attributes.SeparatorLabel);
                b.CloseElement();
                b.AddMarkupContent(55, "\r\n                                ");
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(56, "\r\n                                ");
            builder.OpenComponent<CsGridItem>(57);
            builder.AddAttribute(58, "VerticalAlignItems", "center");
            builder.AddAttribute(59, "ChildContent", (RenderFragment)(b => b.AddMarkupContent(60, "\r\n                                    <hr>\r\n                                ")));
            builder.CloseComponent();
            builder.AddMarkupContent(61, "\r\n                            ");
        }

        /// <summary>
        /// Expects a generic property type; GetGenericTypeDefinition throws
        /// InvalidOperationException for a non-generic one, and only FileField and
        /// ContentPickerField properties are checked here.
        /// </summary>
        private bool IsItemProperty(FormProperty property)
        {
            var definition = property.Property.PropertyType.GetGenericTypeDefinition();
            return definition == typeof(PropertyItem<>) || definition == typeof(PointerItem<>) || definition == typeof(EntityItem<>);
        }

        /// <summary>
        /// A type qualifies as an addable unit only if it has a ContentUnit attribute and is the
        /// collection's unit base type or derives from it.
        /// </summary>
        private bool IsApplicableUnitType(Type type, Type unitBaseType)
        {
            var contentUnit = type.GetCustomAttribute<ContentUnit>();
            if (contentUnit is null)
            {
                return false;
            }

            if (type != unitBaseType && !type.IsSubclassOf(unitBaseType))
            {
                return false;
            }

            // A null ApplicableType means any content. A unit whose ApplicableType is the
            // content's type or a base class of it matches; one naming a subclass of it does not.
            return contentUnit.ApplicableType == null ||
                contentUnit.ApplicableType == Content.GetType() ||
                Content.GetType().IsSubclassOf(contentUnit.ApplicableType);
        }

        /// <summary>
        /// Renders the control for one property, choosing it by the exact runtime type of its field
        /// attribute, so a subclass of a listed attribute renders nothing but line breaks. Each
        /// control's Value prefers the live control's own value over the entity's, so re-renders
        /// keep unsaved edits, and each reference capture stores the control on the FormProperty.
        /// </summary>
        private void RenderField(RenderTreeBuilder builder, FormProperty property)
        {
            builder.AddMarkupContent(76, "\r\n");

            var fieldType = property.Attributes.GetType();

            if (fieldType == typeof(TextField))
            {
                var field = (TextField)property.Attributes;
                string slugRootUrl = null;

                // A slug field reads another property of Content, named by SlugRootField, and
                // passes its string form as the root URL; a missing property or null value leaves
                // it null.
                if (Halide.Strings.HasValue(field.SlugRootField))
                {
                    var slugProperty = Content.GetType().GetProperty(field.SlugRootField);
                    if (slugProperty != null && slugProperty.GetValue(Content) != null)
                    {
                        slugRootUrl = slugProperty.GetValue(Content).ToString();
                    }
                }

                builder.AddContent(77, "                ");
                builder.OpenComponent<CsTextbox>(78);
                builder.AddAttribute(79, "Content", Content);
                builder.AddAttribute(80, "FieldName", property.Property.Name);
                builder.AddAttribute(81, "TabpHorizontalLabelColumnWidthRem", field.TabpHorizontalLabelWidthRem);
                builder.AddAttribute(82, "TablHorizontalLabelColumnWidthRem", field.TablHorizontalLabelWidthRem);
                builder.AddAttribute(83, "Value", property.Control is not null ? ((CsTextbox)property.Control).Value : (string)property.Value(Content));
                builder.AddAttribute(84, "Label", StateService.ParseContentField(field.Label));
                builder.AddAttribute(85, "Help", StateService.ParseContentField(field.Description));
                builder.AddAttribute(86, "SlugRootUrl", slugRootUrl);
                builder.AddAttribute(87, "Placeholder", field.Placeholder);
                // A length of 0 means no limit and is passed as an empty string; for example
                // MinLength 3 becomes "3".
                builder.AddAttribute(88, "MinLength", field.MinLength != 0 ? field.MinLength.ToString() : string.Empty);
                builder.AddAttribute(89, "MaxLength", field.MaxLength != 0 ? field.MaxLength.ToString() : string.Empty);
                builder.AddAttribute(90, "Required", property.Required);
                builder.AddAttribute(91, "RequiredText", field.RequiredText);
                builder.AddAttribute(92, "AutoHeight", field.AutoHeight);
                builder.AddAttribute(93, "AllowEnter", field.AllowEnter);
                builder.AddAttribute(94, "NoFrame", field.NoFrame);
                builder.AddAttribute(95, "LabelMode", field.LabelMode);
                builder.AddAttribute(96, "RemSize", field.RemSize);
                builder.AddAttribute(97, "Rows", field.Rows);
                builder.AddAttribute(98, "Autocomplete", field.Autocomplete);
                builder.AddAttribute(99, "Autocorrect", field.Autocorrect);
                builder.AddAttribute(100, "Spellcheck", field.Spellcheck);
                builder.AddAttribute(101, "DefaultValue", field.DefaultValue);
                builder.AddAttribute(102, "Scale", field.Scale);
                builder.AddAttribute(103, "ReadOnly", field.ReadOnly);
                builder.AddAttribute(104, "InputType", field.InputType);
                builder.AddAttribute(105, "ValidationPattern", field.ValidationPattern);
                builder.AddAttribute(106, "ValidationText", field.ValidationText);
                // Keying by the FormProperty keeps each control bound to its property when the
                // order of rendered fields changes.
                builder.SetKey(property);
                builder.AddComponentReferenceCapture(107, value => property.Control = (CsTextbox)value);
                builder.CloseComponent();
                builder.AddMarkupContent(108, "\r\n");
            }
            else if (fieldType == typeof(RichTextField))
            {
                var field = (RichTextField)property.Attributes;

                builder.AddContent(109, "                ");
                builder.OpenComponent<CsRichTextEditor>(110);
                builder.AddAttribute(111, "Content", Content);
                builder.AddAttribute(112, "FieldName", property.Property.Name);
                builder.AddAttribute(113, "TabpHorizontalLabelColumnWidthRem", field.TabpHorizontalLabelWidthRem);
                builder.AddAttribute(114, "TablHorizontalLabelColumnWidthRem", field.TablHorizontalLabelWidthRem);
                builder.AddAttribute(115, "Value", property.Control is not null ? ((CsRichTextEditor)property.Control).Value : (string)property.Value(Content));
                builder.AddAttribute(116, "Label", StateService.ParseContentField(field.Label));
                builder.AddAttribute(117, "Help", StateService.ParseContentField(field.Description));
                builder.AddAttribute(118, "Required", property.Required);
                builder.AddAttribute(119, "RequiredText", field.RequiredText);
                builder.AddAttribute(120, "ToolbarScale", (double?)field.ToolbarScale);
                builder.AddAttribute(121, "SimpleMode", field.SimpleMode);
                builder.AddAttribute(122, "TableMode", field.TableMode);
                // Inside a collapsed unit the rich-text editor starts in click-to-edit mode.
                builder.AddAttribute(123, "ClickToEdit", Content is UnitBase unit && !unit.Expanded);
                builder.AddAttribute(124, "ShowUnpublished", ShowUnpublished);
                builder.SetKey(property);
                builder.AddComponentReferenceCapture(125, value => property.Control = (CsRichTextEditor)value);
                builder.CloseComponent();
                builder.AddMarkupContent(126, "\r\n");
            }
            else if (fieldType == typeof(NumericField))
            {
                var field = (NumericField)property.Attributes;
                double? numericValue = null;
                var rawValue = property.Value(Content);

                if (rawValue != null)
                {
                    // Any stored numeric type is widened to double for the control; for example an
                    // int 7 becomes 7.0, and SetValues converts back to the property type on save.
                    numericValue = (double)Convert.ChangeType(rawValue, typeof(double));
                }

                builder.AddContent(127, "                ");
                builder.OpenComponent<CsNumericInput>(128);
                builder.AddAttribute(129, "Content", Content);
                builder.AddAttribute(130, "FieldName", property.Property.Name);
                builder.AddAttribute(131, "TabpHorizontalLabelColumnWidthRem", field.TabpHorizontalLabelWidthRem);
                builder.AddAttribute(132, "TablHorizontalLabelColumnWidthRem", field.TablHorizontalLabelWidthRem);
                builder.AddAttribute(133, "Value", property.Control is not null ? ((CsNumericInput)property.Control).Value : numericValue);
                builder.AddAttribute(134, "Label", StateService.ParseContentField(field.Label));
                builder.AddAttribute(135, "Help", StateService.ParseContentField(field.Description));
                builder.AddAttribute(136, "Placeholder", field.Placeholder);
                builder.AddAttribute(137, "MinValue", (double?)field.MinValue);
                builder.AddAttribute(138, "MaxValue", (double?)field.MaxValue);
                // A Step of 0 is passed as null.
                builder.AddAttribute(139, "Step", field.Step != 0d ? field.Step : (double?)null);
                builder.AddAttribute(140, "IntegerOnly", field.IntegerOnly);
                builder.AddAttribute(141, "InputType", field.InputType);
                builder.AddAttribute(142, "Required", property.Required);
                builder.AddAttribute(143, "RequiredText", field.RequiredText);
                builder.AddAttribute(144, "NoFrame", field.NoFrame);
                builder.AddAttribute(145, "RemSize", field.RemSize);
                builder.SetKey(property);
                builder.AddComponentReferenceCapture(146, value => property.Control = (CsNumericInput)value);
                builder.CloseComponent();
                builder.AddMarkupContent(147, "\r\n");
            }
            else if (fieldType == typeof(UrlField))
            {
                var field = (UrlField)property.Attributes;

                builder.AddContent(148, "                ");
                builder.OpenComponent<CsTextbox>(149);
                builder.AddAttribute(150, "Content", Content);
                builder.AddAttribute(151, "FieldName", property.Property.Name);
                builder.AddAttribute(152, "TabpHorizontalLabelColumnWidthRem", field.TabpHorizontalLabelWidthRem);
                builder.AddAttribute(153, "TablHorizontalLabelColumnWidthRem", field.TablHorizontalLabelWidthRem);
                builder.AddAttribute(154, "Value", property.Control is not null ? ((CsTextbox)property.Control).Value : (string)property.Value(Content));
                builder.AddAttribute(155, "Label", StateService.ParseContentField(field.Label));
                builder.AddAttribute(156, "Help", StateService.ParseContentField(field.Description));
                builder.AddAttribute(157, "Placeholder", field.Placeholder);
                // A UrlField reuses the textbox with the input type fixed to "url".
                builder.AddAttribute(158, "InputType", "url");
                builder.AddAttribute(159, "Required", property.Required);
                builder.AddAttribute(160, "RequiredText", field.RequiredText);
                builder.AddAttribute(161, "NoFrame", field.NoFrame);
                builder.AddAttribute(162, "RemSize", field.RemSize);
                builder.SetKey(property);
                builder.AddComponentReferenceCapture(163, value => property.Control = (CsTextbox)value);
                builder.CloseComponent();
                builder.AddMarkupContent(164, "\r\n");
            }
            else if (fieldType == typeof(DateField))
            {
                var field = (DateField)property.Attributes;
                DateTime? dateValue = null;
                var rawValue = property.Value(Content);

                if (rawValue != null)
                {
                    // The stored value must be a DateTime or DateTime?; the cast fails for any
                    // other type.
                    dateValue = (DateTime?)rawValue;
                }

                builder.AddContent(165, "                ");
                builder.OpenComponent<CsDatePicker>(166);
                builder.AddAttribute(167, "Content", Content);
                builder.AddAttribute(168, "FieldName", property.Property.Name);
                builder.AddAttribute(169, "TabpHorizontalLabelColumnWidthRem", field.TabpHorizontalLabelWidthRem);
                builder.AddAttribute(170, "TablHorizontalLabelColumnWidthRem", field.TablHorizontalLabelWidthRem);
                builder.AddAttribute(171, "Value", property.Control is not null ? ((CsDatePicker)property.Control).Value : dateValue);
                builder.AddAttribute(172, "Label", StateService.ParseContentField(field.Label));
                builder.AddAttribute(173, "Help", StateService.ParseContentField(field.Description));
                builder.AddAttribute(174, "Placeholder", field.Placeholder);
                builder.AddAttribute(175, "Required", property.Required);
                builder.AddAttribute(176, "RequiredText", field.RequiredText);
                builder.AddAttribute(177, "ShowTimePicker", field.ShowTimePicker);
                builder.SetKey(property);
                builder.AddComponentReferenceCapture(178, value => property.Control = (CsDatePicker)value);
                builder.CloseComponent();
                builder.AddMarkupContent(179, "\r\n");
            }
            else if (fieldType == typeof(TagField))
            {
                var field = (TagField)property.Attributes;
                string[] tags = null;
                var rawValue = property.Value(Content);

                if (rawValue != null)
                {
                    tags = (string[])rawValue;
                }

                builder.AddContent(180, "                ");
                builder.OpenComponent<CsTagInput>(181);
                builder.AddAttribute(182, "Content", Content);
                builder.AddAttribute(183, "FieldName", property.Property.Name);
                builder.AddAttribute(184, "TabpHorizontalLabelColumnWidthRem", field.TabpHorizontalLabelWidthRem);
                builder.AddAttribute(185, "TablHorizontalLabelColumnWidthRem", field.TablHorizontalLabelWidthRem);
                builder.AddAttribute(186, "Value", property.Control is not null ? ((CsTagInput)property.Control).Value : tags);
                builder.AddAttribute(187, "Label", StateService.ParseContentField(field.Label));
                builder.AddAttribute(188, "Help", StateService.ParseContentField(field.Description));
                builder.AddAttribute(189, "Placeholder", field.Placeholder);
                builder.AddAttribute(190, "Required", property.Required);
                builder.AddAttribute(191, "RequiredText", field.RequiredText);
                builder.AddAttribute(192, "MaxItems", field.MaxItems);
                builder.AddAttribute(193, "ContentType", field.ContentType);
                builder.SetKey(property);
                builder.AddComponentReferenceCapture(194, value => property.Control = (CsTagInput)value);
                builder.CloseComponent();
                builder.AddMarkupContent(195, "\r\n");
            }
            else if (fieldType == typeof(CheckboxField))
            {
                var field = (CheckboxField)property.Attributes;

                builder.AddContent(196, "                ");
                builder.OpenComponent<CsCheckbox>(197);
                builder.AddAttribute(198, "Content", Content);
                builder.AddAttribute(199, "FieldName", property.Property.Name);
                builder.AddAttribute(200, "TabpHorizontalLabelColumnWidthRem", field.TabpHorizontalLabelWidthRem);
                builder.AddAttribute(201, "TablHorizontalLabelColumnWidthRem", field.TablHorizontalLabelWidthRem);
                builder.AddAttribute(202, "Value", property.Control is not null ? ((CsCheckbox)property.Control).Value : (bool)property.Value(Content));
                builder.AddAttribute(203, "Label", StateService.ParseContentField(field.Label));
                builder.AddAttribute(204, "Help", StateService.ParseContentField(field.Description));
                builder.AddAttribute(205, "TrueLabel", field.TrueLabel);
                builder.AddAttribute(206, "FalseLabel", field.FalseLabel);
                builder.SetKey(property);
                builder.AddComponentReferenceCapture(207, value => property.Control = (CsCheckbox)value);
                builder.CloseComponent();
                builder.AddMarkupContent(208, "\r\n");
            }
            else if (fieldType == typeof(RadioListField))
            {
                var field = (RadioListField)property.Attributes;
                // Labels and Values are paired by index, and values without a label are dropped;
                // for example Values {1, 2, 3} with Labels {"A", "B"} gives A to 1 and B to 2.
                // Dictionary.Add throws if two labels are equal.
                var values = (object[])field.Values;
                var radios = new Dictionary<string, object>();

                if (values != null && field.Labels != null)
                {
                    for (int i = 0; i < values.Length; i++)
                    {
                        if (field.Labels.Length > i)
                        {
                            radios.Add(field.Labels[i], values[i]);
                        }
                    }
                }

                object[] selected = new object[0];
                var rawValue = property.Value(Content);

                // The current selection is always passed as an object array: an array property's
                // items are copied in, a single value becomes a one-element array, and null
                // becomes an empty array.
                if (rawValue != null)
                {
                    if (property.Property.PropertyType.IsArray)
                    {
                        foreach (object item in (IEnumerable)rawValue)
                        {
                            selected = selected.Append(item).ToArray();
                        }
                    }
                    else
                    {
                        selected = selected.Append(rawValue).ToArray();
                    }
                }

                // Without any label and value pairs no control is rendered, so property.Control
                // stays null and SetValues skips this property.
                if (radios.Count > 0)
                {
                    builder.AddContent(209, "                    ");
                    builder.OpenComponent<CsListInput>(210);
                    builder.AddAttribute(211, "Content", Content);
                    builder.AddAttribute(212, "FieldName", property.Property.Name);
                    builder.AddAttribute(213, "TabpHorizontalLabelColumnWidthRem", field.TabpHorizontalLabelWidthRem);
                    builder.AddAttribute(214, "TablHorizontalLabelColumnWidthRem", field.TablHorizontalLabelWidthRem);
                    builder.AddAttribute(215, "Value", property.Control is not null ? ((CsListInput)property.Control).Value : selected);
                    builder.AddAttribute(216, "Radios", radios);
                    builder.AddAttribute(217, "Label", StateService.ParseContentField(field.Label));
                    builder.AddAttribute(218, "Help", StateService.ParseContentField(field.Description));
                    builder.AddAttribute(219, "Horizontal", field.Horizontal);
                    builder.AddAttribute(220, "Required", property.Required);
                    builder.AddAttribute(221, "RequiredText", field.RequiredText);
                    builder.AddAttribute(222, "Multiselect", field.Multiselect);
                    builder.SetKey(property);
                    builder.AddComponentReferenceCapture(223, value => property.Control = (CsListInput)value);
                    builder.CloseComponent();
                    builder.AddMarkupContent(224, "\r\n");
                }
            }
            else if (fieldType == typeof(ListboxField))
            {
                var field = (ListboxField)property.Attributes;
                var values = (object[])field.Values;
                var options = new List<ListboxOption>();

                if (values != null && field.Labels != null)
                {
                    for (int i = 0; i < values.Length; i++)
                    {
                        if (field.Labels.Length > i)
                        {
                            options.Add(new ListboxOption(field.Labels[i], values[i], 0));
                        }
                    }
                }

                if (options.Count > 0)
                {
                    builder.AddContent(225, "                    ");
                    builder.OpenComponent<CsListbox>(226);
                    builder.AddAttribute(227, "Content", Content);
                    builder.AddAttribute(228, "FieldName", property.Property.Name);
                    builder.AddAttribute(229, "TabpHorizontalLabelColumnWidthRem", field.TabpHorizontalLabelWidthRem);
                    builder.AddAttribute(230, "TablHorizontalLabelColumnWidthRem", field.TablHorizontalLabelWidthRem);
                    builder.AddAttribute(231, "Value", property.Control is not null ? ((CsListbox)property.Control).Value : property.Value(Content));
                    builder.AddAttribute(232, "Options", options);
                    // OptionType is the runtime type of the first option's value, which the
                    // non-empty check above guarantees exists.
                    builder.AddAttribute(233, "OptionType", options.First().Value.GetType());
                    builder.AddAttribute(234, "Label", StateService.ParseContentField(field.Label));
                    builder.AddAttribute(235, "Help", StateService.ParseContentField(field.Description));
                    builder.AddAttribute(236, "Required", property.Required);
                    builder.AddAttribute(237, "RequiredText", field.RequiredText);
                    builder.AddAttribute(238, "SelectText", "Select One");
                    builder.SetKey(property);
                    builder.AddComponentReferenceCapture(239, value => property.Control = (CsListbox)value);
                    builder.CloseComponent();
                    builder.AddMarkupContent(240, "\r\n");
                }
            }
            else if (fieldType == typeof(ColorPickerField))
            {
                var field = (ColorPickerField)property.Attributes;
                var values = (object[])field.Values;
                var colors = new Dictionary<string, string>();

                if (values != null && field.Labels != null)
                {
                    for (int i = 0; i < values.Length; i++)
                    {
                        if (field.Labels.Length > i)
                        {
                            colors.Add(field.Labels[i], values[i].ToString());
                        }
                    }
                }

                // As with radios and list boxes, no colors means no control and no captured
                // reference.
                if (colors.Count > 0)
                {
                    builder.AddContent(241, "                    ");
                    builder.OpenComponent<CsColorPicker>(242);
                    builder.AddAttribute(243, "Content", Content);
                    builder.AddAttribute(244, "FieldName", property.Property.Name);
                    builder.AddAttribute(245, "TabpHorizontalLabelColumnWidthRem", field.TabpHorizontalLabelWidthRem);
                    builder.AddAttribute(246, "TablHorizontalLabelColumnWidthRem", field.TablHorizontalLabelWidthRem);
                    builder.AddAttribute(247, "Value", property.Control is not null ? ((CsColorPicker)property.Control).Value : property.Value(Content)?.ToString());
                    builder.AddAttribute(248, "Options", colors);
                    builder.AddAttribute(249, "ShowNone", field.ShowNone);
                    builder.AddAttribute(250, "Label", StateService.ParseContentField(field.Label));
                    builder.AddAttribute(251, "Help", StateService.ParseContentField(field.Description));
                    builder.AddAttribute(252, "Required", property.Required);
                    builder.AddAttribute(253, "RequiredText", field.RequiredText);
                    builder.SetKey(property);
                    builder.AddComponentReferenceCapture(254, value => property.Control = (CsColorPicker)value);
                    builder.CloseComponent();
                    builder.AddMarkupContent(255, "\r\n");
                }
            }
            else if (fieldType == typeof(FileField))
            {
                var field = (FileField)property.Attributes;

                if (IsItemProperty(property))
                {
                    // The change is made on the attribute object held in this FormProperty, so the
                    // limit of one file stays for later renders.
                    field.MaxFiles = 1;
                }

                var rawValue = property.Value(Content);
                // A list wrapper arrives as List<DataEntity> from FormProperty.Value and each item
                // is cast to Media; anything else non-null is treated as one Media.
                var mediaList = rawValue is List<DataEntity> entities ? entities.Cast<Media>().ToList() : null;
                Media media = rawValue == null || mediaList is not null ? null : (Media)rawValue;

                builder.AddContent(256, "                ");
                builder.OpenComponent<CsUpload>(257);
                builder.AddAttribute(258, "Content", Content);
                builder.AddAttribute(259, "FieldName", property.Property.Name);
                builder.AddAttribute(260, "TabpHorizontalLabelColumnWidthRem", field.TabpHorizontalLabelWidthRem);
                builder.AddAttribute(261, "TablHorizontalLabelColumnWidthRem", field.TablHorizontalLabelWidthRem);
                builder.AddAttribute(262, "Label", StateService.ParseContentField(field.Label));
                builder.AddAttribute(263, "Help", StateService.ParseContentField(field.Description));
                builder.AddAttribute(264, "FileTypes", field.FileTypeExtensions?.ToList());
                builder.AddAttribute(265, "MaxFileSizeMb", field.MaxFileSizeMb);
                builder.AddAttribute(266, "MaxFileCount", field.MaxFiles);
                builder.AddAttribute(267, "Required", property.Required);
                builder.AddAttribute(268, "RequiredText", field.RequiredText);
                // The upload is seeded with name and size pairs for the files already stored; with
                // nothing stored InitialFiles is null, which ProcessFiles treats as having no
                // initial files.
                builder.AddAttribute(269, "InitialFiles",
                    mediaList is not null
                        ? new List<(string, long)>(mediaList.Select(m => (m.Filename, (long)m.FileSize)))
                        : media is null
                            ? null
                            : new List<(string, long)> { (media.Filename, (long)media.FileSize) });
                builder.SetKey(property);
                builder.AddComponentReferenceCapture(270, value => property.Control = (CsUpload)value);
                builder.CloseComponent();
                builder.AddMarkupContent(271, "\r\n");
            }
            else if (fieldType == typeof(ImageField))
            {
                var field = (ImageField)property.Attributes;
                var rawValue = property.Value(Content);
                Media media = rawValue == null ? null : (Media)rawValue;

                builder.AddContent(272, "                ");
                builder.OpenComponent<CsImageCropper>(273);
                builder.AddAttribute(274, "Content", Content);
                builder.AddAttribute(275, "FieldName", property.Property.Name);
                builder.AddAttribute(276, "TabpHorizontalLabelColumnWidthRem", field.TabpHorizontalLabelWidthRem);
                builder.AddAttribute(277, "TablHorizontalLabelColumnWidthRem", field.TablHorizontalLabelWidthRem);
                builder.AddAttribute(278, "Label", StateService.ParseContentField(field.Label));
                builder.AddAttribute(279, "Help", StateService.ParseContentField(field.Description));
                // Once captured, the control's own ImageSource is reused so a pending crop or new
                // image survives re-renders; otherwise the stored media's large size is shown.
                builder.AddAttribute(280, "ImageSource",
                    property.Control is not null
                        ? ((CsImageCropper)property.Control).ImageSource
                        : media is not null ? media.Url + "?size=large" : string.Empty);
                // Cropped media point the original URL at the original size so the crop can be
                // re-edited; uncropped media reuse the large size.
                builder.AddAttribute(281, "OriginalImageUrl",
                    property.Control is not null
                        ? ((CsImageCropper)property.Control).OriginalImageUrl
                        : media is not null && media.ImageCrop != null
                            ? media.Url + "?size=original"
                            : media is not null ? media.Url + "?size=large" : string.Empty);
                builder.AddAttribute(282, "FileTypeExtensions", field.FileTypeExtensions != null ? string.Join(',', field.FileTypeExtensions.ToArray()) : string.Empty);
                builder.AddAttribute(283, "OriginalFileName", media is not null ? media.Filename : string.Empty);
                builder.AddAttribute(284, "MaxFileSizeMb", field.MaxFileSizeMb);
                builder.AddAttribute(285, "RequiredAspectRatio", (double?)field.RequiredAspectRatio);
                // The preview and canvas sizes are fixed in rems here rather than taken from the
                // field attribute.
                builder.AddAttribute(286, "PreviewCanvasWidthRems", 10d);
                builder.AddAttribute(287, "PreviewCanvasHeightRems", 10d);
                builder.AddAttribute(288, "MaxCanvasWidthRems", 21d);
                builder.AddAttribute(289, "MaxCanvasHeightRems", 21d);
                builder.AddAttribute(290, "TabpMaxCanvasWidthRems", 60d);
                builder.AddAttribute(291, "TabpMaxCanvasHeightRems", 30d);
                builder.AddAttribute(292, "EnableCropping", field.EnableCropping);
                builder.AddAttribute(293, "UseSimplePicker", field.UseSimplePicker);
                builder.AddAttribute(294, "Required", property.Required);
                builder.AddAttribute(295, "RequiredText", field.RequiredText);
                builder.SetKey(property);
                builder.AddComponentReferenceCapture(296, value => property.Control = (CsImageCropper)value);
                builder.CloseComponent();
                builder.AddMarkupContent(297, "\r\n");
            }
            else if (fieldType == typeof(ContentPickerField))
            {
                var field = (ContentPickerField)property.Attributes;

                if (IsItemProperty(property))
                {
                    // Single-item properties allow only one pick, set on the stored attribute
                    // object as with files.
                    field.MaxItems = 1;
                }

                var rawValue = property.Value(Content);
                var selected = new List<DataEntity>();

                if (rawValue != null)
                {
                    // A list wrapper gives its List<DataEntity> directly and a single entity is
                    // wrapped into a new list, so the picker always receives a list.
                    if (rawValue is List<DataEntity> entityList)
                    {
                        selected = entityList;
                    }
                    else
                    {
                        selected.Add((DataEntity)rawValue);
                    }
                }

                List<Guid> excludeItems = null;
                // When the picker lists users and ExcludeSelf is set, the current user's own Id is
                // excluded from the choices.
                if (field.ExcludeSelf &&
                    (field.ItemTypes.Contains(typeof(Garmerio.Core.Models.User)) ||
                     field.ItemTypes.Any(t => t.IsSubclassOf(typeof(Garmerio.Core.Models.User)))))
                {
                    excludeItems = new List<Guid>() { StateService.CurrentUser.Id.Value };
                }

                List<Guid> unremovableItems = null;
                List<Guid> requiredItemSet = null;

                // Applies only to the MemberRoles property of role-based content while a user is
                // signed in; it limits what that user may remove and requires one of their own
                // member roles.
                if (StateService.CurrentUser is not null && Content is IRoleBased && property.Property.Name == "MemberRoles")
                {
                    var roles = StateService.CurrentUser.Roles.SelectMany(r => ((UserRole)r).MemberRoles);
                    if (roles.Any())
                    {
                        // Items outside the current user's own roles cannot be removed by them.
                        unremovableItems = selected.Where(i => !roles.Any(r => r.Id == i.Id)).Select(i => i.Id.Value).ToList();
                        // The required set is every member role reachable from the current user's
                        // roles, matching the message that at least one of them must be selected.
                        requiredItemSet = roles.Select(r => r.Id.Value).ToList();
                    }
                }

                builder.AddContent(298, "                ");
                builder.OpenComponent<CsContentPicker>(299);
                builder.AddAttribute(300, "Content", Content);
                builder.AddAttribute(301, "TabpHorizontalLabelColumnWidthRem", field.TabpHorizontalLabelWidthRem);
                builder.AddAttribute(302, "TablHorizontalLabelColumnWidthRem", field.TablHorizontalLabelWidthRem);
                builder.AddAttribute(303, "Label", StateService.ParseContentField(field.Label));
                builder.AddAttribute(304, "Help", StateService.ParseContentField(field.Description));
                builder.AddAttribute(305, "Required", property.Required);
                builder.AddAttribute(306, "RequiredText", field.RequiredText);
                builder.AddAttribute(307, "ItemTypes", field.ItemTypes);
                builder.AddAttribute(308, "ItemRoot", field.ItemRoot);
                builder.AddAttribute(309, "MaxPickerCount", field.MaxItems);
                builder.AddAttribute(310, "TabpColumnCount", field.TabpColumnCount);
                builder.AddAttribute(311, "TablColumnCount", field.TablColumnCount);
                builder.AddAttribute(312, "Value", property.Control is null ? selected : ((CsContentPicker)property.Control).Value);
                builder.AddAttribute(313, "ShowUnpublished", ShowUnpublished);
                builder.AddAttribute(314, "ExcludeItems", excludeItems);
                builder.AddAttribute(315, "UnremovableItems", unremovableItems);
                builder.AddAttribute(316, "RequiredItemSet", requiredItemSet);
                builder.AddAttribute(317, "RequiredItemSetText", "At least one of your teams must be selected");
                builder.SetKey(property);
                builder.AddComponentReferenceCapture(318, value => property.Control = (CsContentPicker)value);
                builder.CloseComponent();
                builder.AddMarkupContent(319, "\r\n");
            }
            else if (fieldType == typeof(UnitsField))
            {
                var rawValue = property.Value(Content);
                // The collection's single generic argument is the unit base type that addable unit
                // types must match.
                Type unitBaseType = property.Property.PropertyType.GetGenericArguments()[0];
                // Scans every type in the Garmerio.API.Models assembly on each render of this
                // field and keeps those IsApplicableUnitType accepts for the current Content.
                List<Type> applicableTypes = Assembly.Load("Garmerio.API.Models").GetTypes()
                    .Where(t => IsApplicableUnitType(t, unitBaseType))
                    .ToList();

                List<UnitBase> units = new List<UnitBase>();
                foreach (UnitBase unit in (IEnumerable)rawValue)
                {
                    units.Add(unit);
                }

                // The field's position in Properties, sent to JavaScript and returned by the drop
                // callbacks to find this property again.
                string propertyIndex = Properties.IndexOf(property).ToString();

                builder.AddContent(320, "                ");
                builder.OpenElement(321, "div");
                builder.AddAttribute(322, "class", "content-edit-unit-wrapper units-" + property.Property.Name.ToLower());
                builder.AddMarkupContent(323, "\r\n\r\n");

                if (units.Any())
                {
                    var orderedUnits = units.OrderBy(u => u.SortOrder);
                    // Only the last unit in SortOrder gets a bottom divider, so OnDropBottom is
                    // only reached by dropping below the final unit.
                    string bottomDividerId = Halide.Strings.GuidToId(orderedUnits.Last().Id) + "-bottom-divider";
                    // A reference to this component, handed to the script so it can call the
                    // JSInvokable drop handlers.
                    var objectReference = DotNetObjectReference.Create(this);
                    int renderedCount = 0;

                    for (int i = 0; i < orderedUnits.Count(); i++)
                    {
                        UnitBase unit = orderedUnits.ElementAt(i);
                        string controlKey = unit.Id.ToString();
                        string topDividerId = Halide.Strings.GuidToId(unit.Id) + "-top-divider";

                        // Each unit's top divider is registered for OnDropTop; the call is not
                        // awaited, so rendering continues without waiting for the script.
                        JS.InvokeVoidAsync("JsHelpers.setDroppableUnit", "#" + topDividerId, "OnDropTop", propertyIndex, objectReference);

                        // Add controls appear between units only; no divider add control is drawn
                        // above the first unit.
                        if (i > 0)
                        {
                            builder.AddContent(324, "                                ");
                            builder.OpenComponent<CsBlockAdd>(325);
                            builder.AddAttribute(326, "ContentPicker", CsBlockAddPicker);
                            builder.AddAttribute(327, "UnitBaseType", unitBaseType);
                            builder.AddAttribute(328, "ApplicableTypes", applicableTypes);
                            builder.AddAttribute(329, "Property", property);
                            builder.AddAttribute(330, "JsDividerId", topDividerId);
                            builder.AddAttribute(331, "PropertyIndex", propertyIndex);
                            builder.AddAttribute(332, "HideTopLine", renderedCount == 0);
                            builder.AddAttribute(333, "IsSectionDivider", unit.IsSection);
                            builder.CloseComponent();
                            builder.AddMarkupContent(334, "\r\n");
                        }

                        builder.AddContent(335, "                            ");
                        builder.OpenComponent<CsBlockEditor>(336);
                        builder.AddAttribute(337, "Property", property);
                        builder.AddAttribute(338, "ShowUnpublished", ShowUnpublished);
                        builder.AddAttribute(339, "Content", unit);
                        builder.AddAttribute(340, "OnDeleteUnit", EventCallback.Factory.Create<CsBlockEditor>(this, DeleteUnit));
                        // Keying by the unit keeps each CsBlockEditor attached to its own unit
                        // when reordering changes their positions.
                        builder.SetKey(unit);
                        // The dictionary indexer adds a missing key as well as replacing an
                        // existing one, so units added after the last rebuild also get an editor
                        // entry for the recursive passes.
                        builder.AddComponentReferenceCapture(341, value => property.UnitControls[controlKey] = (CsBlockEditor)value);
                        builder.CloseComponent();
                        builder.AddMarkupContent(342, "\r\n");

                        renderedCount++;
                    }

                    builder.AddContent(343, "                        ");
                    builder.OpenComponent<CsBlockAdd>(344);
                    // The add control at the bottom uses the last unit's bottom divider id, the
                    // same id registered for OnDropBottom just after.
                    builder.AddAttribute(345, "UseBottomAdd", true);
                    builder.AddAttribute(346, "ContentPicker", CsBlockAddPicker);
                    builder.AddAttribute(347, "UnitBaseType", unitBaseType);
                    builder.AddAttribute(348, "ApplicableTypes", applicableTypes);
                    builder.AddAttribute(349, "Property", property);
                    builder.AddAttribute(350, "JsDividerId", bottomDividerId);
                    builder.AddAttribute(351, "PropertyIndex", propertyIndex);
                    builder.AddAttribute(352, "HideBottomLine", true);
                    builder.CloseComponent();
                    builder.AddMarkupContent(353, "\r\n");

                    JS.InvokeVoidAsync("JsHelpers.setDroppableUnit", "#" + bottomDividerId, "OnDropBottom", propertyIndex, objectReference);
                }
                else
                {
                    // With no units a single add control is drawn, hiding both lines and using a
                    // freshly generated divider id that nothing registers for drops.
                    builder.AddContent(354, "                        ");
                    builder.OpenComponent<CsBlockAdd>(355);
                    builder.AddAttribute(356, "CssClass", "add-first");
                    builder.AddAttribute(357, "UseBottomAdd", true);
                    builder.AddAttribute(358, "ContentPicker", CsBlockAddPicker);
                    builder.AddAttribute(359, "UnitBaseType", unitBaseType);
                    builder.AddAttribute(360, "ApplicableTypes", applicableTypes);
                    builder.AddAttribute(361, "Property", property);
                    builder.AddAttribute(362, "JsDividerId", Halide.Strings.GuidToId(Guid.NewGuid()));
                    builder.AddAttribute(363, "PropertyIndex", propertyIndex);
                    builder.AddAttribute(364, "HideBottomLine", true);
                    builder.AddAttribute(365, "HideTopLine", true);
                    builder.CloseComponent();
                    builder.AddMarkupContent(366, "\r\n");
                }

                builder.AddMarkupContent(367, "\r\n                ");
                builder.CloseElement();
                builder.AddMarkupContent(368, "\r\n");
            }

            builder.AddMarkupContent(369, "\r\n        ");
        }
        #endregion

        /// <summary>
        /// Pairs one reflected property with its field attribute, its required flag, the control
        /// captured for it, and, for units fields, the editors of its units keyed by unit Id.
        /// </summary>
        public class FormProperty
        {
            public PropertyInfo Property { get; set; }
            public EditableField Attributes { get; set; }
            public bool Required { get; set; }
            /// <summary>
            /// Returns the raw property value, which for item and list properties is the wrapper
            /// object itself rather than its contents.
            /// </summary>
            public object Instance(DataEntity entity)
            {
                return this.Property.GetValue(entity);
            }
            /// <summary>
            /// Unwraps the property value for the controls: item wrappers give their Entity, list
            /// wrappers give a new List&lt;DataEntity&gt; of their items, a missing wrapper gives
            /// null, and any other property gives its raw value. RenderField and SetValues both
            /// rely on lists arriving as List&lt;DataEntity&gt;.
            /// </summary>
            public object Value(DataEntity entity)
            {
                if (this.Property.PropertyType.IsGenericType &&
                    new Type[]
                        { typeof(EntityItem<>), typeof(PropertyItem<>), typeof(PointerItem<>) }
                        .Contains(this.Property.PropertyType.GetGenericTypeDefinition()))
                {
                    return this.Instance(entity) is not null
                        ? Property.PropertyType.GetProperty("Entity")
                            .GetValue(this.Instance(entity))
                        : null;
                }
                else if (this.Property.PropertyType.IsGenericType &&
                    new Type[]
                        { typeof(EntityList<>), typeof(PropertyList<>), typeof(PointerList<>) }
                        .Contains(this.Property.PropertyType.GetGenericTypeDefinition()))
                {
                    if (this.Instance(entity) is not null)
                    {
                        List<DataEntity> entityList = new List<DataEntity>();
                        // Enumerating through dynamic lets any list wrapper be read without
                        // knowing its element type; each item must be a DataEntity.
                        foreach (DataEntity e in (dynamic)this.Instance(entity))
                        {
                            entityList.Add(e);
                        }
                        
                        return entityList;
                    }
                    else
                    {
                        return null;
                    }
                }
                else
                {
                    return this.Property.GetValue(entity);
                }
            }

            /// <summary>
            /// Null until RenderField's reference capture runs, and reset whenever
            /// OnParametersSetAsync rebuilds the list; the public passes skip properties whose
            /// control is null.
            /// </summary>
            public CsFormControl Control;
            /// <summary>
            /// Keys are unit Id strings; values are null until the matching CsBlockEditor is
            /// captured, and DeleteUnit removes the entry of a deleted unit.
            /// </summary>
            public Dictionary<string, CsBlockEditor> UnitControls = new Dictionary<string, CsBlockEditor>();
        }
    }
}
