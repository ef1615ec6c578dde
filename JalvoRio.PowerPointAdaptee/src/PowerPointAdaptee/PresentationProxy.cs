using System;
using System.Collections.Generic;
using System.Diagnostics;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;

namespace JalvoRio.PowerPointAdaptee
{
    /// <summary>
    /// A presentation of PowerPoint's: the one it was made for, or else whichever is active.
    /// Members answer null (or false) when there is no presentation.
    /// </summary>
    public class PresentationProxy
    {
        private readonly Application application;
        private readonly Presentation presentation;

        public PresentationProxy(Application application, Presentation presentation = null)
        {
            this.application = application;
            this.presentation = presentation;
        }

        public Presentation Presentation
        {
            get
            {
                // A fixed presentation wins. Otherwise the active one is read anew at every call,
                // so one proxy follows the active deck.
                if (presentation != null)
                {
                    return presentation;
                }
                try
                {
                    return application.ActivePresentation;
                }
                catch (Exception)
                {
                    // PowerPoint throws when no presentation is open.
                    return null;
                }
            }
        }

        public string OfficeVersion => application.Version;

        public string Name => Presentation?.Name;

        /// <summary>
        /// Each read builds a new list of new proxies; the list is empty without a presentation.
        /// </summary>
        public List<SlideProxy> Slides
        {
            get
            {
                var slides = new List<SlideProxy>();
                if (Presentation != null)
                {
                    foreach (Slide slide in Presentation.Slides)
                    {
                        slides.Add(new SlideProxy(slide));
                    }
                }
                return slides;
            }
        }

        public int? SlidesCount => Presentation?.Slides.Count;

        /// <summary>
        /// The cast drops the fraction of the points, so 540.5 gives 540.
        /// </summary>
        public int? MasterSlideWidth => (int?)Presentation?.PageSetup.SlideWidth;

        public int? MasterSlideHeight => (int?)Presentation?.PageSetup.SlideHeight;

        public DocumentWindows Windows => Presentation?.Windows;

        public SlideShowWindow SlideShowWindow => Presentation?.SlideShowWindow;

        /// <summary>The 0-based index of the slide shown, while a slideshow runs.</summary>
        public int? CurrentSlideIndex => SlideShowWindow == null ? (int?)null : SlideShowWindow.View.CurrentShowPosition - 1;

        public SlideProxy CurrentSlide
        {
            get
            {
                Slide slide = PPTSandbox.currentSlide(SlideShowWindow);
                return slide == null ? null : new SlideProxy(slide);
            }
        }

        /// <summary>The first selected slide in the presentation's window, or null.</summary>
        public SlideProxy SelectedSlide
        {
            get
            {
                try
                {
                    // PowerPoint's collections count from 1: this is the first window and its
                    // first selected slide. No window, or no presentation, throws here and the
                    // answer is null.
                    Selection selection = Windows[1].Selection;
                    return selection.Type == PpSelectionType.ppSelectionNone ? null : new SlideProxy(selection.SlideRange[1]);
                }
                catch (Exception e)
                {
                    Trace.TraceInformation("No selected slide: " + e.Message);
                    return null;
                }
            }
        }

        public void Next() => SlideShowWindow.View.Next();

        public void Previous() => SlideShowWindow.View.Previous();

        public void EndShow() => SlideShowWindow.View.Exit();

        public bool IsProtected
        {
            get
            {
                var windows = application.ProtectedViewWindows;
                // Presentation is read on each pass; without one the answer is false.
                for (int i = 1; Presentation != null && i <= windows.Count; i++)
                {
                    if (windows[i].Presentation == Presentation)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public bool IsFinal => Presentation?.Final == true;

        public bool IsReadOnly => Presentation?.ReadOnly == MsoTriState.msoTrue;

        /// <summary>
        /// All four must hold, so a missing presentation can never be modified.
        /// </summary>
        public bool CanModifyIgnoringLicense => Presentation != null && !IsProtected && !IsFinal && !IsReadOnly;

        public bool CanModify => CanModifyIgnoringLicense;

        /// <summary>Where new slides go: after the selected slide, or at the end.</summary>
        public int InsertIndex
        {
            get
            {
                SlideProxy selected = SelectedSlide;
                // With slide 2 of 5 selected, the new slide goes to 3; with none selected, it goes
                // to 6. Adaptee checks CanModify first, so a presentation exists here.
                return selected == null ? Presentation.Slides.Count + 1 : selected.Slide.SlideIndex + 1;
            }
        }

        /// <summary>Adds a title-only slide at that index with that title and notes.</summary>
        public SlideProxy InsertSlide(int index, string title, string notes)
        {
            // The title-only layout makes the first placeholder the title, which the Title setter
            // writes.
            var slide = new SlideProxy(Presentation.Slides.Add(index, PpSlideLayout.ppLayoutTitleOnly));
            slide.Title = title;
            slide.Notes = notes;
            return slide;
        }
    }
}
