/*
 * Finds picture shapes on slides that match a known placeholder look, and tags them.
 * FindAndTagPlaceholder visits slides whose notes contain an activity URL and that have no
 * placeholders yet. FindAndTagPlaceholderOnSlide exports each such slide to a bitmap and converts
 * each picture's bounds from points to pixels at 96 DPI. comparePixelsAndTagImage tries the four
 * ratio sets in turn, sampling three pixels at proportional positions inside the picture and
 * testing their colours against two colour schemes. The debug flag is copied from the adaptee at
 * construction; it keeps per-slide files and writes marked-up copies.
 */
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using JalvoRio.ErrorHandling;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;


namespace JalvoRio.PowerPointAdaptee
{

    public static class PointExtensions
    {
        /// <summary>
        /// The bounds passed to Clamp are the last valid pixel indices, 0..Width-1 and 0..Height-1,
        /// so a 1280-wide image gives an X bound of 1279. A null image is logged and yields (0,0).
        /// </summary>
        public static System.Drawing.Point ClampToImage(this System.Drawing.Point point, Image image)
        {
            if (image == null)
            {
                JalvoRio.ErrorHandling.ErrorHandler.Instance.LogError("win_clamp_image_null", "ClampToImage - image is null");
                return default(System.Drawing.Point);
            }

            return new System.Drawing.Point(point.X.Clamp(0, image.Width - 1), point.Y.Clamp(0, image.Height - 1));
        }
    }
    class PlaceholderDetector : IPlaceholderDetector
    {
        /// <summary>
        /// Prefix for debug file names: slide 3 gives "tempSlide3.bmp" and
        /// "tempSlide3modified.bmp", both relative to the current directory.
        /// </summary>
        const string tempSlide = "tempSlide";
        Adaptee adaptee;
        bool debug;
        List<IUpperLeftCornerAspectRatios> ratios;

        Blue4x3AspectRatios blue4x3Ratios = new Blue4x3AspectRatios();
        Blue16x9AspectRatios blue16x9Ratios = new Blue16x9AspectRatios();
        BlueGray4x3AspectRatios blueGray4x3Ratios = new BlueGray4x3AspectRatios();
        BlueGray16x9AspectRatios blueGray16x9Ratios = new BlueGray16x9AspectRatios();

        public PlaceholderDetector(Adaptee adaptee)
        {
            this.adaptee = adaptee;
            debug = adaptee.Debug;
            // List order decides priority, because the per-shape loop stops at the first set that
            // matches and tags.
            ratios = new List<IUpperLeftCornerAspectRatios>() { blue4x3Ratios, blue16x9Ratios, blueGray4x3Ratios, blueGray16x9Ratios };
        }

