/*
 * Shows a set of flashcards either stacked in a carousel or laid out in a responsive grid, and
 * reports the unit complete once every card has been flipped. Each card is rendered by
 * FlashcardContentComponent with this component's OnFlip as its callback, and OnFlip records the
 * flipped card ids in CompletedCards. In stacked mode the carousel's own instance is captured into
 * CarouselComponent and handed to each slide.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Garmerio.API.Models.Content;
using Fynydd.Halide;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Garmerio.Components.UI;
using Garmerio.Components.Blocks;

namespace Garmerio.Components.Client.ContentBlocks
{
    public class FlashcardListComponent : RenderComponent
    {
        public const bool ScrollToComplete = false;

        [Parameter] public FlashcardListUnit Content { get; set; }

        /// <summary>
        /// Ids of cards flipped at least once, kept without duplicates; it lives for the component
        /// instance and is never cleared.
        /// </summary>
        protected List<Guid> CompletedCards { get; set; } = new List<Guid>();
        protected CarouselComponent CarouselComponent { get; set; }

        public async Task OnFlip(FlashcardUnit card)
        {
            // Repeat flips of a card add nothing. With three cards, flipping A, A, B, C gives
            // counts 1, 1, 2, 3, and OnComplete fires on the C flip when the count reaches three.
            if (!CompletedCards.Any(c => card.Id.Value == c))
            {
                CompletedCards.Add(card.Id.Value);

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
                return;

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "units-flashcardlist-wrapper" + (Content.Stacked ? "" : " grid"));

            if (Content.Stacked)
            {
                var slide = 0;

                builder.OpenComponent<CarouselComponent>(2);
                builder.AddAttribute(3, "Id", Content.Id.GuidToId());
                builder.AddAttribute(4, "ChildContent", (RenderFragment)(carouselBuilder =>
                {
                    // The fragment can run again on every carousel render, so the counter is reset
                    // here to number slides from 0 each time instead of continuing from the
                    // previous pass.
                    slide = 0;

                    foreach (var flashcard in Content.Cards)
                    {
                        carouselBuilder.OpenComponent<CarouselItemComponent>(5);
                        // CarouselComponent is set by the reference capture only after the
                        // carousel has rendered, so on the first pass the slides may receive null
                        // and get the instance on a later render.
                        carouselBuilder.AddAttribute(6, "Carousel", CarouselComponent);
                        carouselBuilder.AddAttribute(7, "SlideNum", slide);
                        carouselBuilder.AddAttribute(8, "ChildContent", (RenderFragment)(itemBuilder =>
                        {
                            itemBuilder.OpenComponent<FlashcardContentComponent>(9);
                            itemBuilder.AddAttribute(10, "Content", flashcard);
                            itemBuilder.AddAttribute(11, "OnFlip", EventCallback.Factory.Create<FlashcardUnit>(this, OnFlip));
                            itemBuilder.CloseComponent();
                        }));
                        carouselBuilder.CloseComponent();

                        slide++;
                    }
                }));
                builder.AddComponentReferenceCapture(12, value => CarouselComponent = (CarouselComponent)value);
                builder.CloseComponent();
            }
            else
            {
                var cardCount = Content.Cards.Count();

                builder.OpenComponent<SfGridComponent>(13);
                builder.AddAttribute(14, "Cols", "1fr");
                builder.AddAttribute(15, "RowGap", "1.5rem");
                // Tablet columns are capped at 3 in portrait and 4 in landscape, but fewer cards
                // use one column each: 2 cards give "repeat(2, 1fr)" in both, 5 cards give
                // "repeat(3, 1fr)" and "repeat(4, 1fr)".
                builder.AddAttribute(16, "TabpCols", "repeat(" + (cardCount < 3 ? cardCount.ToString() : "3") + ", 1fr)");
                builder.AddAttribute(17, "TablCols", "repeat(" + (cardCount < 4 ? cardCount.ToString() : "4") + ", 1fr)");
                builder.AddAttribute(18, "TabpColGap", "1rem");
                builder.AddAttribute(19, "ChildContent", (RenderFragment)(gridBuilder =>
                {
                    foreach (var flashcard in Content.Cards)
                    {
                        gridBuilder.OpenComponent<SfGridItemComponent>(20);
                        gridBuilder.AddAttribute(21, "ChildContent", (RenderFragment)(itemBuilder =>
                        {
                            itemBuilder.OpenComponent<FlashcardContentComponent>(22);
                            itemBuilder.AddAttribute(23, "Content", flashcard);
                            itemBuilder.AddAttribute(24, "OnFlip", EventCallback.Factory.Create<FlashcardUnit>(this, OnFlip));
                            itemBuilder.CloseComponent();
                        }));
                        gridBuilder.CloseComponent();
                    }
                }));
                builder.CloseComponent();
            }

            builder.CloseElement();
        }
    }
}
