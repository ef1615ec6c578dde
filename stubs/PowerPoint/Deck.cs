// Stand-in: PowerPoint's object model over an in-memory deck. Each class implements the interop
// interface of the same name with the members that the add-in calls.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;

namespace PowerPointHost
{
    /// <summary>
    /// PowerPoint raises its events on its main thread: a call from another thread waits there
    /// until the main thread has raised them.
    /// </summary>
    public class HostApplication : Application
    {
        private readonly int mainThread = Thread.CurrentThread.ManagedThreadId;
        private readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();

        public readonly List<HostPresentation> Open = new List<HostPresentation>();

        public string Version => "16.0";

        /// <summary>Runs the queued work; the main thread calls it.</summary>
        public void RunPending()
        {
            Action action;
            while (queue.TryTake(out action))
            {
                action();
            }
        }

        private void raise(Action action)
        {
            if (Thread.CurrentThread.ManagedThreadId == mainThread)
            {
                action();
                return;
            }
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                queue.Add(() =>
                {
                    try { action(); }
                    catch (Exception e) { error = e; }
                    finally { done.Set(); }
                });
                done.Wait();
            }
            if (error != null)
            {
                throw error;
            }
        }

        public HostPresentation Active { get; set; }

        public Presentation ActivePresentation => Active;

        public ProtectedViewWindows ProtectedViewWindows => new HostProtectedViews(Open.Where(p => p.Protected));

        public event EApplication_PresentationOpenEventHandler PresentationOpen;
        public event EApplication_AfterPresentationOpenEventHandler AfterPresentationOpen;
        public event EApplication_AfterNewPresentationEventHandler AfterNewPresentation;
        public event EApplication_PresentationCloseEventHandler PresentationClose;
        public event EApplication_PresentationCloseFinalEventHandler PresentationCloseFinal;
        public event EApplication_NewPresentationEventHandler NewPresentation;
        public event EApplication_PresentationSaveEventHandler PresentationSave;
        public event EApplication_SlideShowBeginEventHandler SlideShowBegin;
        public event EApplication_SlideShowNextSlideEventHandler SlideShowNextSlide;
        public event EApplication_SlideShowEndEventHandler SlideShowEnd;
        public event EApplication_SlideSelectionChangedEventHandler SlideSelectionChanged;
        public event EApplication_PresentationNewSlideEventHandler PresentationNewSlide;
        public event EApplication_WindowSelectionChangeEventHandler WindowSelectionChange;

        public void Opened(HostPresentation pres, bool isNew)
        {
            Open.Add(pres);
            Active = pres;
            raise(() =>
            {
                if (isNew)
                {
                    NewPresentation?.Invoke(pres);
                    AfterNewPresentation?.Invoke(pres);
                }
                else
                {
                    PresentationOpen?.Invoke(pres);
                    AfterPresentationOpen?.Invoke(pres);
                }
            });
        }

        public void Select(HostSlide slide)
        {
            slide.Presentation.Selected = slide;
            raise(() =>
            {
                SlideSelectionChanged?.Invoke(new HostSlideRange(new[] { slide }));
                WindowSelectionChange?.Invoke(new HostSelection(slide));
            });
        }

        public void SlideAdded(HostSlide slide) => raise(() => PresentationNewSlide?.Invoke(slide));

        public void Saved(HostPresentation pres) => raise(() => PresentationSave?.Invoke(pres));

        public void Closed(HostPresentation pres)
        {
            raise(() => PresentationClose?.Invoke(pres));
            Open.Remove(pres);
            Active = Open.LastOrDefault();
            raise(() => PresentationCloseFinal?.Invoke(pres));
        }

        public void ShowBegun(HostShowWindow wn)
        {
            raise(() =>
            {
                SlideShowBegin?.Invoke(wn);
                SlideShowNextSlide?.Invoke(wn);
            });
        }

        public void ShowMoved(HostShowWindow wn) => raise(() => SlideShowNextSlide?.Invoke(wn));