        void IPlaceholderDetector.FindAndTagPlaceholder(PresentationProxy presentation)
        {
            // Nothing is exported or tagged when the deck cannot be modified.
            if (!presentation.CanModifyIgnoringLicense)
            {
                Trace.TraceInformation("Aborting FindAndTagPlaceholder due to the deck being in a non editable state");
                return;
            }

            foreach (SlideProxy slide in presentation.Slides)
            {
                // Slides that already have placeholders are skipped, as are slides without an
                // activity URL in their notes.
                if (slide.Notes.TextContainsActivityUrl() && slide.Placeholders.Count <= 0)
                {
                    bool permissionError = false;
                    FindAndTagPlaceholderOnSlide(presentation, slide, out permissionError);
                    if (permissionError)
                    {
                        Trace.TraceInformation("Permission error detected. Discontinuing search for placeholders");
                        // A failed export is treated as a permission problem, so all remaining
                        // slides are skipped rather than retried.
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Each of R, G and B is checked inclusively against its own range, and alpha is ignored.
        /// For example, (100,180,200) lies inside the light-blue range 70..140, 160..196, 190..225.
        /// </summary>
        private bool isPixelWithinRange(Color px, Color min, Color max)
        {
            if (debug)
            {
                Trace.TraceInformation(px.R >= min.R && px.R <= max.R ? "Red checks out" + px.R : "Red does NOT check out " + px.R);
                Trace.TraceInformation(px.G >= min.G && px.G <= max.G ? "Green checks out" + px.G : "Green does NOT check out " + px.G);
                Trace.TraceInformation(px.B >= min.B && px.B <= max.B ? "Blue checks out" + px.B : "Blue does NOT check out " + px.B);
            }
            return px.R >= min.R && px.R <= max.R &&
                   px.G >= min.G && px.G <= max.G &&
                   px.B >= min.B && px.B <= max.B;
        }
        private bool isPixelLightBlue(Color px)
        {
            return isPixelWithinRange(px, Color.FromArgb(70, 160, 190), Color.FromArgb(140, 196, 225));
        }

        private bool isPixelMediumBlue(Color px)
        {
            return isPixelWithinRange(px, Color.FromArgb(0, 15, 123), Color.FromArgb(120, 130, 168));
        }

        private bool isPixelDarkBlue(Color px)
        {
            return isPixelWithinRange(px, Color.FromArgb(4, 25, 57), Color.FromArgb(33, 70, 94));
        }

        private bool isPixelBlueGray(Color px)
        {
            return isPixelWithinRange(px, Color.FromArgb(88, 137, 185), Color.FromArgb(118, 167, 215));
        }

        private bool isPixelLightGray(Color px)
        {
            return isPixelWithinRange(px, Color.FromArgb(219, 219, 219), Color.FromArgb(249, 249, 249));
        }

        /// <summary>
        /// permissionError is set to true only when Export returns false. Any exception is logged
        /// and reported as no permission error.
        /// </summary>
        private void FindAndTagPlaceholderOnSlide(PresentationProxy presentation, SlideProxy slide, out bool permissionError)
        {
            try
            {
                Trace.TraceInformation("Searching for untagged placeholders on slide {0}...", slide.Number);

                string fileName;
                if (debug)
                {
                    // In debug, each slide gets its own file in the current directory, and the
                    // file is kept afterwards.
                    fileName = tempSlide + slide.Number + ".bmp";
                }
                else
                {
                    // Outside debug, one shared temp file is overwritten for each slide and later
                    // deleted. GetTempPath ends with a separator, so plain concatenation forms a
                    // valid path.
                    fileName = Path.GetTempPath() + "slide.bmp";
                }

                if (!slide.Export(fileName))
                {
                    permissionError = true;
                    return;
                }

                // The bitmap must be disposed before cleanupTempSlide deletes the file, because
                // the Bitmap keeps the file open while it is alive.
                using (Bitmap im = new Bitmap(fileName))
                {
                    foreach (Microsoft.Office.Interop.PowerPoint.Shape shape in slide.Shapes)
                    {
                        if (shape.Type == MsoShapeType.msoPicture)
                        {
                            Trace.TraceInformation("Found an image shape. Checking for placeholder corner...");

                            var handle = new IntPtr(presentation.Windows[1].HWND);

                            // At 96 DPI one point is 96/72 pixel, so bounds in points become pixel
                            // coordinates within the exported image.
                            var adjustedShape = new ShapeInPixels()
                            {
                                left = Util.PointsToPixels(shape.Left, 96),
                                top = Util.PointsToPixels(shape.Top, 96),
                                width = Util.PointsToPixels(shape.Width, 96),
                                height = Util.PointsToPixels(shape.Height, 96)
                            };

                            // A shape is tagged at most once per pass, because the loop breaks on
                            // the first matching ratio set.
                            foreach (IUpperLeftCornerAspectRatios ratioSet in ratios)
                            {
                                if (comparePixelsAndTagImage(im, ratioSet, adjustedShape, slide, shape))
                                {
                                    break;
                                }
                            }
                        }
                    }
                }
                cleanupTempSlide(fileName);
            }
            catch (Exception e)
            {
                ErrorHandler.Instance.LogError(e);
            }
            permissionError = false;
        }

        /// <summary>
        /// The fields are doubles so that proportional offsets stay fractional until the final int
        /// cast.
        /// </summary>
        class ShapeInPixels
        {
            public double left;
            public double top;
            public double width;
            public double height;
        }

        private bool comparePixelsAndTagImage(Bitmap im, IUpperLeftCornerAspectRatios ratioSet, ShapeInPixels adjustedShape, SlideProxy slide, Microsoft.Office.Interop.PowerPoint.Shape shape)
        {
            try
            {
                // Each sample point is the shape origin plus its size times the ratio, truncated
                // toward zero. For example, left 100, width 400 and ratio 0.05 give X = 120.
                Point upperLeftPixelCoordinates = new Point
                {
                    X = (int)(adjustedShape.left + (adjustedShape.width * ratioSet.UpperLeftX)),
                    Y = (int)(adjustedShape.top + (adjustedShape.height * ratioSet.UpperLeftY))
                };

                Point upperRightPixelCoordinates = new Point
                {
                    X = (int)(adjustedShape.left + (adjustedShape.width * ratioSet.UpperRightX)),
                    Y = (int)(adjustedShape.top + (adjustedShape.height * ratioSet.UpperRightY))
                };

                Point lowerLeftPixelCoordinates = new Point
                {
                    X = (int)(adjustedShape.left + (adjustedShape.width * ratioSet.LowerLeftX)),
                    Y = (int)(adjustedShape.top + (adjustedShape.height * ratioSet.LowerLeftY))
                };


                // Clamping keeps the three points inside the bitmap, since GetPixel throws for
                // coordinates outside it.
                upperLeftPixelCoordinates = upperLeftPixelCoordinates.ClampToImage(im);
                upperRightPixelCoordinates = upperRightPixelCoordinates.ClampToImage(im);
                lowerLeftPixelCoordinates = lowerLeftPixelCoordinates.ClampToImage(im);

                

                Color upperLeftPxColor = im.GetPixel(upperLeftPixelCoordinates.X, upperLeftPixelCoordinates.Y);
                Color upperRightPxColor = im.GetPixel(upperRightPixelCoordinates.X, upperRightPixelCoordinates.Y);
                Color lowerLeftPxColor = im.GetPixel(lowerLeftPixelCoordinates.X, lowerLeftPixelCoordinates.Y);

                // In debug, markers are drawn onto the exported bitmap after the three colours for
                // this set have been read, and a copy is saved.
                if (debug)
                {
                    drawSampleMarkersAndSave(im, upperLeftPixelCoordinates, upperRightPixelCoordinates, lowerLeftPixelCoordinates, tempSlide + slide.Number + "modified.bmp");
                }

                // Either scheme counts as a match: light, medium and dark blue at the three
                // points, or blue-gray followed by two light grays. Both schemes are tested for
                // every ratio set.
                bool foundPlaceholder = isPixelLightBlue(upperLeftPxColor) && isPixelMediumBlue(upperRightPxColor) && isPixelDarkBlue(lowerLeftPxColor);
                foundPlaceholder = foundPlaceholder || (isPixelBlueGray(upperLeftPxColor) && isPixelLightGray(upperRightPxColor) && isPixelLightGray(lowerLeftPxColor));

                if (foundPlaceholder)
                {
                    // The tagging has its own try, so a failure to add the tag is reported while
                    // the method still returns true and stops further ratio sets for this shape.
                    try
                    {
                        Trace.TraceInformation("Slide({0}):Shape Left: {1}  - Shape Top: {2} - This deck came from a non-windows machine! A placeholder was discovered and will be tagged as such", slide.Number, shape.Left, shape.Top);
                        // Each tagged shape gets a new GUID as its tag value.
                        shape.Tags.Add(SlideProxy.PlaceholderTag, System.Guid.NewGuid().ToString());
                    }
                    catch (Exception ex)
                    {
                        ErrorHandler.Instance.HandleException(ex);
                    }
                }
                return foundPlaceholder;

            }
            catch (Exception e)
            {

                // Any other failure counts as no match, so the caller goes on to the next ratio
                // set.
                ErrorHandler.Instance.HandleException(e);
                return false;
            }
        }

        /// <summary>
        /// Draws a 10-pixel filled circle centred on each sample point, using a colour parsed from
        /// the hex string, then saves the modified bitmap under the given name.
        /// </summary>
        private static void drawSampleMarkersAndSave(Bitmap im, Point upperLeftPoint, Point upperRightPoint, Point lowerLeftPoint, string filename)
        {
            //*** for visualization
            using (Graphics g = Graphics.FromImage(im))
            {
                using (System.Drawing.Brush BlueBrush = new SolidBrush(
                                               ColorTranslator.FromHtml(
                                               "#ff00ffff")))
                {
                    g.FillEllipse(BlueBrush, upperLeftPoint.X - 5, upperLeftPoint.Y - 5, 10, 10);
                    g.FillEllipse(BlueBrush, upperRightPoint.X - 5, upperRightPoint.Y - 5, 10, 10);
                    g.FillEllipse(BlueBrush, lowerLeftPoint.X - 5, lowerLeftPoint.Y - 5, 10, 10);
                }
            }
            im.Save(filename);
        }

        private void cleanupTempSlide(string tempFileName)
        {
            // In debug the exported slide is kept for inspection; otherwise the shared temp file
            // is removed.
            if (!debug)
            {
                File.Delete(tempFileName);
            }
        }
    }
}
