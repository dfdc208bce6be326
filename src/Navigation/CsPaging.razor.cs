/*
 * Renders pager controls for a result set described by Paging: a page dropdown for small screens,
 * and previous/next arrows around a window of numbered page buttons for larger ones. Every control
 * reports a start offset, not a page number, through PageSelected via UpdatePaging. Loading the
 * data is left to the parent, which can set UpdatingData to show loading indicators.
 * BuildRenderTree works out the page count, the current page and a window of
 * AdjacentPageButtonCount pages on each side, then decides whether to add shortcut buttons for the
 * first and last pages.
 */
using Garmerio.API.Models.Response;
using Garmerio.Components.FormInput;
using Garmerio.Components.UI;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Threading.Tasks;
using Garmerio.Services;

namespace Garmerio.Components.Navigation
{
    public class CsPaging : ComponentBase
    {
        /******************** Properties ********************/

        [Parameter] public Paging Paging { get; set; }
        [Parameter] public EventCallback<int> PageSelected { get; set; }
        [Parameter] public bool UpdatingData { get; set; }
        [Parameter] public int AdjacentPageButtonCount { get; set; } = 2;
        [Parameter] public bool InvertColors { get; set; }

        /******************** Methods ********************/

        public async Task UpdatePaging(int page) => await PageSelected.InvokeAsync(page);

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Nothing is rendered when there is no paging data, when all results already came back
            // in one response, or when PageSize is not positive, which also keeps the divisions
            // below from dividing by zero.
            if (Paging == null || Paging.ReturnedResults >= Paging.TotalResults || Paging.PageSize <= 0)
                return;

            builder.AddContent(0, "    ");
            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "cs-paging", true);
            builder.AddAttribute(3, "class", InvertColors ? "inverted" : "");
            builder.AddMarkupContent(4, "\r\n");

            var pageOffsets = new Dictionary<string, object>();
            // Placeholder option with value -1; it is replaced or cleared below before it is used.
            var options = new List<ListboxOption> { new ListboxOption("Go to Page...", -1, 0) };

            // Out-of-range counts fall back to 2; this writes the parameter property itself, so
            // the corrected value stays until the parent supplies a new one.
            if (AdjacentPageButtonCount < 1 || AdjacentPageButtonCount > 10)
                AdjacentPageButtonCount = 2;

            int windowSize = AdjacentPageButtonCount * 2 + 1;
            // Worked example used below: TotalResults 100, PageSize 10 and AdjacentPageButtonCount
            // 2 give windowSize 5, pageCount 10 and lastViablePage 5; StartIndex 60 gives
            // currentPage 6.
            int currentPage = Paging.StartIndex / Paging.PageSize;
            int pageCount = (int)Math.Ceiling((double)Paging.TotalResults / Paging.PageSize);
            // lastViablePage is the first page index of a full window that ends on the last page;
            // it goes negative when there are fewer pages than the window holds.
            int lastViablePage = pageCount - windowSize;
            bool showFirstPage = false;
            bool showLastPage = false;
            int windowStart = 0;

            // Maps each page label to its zero-based start offset, such as "Page 3" to 20 with
            // PageSize 10; these offsets are the values the controls send.
            for (int offset = 0; offset < Paging.TotalResults; offset += Paging.PageSize)
                pageOffsets.Add("Page " + (offset / Paging.PageSize + 1), offset);

