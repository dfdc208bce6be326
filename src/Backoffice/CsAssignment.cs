/*
 * Renders a backoffice Blazor form that assigns or unassigns courses, articles and collections to
 * members and member roles, and posts the choice to an API. BuildRenderTree shows either the form
 * or a result view, depending on the Assigned and Unassigned flags. BuildForm captures references
 * to its child input components into the protected properties, and Assign later reads the selected
 * values from those references. So Assign relies on the form having been rendered at least once.
 * Assign validates the input, builds an AssignItems payload and posts it, updating the button with
 * progress; it then sets the flags and re-renders, and CreateMore clears them to show the form
 * again.
 */
using Garmerio.API.Models;
using Garmerio.API.Models.Content;
using Garmerio.API.Models.Response;
using Garmerio.API.Models.User;
using Garmerio.API.Models.User.Role;
using Garmerio.Components.FormInput;
using Garmerio.Components.UI;
using Garmerio.Services;
using Halide;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Garmerio.Components.Backoffice
{
    public class CsAssignment
        : ComponentBase
    {
        /// <summary>
        /// True while a post is in flight: Assign ignores clicks until it is reset, and BuildForm
        /// adds " active" to the button class.
        /// </summary>
        protected bool Assigning = false;
        /// <summary>
        /// Either flag being true makes BuildRenderTree show the result view instead of the form;
        /// CreateMore clears both.
        /// </summary>
        protected bool Assigned = false;
        protected bool Unassigned = false;

        /// <summary>
        /// Message shown in the form or the result view; it is hidden whenever Strings.HasValue
        /// reports no value.
        /// </summary>
        protected string AssignError = null;

        [Inject]
        protected IDataService DataService { get; set; }

        [Inject]
        protected NavigationManager NavigationManager { get; set; }

        [Inject]
        protected IAPIRouteService APIRouteService { get; set; }

        [Inject]
        protected IClientRouteService ClientRouteService { get; set; }

        [Inject]
        protected IStateService StateService { get; set; }

        /// <summary>
        /// Set by AddComponentReferenceCapture in BuildForm, so it stays null until the form has
        /// rendered once; Assign reads its Value as the selected members.
        /// </summary>
        protected CsContentPicker Members { get; set; }

        protected CsContentPicker MemberRoles { get; set; }

        protected CsContentPicker Collections { get; set; }

        protected CsContentPicker Items { get; set; }

        /// <summary>
        /// Only rendered in assign mode, so after switching to unassign this may still point at the
        /// last captured instance; Assign reads it only when the action is assign.
        /// </summary>
        protected CsDatePicker StartDate { get; set; }

        protected CsNumericInput DaysToComplete { get; set; }

        protected CsButton AssignButton { get; set; }

        /// <summary>
        /// Its Value holds the selected radio value, "assign" or "unassign"; Assign and
        /// BuildRenderTree treat a null Value as assign.
        /// </summary>
        protected CsListInput AssignOrUnassign { get; set; }

        /// <summary>
        /// Click handler for the form button: validates the selection, posts one AssignItems
        /// request and records the outcome in the flags and AssignError.
        /// </summary>
        protected async Task Assign()
        {
            // Guard against a second click while the earlier post is still awaiting.
            if (Assigning == false)
            {
                string memberName =
                    StateService.GetContentName(typeof(Member));

                string memberRoleName =
                    StateService.GetContentName(typeof(MemberRole));

                // The string compared here must match the radio value in BuildForm: a null Value
                // or a first value of "assign" means assign, and anything else means unassign.
                bool assign =
                    AssignOrUnassign.Value == null ||
                    AssignOrUnassign.Value.First().ToString() == "assign";


                // Only assign mode needs a start date; a failed validation returns before
                // Assigning is set, so the form stays usable.
                if (assign == true &&
                    await StartDate.Validate(true) == false)
                {
                    return;
                }

                // At least one recipient is required, either individual members or roles; with
                // content names "Member" and "Role", the message reads "Select at least one member
                // or role".
                if (Members.Value.Any() == false &&
                    MemberRoles.Value.Any() == false)
                {
                    AssignError =
                        "Select at least one " + memberName.ToLower() + " or " + memberRoleName.ToLower();

                    return;
                }

                // At least one piece of content is required, either a collection or an individual
                // item.
                if (Collections.Value.Any() == false &&
                    Items.Value.Any() == false)
                {
                    AssignError = "Select at least one collection or individual item to assign";

                    return;
                }

                // Marks the request as busy and clears the old error, then re-renders before the
                // await so the button shows its active state during the post.
                Assigning = true;
                AssignError = null;
                StateHasChanged();

                // Unassign requests send no start date or day count; in assign mode a blank day
                // count passes through as a null int, which the form's help text describes as no
                // due date.
                var assignItems = new AssignItems()
                {
                    StartDate = (assign == false ? null : StartDate.Value),
                    DaysToComplete = (assign == false ? null : (int?)DaysToComplete.Value),
                    Unassign = (assign == false)
                };

                // The `as` casts rely on each picker's ItemTypes restricting it to the matching
                // model type.
                foreach (var member in Members.Value)
                {
                    assignItems.Members.Add(member as Member);
                }

                foreach (var memberRole in MemberRoles.Value)
                {
                    assignItems.MemberRoles.Add(memberRole as MemberRole);
                }

                foreach (var collection in Collections.Value)
                {
                    assignItems.Collections.Add(collection as API.Models.Content.Collection);
                }

                // Individual items are split by runtime type into Courses or Articles, matching
                // the two ItemTypes of the Items picker; an item of any other type is left out of
                // the payload.
                foreach (var item in Items.Value)
                {
                    if (item is Course)
                    {
                        assignItems.Courses.Add(item as Course);
                    }
                    else if (item is Article)
                    {
                        assignItems.Articles.Add(item as Article);
                    }
                }

                // The last argument is a progress callback: with pct 40 the button reads
                // "Assigning... 40%", and with pct 0 it reads just "Assigning...".
                var response =
                    await DataService.PostAsync<AssignItems>(
                        APIRouteService.AssignItemsUrl(),
                        assignItems,
                        null,
                        99,
                        false,
                        null,
                        null,
                        null,
                        async (pct) =>
                        {
                            await StateService.SetButtonState(
                                AssignButton,
                                (assign == true ? "Assigning" : "Unassigning") + "..." + (pct == 0 ? "" : " " + pct.ToString() + "%"),
                                "busy",
                                () => StateHasChanged());
                        }
                    );

                // A 400 response on assign counts as partial success: Assigned is set, so the
                // result view shows the success text and this message together. A 400 on unassign
                // falls through to the generic branch below.
                if (assign == true && response.Status.Code == 400)
                {
                    AssignError = "Some assignments could not be set because of team restrictions";

                    Assigned = true;
                }
                else if (response.Status.Code != 200)
                {
                    // Any other non-200 status leaves both flags false, so the form stays on
                    // screen with the server's message.
                    AssignError = response.Status.Message;
                }
                else
                {
                    if (assign == true)
                    {
                        Assigned = true;
                    }
                    else
                    {
                        Unassigned = true;
                    }
                }

                // Every path that reached the post resets the busy flag here; the early returns
                // above never set it.
                Assigning = false;

                StateHasChanged();
            }
        }

        /// <summary>
        /// Returns from the result view to the form. Clearing AssignOrUnassign makes the next
        /// render treat the action as assign until the list input is captured again with its
        /// default value.
        /// </summary>
        protected async Task CreateMore()
        {
            Assigned = false;
            Unassigned = false;
            AssignOrUnassign = null;

            StateHasChanged();

            // Awaits an already completed task, so the method finishes synchronously.
            await Task.FromResult("");
        }

        /// <summary>
        /// Computes mode-dependent labels and then renders a grid with a heading item and a content
        /// item holding either the result or the form.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Label column width in rems, passed to every input for both the Tabp and Tabl
            // layouts.
            double labelWidthRems = 16;

            string collectionName =
                StateService.GetContentName(typeof(API.Models.Content.Collection));

            string memberName =
                StateService.GetContentName(typeof(Member));

            string memberRoleName =
                StateService.GetContentName(typeof(MemberRole));

            // Unlike Assign, this also checks the reference itself, because it is null on the
            // first render and after CreateMore.
            bool assign =
                AssignOrUnassign == null ||
                AssignOrUnassign.Value == null ||
                AssignOrUnassign.Value.First().ToString() == "assign";

            // The heading swaps both the verb and the preposition, giving "Assign Items to …" or
            // "Unassign Items from …", followed by the pluralized member name.
            string heading =
                (assign ? "Assign" : "Unassign") + " Items " + (assign ? "to" : "from") + " " + Strings.PluralizeNoun(memberName, 0);

            string buttonLabel =
                (assign ? "Assign" : "Unassign") + " Items";

            // The cs-assignment attribute marks the root element; the sequence numbers are
            // constant literals so the renderer can diff successive renders.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "cs-assignment", true);

            builder.OpenComponent<CsGrid>(2);
            builder.AddAttribute(3, "RowGap", "2rem");
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(gridBuilder =>
            {
                gridBuilder.OpenComponent<CsGridItem>(5);
                gridBuilder.AddAttribute(6, "ChildContent", (RenderFragment)(headingBuilder =>
                {
                    headingBuilder.OpenComponent<CsHeading>(7);
                    headingBuilder.AddAttribute(8, "HeadingTag", "h1");
                    headingBuilder.AddAttribute(9, "HeadingIcon", "fal fa-check-circle");
                    headingBuilder.AddAttribute(10, "HeadingText", heading);
                    headingBuilder.CloseComponent();
                }));
                gridBuilder.CloseComponent();

                gridBuilder.OpenComponent<CsGridItem>(11);
                gridBuilder.AddAttribute(12, "ChildContent", (RenderFragment)(contentBuilder =>
                {
                    // The result view replaces the whole form, so the input components are removed
                    // from the tree until CreateMore runs.
                    if (Assigned || Unassigned)
                    {
                        BuildResult(contentBuilder, assign);
                    }
                    else
                    {
                        BuildForm(contentBuilder, assign, labelWidthRems, collectionName, memberName, memberRoleName, buttonLabel);
                    }
                }));
                gridBuilder.CloseComponent();
            }));
            builder.CloseComponent();

            builder.CloseElement();
        }

        /// <summary>
        /// Writes into the same content fragment as BuildForm; the success sentence is always
        /// shown, and an error is added only in the partial-success case set by Assign.
        /// </summary>
        private void BuildResult(RenderTreeBuilder builder, bool assign)
        {
            builder.OpenElement(0, "p");
            builder.AddContent(1, "The items have been ");
            builder.AddContent(2, assign ? "assigned" : "unassigned");
            builder.AddContent(3, " successfully");
            builder.CloseElement();

            if (Strings.HasValue(AssignError))
            {
                builder.OpenElement(4, "div");
                builder.AddAttribute(5, "class", "error");
                builder.AddContent(6, AssignError);
                builder.CloseElement();
                builder.AddMarkupContent(7, "<br>");
            }

            builder.OpenElement(8, "button");
            builder.AddAttribute(9, "class", "primary");
            // Wires the button to CreateMore, which clears the flags and brings the form back.
            builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CreateMore));
            builder.AddContent(11, "Create or Remove More Assignments");
            builder.CloseElement();
        }

        /// <summary>
        /// Lays out the action radios, the four pickers, the assign-only date and day fields, any
        /// error, and the submit button. Each input's reference is captured into the matching
        /// property for Assign to read.
        /// </summary>
        private void BuildForm(RenderTreeBuilder builder, bool assign, double labelWidthRems, string collectionName, string memberName, string memberRoleName, string buttonLabel)
        {
            builder.OpenComponent<CsGrid>(0);
            builder.AddAttribute(1, "RowGap", "2rem");
            builder.AddAttribute(2, "TabpRowGap", "2rem");
            builder.AddAttribute(3, "ColGap", "2rem");
            builder.AddAttribute(4, "CssClass", "cs-course-assignment-list");
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(formBuilder =>
            {
                formBuilder.OpenComponent<CsGridItem>(6);
                formBuilder.AddAttribute(7, "CssClass", "no-line add-space");
                formBuilder.AddAttribute(8, "ChildContent", (RenderFragment)(itemBuilder =>
                {
                    itemBuilder.OpenComponent<CsListInput>(9);
                    itemBuilder.AddAttribute(10, "TabpHorizontalLabelColumnWidthRem", labelWidthRems);
                    itemBuilder.AddAttribute(11, "TablHorizontalLabelColumnWidthRem", labelWidthRems);
                    itemBuilder.AddAttribute(12, "Label", "Action");
                    itemBuilder.AddAttribute(13, "Multiselect", false);
                    // The default and the radio values are the strings Assign and BuildRenderTree
                    // compare against, so changing them means changing those comparisons too.
                    itemBuilder.AddAttribute(14, "DefaultValues", new object[] { "assign" });
                    itemBuilder.AddAttribute(15, "Radios", new Dictionary<string, object>()
                    {
                        { "Assign", "assign" },
                        { "Unassign", "unassign" }
                    });
                    // Re-renders on change so the heading, button label and assign-only fields
                    // follow the selected action.
                    itemBuilder.AddAttribute(16, "OnChange", EventCallback.Factory.Create<CsFormControl>(this, () => StateHasChanged()));
                    itemBuilder.AddComponentReferenceCapture(17, value => AssignOrUnassign = (CsListInput)value);
                    itemBuilder.CloseComponent();
                }));
                formBuilder.CloseComponent();

                formBuilder.OpenComponent<CsGridItem>(18);
                formBuilder.AddAttribute(19, "ChildContent", (RenderFragment)(itemBuilder =>
                {
                    itemBuilder.OpenComponent<CsContentPicker>(20);
                    itemBuilder.AddAttribute(21, "TabpHorizontalLabelColumnWidthRem", labelWidthRems);
                    itemBuilder.AddAttribute(22, "TablHorizontalLabelColumnWidthRem", labelWidthRems);
                    itemBuilder.AddAttribute(23, "Label", Strings.PluralizeNoun(memberName, 0));
                    // The help text is built from the lowercased member name pluralized by
                    // Strings.PluralizeNoun, matching the label above.
                    itemBuilder.AddAttribute(24, "Help", "Individual " + Strings.PluralizeNoun(memberName.ToLower(), 0) + " to assign");
                    itemBuilder.AddAttribute(25, "ItemTypes", new Type[] { typeof(Member) });
                    itemBuilder.AddAttribute(26, "MaxPickerCount", 0);
                    itemBuilder.AddAttribute(27, "TabpColumnCount", 2);
                    itemBuilder.AddAttribute(28, "TablColumnCount", 3);
                    itemBuilder.AddComponentReferenceCapture(29, value => Members = (CsContentPicker)value);
                    itemBuilder.CloseComponent();
                }));
                formBuilder.CloseComponent();

                formBuilder.OpenComponent<CsGridItem>(30);
                formBuilder.AddAttribute(31, "ChildContent", (RenderFragment)(itemBuilder =>
                {
                    itemBuilder.OpenComponent<CsContentPicker>(32);
                    itemBuilder.AddAttribute(33, "TabpHorizontalLabelColumnWidthRem", labelWidthRems);
                    itemBuilder.AddAttribute(34, "TablHorizontalLabelColumnWidthRem", labelWidthRems);
                    itemBuilder.AddAttribute(35, "Label", Strings.PluralizeNoun(memberRoleName, 0));
                    itemBuilder.AddAttribute(36, "Help", Strings.PluralizeNoun(memberRoleName, 0) + " to assign");
                    itemBuilder.AddAttribute(37, "ItemTypes", new Type[] { typeof(MemberRole) });
                    // Column counts for the Tabp and Tabl layouts, the same as the members picker.
                    itemBuilder.AddAttribute(38, "TabpColumnCount", 2);
                    itemBuilder.AddAttribute(39, "TablColumnCount", 3);
                    itemBuilder.AddAttribute(40, "MaxPickerCount", 0);
                    itemBuilder.AddComponentReferenceCapture(41, value => MemberRoles = (CsContentPicker)value);
                    itemBuilder.CloseComponent();
                }));
                formBuilder.CloseComponent();

                formBuilder.OpenComponent<CsGridItem>(42);
                formBuilder.AddAttribute(43, "ChildContent", (RenderFragment)(itemBuilder =>
                {
                    itemBuilder.OpenComponent<CsContentPicker>(44);
                    itemBuilder.AddAttribute(45, "TabpHorizontalLabelColumnWidthRem", labelWidthRems);
                    itemBuilder.AddAttribute(46, "TablHorizontalLabelColumnWidthRem", labelWidthRems);
                    itemBuilder.AddAttribute(47, "Label", Strings.PluralizeNoun(collectionName, 0));
                    itemBuilder.AddAttribute(48, "Help", Strings.PluralizeNoun(collectionName, 0) + " to assign");
                    // Selected collections are cast back to API.Models.Content.Collection in
                    // Assign.
                    itemBuilder.AddAttribute(49, "ItemTypes", new Type[] { typeof(API.Models.Content.Collection) });
                    itemBuilder.AddAttribute(50, "MaxPickerCount", 0);
                    itemBuilder.AddComponentReferenceCapture(51, value => Collections = (CsContentPicker)value);
                    itemBuilder.CloseComponent();
                }));
                formBuilder.CloseComponent();

                formBuilder.OpenComponent<CsGridItem>(52);
                formBuilder.AddAttribute(53, "ChildContent", (RenderFragment)(itemBuilder =>
                {
                    itemBuilder.OpenComponent<CsContentPicker>(54);
                    itemBuilder.AddAttribute(55, "TabpHorizontalLabelColumnWidthRem", labelWidthRems);
                    itemBuilder.AddAttribute(56, "TablHorizontalLabelColumnWidthRem", labelWidthRems);
                    itemBuilder.AddAttribute(57, "Label", "Individual Items");
                    itemBuilder.AddAttribute(58, "Help", "Individual items to assign");
                    // These two types are the only ones Assign sorts into the payload, as Courses
                    // or Articles.
                    itemBuilder.AddAttribute(59, "ItemTypes", new Type[] { typeof(Course), typeof(Article) });
                    itemBuilder.AddAttribute(60, "MaxPickerCount", 0);
                    itemBuilder.AddComponentReferenceCapture(61, value => Items = (CsContentPicker)value);
                    itemBuilder.CloseComponent();
                }));
                formBuilder.CloseComponent();

                // The date and day fields exist only in assign mode, which matches Assign skipping
                // StartDate validation and sending nulls for unassign.
                if (assign)
                {
                    formBuilder.OpenComponent<CsGridItem>(62);
                    formBuilder.AddAttribute(63, "ChildContent", (RenderFragment)(itemBuilder =>
                    {
                        itemBuilder.OpenComponent<CsDatePicker>(64);
                        itemBuilder.AddAttribute(65, "TabpHorizontalLabelColumnWidthRem", labelWidthRems);
                        itemBuilder.AddAttribute(66, "TablHorizontalLabelColumnWidthRem", labelWidthRems);
                        itemBuilder.AddAttribute(67, "Label", "Start Date");
                        itemBuilder.AddAttribute(68, "Help", "Date the assignment begins");
                        // Defaults to today's local date with the time removed; Required makes
                        // Validate in Assign reject an empty value.
                        itemBuilder.AddAttribute(69, "DefaultValue", (DateTime?)DateTime.Now.Date);
                        itemBuilder.AddAttribute(70, "Required", true);
                        itemBuilder.AddAttribute(71, "RequiredText", "A start date is required");
                        itemBuilder.AddComponentReferenceCapture(72, value => StartDate = (CsDatePicker)value);
                        itemBuilder.CloseComponent();
                    }));
                    formBuilder.CloseComponent();

                    formBuilder.OpenComponent<CsGridItem>(73);
                    formBuilder.AddAttribute(74, "ChildContent", (RenderFragment)(itemBuilder =>
                    {
                        itemBuilder.OpenComponent<CsNumericInput>(75);
                        itemBuilder.AddAttribute(76, "TabpHorizontalLabelColumnWidthRem", labelWidthRems);
                        itemBuilder.AddAttribute(77, "TablHorizontalLabelColumnWidthRem", labelWidthRems);
                        itemBuilder.AddAttribute(78, "Label", "# of Days to Complete");
                        itemBuilder.AddAttribute(79, "Help", "Leave blank for no due date");
                        // Limits the day count to whole numbers of at least 1, while still
                        // allowing the field to be left blank.
                        itemBuilder.AddAttribute(80, "MinValue", (double?)1);
                        itemBuilder.AddAttribute(81, "Step", (double?)1);
                        itemBuilder.AddAttribute(82, "IntegerOnly", true);
                        itemBuilder.AddAttribute(83, "InputType", "text");
                        itemBuilder.AddComponentReferenceCapture(84, value => DaysToComplete = (CsNumericInput)value);
                        itemBuilder.CloseComponent();
                    }));
                    formBuilder.CloseComponent();
                }

                // Shows validation or server errors below the inputs while the form is displayed.
                if (Strings.HasValue(AssignError))
                {
                    formBuilder.OpenComponent<CsGridItem>(85);
                    formBuilder.AddAttribute(86, "ChildContent", (RenderFragment)(itemBuilder =>
                    {
                        itemBuilder.OpenElement(87, "div");
                        itemBuilder.AddAttribute(88, "class", "error");
                        itemBuilder.AddContent(89, AssignError);
                        itemBuilder.CloseElement();
                    }));
                    formBuilder.CloseComponent();
                }

                formBuilder.OpenComponent<CsGridItem>(90);
                formBuilder.AddAttribute(91, "ChildContent", (RenderFragment)(itemBuilder =>
                {
                    itemBuilder.OpenComponent<CsButton>(92);
                    // Assign runs on click; its own guard and the active class both depend on the
                    // Assigning flag.
                    itemBuilder.AddAttribute(93, "OnClickEvent", EventCallback.Factory.Create<MouseEventArgs>(this, Assign));
                    itemBuilder.AddAttribute(94, "ButtonClass", "primary" + (Assigning ? " active" : ""));
                    itemBuilder.AddAttribute(95, "Label", buttonLabel);
                    // Assign passes this captured button to StateService.SetButtonState to show
                    // upload progress.
                    itemBuilder.AddComponentReferenceCapture(96, value => AssignButton = (CsButton)value);
                    itemBuilder.CloseComponent();
                }));
                formBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
}
