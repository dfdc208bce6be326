/*
 * Builds the versions editor's markup by hand with RenderTreeBuilder. Until renderLoading reaches
 * 2 and CourseContent is set, only a LoadingComponent is shown. After that, a grid holds the
 * version radio list, any errorMessage, and the revert and cancel buttons. The radio list and the
 * revert button are captured into VersionsList and SaveButton, which Save reads and drives.
 */
using Garmerio.Components.Navigation;
using Garmerio.Components.UI;
using Garmerio.Services;
using Fynydd.Halide;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System.Collections.Generic;
using System.Linq;
using Garmerio.API.Models.Content;
using System;
using Garmerio.Core.Models;
using Garmerio.API.Models.Response;
using static Garmerio.API.Models.StatusCodes;
using Microsoft.AspNetCore.Components.Web;
using Garmerio.Components.FormInput;
using Microsoft.JSInterop;

namespace Garmerio.Components.Backoffice.Editor
{
    public partial class CourseContentVersionsComponent : ComponentBase
    {
        /// <summary>
        /// Replaced by the captured button instance when RenderButtons renders; Save passes it to
        /// StateService to change its label and state.
        /// </summary>
        private SfButtonComponent SaveButton = new SfButtonComponent();

        /// <summary>
        /// Rendered as a raw MarkupString, so text from outside must be HTML-encoded before it is
        /// placed here.
        /// </summary>
        public string errorMessage { get; set; } = "";

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Both conditions are needed: stage 2 means loading has run, and the version labels
            // read from CourseContent.
            if (this.renderLoading == 2 && this.CourseContent != null)
            {
                builder.OpenComponent<SfGridComponent>(0);
                builder.AddAttribute(1, "RowGap", "2rem");
                builder.AddAttribute(2, "TabpRowGap", "2.25rem");
                builder.AddAttribute(3, "TabpColGap", "5%");
                // Sequence numbers carry on through RenderVersions (8–25) and RenderButtons
                // (39–50), so each frame keeps the same number from one render to the next.
                builder.AddAttribute(4, "ChildContent", (RenderFragment)(grid =>
                {
                    grid.AddMarkupContent(5, "\n    ");
                    grid.OpenComponent<SfGridItemComponent>(6);
                    grid.AddAttribute(7, "ChildContent", (RenderFragment)RenderVersions);
                    grid.CloseComponent();
                    grid.AddMarkupContent(26, "\n");

                    // The error row is added only when errorMessage is not empty.
                    if (Strings.HasValue(this.errorMessage))
                    {
                        grid.AddContent(27, "    ");
                        grid.OpenComponent<SfGridItemComponent>(28);
                        grid.AddAttribute(29, "ChildContent", (RenderFragment)(item =>
                        {
                            item.AddMarkupContent(30, "\n            ");
                            item.AddContent(31, (MarkupString)this.errorMessage);
                            item.AddMarkupContent(32, "\n    ");
                        }));
                        grid.CloseComponent();
                        grid.AddMarkupContent(33, "\n");
                    }

                    grid.AddContent(34, "    ");
                    grid.OpenComponent<SfGridItemComponent>(35);
                    // TabpColStart and TabpColEnd place the button row from column 0 to column 2.
                    grid.AddAttribute(36, "TabpColStart", "0");
                    grid.AddAttribute(37, "TabpColEnd", "2");
                    grid.AddAttribute(38, "ChildContent", (RenderFragment)RenderButtons);
                    grid.CloseComponent();
                    grid.AddMarkupContent(51, "\n");
                }));
                builder.CloseComponent();
                builder.AddMarkupContent(52, "\n");
                // Returns so the loading view below is not added as well.
                return;
            }

            // Shown before stage 2, or while CourseContent is null.
            builder.AddContent(53, "    ");
            builder.OpenComponent<LoadingComponent>(54);
            builder.AddAttribute(55, "NoPadding", true);
            builder.CloseComponent();
            builder.AddMarkupContent(56, "\n");
        }

