using Garmerio.API.Models.Attributes;
using Garmerio.API.Models.Content;
using Garmerio.Components.FormInput;
using Garmerio.Components.UI;
using Halide;
using Microsoft.AspNetCore.Components;
using System;
using System.Linq;
using System.Reflection;

namespace Garmerio.Components.Backoffice.Editor
{
    public partial class CsContentSave
    {
        /// <summary>
        /// The bar is a grid with an optional back cell, then the left actions (save and publish,
        /// or approve and decline), a divider, the second actions (history, unpublish, delete),
        /// another divider, and the third section of charms: a custom action, previews and the
        /// status icon.
        /// </summary>
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            var editableContent = Content as EditableContent;
            // The first ListGrid attribute, including inherited ones, supplies the default for
            // showing History and Delete. ShowVersions and ShowDelete override it when they have a
            // value.
            var listGrid = Content.GetType().GetCustomAttributes(typeof(ListGrid), true).FirstOrDefault() as ListGrid;
            bool approvable = Content.GetType().GetInterfaces().Any(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(API.Models.Interfaces.IApprovable<>));
            bool canPreview = false;
            var customAction = Content.GetType().GetCustomAttribute<CustomAction>();
            bool usesThirdSection = false;
            int leftSectionCount = 0;
            int secondSectionCount = 0;
            string ret = ClientRouteService.GetQueryParam(ClientRouteService.FullCurrentRoute, "ret");
            string retName = ClientRouteService.GetQueryParam(ClientRouteService.FullCurrentRoute, "retname");

            var previewable = Content.GetType().GetCustomAttribute<CanPreview>();
            canPreview = previewable != null;
            // The third section appears when the type can preview, is editable, or has a custom
            // action.
            usesThirdSection = previewable != null || Content as EditableContent != null || customAction != null;

            if (approvable)
            {
                // Approvable items always take two left cells, Approve and Decline. Otherwise
                // there is Save, plus Save & Publish for editable items.
                leftSectionCount = 2;
            }
            else
            {
                leftSectionCount++;

                if (Content as EditableContent != null) leftSectionCount++;
            }

            // These counts must repeat the exact conditions used for the History, Unpublish and
            // Delete cells further down. If they differ, the grid column templates no longer match
            // the cells.
            if (Content.Id.HasValue)
            {
                // With no ShowVersions value, History shows only for editable items whose ListGrid
                // is absent or allows it.
                if ((ShowVersions.HasValue && (bool)ShowVersions) || (!ShowVersions.HasValue && editableContent != null && (listGrid == null || (bool)listGrid.ShowVersions))) secondSectionCount++;
                if (Content as EditableContent != null && !(Content is CourseCompletionContent))
                {
                    // Unpublish also stays counted while Unpublishing, so the column does not
                    // vanish mid-request.
                    if (Content.Published || Unpublishing) secondSectionCount++;
                }
                if (!(Content is CourseCompletionContent))
                {
                    if ((ShowDelete.HasValue && (bool)ShowDelete) || (!ShowDelete.HasValue && (listGrid == null || (bool)listGrid.ShowDelete))) secondSectionCount++;
                }
            }

            var saveText = "Save" + (Content as EditableContent != null ? " Progress" : "");
            // Settings objects get their own label, and it replaces the editable wording.
            if (Content.GetType().GetCustomAttribute<Core.Models.Attributes.SettingsObject>() != null) saveText = "Save Settings";

