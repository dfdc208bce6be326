/*
 * Renders an editing panel for one settings object: a heading taken from the SettingsObject
 * attribute on the object's runtime type, a properties editor bound to that object, and a save
 * control that stays on the page, hides delete and shows versions. The save control reaches the
 * editor through a Func that reads the captured ContentProperties reference when it is called.
 * Saved content comes back through ContentUpdated, which clears the settings cache for the type,
 * replaces Settings and re-renders. Settings has to be set before the first render.
 */
using Garmerio.Core.Models.Attributes;
using Garmerio.Core.Models;
using Garmerio.Services;
using Garmerio.Components.Backoffice.Editor;
using Garmerio.Components.UI;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Halide;
using System;
using System.Reflection;
using System.Threading.Tasks;

namespace Garmerio.Components.Backoffice.Settings
{
    public class CsSettingsPanel : ComponentBase
    {
        [Inject] protected NavigationManager NavigationManager { get; set; }
        [Inject] protected ICacheService CacheService { get; set; }
        [Inject] protected IStateService StateService { get; set; }
        [Inject] protected IDataService DataService { get; set; }

        [Inject] protected IAPIRouteService APIRouteService { get; set; }

        /// <summary>
        /// Must be non-null, and its runtime type must carry SettingsObject, because
        /// BuildRenderTree dereferences both without checks.
        /// </summary>
        [Parameter] public DataEntity Settings { get; set; }

        /// <summary>
        /// Set by the reference capture once CsContentProperties has rendered, and null before
        /// that.
        /// </summary>
        public Editor.CsContentProperties ContentProperties { get; set; }
        /// <summary>
        /// Set by the reference capture on the rendered CsContentSave.
        /// </summary>
        public Editor.CsContentSave ContentSave { get; set; }


        /// <summary>
        /// Invoked through the EventCallback given to the save control. The cache key is the type
        /// of the current Settings, read before the field is replaced. StateHasChanged rebuilds the
        /// tree so that both child components receive the new object as Content.
        /// </summary>
        public async Task ContentUpdated(DataEntity content)
        {
            await StateService.ClearSettingsCache(Settings.GetType());
            Settings = content;
            StateHasChanged();
        }


        /// <summary>
        /// Only defers to the base implementation.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool isFirstRender)
        {
            await base.OnAfterRenderAsync(isFirstRender);
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // GetCustomAttribute returns null when the type lacks the attribute, so the Title
            // accesses below would throw.
            SettingsObject settingsInfo = Settings.GetType().GetCustomAttribute<SettingsObject>();

            // Sequence numbers are fixed literals that Blazor's diffing uses to match frames
            // between renders, so they must stay constant and increase through each builder rather
            // than being computed.
            builder.OpenElement(1, "div");
            // The element id is derived from the title, with punctuation removed by the Halide
            // extension and spaces stripped.
            builder.AddAttribute(2, "id", settingsInfo.Title.RemovePunctuation().Replace(" ", ""));

            builder.OpenComponent<CsGenericPanel>(4);
            builder.AddAttribute(5, "CssClass", "cs-settings-panel");
            builder.AddAttribute(6, "ChildContent", (RenderFragment)(panel =>
            {
                panel.OpenComponent<CsGrid>(8);
                panel.AddAttribute(9, "RowGap", "1.5rem");
                panel.AddAttribute(10, "ChildContent", (RenderFragment)(grid =>
                {
                    grid.OpenComponent<CsGridItem>(12);
                    grid.AddAttribute(13, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<CsHeading>(15);
                        item.AddAttribute(16, "HeadingTag", "h2");
                        item.AddAttribute(17, "HeadingText", settingsInfo.Title);
                        item.CloseComponent();
                    }));
                    grid.CloseComponent();

                    grid.OpenComponent<CsGridItem>(20);
                    grid.AddAttribute(21, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<CsGrid>(23);
                        item.AddAttribute(24, "CssClass", "invert-controls");
                        item.AddAttribute(25, "RowGap", "1.5rem");
                        item.AddAttribute(26, "TabpRowGap", "2rem");
                        item.AddAttribute(27, "TabpCols", "1fr 1fr 1fr");
                        item.AddAttribute(28, "TabpColGap", "2.5rem");
                        item.AddAttribute(29, "ChildContent", (RenderFragment)(propertiesGrid =>
                        {
                            propertiesGrid.OpenComponent<CsContentProperties>(31);
                            propertiesGrid.AddAttribute(32, "Content", Settings);
                            propertiesGrid.AddAttribute(33, "CollapsibleSections", false);
                            // The capture runs after the component is created, so this reference
                            // is not yet set while the save control's attributes are built in the
                            // same render.
                            propertiesGrid.AddComponentReferenceCapture(34, value => ContentProperties = (CsContentProperties)value);
                            propertiesGrid.CloseComponent();
                        }));
                        item.CloseComponent();
                    }));
                    grid.CloseComponent();

                    grid.OpenComponent<CsGridItem>(38);
                    grid.AddAttribute(39, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<CsGrid>(41);
                        item.AddAttribute(42, "RowGap", "1rem");
                        // Three columns, each sized from zero up to its content's max-content
                        // width, followed by an auto column that takes the remaining space.
                        item.AddAttribute(43, "TabpCols", "repeat(3, minmax(0, max-content)) auto");
                        item.AddAttribute(44, "TabpColGap", "1.5rem");
                        item.AddAttribute(45, "ChildContent", (RenderFragment)(saveGrid =>
                        {
                            saveGrid.OpenComponent<CsGridItem>(47);
                            saveGrid.AddAttribute(48, "ChildContent", (RenderFragment)(saveItem =>
                            {
                                saveItem.OpenComponent<CsContentSave>(50);
                                saveItem.AddAttribute(51, "Content", Settings);
                                saveItem.AddAttribute(52, "Floating", false);
                                saveItem.AddAttribute(53, "SaveNavigates", (bool?)false);
                                saveItem.AddAttribute(54, "ShowDelete", (bool?)false);
                                saveItem.AddAttribute(55, "ShowVersions", (bool?)true);
                                // Passing a Func rather than the field's current value defers the
                                // read until the save control calls it, by which time the capture
                                // has stored the editor instance.
                                saveItem.AddAttribute(56, "ContentProperties", new Func<CsContentProperties>(() => ContentProperties));
                                // Binding to this component means that Blazor also re-renders this
                                // component after the callback completes.
                                saveItem.AddAttribute(57, "ContentUpdated", EventCallback.Factory.Create<DataEntity>(this, ContentUpdated));
                                saveItem.AddComponentReferenceCapture(58, value => ContentSave = (CsContentSave)value);
                                saveItem.CloseComponent();
                            }));
                            saveGrid.CloseComponent();
                        }));
                        item.CloseComponent();
                    }));
                    grid.CloseComponent();
                }));
                panel.CloseComponent();
            }));
            builder.CloseComponent();

            builder.CloseElement();
        }
    }
}
