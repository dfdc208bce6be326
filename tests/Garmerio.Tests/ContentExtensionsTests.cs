/*
 * Checks which image GetThumbnailUrl picks for a piece of content and that the URL comes back with
 * a small-size query added. A Course's Thumbnail wins over its CardThumbnail, and an empty
 * Thumbnail falls back to the card. A question without those uses its image field, and content
 * with no image gives null.
 */
using Garmerio.API.Models.Content;
using Garmerio.Core.Models;
using Garmerio.Services;
using Xunit;

namespace Garmerio.Tests
{
    public class GetThumbnailUrlTests
    {
        /// <summary>
        /// Wraps a bare URL in the property-item shape that content models hold images in, so each
        /// test sets only the address.
        /// </summary>
        private static PropertyItem<ContentImage> Image(string url) => new PropertyItem<ContentImage> { Entity = new ContentImage { Url = url } };

        [Fact]
        public void SquareThumbnailComesFirst()
        {
            var course = new Course { Thumbnail = Image("/square.png"), CardThumbnail = Image("/card.png") };
            Assert.Equal("/square.png?size=small", course.GetThumbnailUrl());
        }

        [Fact]
        public void EmptySquareThumbnailFallsBackToTheCard()
        {
            var course = new Course { CardThumbnail = Image("/card.png") };
            Assert.Equal("/card.png?size=small", course.GetThumbnailUrl());
        }

        [Fact]
        public void WithoutThumbnailAttributesAnImageFieldIsUsed()
        {
            var question = new MultipleChoiceQuestion { QuestionImage = Image("/question.png") };
            Assert.Equal("/question.png?size=small", question.GetThumbnailUrl());
        }

        [Fact]
        public void NoImageGivesNull()
        {
            Assert.Null(new Course().GetThumbnailUrl());
            Assert.Null(new MultipleChoiceQuestion().GetThumbnailUrl());
        }
    }
}