            if (Paging.TotalResults > 0)
            {
                // Centres the window on the current page, then pins it to the start while
                // currentPage is below windowSize, or to lastViablePage near the end; in the
                // example, currentPage 6 pins windowStart to 5, which shows pages 6 to 10.
                windowStart = currentPage - AdjacentPageButtonCount;
                if (currentPage < windowSize)
                    windowStart = 0;
                else if (currentPage >= lastViablePage)
                    windowStart = lastViablePage;

                // A separate "1" button with an ellipsis appears only when the window is well past
                // the start; in the example it shows, giving 1 … 6 7 8 9 10.
                if (currentPage >= windowSize && windowStart > 1)
                    showFirstPage = true;

                // If the window stops before the final full window, a last-page button is added;
                // otherwise windowStart is held at lastViablePage. For StartIndex 20, windowStart
                // stays 0, which shows 1 to 5 plus … 10.
                if (windowStart < lastViablePage)
                    showLastPage = true;
                else
                    windowStart = lastViablePage;

                // When exactly one page would sit between the window and the last-page button, the
                // window grows by one instead; with 6 pages and windowStart 0 the buttons show 1
                // to 6 with no ellipsis.
                if (windowStart + windowSize + 1 == pageCount)
                {
                    showLastPage = false;
                    windowSize++;
                }

                options = new List<ListboxOption>();
                int index = 0;
                // Dictionary order is not guaranteed, so pages are sorted by offset before their
                // position index is compared with the window; a window at least as large as the
                // page count keeps every page.
                foreach (var pageOffset in pageOffsets.OrderBy(o => (int)o.Value))
                {
                    if (windowSize >= pageOffsets.Count || (index >= windowStart && index < windowStart + windowSize))
                        options.Add(new ListboxOption(pageOffset.Key, pageOffset.Value, 0));
                    index++;
                }
            }
            else
                options.Clear();