        private void RenderVersions(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(8, "\n        ");
            builder.AddMarkupContent(9, "<h1>Revert to Past Version</h1>\n        ");
            builder.AddMarkupContent(10, "<p>Select a version below and click the save button to revert your current version to that state.</p>\n\n");

            // With no versions, a plain notice replaces the radio list, so VersionsList is never
            // captured and Save asks for a choice.
            if (this.courseContentVersions.Any())
            {
                string name = this.CourseContent.Name ?? "";
                Dictionary<string, object> radios = new Dictionary<string, object>();
                int index = 1;

                // Sorted newest first by DateCreated, so index 1 is labelled as the current
                // version; three versions give labels 1 (bold, Current Version), 2 and 3.
                foreach (DataEntity version in this.courseContentVersions.OrderByDescending(c => c.DateCreated))
                {
                    bool isCurrent = index == 1;
                    // LastUpdated is treated as UTC and shown in local time; the label's date and
                    // time come from it, while the order comes from DateCreated.
                    DateTime saved = Temporal.DateTimeAsUtc(version.LastUpdated.Value).ToLocalTime();

                    // Example: the newest version, saved by a user and never published, reads as
                    // bold "1. Current Version → date (time) — user's full name". A check icon
                    // follows when the version equals the item's PublishedVersion.
                    string label = string.Format("{0}{1}. {2}{3} ({4}){5}{6}{7}{8}",
                        isCurrent ? "<strong>" : "",
                        index,
                        isCurrent ? "Current Version <i class=\"far fa-long-arrow-alt-right\"></i> " : "",
                        Temporal.DateFormat(saved, Constants.DateFormats.Short),
                        Temporal.DateFormat(saved, Constants.DateFormats.Time),
                        version.VersionSavedByUser != null ? " &mdash; " + ((Garmerio.API.Models.User.User)(object)version.VersionSavedByUser).FullName : "",
                        version.VersionEverPublished ? " &mdash; <strong>Published</strong>" : "",
                        isCurrent ? "</strong>" : "",
                        this.CourseContent.PublishedVersion == version.Version ? " <i class=\"fas fa-check-circle\"></i>" : "");

                    // The label is the dictionary key and the version is the value, so the chosen
                    // radio gives Save a version, not a label.
                    radios.Add(label, version.Version);
                    index++;
                }

                builder.AddContent(11, "            ");
                builder.OpenElement(12, "div");
                builder.AddAttribute(13, "class", "version-list");
                builder.AddMarkupContent(14, "\n                ");
                builder.OpenComponent<SfRadioListComponent>(15);
                // The list label shows the item's name followed by a check icon when it is
                // published, or a pen icon otherwise.
                builder.AddAttribute(16, "Label", name + (this.CourseContent.Published ? " <i class='fas fa-check-circle'></i>" : "<i class='fas fa-pen-square'></i>"));
                builder.AddAttribute(17, "Radios", radios);
                builder.AddAttribute(18, "Required", true);
                builder.AddAttribute(19, "RequiredText", "You must choose a version");
                // Captures the radio list so Save can read its Value.
                builder.AddComponentReferenceCapture(20, value => this.VersionsList = (SfRadioListComponent)value);
                builder.CloseComponent();
                builder.AddMarkupContent(21, "\n            ");
                builder.CloseElement();
                builder.AddMarkupContent(22, "\n");
            }
            else
            {
                builder.AddContent(23, "            ");
                builder.AddMarkupContent(24, "<p>No versions were found</p>\n");
            }

            builder.AddContent(25, "    ");
        }

        private void RenderButtons(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(39, "\n        ");
            builder.OpenComponent<SfButtonComponent>(40);
            // Both buttons call methods on this component, which re-renders after each handler
            // completes.
            builder.AddAttribute(41, "OnClickEvent", EventCallback.Factory.Create<MouseEventArgs>(this, this.Save));
            // The error class wins over active when both flags are set.
            builder.AddAttribute(42, "ButtonClass", this.SavingError ? "error" : this.Saving ? "active" : "");
            builder.AddAttribute(43, "DefaultLabel", "Revert to Version");
            builder.AddComponentReferenceCapture(44, value => this.SaveButton = (SfButtonComponent)value);
            builder.CloseComponent();
            builder.AddMarkupContent(45, "\n        ");
            builder.OpenComponent<SfButtonComponent>(46);
            builder.AddAttribute(47, "OnClickEvent", EventCallback.Factory.Create<MouseEventArgs>(this, this.Cancel));
            // Cancel is disabled while a save runs, matching the check inside Cancel.
            builder.AddAttribute(48, "ButtonClass", this.Saving ? "disabled" : "");
            builder.AddAttribute(49, "DefaultLabel", "Cancel");
            builder.CloseComponent();
            builder.AddMarkupContent(50, "\n    ");
        }
    }
}
