namespace JalvoRio.PowerPointAdaptee
{
    using System;
    using System.Linq;
    using DocumentFormat.OpenXml.Packaging;
    using DocumentFormat.OpenXml.Presentation;
    using Drawing = DocumentFormat.OpenXml.Drawing;

    public static partial class Microsoft365AddInEmbedder
    {
        /// <summary>
        /// Puts the activity URL in the slide's notes in place of any JalvoRio URL there, keeping
        /// the other notes; a null URL only removes them. A slide without notes gets a notes page.
        /// </summary>
        private static void AddUrlToSlideNotes(SlidePart slidePart, Uri url)
        {
            // An existing notes part is reused; a slide without one gets a new part.
            NotesSlidePart notesPart = slidePart.NotesSlidePart ?? slidePart.AddNewPart<NotesSlidePart>();
            if (notesPart.NotesSlide == null)
            {
                // This is a bare shape tree whose group takes Id 1, so shapes added below it
                // number from 2.
                notesPart.NotesSlide = new NotesSlide(new CommonSlideData(new ShapeTree(
                    new NonVisualGroupShapeProperties(new NonVisualDrawingProperties { Id = 1, Name = "" }, new NonVisualGroupShapeDrawingProperties(), new ApplicationNonVisualDrawingProperties()),
                    new GroupShapeProperties())));
            }

            ShapeTree tree = notesPart.NotesSlide.CommonSlideData.ShapeTree;
            // Only the body placeholder holds the notes text; other notes shapes are left alone.
            Shape notesShape = tree.Elements<Shape>().FirstOrDefault(s =>
                s.NonVisualShapeProperties?.ApplicationNonVisualDrawingProperties?.PlaceholderShape?.Type?.Value == PlaceholderValues.Body);
            if (notesShape == null)
            {
                // One above the highest Id in the tree keeps Ids unique. With Ids 1 and 3 the new
                // shape gets 4.
                notesShape = new Shape(
                    new NonVisualShapeProperties(new NonVisualDrawingProperties { Id = tree.Descendants<NonVisualDrawingProperties>().Max(p => p.Id?.Value ?? 0U) + 1, Name = "Notes Placeholder" }, new NonVisualShapeDrawingProperties(),
                        new ApplicationNonVisualDrawingProperties(new PlaceholderShape { Type = PlaceholderValues.Body, Index = 1 })),
                    new ShapeProperties(),
                    new TextBody(new Drawing.BodyProperties(), new Drawing.ListStyle(), new Drawing.Paragraph()));
                tree.Append(notesShape);
            }

            // Old URLs are removed first, so repeated calls leave a single URL.
            RemoveJalvoRioUrlsFromNotes(notesShape);
            if (url != null)
            {
                notesShape.TextBody.Append(new Drawing.Paragraph(new Drawing.Run(new Drawing.Text(CleanArtemisUrlForNotes(url).ToString()))));
            }
            // Writes the changed notes back to the part.
            notesPart.NotesSlide.Save();
        }
    }
}
