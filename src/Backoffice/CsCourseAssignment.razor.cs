/*
 * Renders a back-office form for assigning courses and course collections to members and member
 * roles, or for removing those assignments, and posts each batch to the API. BuildRenderTree draws
 * the page; BuildForm and ContentPickerItem build the inputs and capture their component
 * references into the picker and input properties. Assign reads the values from those references,
 * builds an AssignCourses request and posts it, updating the button label as progress reports
 * arrive. It then sets AssignError, Assigned or Unassigned. A set flag makes the next render
 * replace the form with a success message whose button calls CreateMore, which clears the flags so
 * the form is drawn again.
 */
using Garmerio.API.Models;
using Garmerio.API.Models.Content;
using Garmerio.API.Models.User;
using Garmerio.API.Models.User.Role;
using Garmerio.API.Models.Response;
using Garmerio.Components.FormInput;
using Garmerio.Components.UI;
using Garmerio.Core.Models;
using Garmerio.Services;
using Fynydd.Halide;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Garmerio.Components.Backoffice
{
    public class CsCourseAssignment : ComponentBase
    {
        #region Parameters

        // None

        #endregion


        #region Injected Services

        [Inject] protected IDataService DataService { get; set; }

        [Inject] protected NavigationManager NavigationManager { get; set; }

        [Inject] protected IAPIRouteService APIRouteService { get; set; }

        [Inject] protected IClientRouteService ClientRouteService { get; set; }

        [Inject] protected IStateService StateService { get; set; }

        #endregion


        #region Markup Variables

        /// <summary>
        /// Passed as both TabpHorizontalLabelColumnWidthRem and TablHorizontalLabelColumnWidthRem
        /// to every input, so all labels share one column width.
        /// </summary>
        private const double LabelWidthRems = 11;

        /// <summary>
        /// Assigning blocks a second submit while a request is in flight. Assigned and Unassigned
        /// choose between the form view and the success view in BuildRenderTree.
        /// </summary>
        protected bool Assigning = false;
        protected bool Assigned = false;
        protected bool Unassigned = false;

        /// <summary>
        /// Shown in an error grid item by BuildForm whenever Strings.HasValue is true for it; null
        /// hides that item.
        /// </summary>
        protected string AssignError = null;

        /// <summary>
        /// These component properties are filled by AddComponentReferenceCapture when the form
        /// renders, so they stay null until the form has been rendered once.
        /// </summary>
        protected CsContentPicker Members { get; set; }
        
        protected CsContentPicker MemberRoles { get; set; }

        protected CsContentPicker Courses { get; set; }

        protected CsContentPicker CourseCollections { get; set; }

        protected CsNumericInput DaysToComplete { get; set; }

        protected CsButton AssignButton { get; set; }

        /// <summary>
        /// CreateMore sets this to null. BuildRenderTree treats null as "assign" until the new
        /// radio list is captured.
        /// </summary>
        protected CsListInput AssignOrUnassign { get; set; }

        #endregion


        #region Event Handlers

        /// <summary>
        /// Reads the captured inputs, validates them, posts one AssignCourses request and records
        /// the outcome for the next render. Mode detection treats a null radio value as assign;
        /// otherwise only a first value equal to "assign" counts as assign.
        /// </summary>
        protected async Task Assign()
        {
            // Clicks that arrive while a request is running fall through and do nothing.
            if (!Assigning)
            {
                // Check input
                bool assign = AssignOrUnassign.Value == null || AssignOrUnassign.Value.First().ToString() == "assign";

                // Validation returns before Assigning is set, so a rejected click leaves the form
                // usable. The EventCallback that calls Assign re-renders the component afterwards,
                // which shows the message.
                if (Members.Value.Any() == false && MemberRoles.Value.Any() == false)
                {
                    AssignError = "Select at least one member or member role";
                    return;
                }

                if (Courses.Value.Any() == false && CourseCollections.Value.Any() == false)
                {
                    AssignError = "Select at least one course or course collection";
                    return;
                }

                // The render triggered below shows the button with its "active" class and clears
                // any earlier error before the await.
                Assigning = true;

                AssignError = null;

                StateHasChanged();

                // Days to complete is sent only when assigning; unassigning always sends null. For
                // example, assign with 14 entered sends 14, while unassign with 14 still entered
                // sends null.
                AssignCourses a = new()
                {
                    DaysToComplete = assign ? DaysToComplete.Value == null ? null : (int?)DaysToComplete.Value : null,
                    Unassign = assign == false
                };

                // The typed foreach casts each picked item; every picker is configured with the
                // matching ItemType.
                foreach (Member member in Members.Value)
                {
                    a.Members.Add(member);
                }

                foreach (MemberRole memberRole in MemberRoles.Value)
                {
                    a.MemberRoles.Add(memberRole);
                }

                foreach (Course course in Courses.Value)
                {
                    a.Courses.Add(course);
                }

                foreach (CourseCollection courseCollection in CourseCollections.Value)
                {
                    a.CourseCollections.Add(courseCollection);
                }

                // The progress callback relabels the button: at pct 0 it reads "Assigning...", and
                // at 40 it reads "Assigning... 40%". SetButtonState is given the "busy" state and
                // a callback that re-renders the component.
                APIResponse response = await DataService.PostAsync(APIRouteService.AssignCoursesUrl(), a, null, 99, false, null, null, null, async pct =>
                {
                    await StateService.SetButtonState(AssignButton, (assign ? "Assigning" : "Unassigning") + "..." + (pct == 0 ? "" : " " + pct.ToString() + "%"), "busy", () => { StateHasChanged(); });
                });

                // Any status code other than 200 counts as a failure and shows the API's message.
                // On success, exactly one flag is set, matching the chosen mode.
                if (response.Status.Code != 200)
                {
                    AssignError = response.Status.Message;
                }
                else
                {
                    if (assign)
                    {
                        Assigned = true;
                    }
                    else
                    {
                        Unassigned = true;
                    }
                }

                Assigning = false;

                StateHasChanged();
            }
        }

        /// <summary>
        /// Clearing both flags makes BuildRenderTree show the form again. Nulling AssignOrUnassign
        /// makes the heading read "Assign" until the recreated radio list, which defaults to
        /// "assign", is captured. The awaited Task.FromResult completes at once.
        /// </summary>
        protected async Task CreateMore()
        {
            Assigned = false;

            Unassigned = false;

            AssignOrUnassign = null;

            StateHasChanged();

            await Task.FromResult<object>(null);
        }

        #endregion


        #region Overrides

        /// <summary>
        /// Headings and labels are recomputed on every render from the content names supplied by
        /// StateService and from the current mode.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            string courseName = StateService.GetContentName(typeof(Course), false);
            string collectionName = StateService.GetContentName(typeof(CourseCollection), false);
            // This checks AssignOrUnassign for null as well as its Value, because the reference is
            // null on the first render and again after CreateMore.
            bool assign = AssignOrUnassign == null || AssignOrUnassign.Value == null || AssignOrUnassign.Value.First().ToString() == "assign";
            string heading = (assign ? "Assign" : "Unassign") + " " + Strings.PluralizeNoun(courseName, 0) + " " + (assign ? "to" : "from") + " Members";
            string buttonLabel = (assign ? "Assign" : "Unassign") + " " + Strings.PluralizeNoun(courseName, 0);

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "cs-course-assignment", true);
            builder.OpenComponent<CsGrid>(2);
            builder.AddAttribute(3, "RowGap", "2rem");
            // Each RenderFragment has its own sequence numbering, so sequences restart at 0 inside
            // each lambda.
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(grid =>
            {
                grid.OpenComponent<CsGridItem>(0);
                grid.AddAttribute(1, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<CsHeading>(0);
                    item.AddAttribute(1, "HeadingTag", "h1");
                    item.AddAttribute(2, "HeadingIcon", "fal fa-pencil");
                    item.AddAttribute(3, "HeadingText", heading);
                    item.CloseComponent();
                }));
                grid.CloseComponent();

                grid.OpenComponent<CsGridItem>(2);
                grid.AddAttribute(3, "ChildContent", (RenderFragment)(item =>
                {
                    // This is the success view; the verb in the message follows the current mode.
                    if (Assigned || Unassigned)
                    {
                        item.OpenElement(0, "p");
                        item.AddContent(1, "The courses have been ");
                        item.AddContent(2, assign ? "assigned" : "unassigned");
                        item.AddContent(3, " successfully");
                        item.CloseElement();

                        item.OpenElement(4, "button");
                        item.AddAttribute(5, "class", "primary");
                        // This button returns the user to a fresh form through CreateMore.
                        item.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => CreateMore()));
                        item.AddContent(7, "Create or Remove More Assignments");
                        item.CloseElement();
                    }
                    else
                    {
                        // The form branch uses sequences 8 to 12, distinct from the success
                        // branch's 0 to 7, so the renderer diffs the two branches as different
                        // content.
                        item.OpenComponent<CsGrid>(8);
                        item.AddAttribute(9, "RowGap", "2rem");
                        item.AddAttribute(10, "TabpRowGap", "2rem");
                        item.AddAttribute(11, "ColGap", "5%");
                        item.AddAttribute(12, "ChildContent", BuildForm(assign, courseName, collectionName, buttonLabel));
                        item.CloseComponent();
                    }
                }));
                grid.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();
        }

        #endregion


        #region Rendering

        /// <summary>
        /// Builds the grid items in order: the action radios, four content pickers, the days input,
        /// an optional error and the submit button. Each item stores its component in a property
        /// that Assign reads.
        /// </summary>
        private RenderFragment BuildForm(bool assign, string courseName, string collectionName, string buttonLabel) => form =>
        {
            form.OpenComponent<CsGridItem>(0);
            form.AddAttribute(1, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<CsListInput>(0);
                item.AddAttribute(1, "TabpHorizontalLabelColumnWidthRem", LabelWidthRems);
                item.AddAttribute(2, "TablHorizontalLabelColumnWidthRem", LabelWidthRems);
                item.AddAttribute(3, "Label", "Action");
                item.AddAttribute(4, "Multiselect", false);
                // The component defaults to "assign". Because Multiselect is false, Value holds at
                // most one entry, which is why callers only read its first element.
                item.AddAttribute(5, "DefaultValues", new object[] { "assign" });
                item.AddAttribute(6, "Radios", new Dictionary<string, object> { { "Assign", "assign" }, { "Unassign", "unassign" } });
                // Re-rendering on change keeps the heading, button label and days field visibility
                // in step with the selected action.
                item.AddAttribute(7, "OnChange", EventCallback.Factory.Create<CsFormControl>(this, () => StateHasChanged()));
                item.AddComponentReferenceCapture(8, value => AssignOrUnassign = (CsListInput)value);
                item.CloseComponent();
            }));
            form.CloseComponent();

            form.OpenComponent<CsGridItem>(2);
            form.AddAttribute(3, "ChildContent", ContentPickerItem("Members", "Individual members to assign", typeof(Member), picker => Members = picker));
            form.CloseComponent();

            form.OpenComponent<CsGridItem>(4);
            form.AddAttribute(5, "ChildContent", ContentPickerItem("Member Roles", "Member roles to assign", typeof(MemberRole), picker => MemberRoles = picker));
            form.CloseComponent();

            form.OpenComponent<CsGridItem>(6);
            form.AddAttribute(7, "ChildContent", ContentPickerItem(Strings.PluralizeNoun(courseName, 0), "Individual " + Strings.PluralizeNoun(courseName.ToLower(), 0) + " to assign", typeof(Course), picker => Courses = picker));
            form.CloseComponent();

            form.OpenComponent<CsGridItem>(8);
            form.AddAttribute(9, "ChildContent", ContentPickerItem(Strings.PluralizeNoun(collectionName, 0), Strings.PluralizeNoun(collectionName, 0) + " to assign", typeof(CourseCollection), picker => CourseCollections = picker));
            form.CloseComponent();

            form.OpenComponent<CsGridItem>(10);
            // The days input is hidden with a CSS class instead of being left out, so the
            // component and its DaysToComplete reference persist while unassign is selected.
            form.AddAttribute(11, "CssClass", !assign ? "hide" : "");
            form.AddAttribute(12, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<CsNumericInput>(0);
                item.AddAttribute(1, "TabpHorizontalLabelColumnWidthRem", LabelWidthRems);
                item.AddAttribute(2, "TablHorizontalLabelColumnWidthRem", LabelWidthRems);
                item.AddAttribute(3, "Label", "# of Days to Complete");
                item.AddAttribute(4, "Help", "Leave blank for no due date");
                // Together with IntegerOnly, this accepts whole numbers from 1 upward, such as 14.
                // A blank field yields a null Value, which Assign sends as no due date.
                item.AddAttribute(5, "MinValue", (double?)1);
                item.AddAttribute(6, "Step", (double?)1);
                item.AddAttribute(7, "IntegerOnly", true);
                item.AddAttribute(8, "InputType", "text");
                item.AddComponentReferenceCapture(9, value => DaysToComplete = (CsNumericInput)value);
                item.CloseComponent();
            }));
            form.CloseComponent();

            // This item is inserted only when an error exists; its sequences, 13 and 14, are
            // reserved so the items after it keep stable numbers.
            if (Strings.HasValue(AssignError))
            {
                form.OpenComponent<CsGridItem>(13);
                form.AddAttribute(14, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenElement(0, "div");
                    item.AddAttribute(1, "class", "error");
                    item.AddContent(2, AssignError);
                    item.CloseElement();
                }));
                form.CloseComponent();
            }

            form.OpenComponent<CsGridItem>(15);
            form.AddAttribute(16, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<CsButton>(0);
                item.AddAttribute(1, "OnClickEvent", EventCallback.Factory.Create<MouseEventArgs>(this, () => Assign()));
                // The "active" class is added while Assigning is true, which reflects the render
                // that Assign triggers before posting.
                item.AddAttribute(2, "ButtonClass", "primary" + (Assigning ? " active" : ""));
                item.AddAttribute(3, "Label", buttonLabel);
                item.AddComponentReferenceCapture(4, value => AssignButton = (CsButton)value);
                item.CloseComponent();
            }));
            form.CloseComponent();
        };

        /// <summary>
        /// Static builder shared by all four pickers. The capture delegate stores the rendered
        /// picker in whichever property the caller chose, for example Members.
        /// </summary>
        private static RenderFragment ContentPickerItem(string label, string help, Type itemType, Action<CsContentPicker> capture) => item =>
        {
            item.OpenComponent<CsContentPicker>(0);
            item.AddAttribute(1, "TabpHorizontalLabelColumnWidthRem", LabelWidthRems);
            item.AddAttribute(2, "TablHorizontalLabelColumnWidthRem", LabelWidthRems);
            item.AddAttribute(3, "Label", label);
            item.AddAttribute(4, "Help", help);
            item.AddAttribute(5, "ItemType", itemType);
            item.AddAttribute(6, "MaxPickerCount", 0);
            item.AddComponentReferenceCapture(7, value => capture((CsContentPicker)value));
            item.CloseComponent();
        };

        #endregion
    }
}
