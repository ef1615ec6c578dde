namespace JalvoRio.PowerPointAdaptee
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Diagnostics;
    using DocumentFormat.OpenXml;
    using DocumentFormat.OpenXml.Drawing;
    using DocumentFormat.OpenXml.Office2013.WebExtension;
    using DocumentFormat.OpenXml.Packaging;
    using DocumentFormat.OpenXml.Presentation;
    using Drawing = DocumentFormat.OpenXml.Drawing;
    using Shape = DocumentFormat.OpenXml.Presentation.Shape;
    using Picture = DocumentFormat.OpenXml.Presentation.Picture;
    using GraphicFrame = DocumentFormat.OpenXml.Presentation.GraphicFrame;
    using NonVisualGraphicFrameProperties = DocumentFormat.OpenXml.Presentation.NonVisualGraphicFrameProperties;
    using NonVisualGraphicFrameDrawingProperties = DocumentFormat.OpenXml.Presentation.NonVisualGraphicFrameDrawingProperties;
    using NonVisualDrawingProperties = DocumentFormat.OpenXml.Presentation.NonVisualDrawingProperties;
    using NonVisualShapeProperties = DocumentFormat.OpenXml.Presentation.NonVisualShapeProperties;
    using NonVisualShapeDrawingProperties = DocumentFormat.OpenXml.Presentation.NonVisualShapeDrawingProperties;
    using ShapeProperties = DocumentFormat.OpenXml.Presentation.ShapeProperties;
    using TextBody = DocumentFormat.OpenXml.Presentation.TextBody;
    using Transform = DocumentFormat.OpenXml.Presentation.Transform;
    using Offset = DocumentFormat.OpenXml.Drawing.Offset;
    using Extents = DocumentFormat.OpenXml.Drawing.Extents;

    /// <summary>
    /// Handles the actual embedding of JalvoRio add-ins into PowerPoint presentations.
    /// This class contains the core technical logic for Microsoft 2019 PowerPoint integration.
    /// </summary>
    public static partial class Microsoft365AddInEmbedder
    {
        // JalvoRio's sharedWEBEXTENSION GUID - this is required for cross-platform compatibility
        private const string SHARED_WEBEXTENSION_GUID = "{DBAE3BC0-C7C5-E74E-B3B6-6DAB410307A1}";

        // Office Open XML namespaces - use these constants instead of inline URIs for maintainability
        private const string WEB_EXTENSION_NAMESPACE_URI = "http://schemas.microsoft.com/office/webextensions/webextension/2010/11";
        private const string RELATIONSHIPS_NAMESPACE_URI = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";
        private const string PRESENTATION_NAMESPACE_URI = "http://schemas.openxmlformats.org/presentationml/2006/main";
        private const string DRAWING_NAMESPACE_URI = "http://schemas.openxmlformats.org/drawingml/2006/main";
        private const string POWERPOINT_CONTENTAPP_NAMESPACE_URI = "http://schemas.microsoft.com/office/powerpoint/2013/contentapp";
        private const string MARKUP_COMPATIBILITY_NAMESPACE_URI = "http://schemas.openxmlformats.org/markup-compatibility/2006";

        /// <summary>
        /// Cleans an ARTEMIS URL by removing the -slideware suffix that's required for initialization
        /// but not needed in PowerPoint notes
        /// </summary>
        /// <param name="artemisUrl">The URL to clean</param>
        /// <returns>Cleaned URL without -slideware suffix, or original URL if not ARTEMIS</returns>
        private static Uri CleanArtemisUrlForNotes(Uri artemisUrl)
        {
            if (artemisUrl == null) return null;

            string urlString = artemisUrl.ToString();

            // Only clean ARTEMIS URLs - check for both artemis and -slideware
            if (urlString.Contains("artemis") && urlString.Contains("-slideware"))
            {
                string cleanedUrl = urlString.Replace("-slideware", "");
                // If the cleaned text is no longer an absolute URI, the original URL is returned
                // unchanged.
                if (Uri.TryCreate(cleanedUrl, UriKind.Absolute, out Uri result))
                {
                    return result;
                }
            }

            return artemisUrl;
        }

        /// <summary>
        /// Extracts ARTEMIS question ID from ARTEMIS URL
        /// URL format: .../questions/{questionId}/{locale}
        /// Extracts the numeric question ID that follows the "questions" path segment
        /// </summary>
        /// <param name="pollUrl">The ARTEMIS URL</param>
        /// <returns>The question ID, or null if not found</returns>
        private static string ExtractArtemisQuestionId(Uri pollUrl)
        {
            if (pollUrl == null) return null;

            // Use URI.Segments for clean path parsing
            var segments = pollUrl.Segments;
            // The loop stops one short of the last segment so that segments[i + 1] is always
            // present. For "/x/questions/123/en-US" the segments are "/", "x/", "questions/",
            // "123/", "en-US", and the result is "123".
            for (int i = 0; i < segments.Length - 1; i++)
            {
                // The match includes the trailing slash, so a final segment "questions" with no
                // following segment is never matched.
                if (segments[i].Equals("questions/", StringComparison.OrdinalIgnoreCase))
                {
                    // Get the next segment and trim any trailing slash
                    string questionId = segments[i + 1].TrimEnd('/');

                    // Validate it's a numeric question ID
                    if (!long.TryParse(questionId, out _))
                    {
                        return null;
                    }

                    return questionId;
                }
            }

            return null;
        }

        /// <summary>
        /// Creates ARTEMIS_QID tag part for slide with question ID
        /// </summary>
        /// <param name="slidePart">The slide part to add the tag to</param>
        /// <param name="questionId">The ARTEMIS question ID</param>
        private static void CreateArtemisQuestionIdTag(SlidePart slidePart, string questionId)
        {
            if (slidePart?.Slide == null || string.IsNullOrEmpty(questionId))
                return;

            try
            {
                // Create tag part using OpenXmlPart manual creation to avoid T type requirement
                var presentationDocument = slidePart.OpenXmlPackage as PresentationDocument;
                // The tag part is added under the presentation part, and the slide only gets a
                // relationship to it afterwards. Both relationships point at the same part, so
                // removing either one leaves the other in place.
                var tagPart = presentationDocument.PresentationPart.AddExtendedPart(
                    "http://schemas.openxmlformats.org/officeDocument/2006/relationships/tags",
                    "application/vnd.openxmlformats-officedocument.presentationml.tags+xml",
                    ".xml");

                // Write tag content
                var tagXml = CreateArtemisTagXmlTemplate(questionId);
                using (Stream tagStream = tagPart.GetStream(FileMode.Create))
                using (StreamWriter writer = new StreamWriter(tagStream, Encoding.UTF8))
                {
                    writer.Write(tagXml);
                }

                // Create namespace-safe relationship reference using CreateRelationshipToPart
                var tagRelId = slidePart.CreateRelationshipToPart(tagPart);

                // Get CommonSlideData from the slide
                var commonSlideData = slidePart.Slide.CommonSlideData;

                // Remove existing CustomerDataList elements directly from slide
                commonSlideData.Elements<CustomerDataList>().FirstOrDefault()?.Remove();

                // Create custDataLst element manually with namespace-safe relationship ID
                var custDataLst = new CustomerDataList();
                // The r:id written here must be the identifier returned by the slide's
                // relationship, not one from the presentation part. PowerPoint resolves the
                // custDataLst tags reference against the slide's own relationships.
                custDataLst.InnerXml = $"<p:tags xmlns:p=\"http://schemas.openxmlformats.org/presentationml/2006/main\" xmlns:r=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships\" r:id=\"{tagRelId}\"/>";

                // Insert custDataLst directly into CommonSlideData
                // It must go after the shape tree according to PowerPoint schema
                var shapeTree = commonSlideData.GetFirstChild<ShapeTree>();
                // The custDataLst is placed directly after the shape tree rather than appended,
                // because element order inside CommonSlideData is fixed by the PresentationML
                // schema.
                if (shapeTree != null)
                {
                    // Insert after shape tree
                    commonSlideData.InsertAfter(custDataLst, shapeTree);
                }
                else
                {
                    // Fallback: just append if we can't find the shape tree
                    commonSlideData.Append(custDataLst);
                }
            }
            catch (Exception ex) when
                (ex is InvalidOperationException ||
                 ex is ArgumentException ||
                 ex is System.IO.IOException)
            {
                // Failures are only logged here. EmbedAddInIntoPresentation still saves and
                // returns true when this tag could not be written.
                Trace.TraceError($"Failed to create ARTEMIS question ID tag: {ex.Message}");
            }
        }

        /// <summary>
        /// Result container for WebExtension parts creation
        /// </summary>
        private class WebExtensionPartsResult
        {
            public ImagePart SnapshotImagePart { get; set; }
            public WebExtensionPart WebExtensionPart { get; set; }
            public string SnapshotImageRelId { get; set; }
            public string WebExtensionRelId { get; set; }
            public string SnapshotRelIdFromWebExtension { get; set; }
        }

        /// <summary>
        /// Creates WebExtension parts including snapshot image and extension part with proper relationships
        /// </summary>
        /// <param name="slidePart">The slide to add parts to</param>
        /// <returns>WebExtensionPartsResult containing all the parts and relationship IDs</returns>
        private static WebExtensionPartsResult CreateWebExtensionParts(SlidePart slidePart)
        {
            // Use centralized constant for consistency
            var snapshotImagePart = slidePart.AddImagePart(ImagePartType.Png);
            using (Stream snapshotStream = snapshotImagePart.GetStream(FileMode.Create))
            {
                snapshotStream.Write(Office365ImageData.TransparentSnapshotPng,
                                   0,
                                   Office365ImageData.TransparentSnapshotPng.Length);
            }
            // This slide-to-image identifier is returned in the result, but the embedding path
            // does not use it.
            var snapshotImageRelId = slidePart.GetIdOfPart(snapshotImagePart);

            // Create WebExtension part and its relationships using proper Open XML SDK methods
            var webExtensionPart = slidePart.AddNewPart<WebExtensionPart>();
            // The graphic frame's WebExtensionReference is resolved from the slide, so this
            // slide-level identifier is what BuildAddInVisualContent receives.
            var webExtRelId = slidePart.GetIdOfPart(webExtensionPart);
            
            // Create relationship from WebExtension part to Snapshot image part
            var snapshotRelIdFromWebExtension = webExtensionPart.CreateRelationshipToPart(snapshotImagePart);

            return new WebExtensionPartsResult
            {
                SnapshotImagePart = snapshotImagePart,
                WebExtensionPart = webExtensionPart,
                SnapshotImageRelId = snapshotImageRelId,
                WebExtensionRelId = webExtRelId,
                SnapshotRelIdFromWebExtension = snapshotRelIdFromWebExtension
            };
        }

        /// <summary>
        /// Configures the WebExtension part with JalvoRio add-in settings
        /// </summary>
        /// <param name="webExtensionPart">The WebExtension part to configure</param>
        /// <param name="addInId">Add-in ID from web server</param>
        /// <param name="addInVersion">Add-in version</param>
        /// <param name="persistedUrl">URL to load in the add-in webview</param>
        /// <param name="snapshotRelId">Relationship ID pointing to snapshot image</param>
        /// <param name="isProduction">True for production store, false for catalog</param>
        private static void ConfigureWebExtensionContent(WebExtensionPart webExtensionPart, string addInId, string addInVersion, Uri persistedUrl, string snapshotRelId, bool isProduction)
        {
            // snapshotRelId must be the relationship owned by the web extension part. The r:embed
            // in the generated XML is resolved against that part's relationships, not the slide's.
            var webExtensionXml = CreateWebExtensionXmlFromTemplate(addInId, addInVersion, persistedUrl, SHARED_WEBEXTENSION_GUID, 
                                                                   snapshotRelId, isProduction);

            using (Stream webExtensionStream = webExtensionPart.GetStream(FileMode.Create))
            using (StreamWriter writer = new StreamWriter(webExtensionStream, Encoding.UTF8))
            {
                writer.Write(webExtensionXml);
            }
        }
        
        /// <summary>
        /// Gets the next available shape ID for the slide to avoid ID conflicts
        /// </summary>
        /// <param name="slidePart">The slide to scan for existing shape IDs</param>
        /// <returns>Next available shape ID (starting from 1)</returns>
        private static uint GetNextShapeId(SlidePart slidePart)
        {
            // A duplicate ID across the three scans is harmless, because only the maximum is used.
            var existingIds = new List<uint>();
            
            // Scan all existing shapes on the slide to find used IDs
            foreach (var shape in slidePart.Slide.Descendants<Shape>())
            {
                var shapeId = shape.NonVisualShapeProperties?.NonVisualDrawingProperties?.Id?.Value;
                if (shapeId.HasValue)
                {
                    existingIds.Add(shapeId.Value);
                }
            }
            
            // Also check pictures (which can contain other types of content)
            foreach (var picture in slidePart.Slide.Descendants<Picture>())
            {
                var shapeId = picture.NonVisualPictureProperties?.NonVisualDrawingProperties?.Id?.Value;
                if (shapeId.HasValue)
                {
                    existingIds.Add(shapeId.Value);
                }
            }
            
            // Also check graphic frames (which include our add-ins)
            foreach (var graphicFrame in slidePart.Slide.Descendants<GraphicFrame>())
            {
                var shapeId = graphicFrame.NonVisualGraphicFrameProperties?.NonVisualDrawingProperties?.Id?.Value;
                if (shapeId.HasValue)
                {
                    existingIds.Add(shapeId.Value);
                }
            }
            
            // Return next available ID (start from 1 if no shapes exist)
            return existingIds.Any() ? existingIds.Max() + 1 : 1;
        }

        /// <summary>
        /// Builds the AlternateContent element containing the add-in graphic frame
        /// </summary>
        /// <param name="webExtRelId">Relationship ID pointing to WebExtension part</param>
        /// <param name="shapeName">Name for the shape instance</param>
        /// <param name="shapeId">Unique ID for the shape</param>
        /// <param name="bounds">Position and size for the add-in on the slide</param>
        /// <returns>Complete AlternateContent element for slide embedding</returns>
        private static AlternateContent BuildAddInVisualContent(string webExtRelId, string shapeName, uint shapeId, ArtemisAddInBounds bounds)
        {
            // Build the add-in graphic frame
            var addInGraphicFrame = new GraphicFrame(
                new NonVisualGraphicFrameProperties(
                    new NonVisualDrawingProperties()
                    {
                        Id = shapeId,
                        Name = shapeName
                    },
                    new NonVisualGraphicFrameDrawingProperties(
                        new GraphicFrameLocks() { NoGrouping = true }
                    ),
                    new ApplicationNonVisualDrawingProperties()
                ),
                new Transform(
                    new Offset()
                    {
                        X = bounds.X,
                        Y = bounds.Y
                    },
                    new Extents()
                    {
                        Cx = bounds.Width,
                        Cy = bounds.Height
                    }
                ),
                new Graphic(
                    new GraphicData(
                        new WebExtensionReference()
                        {
                            Id = webExtRelId
                        }
                    )
                    {
                        // GraphicData's Uri must equal the web extension namespace, or PowerPoint
                        // does not treat the frame as a web extension.
                        Uri = WEB_EXTENSION_NAMESPACE_URI
                    }
                )
            );

            // Add namespace declarations to WebExtensionReference
            var addInWebExtRef = addInGraphicFrame
                .GetFirstChild<Graphic>()
                .GetFirstChild<GraphicData>()
                .GetFirstChild<WebExtensionReference>();
            // The we and r prefixes are declared on the reference element itself, so the element
            // is valid wherever it is serialized.
            addInWebExtRef.AddNamespaceDeclaration("we", WEB_EXTENSION_NAMESPACE_URI);
            addInWebExtRef.AddNamespaceDeclaration("r", RELATIONSHIPS_NAMESPACE_URI);

            // Wrap the frame in a choice that requires web extension support
            var addInChoice = new AlternateContentChoice(
                addInGraphicFrame
            )
            {
                Requires = "we pca"
            };
            // Every prefix listed in Requires must be declared in scope of the choice. Otherwise a
            // markup-compatibility reader cannot resolve "we pca".
            addInChoice.AddNamespaceDeclaration("we", WEB_EXTENSION_NAMESPACE_URI);
            addInChoice.AddNamespaceDeclaration("pca", POWERPOINT_CONTENTAPP_NAMESPACE_URI);

            // Combine into AlternateContent element
            var alternateContent = new AlternateContent(
                addInChoice
            );

            // Add namespace declarations
            alternateContent.AddNamespaceDeclaration("mc", MARKUP_COMPATIBILITY_NAMESPACE_URI);

            return alternateContent;
        }

        /// <summary>
        /// Embeds a JalvoRio add-in into a PowerPoint slide using the Open XML SDK.
        /// This method handles all the technical OOXML manipulation required to create
        /// a properly functioning add-in that can communicate with PowerPoint and JalvoRio servers.
        /// --------------------------------------------------------------------------------
        /// The add-in is only loading in on cross-platform supported machines (PowerPoint 2019+ on Windows, Mac, and Web).
        /// On non-supported machines, the fallback graphic will be shown instead, which is the transparent png asset.
        /// However, it is critical to stress that the add-in must be opened the first time in non-supported machines
        /// using the keyborad shortcut (default: alt+P or alt+H+L+1) in order to save the add-in metadata into an embedded sharedWEBEXTENSION part.
        /// After it is manually opened, then it can be accessed later for the rest of the views.
        ///
        /// Without it, the default fallback graphic will be shown and there is no way to get the add-in to load. However, for Mac and Web sessions,
        /// the add-in will load in 5 seconds and will show the "JalvoRio" plugin in the ribbon, so users can load anything later.
        /// </summary>
        /// <param name="presentationPath">Path to the PowerPoint file</param>
        /// <param name="addInId">JalvoRio add-in ID from web server (used to identify which add-in to load)</param>
        /// <param name="addInVersion">Version of the add-in (for compatibility checking)</param>
        /// <param name="persistedUrl">URL to load in the add-in webview (contains JalvoRio session)</param>
        /// <param name="slideIndex">Target slide index to embed into</param>
        /// <param name="bounds">Position and size rectangle for the add-in on the slide</param>
        /// <returns>True if embedding succeeded, false otherwise</returns>
        public static bool EmbedAddInIntoPresentation(string presentationPath, string addInId, 
            string addInVersion, Uri persistedUrl, int slideIndex, ArtemisAddInBounds bounds,
            string removalMessageText = null)
        {
            if (string.IsNullOrEmpty(presentationPath))
            {
                Trace.TraceError("Presentation path cannot be null or empty");
                return false;
            }

            if (string.IsNullOrEmpty(addInId))
            {
                // An empty add-in ID is only logged. The XML is still written with an empty
                // reference id.
                Trace.TraceInformation("AddIn ID is null or empty, conversion may fail");
            }

            if (bounds == null)
            {
                // A null bounds throws instead of returning false like the other argument checks,
                // because both paths need a position.
                throw new ArgumentNullException(nameof(bounds));
            }

            // slideIndex is 1-based, so 1 selects the first entry of the slide ID list.
            if (slideIndex <= 0)
            {
                Trace.TraceError($"Invalid slide index {slideIndex}. Must be 1 or greater.");
                return false;
            }

            try
            {
                using (var presentationDocument = PresentationDocument.Open(presentationPath, isEditable: true))
                {
                    var presentationPart = presentationDocument.PresentationPart;
                    if (presentationPart == null)
                    {
                        Trace.TraceError("Presentation has no presentation part");
                        return false;
                    }

                    var presentation = presentationPart.Presentation;
                    var slideIdList = presentation.SlideIdList;
                    if (slideIdList == null)
                    {
                        Trace.TraceError("Presentation has no slide ID list");
                        return false;
                    }

                    // Get slides by their positions in the slide ID list (order of appearance)
                    var slideParts = slideIdList.Elements<SlideId>()
                        .Select(slideId => presentationPart.GetPartById(slideId.RelationshipId) as SlidePart)
                        .ToList();

                    // With 3 slides, an index of 4 or more is rejected here.
                    if (slideIndex > slideParts.Count)
                    {
                        Trace.TraceError($"Slide index {slideIndex} is out of range. Presentation has {slideParts.Count} slides.");
                        return false;
                    }

                    // slideIndex is 1-based, list is 0-based
                    var slidePart = slideParts[slideIndex - 1];
                    if (slidePart == null)
                    {
                        Trace.TraceError($"Could not get slide part at index {slideIndex}");
                        return false;
                    }

                    // Sanitizing runs before the add-in frame is added, so the new frame is never
                    // a removal candidate. It also means GetNextShapeId sees the slide after
                    // placeholders are gone.
                    if (!SanitizePlaceholderSlide(slidePart))
                    {
                        // Log warning but continue - clean slate is preferred but not critical
                        Trace.TraceWarning("Failed to sanitize slide placeholder, continuing anyway");
                    }

                    // Add ARTEMIS URL to slide notes
                    AddUrlToSlideNotes(slidePart, persistedUrl);

                    // Handle deactivated polls (persistedUrl is null) - just remove content and add message
                    if (persistedUrl == null)
                    {
                        // On the retired-poll path no web extension parts and no ARTEMIS_QID tag
                        // are created. Only the message shape is added before saving.
                        AddDeletionMessageToSlide(slidePart, bounds, removalMessageText);
                        presentationDocument.Save();
                        Trace.TraceInformation("Successfully removed poll content and added deletion message");
                        return true;
                    }

                    // Normal conversion path - create add-in for normal ARTEMIS URLs
                    try
                    {
                        // Step 1: Create WebExtension parts (snapshot image and extension part)
                        var webExtensionParts = CreateWebExtensionParts(slidePart);
                        
                        // Step 2: Configure the WebExtension part with add-in settings
                        // Determine if production or catalog store based on environment
                        bool isProduction = string.IsNullOrEmpty(Environment.GetEnvironmentVariable("OFFICE365_ADDIN_ID"));
                        ConfigureWebExtensionContent(webExtensionParts.WebExtensionPart, addInId, addInVersion, persistedUrl, 
                                                    webExtensionParts.SnapshotRelIdFromWebExtension, isProduction);
                    
                        // Step 3: Get available shape ID to avoid conflicts
                        var shapeId = GetNextShapeId(slidePart);
                        
                        // Step 4: Build the visual content for the add-in
                        var alternateContent = BuildAddInVisualContent(webExtensionParts.WebExtensionRelId, "JalvoRio Add-in", shapeId, bounds);

                        // Step 5: Insert into slide's shape tree (the visual part of the slide)
                        slidePart.Slide.CommonSlideData.ShapeTree.Append(alternateContent);

                        // Step 6: Extract and save ARTEMIS question ID as tag
                        var questionId = ExtractArtemisQuestionId(persistedUrl);
                        if (!string.IsNullOrEmpty(questionId))
                        {
                            CreateArtemisQuestionIdTag(slidePart, questionId);
                            Trace.TraceInformation($"Successfully added ARTEMIS_QID tag with value: {questionId}");
                        }

                        // Step 7: Save the modified presentation back to disk
                        presentationDocument.Save();
                        Trace.TraceInformation($"Successfully embedded add-in on slide {slideIndex}");
                        return true;
                    }
                    catch (Exception ex) when
                        (ex is InvalidOperationException ||
                         ex is ArgumentException)
                    {
                        Trace.TraceError($"Failed to embed JalvoRio Add-in: {ex.Message}");
                        return false;
                    }
                }
            }
            catch (FileNotFoundException ex)
            {
                Trace.TraceError($"Presentation file not found: {ex.Message}");
                return false;
            }
            catch (IOException ex)
            {
                Trace.TraceError($"IO error accessing presentation: {ex.Message}");
                return false;
            }
            catch (InvalidOperationException ex)
            {
                Trace.TraceError($"Failed to open presentation: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Removes JalvoRio URLs from notes shape while preserving other content
        /// </summary>
        /// <param name="notesShape">Shape containing existing notes</param>
        private static void RemoveJalvoRioUrlsFromNotes(DocumentFormat.OpenXml.Presentation.Shape notesShape)
        {
            try
            {
                var textBody = notesShape.TextBody;
                if (textBody == null) return;

                // Process each paragraph and remove JalvoRio activity URLs
                foreach (var paragraph in textBody.Elements<DocumentFormat.OpenXml.Drawing.Paragraph>())
                {
                    // Remove runs containing JalvoRio URLs
                    var runsToRemove = paragraph.Elements<DocumentFormat.OpenXml.Drawing.Run>().ToArray();
                    foreach (var run in runsToRemove)
                    {
                        var textElement = run.Text;
                        // A run is removed as a whole, so any other text in the same run as a
                        // matching URL is lost too. Paragraphs left empty stay in place.
                        if (textElement != null && SpecialUrls.TextContainsActivityUrl(textElement.Text))
                        {
                            paragraph.RemoveChild(run);
                        }
                    }
                }
            }
            catch (Exception ex) when
                (ex is InvalidOperationException ||
                 ex is ArgumentException)
            {
                Trace.TraceError($"Failed to remove JalvoRio URLs from notes: {ex.Message}");
            }
        }

        /// <summary>
        /// Finds all shapes that contain JalvoRio text or tags using Open XML SDK's built-in element navigation.
        /// </summary>
        /// <param name="slidePart">The slide part containing the shapes</param>
        /// <param name="shapesToRemove">Output list that will be populated with shapes containing JalvoRio tags</param>
        private static void FindAndCollectJalvoRioSlideTagsForRemoval(SlidePart slidePart, List<DocumentFormat.OpenXml.OpenXmlElement> shapesToRemove)
        {
            var slide = slidePart.Slide;
            if (slide?.CommonSlideData?.ShapeTree == null)
                return;

            // Scan each shape on the slide
            foreach (var shape in slide.CommonSlideData.ShapeTree.Elements<Shape>())
            {
                bool shouldRemove = false;

                // Method 1: Check by text content
                var textBody = shape.TextBody;
                if (textBody != null)
                {
                    // Text pieces are joined with spaces, so a phrase split across runs, such as
                    // "Dorri" and "Rex", does not match "JalvoRio".
                    var text = string.Join(" ", textBody.Descendants<Drawing.Text>()
                              .Where(t => !string.IsNullOrEmpty(t.Text))
                              .Select(t => t.Text));

                    // Matching is case-sensitive, and "Activity Title" alone is enough for
                    // removal, even without "JalvoRio".
                    shouldRemove = text.Contains("JalvoRio") ||
                                      text.Contains("Activity Title");
                }

                // Method 2: Check for JalvoRio tag references
                // Look for any tag element with PE-specific tag names
                if (!shouldRemove)
                {
                    // Only the element's local name is checked, so a tag element from any
                    // namespace within the shape is considered.
                    shouldRemove = shape.Descendants()
                        .Where(e => e.LocalName == "tag")
                        .Any(tag => 
                        {
                            var nameAttr = tag.GetAttributes().FirstOrDefault(a => a.LocalName == "name");
                            // When a tag has no name attribute, FirstOrDefault yields a default
                            // attribute whose Value is null, so none of the comparisons match.
                            return nameAttr.Value == "__PE_POLL_EMBED_ID" ||
                                       nameAttr.Value == "__PE_POLL_ERROR" ||
                                       nameAttr.Value == "__PE_IMAGE";
                        });
                }

                if (shouldRemove)
                {
                    shapesToRemove.Add(shape);
                }
            }
        }

        /// <summary>
        /// Sanitizes placeholder slides by checking for and removing existing JalvoRio references.
        /// This prevents duplicate or orphaned content when converting placeholder slides.
        /// </summary>
        /// <param name="slidePart">Slide part to sanitize</param>
        /// <returns>True if sanitization succeeded</returns>
        private static bool SanitizePlaceholderSlide(SlidePart slidePart)
        {
            try
            {
                var slide = slidePart.Slide;
                if (slide?.CommonSlideData?.ShapeTree == null)
                {
                    // A slide without a shape tree counts as sanitized, so embedding continues.
                    Trace.TraceWarning("Slide has no shape tree to remove placeholders from");
                    return true; // Not an error condition
                }

                // Collect all elements to remove (don't remove during enumeration)
                var elementsToRemove = new List<DocumentFormat.OpenXml.OpenXmlElement>();

                // Method 1: Remove shapes containing PE text or tags
                FindAndCollectJalvoRioSlideTagsForRemoval(slidePart, elementsToRemove);

                // Method 2: Remove the JalvoRio placeholder picture
                bool foundAGraphicFrame = false;

                // At most one picture is removed by detection, namely the first match in document
                // order.
                foreach (var picture in slidePart.Slide.CommonSlideData.ShapeTree.Elements<Picture>())
                {
                    if (IsJalvoRioPicture(picture, slidePart))
                    {
                        elementsToRemove.Add(picture);
                        foundAGraphicFrame = true;
                        // Once we find the placeholder picture, exit
                        break;
                    }
                }

                // Fallback: if no PE-specific picture was found, find and remove the largest picture on slide
                // This handles cases where PE tags aren't detected but the content frame still exists
                if (!foundAGraphicFrame)
                {
                    // When detection finds nothing, the largest top-level picture is removed
                    // whatever it shows. Shapes collected above are removed as well.
                    var largestPicture = GetLargestPicture(slidePart);
                    if (largestPicture != null)
                    {
                        elementsToRemove.Add(largestPicture);
                        Trace.TraceWarning("JalvoRio detection methods failed, falling back to removing largest picture on slide. " +
                                          "This may indicate detection logic needs improvement.");
                    }
                    else
                    {
                        Trace.TraceWarning("JalvoRio detection methods failed and no pictures found on slide for fallback removal.");
                    }
                }

                // Remove all collected elements
                foreach (var element in elementsToRemove)
                {
                    Trace.TraceInformation($"Removing {element.LocalName} element");
                    element.Remove();
                }

                return true;
            }
            catch (Exception ex) when
                (ex is InvalidOperationException ||
                 ex is ArgumentException)
            {
                Trace.TraceError($"Failed to remove poll placeholders: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Finds the largest picture shape on the slide (typically the JalvoRio graphic placeholder).
        /// Uses dimensions to identify the likely JalvoRio placeholder graphic frame.
        /// </summary>
        /// <param name="slidePart">Slide part to search</param>
        /// <returns>The largest Picture shape element, or null if none found</returns>
        private static DocumentFormat.OpenXml.Presentation.Picture GetLargestPicture(SlidePart slidePart)
        {
            try
            {
                // Only top-level pictures that have extents are ranked. Grouped pictures and
                // pictures without a transform are never chosen.
                var allPictures = slidePart.Slide.CommonSlideData.ShapeTree
                    .Elements<DocumentFormat.OpenXml.Presentation.Picture>()
                    .Where(p => p.ShapeProperties?.Transform2D?.Extents != null)
                    .ToList();

                if (!allPictures.Any())
                    return null;

                // Return the picture with the largest area (width × height)
                return allPictures
                    .OrderByDescending(p =>
                    {
                        var extents = p.ShapeProperties.Transform2D.Extents;
                        var width = extents.Cx?.Value ?? 0;
                        var height = extents.Cy?.Value ?? 0;
                        // Extents are 64-bit EMU values, so the product stays in long. For
                        // example, 9144000 × 6858000 = 62,711,232,000,000. Ties keep document
                        // order, so the first picture among equals wins.
                        return width * height;
                    })
                    .FirstOrDefault();
            }
            catch (Exception ex) when
                (ex is InvalidOperationException ||
                 ex is ArgumentException)
            {
                Trace.TraceWarning($"Failed to get largest picture: {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// Determines if a picture is a JalvoRio graphic placeholder.
        /// Checks for JalvoRio tags or characteristics of their graphic placeholders.
        /// </summary>
        /// <param name="picture">Picture shape to check</param>
        /// <param name="slidePart">Slide part containing the picture</param>
        /// <returns>True if this appears to be a JalvoRio placeholder graphic</returns>
        private static bool IsJalvoRioPicture(DocumentFormat.OpenXml.Presentation.Picture picture, SlidePart slidePart)
        {
            // Check for JalvoRio tags in the picture using standard element checking
            if (HasJalvoRioTagReferences(picture, slidePart))
                return true;

            // Check for placeholder text or characteristics
            var description = picture.NonVisualPictureProperties?.NonVisualDrawingProperties?.Description?.Value;
            if (!string.IsNullOrEmpty(description))
            {
                // Case-insensitive comparison to handle diverse PE graphic frame text across dev environments
                // Matches any combination: "JalvoRio - Activity", "JALVORIO ACTIVITY", "JalvoRio | Activity", etc.
                var descLower = description.ToUpperInvariant();
                if (descLower.StartsWith("JALVORIO", StringComparison.Ordinal) &&
                    descLower.Contains("ACTIVITY"))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Checks if a picture has references to JalvoRio tags using proper element navigation
        /// </summary>
        /// <param name="picture">Picture to check</param>
        /// <param name="slidePart">Slide part containing the picture</param>
        /// <returns>True if JalvoRio tags are referenced</returns>
        private static bool HasJalvoRioTagReferences(DocumentFormat.OpenXml.Presentation.Picture picture, SlidePart slidePart)
        {
            try
            {
                // Navigate: Picture → NonVisualPictureProperties → ApplicationNonVisualDrawingProperties → Any custDataLst child
                var nvPr = picture.NonVisualPictureProperties?.ApplicationNonVisualDrawingProperties;
                // A picture without application non-visual properties has no custDataLst and is
                // treated as untagged.
                if (nvPr == null) return false;

                // Use local name checking since custDataLst elements may not be strongly typed in this SDK version
                // These appear as OpenXmlUnknownElement instances instead of typed objects
                foreach (var custDataLst in nvPr.Elements().Where(e => e.LocalName == "custDataLst"))
                {
                    foreach (var tags in custDataLst.Elements().Where(e => e.LocalName == "tags"))
                    {
                        // Get the relationship ID attribute from the r:id attribute
                        var relIdAttr = tags.GetAttributes().FirstOrDefault(a => a.LocalName == "id");
                        // A default attribute from FirstOrDefault has a null Value, so tags
                        // elements without an id are skipped.
                        if (!string.IsNullOrEmpty(relIdAttr.Value))
                        {
                            var tagsPart = slidePart.GetPartById(relIdAttr.Value);

                            // Check if the tags part actually contains JalvoRio tags using XML parsing
                            if (tagsPart != null)
                            {
                                // The tag part is read as raw XML. Any element with local name
                                // "tag" counts, whatever its namespace.
                                using (var xmlReader = System.Xml.XmlReader.Create(tagsPart.GetStream(), new System.Xml.XmlReaderSettings { CloseInput = true }))
                                {
                                    while (xmlReader.Read())
                                    {
                                        if (xmlReader.NodeType == System.Xml.XmlNodeType.Element
                                                && xmlReader.LocalName == "tag")
                                        {
                                            string tagName = xmlReader.GetAttribute("name");
                                            if (tagName == "__PE_POLL_EMBED_ID" ||
                                                    tagName == "__PE_POLL_ERROR" ||
                                                    tagName == "__PE_IMAGE")
                                            {
                                                // The first matching tag name ends the search,
                                                // leaving the remaining parts unread.
                                                return true;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                return false;
            }
            catch (Exception ex) when 
                (ex is InvalidOperationException || 
                 ex is ArgumentException ||
                 ex is System.Xml.XmlException)
            {
                Trace.TraceWarning($"Failed to check JalvoRio tag references: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Creates NonVisualShapeProperties for the deletion message shape
        /// </summary>
        private static NonVisualShapeProperties CreateTextShapeNonVisualProperties(uint shapeId, string shapeName)
        {
            return new NonVisualShapeProperties(
                new NonVisualDrawingProperties()
                {
                    Id = shapeId,
                    Name = shapeName
                },
                new NonVisualShapeDrawingProperties(),
                new ApplicationNonVisualDrawingProperties()
            );
        }
        
        /// <summary>
        /// Creates ShapeProperties for a large rectangle with white background
        /// </summary>
        private static ShapeProperties CreateWhiteTextBoxShapeProperties(ArtemisAddInBounds bounds)
        {
            return new ShapeProperties(
                new Transform2D(
                    new Offset() { X = bounds.X, Y = bounds.Y },
                    new Extents() { Cx = bounds.Width, Cy = bounds.Height }
                ),
                new PresetGeometry(
                    new AdjustValueList()
                )
                {
                    Preset = ShapeTypeValues.Rectangle
                },
                new SolidFill(
                    new RgbColorModelHex() { Val = "FFFFFF" }  // White background
                ),
                new Outline(
                    new SolidFill(
                        new RgbColorModelHex() { Val = "000000" }  // Black border
                    )
                )
                {
                    // 12700 EMU per point makes this a 1-point outline.
                    Width = 12700  // 1pt border
                }
            );
        }
        
        /// <summary>
        /// Creates centered TextBody with black 18pt text
        /// </summary>
        private static TextBody CreateCenteredTextBody(string messageText)
        {
            return new TextBody(
                new BodyProperties()
                {
                    Anchor = DocumentFormat.OpenXml.Drawing.TextAnchoringTypeValues.Center,
                    Wrap = DocumentFormat.OpenXml.Drawing.TextWrappingValues.Square
                },
                new ListStyle(),
                new DocumentFormat.OpenXml.Drawing.Paragraph(
                    new DocumentFormat.OpenXml.Drawing.ParagraphProperties()
                    {
                        Alignment = DocumentFormat.OpenXml.Drawing.TextAlignmentTypeValues.Center
                    },
                    new DocumentFormat.OpenXml.Drawing.Run(
                        new DocumentFormat.OpenXml.Drawing.RunProperties(
                            new SolidFill(
                                new RgbColorModelHex() { Val = "000000" }  // Black text
                            )
                        )
                        {
                            // FontSize is in hundredths of a point, so 1800 gives 18pt.
                            FontSize = 1800  // 18pt font
                        },
                        new DocumentFormat.OpenXml.Drawing.Text(
                            messageText ?? "This slide is not necessary in JalvoRio 2.0. You can delete this slide."
                        )
                    )
                )
            );
        }

        /// <summary>
        /// Adds a deletion message shape to the slide indicating this slide should be deleted
        /// </summary>
        private static void AddDeletionMessageToSlide(SlidePart slidePart, ArtemisAddInBounds bounds, string messageText)
        {
            try
            {
                var slide = slidePart.Slide;
                if (slide?.CommonSlideData?.ShapeTree == null)
                {
                    Trace.TraceWarning("Cannot add deletion message - slide has no shape tree");
                    return;
                }
                
                // Get next available shape ID to avoid conflicts with existing slide content
                var shapeId = GetNextShapeId(slidePart);
                
                // Create deletion message shape using simple text box approach
                var textBoxShape = new Shape(
                    CreateTextShapeNonVisualProperties(shapeId, "JalvoRio 2.0 Message"),
                    CreateWhiteTextBoxShapeProperties(bounds),
                    CreateCenteredTextBody(messageText)
                );
                
                // Add to slide's shape tree
                slide.CommonSlideData.ShapeTree.Append(textBoxShape);
                
                // Errors are only logged, so the caller still saves and reports success without
                // the message shape.
                Trace.TraceInformation("Successfully added deletion message to slide");
            }
            catch (Exception ex) when (ex is InvalidOperationException || ex is ArgumentException)
            {
                Trace.TraceError($"Failed to add deletion message to slide: {ex.Message}");
            }
        }


        /// <summary>
        /// Creates WebExtension XML content from manifest data for bridge integration
        /// This XML defines how PowerPoint identifies and loads the JalvoRio add-in
        /// </summary>
        /// <param name="manifestId">Unique identifier from JalvoRio manifest</param>
        /// <param name="manifestVersion">Version from JalvoRio manifest</param>
        /// <param name="persistedUrl">URL to load in the add-in webview</param>
        /// <param name="webExtensionGuid">Shared WebExtension GUID for JalvoRio</param>
        /// <param name="snapshotRelId">Relationship ID for snapshot image</param>
        /// <param name="isProduction">True for production store, false for catalog</param>
        /// <returns>XML string for WebExtension document</returns>
        private static string CreateWebExtensionXmlFromTemplate(string manifestId, string manifestVersion, Uri persistedUrl, 
                                                               string webExtensionGuid, string snapshotRelId, bool isProduction)
        {
            // With the production store the reference carries store "en-US" and storeType "OMEX".
            // Otherwise both attributes are "EXCatalog".
            string storeType = isProduction ? "OMEX" : "EXCatalog";
            string storeName = isProduction ? "en-US" : "EXCatalog";
            var escapedUrl = System.Security.SecurityElement.Escape(persistedUrl.ToString());
            
            // The persistedURL value is wrapped in &quot; entities, so the stored property value
            // is the URL inside literal double quotes. Escape turns &, <, >, quotes and
            // apostrophes in the URL into entities so the attribute stays well-formed. For
            // example, "a?x=1&y=2" is stored as "&quot;a?x=1&amp;y=2&quot;".
            return $@"<?xml version=""1.0"" encoding=""UTF-8"" standalone=""yes""?><we:webextension xmlns:we=""{WEB_EXTENSION_NAMESPACE_URI}"" id=""{webExtensionGuid}""><we:reference id=""{manifestId}"" version=""{manifestVersion}"" store=""{storeName}"" storeType=""{storeType}""/><we:alternateReferences/><we:properties><we:property name=""persistedURL"" value=""&quot;{escapedUrl}&quot;""/></we:properties><we:bindings/><we:snapshot xmlns:r=""http://schemas.openxmlformats.org/officeDocument/2006/relationships"" r:embed=""{snapshotRelId}""/></we:webextension>";
        }

        /// <summary>
        /// Creates ARTEMIS_QID tag XML content with question ID
        /// </summary>
        /// <param name="questionId">ARTEMIS question ID</param>
        /// <returns>XML string for ARTEMIS tag document</returns>
        private static string CreateArtemisTagXmlTemplate(string questionId)
        {
            // Escape covers quotes and angle brackets, although the ID has already been checked to
            // parse as a long.
            var escapedQuestionId = System.Security.SecurityElement.Escape(questionId);

            return $@"<?xml version=""1.0"" encoding=""UTF-8"" standalone=""yes""?><p:tagLst xmlns:a=""http://schemas.openxmlformats.org/drawingml/2006/main"" xmlns:r=""http://schemas.openxmlformats.org/officeDocument/2006/relationships"" xmlns:p=""http://schemas.openxmlformats.org/presentationml/2006/main""><p:tag name=""ARTEMIS_QID"" val=""{escapedQuestionId}""/></p:tagLst>";
        }
    }
}