            string tabpTemplate, tablTemplate;
            // There is one sized column per left and second action, min-content columns for the
            // two divider lines, and auto for the third section. For example, with 2 left and 3
            // second actions: "repeat(2, minmax(10rem, max-content)) min-content repeat(3,
            // minmax(5.5rem, max-content)) min-content auto".
            tabpTemplate = "repeat(" + leftSectionCount + ", minmax(10rem, max-content)) min-content repeat(" + secondSectionCount + ", minmax(5.5rem, max-content)) min-content auto";
            tablTemplate = "repeat(" + leftSectionCount + ", minmax(14rem, max-content)) min-content repeat(" + secondSectionCount + ", minmax(9rem, max-content)) min-content auto";
            // With no second actions, the empty repeat and its divider are dropped, so the
            // template has one divider before the auto column.
            if (secondSectionCount == 0)
            {
                tabpTemplate = "repeat(" + leftSectionCount + ", minmax(10rem, max-content)) min-content auto";
                tablTemplate = "repeat(" + leftSectionCount + ", minmax(14rem, max-content)) min-content auto";
            }
            // The back link adds its own max-content cell and a min-content divider at the front,
            // matching the two grid items rendered when ret is present.
            if (ret != null)
            {
                tabpTemplate = "max-content min-content " + tabpTemplate;
                tablTemplate = "max-content min-content " + tablTemplate;
            }
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "cs-content-save");
            __builder.AddMarkupContent(2, "\r\n    ");
            __builder.OpenElement(3, "div");
            __builder.AddAttribute(4, "cs-save-bar-wrapper", true);
            __builder.AddAttribute(5, "class", (Floating ? "floating" : ""));
            __builder.AddMarkupContent(6, "\r\n        ");
            __builder.OpenElement(7, "div");
            __builder.AddAttribute(8, "cs-save-bar-notification", true);
            __builder.AddAttribute(9, "class", notificationClasses);
            __builder.OpenElement(10, "p");
            __builder.AddContent(11, (MarkupString)notificationText);
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(12, "\r\n        ");
            __builder.OpenElement(13, "div");
            __builder.AddAttribute(14, "cs-save-bar", true);
            __builder.AddMarkupContent(15, "\r\n            ");
            __builder.OpenComponent<CsGrid>(16);
            __builder.AddAttribute(17, "TabpCols", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(tabpTemplate));
            __builder.AddAttribute(18, "TablCols", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(tablTemplate));
            __builder.AddAttribute(19, "ChildContent", (RenderFragment)((__builder2) => {
                __builder2.AddMarkupContent(20, "\r\n");

                // ret is the raw query value; the back link follows it only when it resolves
                // within the app's base address.
                if (ret != null)
                {
                __builder2.AddContent(21, "                    ");
                __builder2.OpenComponent<CsGridItem>(22);
                __builder2.AddAttribute(23, "CssClass", "cell");
                __builder2.AddAttribute(24, "ChildContent", (RenderFragment)((__builder3) => {
                    __builder3.AddMarkupContent(25, "\r\n                        ");
                    __builder3.OpenElement(26, "a");
                    __builder3.AddAttribute(27, "role", "button");
                    __builder3.AddAttribute(28, "class", "back-to-list" + ((Saving || Publishing || Unpublishing) ? " disabled" : ""));
                    __builder3.AddAttribute(29, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () =>
                    {
                        var target = ClientRouteService.LocalUrl(ret);
                        if (target != null) NavigationManager.NavigateTo(target);
                    }));
                    __builder3.AddMarkupContent(30, "<i class=\"fal fa-bars\"></i>");
                    __builder3.AddMarkupContent(31, "<span>BACK</span>");
                    __builder3.CloseElement();
                    __builder3.AddMarkupContent(32, "\r\n                    ");
                }
                ));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(33, "\r\n                    ");
                __builder2.OpenComponent<CsGridItem>(34);
                __builder2.AddAttribute(35, "CssClass", "line");
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(36, "\r\n");

                }
                if (approvable)
                {
                __builder2.AddContent(37, "                    ");
                __builder2.OpenComponent<CsGridItem>(38);
                __builder2.AddAttribute(39, "CssClass", "cell");
                __builder2.AddAttribute(40, "ChildContent", (RenderFragment)((__builder3) => {
                    __builder3.AddMarkupContent(41, "\r\n                        ");
                    __builder3.OpenComponent<CsButton>(42);
                    __builder3.AddAttribute(43, "OnClickEvent", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => Save())));
                    // Approve is marked active through Saving, because an approval runs with
                    // publish false.
                    __builder3.AddAttribute(44, "ButtonClass", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(SavingError ? "error" : Saving ? "active" : Declining ? "disabled" : ""));
                    __builder3.AddAttribute(45, "DefaultLabel", "Approve");
                    __builder3.AddComponentReferenceCapture(46, (__value) => {
                        ApproveButton = (Garmerio.Components.FormInput.CsButton)__value;
                    }
                    );
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(47, "\r\n                    ");
                }
                ));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(48, "\r\n                    ");
                __builder2.OpenComponent<CsGridItem>(49);
                __builder2.AddAttribute(50, "CssClass", "cell");
                __builder2.AddAttribute(51, "ChildContent", (RenderFragment)((__builder3) => {
                    __builder3.AddMarkupContent(52, "\r\n                        ");
                    __builder3.OpenComponent<CsButton>(53);
                    __builder3.AddAttribute(54, "OnClickEvent", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => Decline())));
                    // Decline greys out only while Saving. That covers an approval in progress,
                    // since approvals set Saving.
                    __builder3.AddAttribute(55, "ButtonClass", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(Saving ? "disabled" : "dangerous"));
                    __builder3.AddAttribute(56, "DefaultLabel", "Decline");
                    __builder3.AddComponentReferenceCapture(57, (__value) => {
                        DeclineButton = (Garmerio.Components.FormInput.CsButton)__value;
                    }
                    );
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(58, "\r\n                    ");
                }
                ));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(59, "\r\n");

                }
                else
                {
                __builder2.AddContent(60, "                    ");
                __builder2.OpenComponent<CsGridItem>(61);
                __builder2.AddAttribute(62, "CssClass", "cell");
                __builder2.AddAttribute(63, "ChildContent", (RenderFragment)((__builder3) => {
                    __builder3.AddMarkupContent(64, "\r\n                        ");
                    __builder3.OpenComponent<CsButton>(65);
                    __builder3.AddAttribute(66, "OnClickEvent", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => Save())));
                    // Editable items show Save as an outline button, leaving the solid style to
                    // Save & Publish.
                    __builder3.AddAttribute(67, "ButtonClass", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>("primary" + ((Content as EditableContent) != null ? "-outline" : "") + (SavingError ? " error" : Saving ? " active" : (Publishing || Unpublishing) ? " disabled" : "")));
                    __builder3.AddAttribute(68, "DefaultLabel", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(saveText));
                    __builder3.AddComponentReferenceCapture(69, (__value) => {
                        SaveButton = (Garmerio.Components.FormInput.CsButton)__value;
                    }
                    );
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(70, "\r\n                    ");
                }
                ));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(71, "\r\n");

                    if (Content as EditableContent != null)
                    {
                    __builder2.AddContent(72, "                        ");
                    __builder2.OpenComponent<CsGridItem>(73);
                    __builder2.AddAttribute(74, "CssClass", "cell");
                    __builder2.AddAttribute(75, "ChildContent", (RenderFragment)((__builder3) => {
                        __builder3.AddMarkupContent(76, "\r\n                            ");
                        __builder3.OpenComponent<CsButton>(77);
                        // Calls Save with publish true. Completion content still decides
                        // publishing for itself inside Save.
                        __builder3.AddAttribute(78, "OnClickEvent", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => Save(true))));
                        __builder3.AddAttribute(79, "ButtonClass", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(PublishingError ? "error" : Publishing ? "active" : (Saving || Unpublishing) ? "disabled" : ""));
                        __builder3.AddAttribute(80, "DefaultLabel", "Save & Publish");
                        __builder3.AddComponentReferenceCapture(81, (__value) => {
                            PublishButton = (Garmerio.Components.FormInput.CsButton)__value;
                        }
                        );
                        __builder3.CloseComponent();
                        __builder3.AddMarkupContent(82, "\r\n                        ");
                    }
                    ));
                    __builder2.CloseComponent();
                    __builder2.AddMarkupContent(83, "\r\n");

                    }

                }
                __builder2.AddContent(84, "                ");
                __builder2.OpenComponent<CsGridItem>(85);
                // The first divider is hidden when nothing follows it, neither second actions nor
                // a third section.
                __builder2.AddAttribute(86, "CssClass", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>("line" + ((secondSectionCount == 0 && !usesThirdSection) ? " hide" : "")));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(87, "\r\n");

                if (Content.Id.HasValue)
                {
                
                    // This must match the History condition used in secondSectionCount.
                    if ((ShowVersions.HasValue && (bool)ShowVersions) || (!ShowVersions.HasValue && editableContent != null && (listGrid == null || (bool)listGrid.ShowVersions)))
                    {
                    __builder2.AddContent(88, "                        ");
                    __builder2.OpenComponent<CsGridItem>(89);
                    __builder2.AddAttribute(90, "CssClass", "cell");
                    __builder2.AddAttribute(91, "ChildContent", (RenderFragment)((__builder3) => {
                        __builder3.AddMarkupContent(92, "\r\n                            ");
                        __builder3.OpenComponent<CsButton>(93);
                        // Child items open history under the root id, with their parent id and own
                        // id. Top-level items use their own id and nulls. For children,
                        // RootContentId must parse as a Guid.
                        __builder3.AddAttribute(94, "OnClickEvent", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => Navigate(ClientRoutes.VersionsUrl(editableContent != null && editableContent.ParentId.HasValue ? System.Guid.Parse(RootContentId) : Content.Id.Value, editableContent != null && editableContent.ParentId.HasValue ? editableContent.ParentId : null, editableContent != null && editableContent.ParentId.HasValue ? Content.Id : null)))));
                        __builder3.AddAttribute(95, "ButtonClass", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>("secondary" + ((Saving || Publishing || Unpublishing) ? " disabled" : "")));
                        __builder3.AddAttribute(96, "DefaultLabel", "History");
                        __builder3.CloseComponent();
                        __builder3.AddMarkupContent(97, "\r\n                        ");
                    }
                    ));
                    __builder2.CloseComponent();
                    __builder2.AddMarkupContent(98, "\r\n");

                    }

                    if (Content as EditableContent != null && !(Content is CourseCompletionContent))
                    {
                        // Shown while published, and kept during Unpublishing so the button can
                        // show its progress and result.
                        if (Content.Published || Unpublishing)
                        {
                        __builder2.AddContent(99, "                            ");
                        __builder2.OpenComponent<CsGridItem>(100);
                        __builder2.AddAttribute(101, "CssClass", "cell");
                        __builder2.AddAttribute(102, "ChildContent", (RenderFragment)((__builder3) => {
                            __builder3.AddMarkupContent(103, "\r\n                                ");
                            __builder3.OpenComponent<CsButton>(104);
                            __builder3.AddAttribute(105, "OnClickEvent", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => TogglePublish())));
                            __builder3.AddAttribute(106, "ButtonClass", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>("warning" + ((Saving || Publishing) ? " disabled" : "")));
                            __builder3.AddAttribute(107, "DefaultLabel", "Unpublish");
                            __builder3.AddComponentReferenceCapture(108, (__value) => {
                                UnpublishButton = (Garmerio.Components.FormInput.CsButton)__value;
                            }
                            );
                            __builder3.CloseComponent();
                            __builder3.AddMarkupContent(109, "\r\n                            ");
                        }
                        ));
                        __builder2.CloseComponent();
                        __builder2.AddMarkupContent(110, "\r\n");

                        }
                    }
                    if (!(Content is CourseCompletionContent))
                    {
                
                        // This must match the Delete condition used in secondSectionCount.
                        if ((ShowDelete.HasValue && (bool)ShowDelete) || (!ShowDelete.HasValue && (listGrid == null || (bool)listGrid.ShowDelete)))
                        {
                        __builder2.AddContent(111, "                        ");
                        __builder2.OpenComponent<CsGridItem>(112);
                        __builder2.AddAttribute(113, "CssClass", "cell");
                        __builder2.AddAttribute(114, "ChildContent", (RenderFragment)((__builder3) => {
                            __builder3.AddMarkupContent(115, "\r\n                            ");
                            __builder3.OpenComponent<CsButton>(116);
                            // Delete uses the same root, parent and own id rule as History.
                            __builder3.AddAttribute(117, "OnClickEvent", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => Navigate(ClientRoutes.DeleteUrl(editableContent != null && editableContent.ParentId.HasValue ? System.Guid.Parse(RootContentId) : Content.Id.Value, editableContent != null && editableContent.ParentId.HasValue ? editableContent.ParentId : null, editableContent != null && editableContent.ParentId.HasValue ? Content.Id : null)))));
                            __builder3.AddAttribute(118, "ButtonClass", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>("dangerous" + ((Saving || Publishing || Unpublishing) ? " disabled" : "")));
                            __builder3.AddAttribute(119, "DefaultLabel", "Delete");
                            __builder3.CloseComponent();
                            __builder3.AddMarkupContent(120, "\r\n                        ");
                        }
                        ));
                        __builder2.CloseComponent();
                        __builder2.AddMarkupContent(121, "\r\n");

                        }
                    }
                __builder2.AddContent(122, "                    ");
                __builder2.OpenComponent<CsGridItem>(123);
                // The second divider is hidden when there is no third section after it.
                __builder2.AddAttribute(124, "CssClass", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>("line" + (!usesThirdSection ? " hide" : "")));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(125, "\r\n");

                }
                if (usesThirdSection)
                {
                __builder2.AddContent(126, "                ");
                __builder2.OpenComponent<CsGridItem>(127);
                __builder2.AddAttribute(128, "TabpVerticalAlignItems", "center");
                __builder2.AddAttribute(129, "TabpAlignItems", "flex-end");
                __builder2.AddAttribute(130, "CssClass", "cell");
                __builder2.AddAttribute(131, "ChildContent", (RenderFragment)((__builder3) => {
                    __builder3.AddMarkupContent(132, "\r\n                    ");
                    __builder3.OpenComponent<CsGrid>(133);
                    // The column count follows the charms rendered: 4 with preview (three devices
                    // and status), one more for a custom action; without preview, 1 for status or
                    // for the action, 2 for both. For example, preview plus a custom action gives
                    // "repeat(5, 1fr)".
                    __builder3.AddAttribute(134, "Cols", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>("repeat(" + (canPreview ? (customAction != null ? "5" : "4") : (customAction != null ? "2" : "1")) + ", 1fr)"));
                    __builder3.AddAttribute(135, "TabpCols", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>("repeat(" + (canPreview ? (customAction != null ? "5" : "4") : (customAction != null ? "2" : "1")) + ", max-content)"));
                    __builder3.AddAttribute(136, "ColGap", "1.5rem");
                    __builder3.AddAttribute(137, "CssClass", "charms");
                    __builder3.AddAttribute(138, "ChildContent", (RenderFragment)((__builder4) => {
                        __builder4.AddMarkupContent(139, "\r\n");

                        if (customAction != null)
                        {
                        __builder4.AddContent(140, "                            ");
                        __builder4.OpenComponent<CsGridItem>(141);
                        __builder4.AddAttribute(142, "ChildContent", (RenderFragment)((__builder5) => {
                            __builder5.AddMarkupContent(143, "\r\n                                ");
                            __builder5.OpenComponent<CsButton>(144);
                            __builder5.AddAttribute(145, "OnClickEvent", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, async () =>
                            {
                                // A NewContent action on editable items saves, publishes and then
                                // starts a new item. Every other action, including NewContent on
                                // non-editable items, opens the dashboard.
                                if (customAction.Type == API.Models.Attributes.CustomActionType.NewContent && Content as EditableContent != null)
                                {
                                    await CreateNew(true);
                                }
                                else
                                {
                                    await Navigate(ClientRoutes.DashboardUrl());
                                }
                            }
                            )));
                            __builder5.AddAttribute(146, "ButtonClass", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(customAction.Style));
                            __builder5.AddAttribute(147, "DefaultLabel", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(customAction.Label));
                            __builder5.CloseComponent();
                            __builder5.AddMarkupContent(148, "                                \r\n                            ");
                        }
                        ));
                        __builder4.CloseComponent();
                        __builder4.AddMarkupContent(149, "\r\n");

                        }
                        __builder4.AddMarkupContent(150, "\r\n");

                        if (canPreview)
                        {
                        __builder4.AddContent(151, "                            ");
                        __builder4.OpenComponent<CsGridItem>(152);
                        __builder4.AddAttribute(153, "AlignItems", "center");
                        __builder4.AddAttribute(154, "TabpAlignItems", "end");
                        __builder4.AddAttribute(155, "ChildContent", (RenderFragment)((__builder5) => {
                            __builder5.AddMarkupContent(156, "\r\n");

                            // The icon turns into a spinner only for the preview being opened,
                            // while LoadingPreview holds its index.
                            if (LoadingPreview != 1)
                            {
                            __builder5.AddContent(157, "                                    ");
                            __builder5.OpenElement(158, "a");
                            __builder5.AddAttribute(159, "class", "preview-widget" + ((Saving || Publishing || Unpublishing) ? " disabled" : ""));
                            __builder5.AddAttribute(160, "title", "Mobile phone preview");
                            // Each preview window size is passed as a width and height in pixels:
                            // 375 by 812 here, 540 by 720 for tablet, 1024 by 768 for desktop.
                            __builder5.AddAttribute(161, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => OpenPreview(1, 375, 812)));
                            __builder5.AddMarkupContent(162, "<i class=\"fal fa-mobile-alt fa-fw\"></i>");
                            __builder5.CloseElement();
                            __builder5.AddMarkupContent(163, "\r\n");

                            }
                            else
                            {
                            __builder5.AddContent(164, "                                    ");
                            __builder5.AddMarkupContent(165, "<span class=\"preview-widget\"><i class=\"fal fa-sync fa-spin fa-fw\"></i></span>\r\n");

                            }
                            __builder5.AddContent(166, "                            ");
                        }
                        ));
                        __builder4.CloseComponent();
                        __builder4.AddMarkupContent(167, "\r\n                            ");
                        __builder4.OpenComponent<CsGridItem>(168);
                        __builder4.AddAttribute(169, "AlignItems", "center");
                        __builder4.AddAttribute(170, "TabpAlignItems", "end");
                        __builder4.AddAttribute(171, "ChildContent", (RenderFragment)((__builder5) => {
                            __builder5.AddMarkupContent(172, "\r\n");

                            if (LoadingPreview != 2)
                            {
                            __builder5.AddContent(173, "                                    ");
                            __builder5.OpenElement(174, "a");
                            __builder5.AddAttribute(175, "class", "preview-widget" + ((Saving || Publishing || Unpublishing) ? " disabled" : ""));
                            __builder5.AddAttribute(176, "title", "Tablet (portrait) preview");
                            __builder5.AddAttribute(177, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => OpenPreview(2, 540, 720)));
                            __builder5.AddMarkupContent(178, "<i class=\"fal fa-tablet-alt fa-fw\"></i>");
                            __builder5.CloseElement();
                            __builder5.AddMarkupContent(179, "\r\n");

                            }
                            else
                            {
                            __builder5.AddContent(180, "                                    ");
                            __builder5.AddMarkupContent(181, "<span class=\"preview-widget\"><i class=\"fal fa-sync fa-spin fa-fw\"></i></span>\r\n");

                            }
                            __builder5.AddContent(182, "                            ");
                        }
                        ));
                        __builder4.CloseComponent();
                        __builder4.AddMarkupContent(183, "\r\n                            ");
                        __builder4.OpenComponent<CsGridItem>(184);
                        __builder4.AddAttribute(185, "AlignItems", "center");
                        __builder4.AddAttribute(186, "TabpAlignItems", "end");
                        __builder4.AddAttribute(187, "ChildContent", (RenderFragment)((__builder5) => {
                            __builder5.AddMarkupContent(188, "\r\n");

                            if (LoadingPreview != 3)
                            {
                            __builder5.AddContent(189, "                                    ");
                            __builder5.OpenElement(190, "a");
                            __builder5.AddAttribute(191, "class", "preview-widget" + ((Saving || Publishing || Unpublishing) ? " disabled" : ""));
                            __builder5.AddAttribute(192, "title", "Desktop/notebook preview");
                            __builder5.AddAttribute(193, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => OpenPreview(3, 1024, 768)));
                            __builder5.AddMarkupContent(194, "<i class=\"fal fa-desktop fa-fw\"></i>");
                            __builder5.CloseElement();
                            __builder5.AddMarkupContent(195, "\r\n");

                            }
                            else
                            {
                            __builder5.AddContent(196, "                                    ");
                            __builder5.AddMarkupContent(197, "<span class=\"preview-widget\"><i class=\"fal fa-sync fa-spin fa-fw\"></i></span>\r\n");

                            }
                            __builder5.AddContent(198, "                            ");
                        }
                        ));
                        __builder4.CloseComponent();
                        __builder4.AddMarkupContent(199, "\r\n                            ");
                        __builder4.OpenComponent<CsGridItem>(200);
                        __builder4.AddAttribute(201, "AlignItems", "center");
                        __builder4.AddAttribute(202, "TabpAlignItems", "end");
                        __builder4.AddAttribute(203, "ChildContent", (RenderFragment)((__builder5) => {
                            __builder5.AddMarkupContent(204, "\r\n                                ");
                            __builder5.OpenElement(205, "span");
                            // Published with the current version live shows a solid check.
                            // Published with a newer saved version shows an outline check and the
                            // "saved" class. Unpublished shows a pen.
                            __builder5.AddAttribute(206, "class", (Content.Published ? "published-widget" : "unpublished-widget") + ((Saving || Publishing || Unpublishing) ? " disabled" : "") + ((Content.Published && !Content.VersionPublished) ? " saved" : ""));
                            __builder5.OpenElement(207, "i");
                            __builder5.AddAttribute(208, "class", (Content.Published && Content.VersionPublished) ? "fas fa-check" : ((Content.Published && !Content.VersionPublished) ? "far fa-check" : "fas fa-pen"));
                            __builder5.CloseElement();
                            __builder5.CloseElement();
                            __builder5.AddMarkupContent(209, "\r\n                            ");
                        }
                        ));
                        __builder4.CloseComponent();
                        __builder4.AddMarkupContent(210, "\r\n");

                        }
                        else if (Content as EditableContent != null)
                        {
                        __builder4.AddContent(211, "                            ");
                        __builder4.OpenComponent<CsGridItem>(212);
                        __builder4.AddAttribute(213, "AlignItems", "center");
                        __builder4.AddAttribute(214, "TabpAlignItems", "end");
                        __builder4.AddAttribute(215, "ChildContent", (RenderFragment)((__builder5) => {
                            __builder5.AddMarkupContent(216, "\r\n                                ");
                            __builder5.OpenElement(217, "span");
                            __builder5.AddAttribute(218, "class", (Content.Published ? "published-widget" : "unpublished-widget") + ((Saving || Publishing || Unpublishing) ? " disabled" : "") + ((Content.Published && !Content.VersionPublished) ? " saved" : ""));
                            __builder5.OpenElement(219, "i");
                            __builder5.AddAttribute(220, "class", (Content.Published && Content.VersionPublished) ? "fas fa-check" : ((Content.Published && !Content.VersionPublished) ? "far fa-check" : "fas fa-pen"));
                            __builder5.CloseElement();
                            __builder5.CloseElement();
                            __builder5.AddMarkupContent(221, "\r\n                            ");
                        }
                        ));
                        __builder4.CloseComponent();
                        __builder4.AddMarkupContent(222, "\r\n");

                        }
                    __builder4.AddContent(223, "                    ");
                }
                ));
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(224, "\r\n                ");
                }
                ));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(225, "\r\n");
                }
                __builder2.AddContent(226, "            ");
            }
            ));
            __builder.CloseComponent();
            __builder.AddMarkupContent(227, "\r\n        ");
            __builder.CloseElement();
            __builder.AddMarkupContent(228, "\r\n    ");
            __builder.CloseElement();
            __builder.AddMarkupContent(229, "\r\n    ");
            __builder.CloseElement();
            __builder.AddMarkupContent(230, "\r\n");
            __builder.OpenElement(231, "div");
            __builder.AddAttribute(232, "content-save-overlay", true);
            // The overlay is busy during save, publish and unpublish. A decline does not turn it
            // on.
            __builder.AddAttribute(233, "class", (Saving || Publishing || Unpublishing) ? "busy" : "");
            __builder.AddMarkupContent(234, "<i class=\"fal fa-sync fa-spin fa-fw\"></i>");
            __builder.CloseElement();
        }
    }
}
