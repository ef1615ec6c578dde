using System;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using JalvoRio.PowerPointAdaptee;
using Xunit;

namespace JalvoRio.Tests
{
    public class EmbedderTests
    {
        /// <summary>
        /// These are EMUs, 914400 to an inch: 1 inch from the left and top, 5 inches by 2.8125
        /// inches, which is a 16:9 box.
        /// </summary>
        private static readonly ArtemisAddInBounds bounds = new ArtemisAddInBounds { X = 914400, Y = 914400, Width = 4572000, Height = 2571750 };

        /// <summary>
        /// Slides are taken in SlideIdList order through their relationship id. The index is
        /// zero-based.
        /// </summary>
        private static SlidePart slide(PresentationDocument doc, int index) =>
            (SlidePart)doc.PresentationPart.GetPartById(doc.PresentationPart.Presentation.SlideIdList.Elements<DocumentFormat.OpenXml.Presentation.SlideId>().ElementAt(index).RelationshipId);

        [Fact]
        public void TheAddInIsEmbeddedIntoTheChosenSlide()
        {
            // The second slide's notes hold an older activity url, which embedding has to replace.
            string deck = HostSession.Deck("embed", new[] { "One", "Two" }, new[] { "", "https://presenter.jalvorio.com/activities/old" });
            var url = new Uri("https://artemis.jalvorio.com/questions/123/en-US-slideware");

            // The slide number passed here is one-based: 2 is the second slide, which is read back
            // as slide(doc, 1).
            Assert.True(Microsoft365AddInEmbedder.EmbedAddInIntoPresentation(deck, "addin-id", "1.0.0.0", url, 2, bounds));

            using (var doc = PresentationDocument.Open(deck, false))
            {
                var part = slide(doc, 1);
                Assert.Single(part.Parts.Select(p => p.OpenXmlPart).OfType<DocumentFormat.OpenXml.Packaging.WebExtensionPart>());
                string notes = part.NotesSlidePart.NotesSlide.InnerText;
                Assert.Contains("https://artemis.jalvorio.com/questions/123/en-US", notes);
                // The notes keep the question url without its "-slideware" suffix.
                Assert.DoesNotContain("-slideware", notes);
                Assert.DoesNotContain("activities/old", notes);
                // Question id 123 is taken from the url path and stored as a slide tag.
                Assert.Contains(part.UserDefinedTagsParts, t => t.TagList.OuterXml.Contains("name=\"ARTEMIS_QID\" val=\"123\""));
                Assert.Empty(slide(doc, 0).Parts.Select(p => p.OpenXmlPart).OfType<DocumentFormat.OpenXml.Packaging.WebExtensionPart>());
            }
        }

        [Fact]
        public void ARetiredActivityLeavesTheRemovalMessage()
        {
            string deck = HostSession.Deck("retired", new[] { "One" }, new[] { "https://presenter.jalvorio.com/activities/old" });

            // A null url with a message puts the text on the slide instead of an add-in.
            Assert.True(Microsoft365AddInEmbedder.EmbedAddInIntoPresentation(deck, "addin-id", "1.0.0.0", null, 1, bounds, "This activity was removed"));

            using (var doc = PresentationDocument.Open(deck, false))
            {
                var part = slide(doc, 0);
                Assert.Contains("This activity was removed", part.Slide.InnerText);
                Assert.Empty(part.Parts.Select(p => p.OpenXmlPart).OfType<DocumentFormat.OpenXml.Packaging.WebExtensionPart>());
                Assert.DoesNotContain("activities/old", part.NotesSlidePart.NotesSlide.InnerText);
            }
        }

        [Fact]
        public void ItsArgumentsAreChecked()
        {
            string deck = HostSession.Deck("arguments", new[] { "One" });
            var url = new Uri("https://artemis.jalvorio.com/questions/1/en");
            // A null path, slide 0, and slide 2 of a one-slide deck return false. Null bounds
            // throws instead.
            Assert.False(Microsoft365AddInEmbedder.EmbedAddInIntoPresentation(null, "id", "1", url, 1, bounds));
            Assert.False(Microsoft365AddInEmbedder.EmbedAddInIntoPresentation(deck, "id", "1", url, 0, bounds));
            Assert.False(Microsoft365AddInEmbedder.EmbedAddInIntoPresentation(deck, "id", "1", url, 2, bounds));
            Assert.Throws<ArgumentNullException>(() => Microsoft365AddInEmbedder.EmbedAddInIntoPresentation(deck, "id", "1", url, 1, null));
        }
    }
}
