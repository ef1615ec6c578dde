using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;

namespace JalvoRio.PowerPointAdaptee
{
    /// <summary>
    /// A slide of the deck: its title, its notes (which hold its activity's URL) and its
    /// placeholder pictures, the ones tagged with PlaceholderTag.
    /// </summary>
    public class SlideProxy
    {
        /// <summary>
        /// The value does not matter: any non-empty value marks a picture as a placeholder.
        /// </summary>
        public const string PlaceholderTag = "__PE_POLL_EMBED_ID";

        public SlideProxy(Slide slide)
        {
            this.Slide = slide;
        }

        public Slide Slide { get; }

        public int Number => Slide.SlideNumber;

        public Shapes Shapes => Slide.Shapes;

        public string Title
        {
            get
            {
                foreach (Shape shape in Slide.Shapes)
                {
                    // This is the first title or centered-title placeholder; the answer is null
                    // when the slide has none.
                    if (shape.Type == MsoShapeType.msoPlaceholder &&
                        (shape.PlaceholderFormat.Type == PpPlaceholderType.ppPlaceholderTitle || shape.PlaceholderFormat.Type == PpPlaceholderType.ppPlaceholderCenterTitle))
                    {
                        return shape.TextFrame2.TextRange.Text;
                    }
                }
                return null;
            }
            set
            {
                // The setter writes the first placeholder, which is the title on the title-only
                // slides that InsertSlide makes.
                Slide.Shapes.Placeholders[1].TextFrame2.TextRange.Text = value;
            }
        }

        /// <summary>The text of the notes page's body placeholder.</summary>
        public string Notes
        {
            // Placeholder 2 of the notes page, counting from 1.
            get { return Slide.NotesPage.Shapes.Placeholders[2].TextFrame2.TextRange.Text; }
            set { Slide.NotesPage.Shapes.Placeholders[2].TextFrame2.TextRange.Text = value; }
        }

        public Uri ActivityUrl => SpecialUrls.UriToPresentInText(Notes, false);

        public List<Shape> Placeholders
        {
            get
            {
                var placeholders = new List<Shape>();
                foreach (Shape shape in Slide.Shapes)
                {
                    // Only pictures count, and a shape without the tag reads it as empty.
                    if (shape.Type == MsoShapeType.msoPicture && !string.IsNullOrEmpty(shape.Tags[PlaceholderTag]))
                    {
                        placeholders.Add(shape);
                    }
                }
                return placeholders;
            }
        }

        /// <summary>False when PowerPoint refuses the export.</summary>
        public bool Export(string fileName)
        {
            try
            {
                Slide.Export(fileName, "BMP");
                return true;
            }
            catch (Exception e)
            {
                Trace.TraceError("Could not export slide {0}: {1}", Number, e.Message);
                return false;
            }
        }

        /// <summary>Adds the picture at that position and size, in points.</summary>
        public Shape AddPicture(byte[] image, float left, float top, float width, float height)
        {
            // Shapes.AddPicture takes a file, so the bytes go to a unique temp file that is
            // deleted even when AddPicture throws. The picture is embedded, not linked, so it
            // stays after the file is gone.
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".png");
            File.WriteAllBytes(file, image);
            try
            {
                return Slide.Shapes.AddPicture(file, MsoTriState.msoFalse, MsoTriState.msoTrue, left, top, width, height);
            }
            finally
            {
                File.Delete(file);
            }
        }

        /// <summary>Puts the picture in place of the shape, keeping its position, size and tags.</summary>
        public Shape ReplacePicture(Shape shape, byte[] image)
        {
            Shape picture = AddPicture(image, shape.Left, shape.Top, shape.Width, shape.Height);
            // Tags count from 1. All of them are copied, PlaceholderTag among them, so the new
            // picture stays a placeholder.
            for (int i = 1; i <= shape.Tags.Count; i++)
            {
                picture.Tags.Add(shape.Tags.Name(i), shape.Tags.Value(i));
            }
            // Deleted last, because its position, size and tags are read up to here.
            shape.Delete();
            return picture;
        }
    }
}
