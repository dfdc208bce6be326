/*
 * Renders a list of flashcards as either a carousel or a responsive grid, depending on
 * Content.Stacked, and reports when every card has been flipped. Each card is rendered as a
 * CsFlashcardContentBlock whose OnFlip callback points back at this component's OnFlip. That
 * method collects distinct card ids in CompletedCards and fires OnComplete once their count
 * reaches the number of cards. In stacked mode, the rendered carousel is captured into the
 * CsCarousel property and passed to each CsCarouselItem. Nothing renders while Content is null.
 */
using Garmerio.API.Models.Content;
using Garmerio.Components.UI;
using Garmerio.Data.API;
using Garmerio.Data.Client.State;
using Garmerio.Shared.Services;
using Halide;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Garmerio.Components.Client.ContentBlocks
{
    public class CsFlashcardListBlock : CsRenderComponent
    {

        public const bool ScrollToComplete = false;

        [Parameter] public FlashcardListUnit Content { get; set; }
        /// <summary>
        /// Ids of the cards flipped at least once, each stored only once, so the count rises toward
        /// Content.Cards.Count() and stops there.
        /// </summary>
        protected List<Guid> CompletedCards { get; set; } = new List<Guid>();
        protected CsCarousel CsCarousel { get; set; }

        /// <summary>
        /// Flipping a card again adds nothing, so repeated flips of one card cannot trigger
        /// completion. For example, with three cards the flips A, A, B, C store A, B, C, and
        /// OnComplete fires on the flip of C. card.Id must hold a value, because .Value on an empty
        /// nullable throws.
        /// </summary>
        public async Task OnFlip(FlashcardUnit card)
        {

            if (!CompletedCards.Any(c => card.Id.Value == c))
            {
                CompletedCards.Add(card.Id.Value);
                // Completion fires when the number of distinct flipped ids equals the number of
                // cards, and the whole list unit is passed to the handler.
                if (CompletedCards.Count() == Content.Cards.Count())
                {
                    await OnComplete.InvokeAsync(Content);
                }
            }

        }

        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (Content == null)
            {
                return;
            }

            builder.AddContent(0, "    ");
            builder.OpenElement(1, "div");
            // A true boolean attribute renders as a bare attribute name, which gives the element a
            // marker that CSS can select on.
            builder.AddAttribute(2, "cs-flashcard-list-block", true);
            builder.AddMarkupContent(3, "\r\n        ");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "cs-flashcard-list-block-wrapper", true);
            // Grid mode gets the grid class, and stacked mode gets an empty class.
            builder.AddAttribute(6, "class", Content.Stacked ? "" : "grid");
            builder.AddMarkupContent(7, "\r\n");

            if (Content.Stacked)
            {
                var slide = 0;

                builder.AddContent(8, "                ");
                builder.OpenComponent<CsCarousel>(9);
                builder.AddAttribute(10, "Id", Strings.GuidToId(Content.Id));
                // The fragment can run again on later renders of the carousel, so slide is reset
                // to 0 here to number the slides 0, 1, 2 on every pass.
                builder.AddAttribute(11, "ChildContent", (RenderFragment)(listBuilder =>
                {
                    listBuilder.AddMarkupContent(12, "\r\n");
                    slide = 0;

                    // Every iteration reuses sequence numbers 13 to 23, which is what Blazor's
                    // diffing expects inside loop bodies.
                    foreach (var flashcard in Content.Cards)
                    {
                        listBuilder.AddContent(13, "                        ");
                        listBuilder.OpenComponent<CsCarouselItem>(14);
                        // Items receive whatever instance the CsCarousel property holds when this
                        // fragment runs. The reference capture below sets that property once the
                        // carousel component exists.
                        listBuilder.AddAttribute(15, "Carousel", CsCarousel);
                        listBuilder.AddAttribute(16, "SlideNum", slide);
                        listBuilder.AddAttribute(17, "ChildContent", (RenderFragment)(itemBuilder =>
                        {
                            itemBuilder.AddMarkupContent(18, "\r\n                            ");
                            itemBuilder.OpenComponent<CsFlashcardContentBlock>(19);
                            itemBuilder.AddAttribute(20, "Content", flashcard);
                            // In both layouts, every card's flip goes to the same OnFlip handler.
                            itemBuilder.AddAttribute(21, "OnFlip", EventCallback.Factory.Create<FlashcardUnit>(this, OnFlip));
                            itemBuilder.CloseComponent();
                            itemBuilder.AddMarkupContent(22, "\r\n                        ");
                        }));
                        listBuilder.CloseComponent();
                        listBuilder.AddMarkupContent(23, "\r\n");

                        slide++;
                    }

                    listBuilder.AddContent(24, "                ");
                }));
                builder.AddComponentReferenceCapture(25, value => CsCarousel = (CsCarousel)value);
                builder.CloseComponent();
                builder.AddMarkupContent(26, "\r\n");
            }
            else
            {
                // Column counts are capped by the number of cards: tabp allows up to 2 columns and
                // tabl up to 3. For example, 1 card gives repeat(1, 1fr) for both, and 5 cards
                // give repeat(2, 1fr) and repeat(3, 1fr).
                var cardCount = Content.Cards.Count();

                builder.AddContent(27, "                ");
                builder.OpenComponent<CsGrid>(28);
                builder.AddAttribute(29, "Cols", "1fr");
                builder.AddAttribute(30, "RowGap", "1rem");
                builder.AddAttribute(31, "TabpCols", "repeat(" + (cardCount < 2 ? cardCount.ToString() : "2") + ", 1fr)");
                builder.AddAttribute(32, "TablCols", "repeat(" + (cardCount < 3 ? cardCount.ToString() : "3") + ", 1fr)");
                builder.AddAttribute(33, "TabpColGap", "1rem");
                builder.AddAttribute(34, "ChildContent", (RenderFragment)(gridBuilder =>
                {
                    gridBuilder.AddMarkupContent(35, "\r\n");

                    foreach (var flashcard in Content.Cards)
                    {
                        gridBuilder.AddContent(36, "                        ");
                        gridBuilder.OpenComponent<CsGridItem>(37);
                        gridBuilder.AddAttribute(38, "ChildContent", (RenderFragment)(itemBuilder =>
                        {
                            itemBuilder.AddMarkupContent(39, "\r\n                            ");
                            itemBuilder.OpenComponent<CsFlashcardContentBlock>(40);
                            itemBuilder.AddAttribute(41, "Content", flashcard);
                            itemBuilder.AddAttribute(42, "OnFlip", EventCallback.Factory.Create<FlashcardUnit>(this, OnFlip));
                            itemBuilder.CloseComponent();
                            itemBuilder.AddMarkupContent(43, "\r\n                        ");
                        }));
                        gridBuilder.CloseComponent();
                        gridBuilder.AddMarkupContent(44, "\r\n");
                    }

                    gridBuilder.AddContent(45, "                ");
                }));
                builder.CloseComponent();
                builder.AddMarkupContent(46, "\r\n");
            }

            builder.AddContent(47, "        ");
            builder.CloseElement();
            builder.AddMarkupContent(48, "\r\n    ");
            builder.CloseElement();
            builder.AddMarkupContent(49, "\r\n");
        }
    }
}