        public void ShowEnded(HostPresentation pres) => raise(() => SlideShowEnd?.Invoke(pres));
    }

    /// <summary>A 1-based collection over a snapshot of items.</summary>
    public class HostCollection<T> : Collection
    {
        protected readonly List<T> items;

        public HostCollection(IEnumerable<T> items) { this.items = items.ToList(); }

        public int Count => items.Count;

        public T Get(int index) => items[index - 1];

        public IEnumerator GetEnumerator() => items.GetEnumerator();
    }

    public class HostProtectedViews : HostCollection<ProtectedViewWindow>, ProtectedViewWindows
    {
        public HostProtectedViews(IEnumerable<HostPresentation> presentations) : base(presentations.Select(p => new HostProtectedView(p))) { }

        public ProtectedViewWindow this[int Index] => Get(Index);
    }

    public class HostPlaceholders : HostCollection<HostShape>, Placeholders
    {
        public HostPlaceholders(IEnumerable<HostShape> shapes) : base(shapes) { }

        public Shape this[int Index] => Get(Index);
    }

    public class HostProtectedView : ProtectedViewWindow
    {
        public HostProtectedView(HostPresentation pres) { Presentation = pres; }

        public Presentation Presentation { get; }
    }

    public class HostPresentation : Presentation, PageSetup
    {
        private readonly HostApplication app;

        public HostPresentation(HostApplication app, string fullName)
        {
            this.app = app;
            FullName = fullName;
            SlideWidth = 720;
            SlideHeight = 540;
        }

        public readonly List<HostSlide> SlideList = new List<HostSlide>();

        public HostApplication App => app;

        public HostSlide Selected { get; set; }

        public HostShowWindow Show { get; set; }

        public bool Protected { get; set; }

        public bool IsReadOnly { get; set; }

        public int NextSlideId { get; set; } = 256;

        public float SlideHeight { get; set; }

        public float SlideWidth { get; set; }

        public Slides Slides => new HostSlides(this);

        public PageSetup PageSetup => this;

        public DocumentWindows Windows => new HostWindows(Protected ? new DocumentWindow[0] : new DocumentWindow[] { new HostWindow(this) });

        public SlideShowWindow SlideShowWindow => Show;

        public string FullName { get; set; }

        public string Name => System.IO.Path.GetFileName(FullName);

        public MsoTriState ReadOnly => IsReadOnly ? MsoTriState.msoTrue : MsoTriState.msoFalse;

        public bool Final { get; set; }

        public void Save()
        {
            PptxFile.Write(this, FullName);
            app.Saved(this);
        }

        public void Close() => app.Closed(this);
    }

    public class HostSlides : HostCollection<HostSlide>, Slides
    {
        public HostSlides(HostPresentation pres) : base(pres.SlideList) { this.pres = pres; }

        private readonly HostPresentation pres;

        public Slide this[object Index] => Get(Convert.ToInt32(Index));

        /// <summary>A title-only slide has its title placeholder; a blank one has no shapes.</summary>
        public Slide Add(int Index, PpSlideLayout Layout)
        {
            var slide = new HostSlide(pres, pres.NextSlideId++);
            if (Layout != PpSlideLayout.ppLayoutBlank)
            {
                slide.ShapeList.List.Add(new HostShape(slide.ShapeList)
                {
                    Name = "Title 1", Kind = MsoShapeType.msoPlaceholder, Placeholder = PpPlaceholderType.ppPlaceholderTitle, Text = "",
                    Left = 36, Top = 18, Width = pres.SlideWidth - 72, Height = 72
                });
            }
            pres.SlideList.Insert(Index - 1, slide);
            pres.App.SlideAdded(slide);
            return slide;
        }
    }

    public class HostSlideRange : HostCollection<HostSlide>, SlideRange
    {
        public HostSlideRange(IEnumerable<HostSlide> slides) : base(slides) { }

        public Slide this[object Index] => Get(Convert.ToInt32(Index));

        public Shapes Shapes => Get(1).Shapes;

        public int SlideIndex => Get(1).SlideIndex;
    }

    public class HostWindows : HostCollection<DocumentWindow>, DocumentWindows
    {
        public HostWindows(IEnumerable<DocumentWindow> windows) : base(windows) { }

        public DocumentWindow this[int Index] => Get(Index);
    }

    public class HostWindow : DocumentWindow, View
    {
        private readonly HostPresentation pres;

        public HostWindow(HostPresentation pres) { this.pres = pres; }

        public Selection Selection => new HostSelection(pres.Selected);

        public View View => this;

        public object Slide => pres.Selected;

        public string Caption => pres.Name;

        public int HWND => 0x1000 + pres.App.Open.IndexOf(pres);

        public Panes Panes => null;
    }

    public class HostSelection : Selection
    {
        private readonly HostSlide slide;

        public HostSelection(HostSlide slide) { this.slide = slide; }

        public PpSelectionType Type => slide == null ? PpSelectionType.ppSelectionNone : PpSelectionType.ppSelectionSlides;

        public SlideRange SlideRange => slide == null ? null : new HostSlideRange(new[] { slide });
    }

    public class HostSlide : Slide
    {
        public HostSlide(HostPresentation pres, int id)
        {
            Presentation = pres;
            SlideID = id;
            NotesShapes = new HostShapes(null);
            NotesShapes.List.Add(new HostShape(NotesShapes) { Name = "Slide Image", Kind = MsoShapeType.msoPlaceholder, Placeholder = PpPlaceholderType.ppPlaceholderTitle });
            NotesShapes.List.Add(new HostShape(NotesShapes) { Name = "Notes Placeholder", Kind = MsoShapeType.msoPlaceholder, Placeholder = PpPlaceholderType.ppPlaceholderBody, Text = "" });
            ShapeList = new HostShapes(this);
        }

        public HostPresentation Presentation { get; }

        public HostShapes ShapeList { get; }

        public HostShapes NotesShapes { get; }

        public HostTags TagList { get; } = new HostTags();

        public string Title => ShapeList.List.FirstOrDefault(s => s.Placeholder == PpPlaceholderType.ppPlaceholderTitle || s.Placeholder == PpPlaceholderType.ppPlaceholderCenterTitle)?.Text ?? "";

        public string Notes
        {
            get { return NotesShapes.List[1].Text; }
            set { NotesShapes.List[1].Text = value; }
        }

        public Shapes Shapes => ShapeList;

        public Tags Tags => TagList;

        public int SlideID { get; }

        public int SlideIndex => Presentation.SlideList.IndexOf(this) + 1;

        public int SlideNumber => SlideIndex;

        public SlideRange NotesPage => new HostNotesPage(this);

        /// <summary>Draws the slide's pictures on white, at 96 DPI unless a size is given.</summary>
        public void Export(string FileName, string FilterName, int ScaleWidth = 0, int ScaleHeight = 0)
        {
            int width = ScaleWidth > 0 ? ScaleWidth : (int)Math.Round(Presentation.SlideWidth * 96 / 72);
            int height = ScaleHeight > 0 ? ScaleHeight : (int)Math.Round(Presentation.SlideHeight * 96 / 72);
            float scale = width / Presentation.SlideWidth;
            using (var bitmap = new Bitmap(width, height))
            {
                using (var graphics = Graphics.FromImage(bitmap))
                {
                    graphics.Clear(Color.White);
                    foreach (var shape in ShapeList.List.Where(s => s.Image != null))
                    {
                        using (var image = Image.FromStream(new MemoryStream(shape.Image)))
                        {
                            graphics.DrawImage(image, shape.Left * scale, shape.Top * scale, shape.Width * scale, shape.Height * scale);
                        }
                    }
                }
                bitmap.Save(FileName, FilterName.Equals("PNG", StringComparison.OrdinalIgnoreCase) ? System.Drawing.Imaging.ImageFormat.Png : System.Drawing.Imaging.ImageFormat.Bmp);
            }
        }
    }

    public class HostNotesPage : HostSlideRange, SlideRange
    {
        private readonly HostSlide slide;

        public HostNotesPage(HostSlide slide) : base(new[] { slide }) { this.slide = slide; }

        public new Shapes Shapes => slide.NotesShapes;
    }

    public class HostShapes : Shapes
    {
        public HostShapes(HostSlide slide) { Slide = slide; }

        public HostSlide Slide { get; }

        public readonly List<HostShape> List = new List<HostShape>();

        public int Count => List.Count;

        public Shape this[object Index] => Index is string name ? List.First(s => s.Name == name) : List[Convert.ToInt32(Index) - 1];

        public Placeholders Placeholders => new HostPlaceholders(List.Where(s => s.Placeholder != null));

        /// <summary>A width or height of zero or less takes the picture's own size.</summary>
        public Shape AddPicture(string FileName, MsoTriState LinkToFile, MsoTriState SaveWithDocument, float Left, float Top, float Width, float Height)
        {
            byte[] bytes = File.ReadAllBytes(FileName);
            using (var image = Image.FromStream(new MemoryStream(bytes)))
            {
                var shape = new HostShape(this)
                {
                    Name = "Picture " + (List.Count + 1), Kind = MsoShapeType.msoPicture, Image = bytes, Left = Left, Top = Top,
                    Width = Width > 0 ? Width : image.Width * 72f / image.HorizontalResolution,
                    Height = Height > 0 ? Height : image.Height * 72f / image.VerticalResolution
                };
                List.Add(shape);
                return shape;
            }
        }

        public IEnumerator GetEnumerator() => List.ToList().GetEnumerator();
    }

    public class HostShape : Shape, PlaceholderFormat, TextFrame2, TextRange2
    {
        private readonly HostShapes owner;

        public HostShape(HostShapes owner) { this.owner = owner; }

        public string Name { get; set; }

        public MsoShapeType Kind { get; set; }

        public PpPlaceholderType? Placeholder { get; set; }

        /// <summary>The picture's bytes, for a picture.</summary>
        public byte[] Image { get; set; }

        public string Text { get; set; }

        public MsoShapeType Type => Kind;

        public float Left { get; set; }

        public float Top { get; set; }

        public float Width { get; set; }

        public float Height { get; set; }

        public HostTags TagList { get; } = new HostTags();

        public Tags Tags => TagList;

        public PlaceholderFormat PlaceholderFormat
        {
            get
            {
                if (Placeholder == null)
                {
                    throw new InvalidOperationException("This shape is not a placeholder.");
                }
                return this;
            }
        }

        PpPlaceholderType PlaceholderFormat.Type => Placeholder.Value;

        public MsoTriState HasTextFrame => Text != null ? MsoTriState.msoTrue : MsoTriState.msoFalse;

        public TextFrame2 TextFrame2 => this;

        public TextRange2 TextRange => this;

        public Font2 Font => null;

        public void Delete() => owner.List.Remove(this);

        IEnumerator IEnumerable.GetEnumerator() => new[] { this }.GetEnumerator();
    }

    public class HostTags : Tags
    {
        public readonly List<KeyValuePair<string, string>> List = new List<KeyValuePair<string, string>>();

        public int Count => List.Count;

        public string this[string Name] => List.FirstOrDefault(t => t.Key == Name.ToUpperInvariant()).Value ?? "";

        public void Add(string Name, string Value)
        {
            Delete(Name);
            List.Add(new KeyValuePair<string, string>(Name.ToUpperInvariant(), Value));
        }

        public void Delete(string Name) => List.RemoveAll(t => t.Key == Name.ToUpperInvariant());

        public string Name(int Index) => List[Index - 1].Key;

        public string Value(int Index) => List[Index - 1].Value;

        public IEnumerator GetEnumerator() => List.GetEnumerator();
    }

    public class HostShowWindow : SlideShowWindow, SlideShowView
    {
        private readonly HostPresentation pres;

        public HostShowWindow(HostPresentation pres) { this.pres = pres; CurrentShowPosition = 1; }

        public SlideShowView View => this;

        public Presentation Presentation => pres;

        public int HWND => 0x2000;

        public Slide Slide => pres.SlideList.Count == 0 ? null : pres.SlideList[CurrentShowPosition - 1];

        public int CurrentShowPosition { get; private set; }

        public void Next()
        {
            if (CurrentShowPosition >= pres.SlideList.Count)
            {
                Exit();
                return;
            }
            CurrentShowPosition++;
            pres.App.ShowMoved(this);
        }

        public void Previous()
        {
            if (CurrentShowPosition > 1)
            {
                CurrentShowPosition--;
                pres.App.ShowMoved(this);
            }
        }

        public void Exit()
        {
            if (pres.Show != this)
            {
                return;
            }
            pres.Show = null;
            pres.App.ShowEnded(pres);
        }
    }
}