            // small screens: page dropdown
            builder.AddContent(5, "        ");
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "hide-tabp-and-up");
            builder.AddMarkupContent(8, "\r\n            ");
            // The dropdown lists only the windowed pages and preselects the current StartIndex;
            // its selected value is parsed back to an int offset.
            builder.OpenComponent<CsListbox>(9);
            builder.AddAttribute(10, "Options", options);
            builder.AddAttribute(11, "OptionType", typeof(int));
            builder.AddAttribute(12, "ChangeEvent", EventCallback.Factory.Create<object>(this, value => UpdatePaging(int.Parse(value.ToString()))));
            builder.AddAttribute(13, "IncludeEmptySelection", false);
            builder.AddAttribute(14, "DefaultValue", (object)Paging.StartIndex);
            builder.CloseComponent();
            builder.AddMarkupContent(15, "\r\n\r\n");
            if (UpdatingData)
            {
                builder.AddContent(16, "                    ");
                builder.OpenComponent<CsLoading>(17);
                builder.AddAttribute(18, "ShowDottedLine", true);
                builder.AddAttribute(19, "FullWidth", true);
                builder.AddAttribute(20, "AlignLeft", false);
                builder.AddAttribute(21, "RemSize", 1.5);
                builder.AddAttribute(22, "InnerPadding", "0.5rem");
                builder.CloseComponent();
                builder.AddMarkupContent(23, "\r\n");
            }
            builder.AddContent(24, "        ");
            builder.CloseElement();

            // larger screens: page buttons
            builder.AddMarkupContent(25, "\r\n        ");
            builder.OpenElement(26, "div");
            builder.AddAttribute(27, "class", "pages hide-below-tabp");
            builder.AddMarkupContent(28, "\r\n\r\n            ");

            builder.OpenElement(29, "a");
            // The disabled class is set at offset 0, and a click clamps the previous offset to 0
            // so it never goes negative.
            builder.AddAttribute(30, "class", "prev " + (Paging.StartIndex <= 0 ? "disabled" : ""));
            builder.AddAttribute(31, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
                () => UpdatePaging(Paging.StartIndex < Paging.PageSize ? 0 : Paging.StartIndex - Paging.PageSize)));
            builder.AddMarkupContent(32, "<i class=\"fal fa-arrow-left\" aria-hidden=\"true\"></i>");
            builder.CloseElement();
            builder.AddMarkupContent(33, "\r\n\r\n");

            if (showFirstPage)
            {
                builder.AddContent(34, "                ");
                builder.OpenElement(35, "a");
                builder.AddAttribute(36, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => UpdatePaging(0)));
                builder.AddContent(37, "1");
                builder.CloseElement();
                builder.AddMarkupContent(38, "\r\n                ");
                builder.AddMarkupContent(39, "<span><i class=\"fal fa-ellipsis-h\"></i></span>\r\n");
            }
            else if (windowStart == 1)
            {
                // windowStart is 1 when page 1 lies directly before the window, as with 6 pages,
                // adjacent count 2 and currentPage 5; page 1 is then shown without an ellipsis,
                // followed by pages 2 to 6.
                builder.AddContent(40, "                ");
                builder.OpenElement(41, "a");
                builder.AddAttribute(42, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => UpdatePaging(0)));
                builder.AddContent(43, "1");
                builder.CloseElement();
                builder.AddMarkupContent(44, "\r\n");
            }
            builder.AddMarkupContent(45, "\r\n");

            // Each foreach iteration gets its own page variable, so every button's click lambda
            // posts that button's offset; sequence numbers 46 to 51 repeat on every iteration, and
            // the label drops the "Page " prefix.
            foreach (var page in options.OrderBy(o => (int)o.Value))
            {
                // Skips negative values such as the -1 placeholder option.
                if ((int)page.Value > -1)
                {
                    builder.AddContent(46, "                    ");
                    builder.OpenElement(47, "a");
                    builder.AddAttribute(48, "class", Paging.StartIndex == (int)page.Value ? "current" : "");
                    builder.AddAttribute(49, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => UpdatePaging((int)page.Value)));
                    builder.AddContent(50, page.Label.Replace("Page ", ""));
                    builder.CloseElement();
                    builder.AddMarkupContent(51, "\r\n");
                }
            }
            builder.AddMarkupContent(52, "\r\n");

            if (showLastPage)
            {
                builder.AddContent(53, "                ");
                builder.AddMarkupContent(54, "<span><i class=\"fal fa-ellipsis-h\"></i></span>\r\n                ");
                builder.OpenElement(55, "a");
                builder.AddAttribute(56, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
                    () => UpdatePaging((lastViablePage + windowSize) * Paging.PageSize - Paging.PageSize)));
                builder.AddContent(57, lastViablePage + windowSize);
                builder.CloseElement();
                builder.AddMarkupContent(58, "\r\n");
            }
            builder.AddMarkupContent(59, "\r\n            ");

            builder.OpenElement(60, "a");
            // Disabled once StartIndex reaches the start of the final page, such as 90 of 100 with
            // PageSize 10.
            builder.AddAttribute(61, "class", "next " + (Paging.StartIndex >= Paging.TotalResults - Paging.PageSize ? "disabled" : ""));
            builder.AddAttribute(62, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => UpdatePaging(Paging.StartIndex + Paging.PageSize)));
            builder.AddMarkupContent(63, "<i class=\"fal fa-arrow-right\" aria-hidden=\"true\"></i>");
            builder.CloseElement();
            builder.AddMarkupContent(64, "\r\n\r\n");

            // The large-screen loading indicator sits inline, aligned left beside the buttons,
            // while the small-screen one spans the full width under the dropdown.
            if (UpdatingData)
            {
                builder.AddContent(65, "                ");
                builder.OpenComponent<CsLoading>(66);
                builder.AddAttribute(67, "ShowDottedLine", false);
                builder.AddAttribute(68, "FullWidth", false);
                builder.AddAttribute(69, "AlignLeft", true);
                builder.AddAttribute(70, "RemSize", 1.5);
                builder.AddAttribute(71, "InnerPadding", "0.25rem");
                builder.CloseComponent();
                builder.AddMarkupContent(72, "\r\n");
            }
            builder.AddContent(73, "            ");
            builder.CloseElement();
            builder.AddMarkupContent(74, "\r\n    ");
            builder.CloseElement();
            builder.AddMarkupContent(75, "\r\n");
        }
    }
}
