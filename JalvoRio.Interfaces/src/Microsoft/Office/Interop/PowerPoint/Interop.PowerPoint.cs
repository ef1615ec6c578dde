/*
 * Declares the PowerPoint half of the COM object model that managed code calls into: enums whose
 * integers cross the boundary unchanged, event delegates, and ComImport interfaces whose members
 * have no managed body. Calls run from Application to ActivePresentation, then through Slides to a
 * Slide, its Shapes and Tags, and from a Shape through TextFrame2 into the text and colour types
 * of Microsoft.Office.Core. Each property and method is dispatched by its DispId, and the runtime
 * raises a failing HRESULT as an exception. Each collection interface inherits Count from the core
 * Collection and reaches items through a DispId 0 indexer or, for Panes, an enumerator.
 */
using Microsoft.Office.Core;
using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.CustomMarshalers;
using System.Security.Permissions;

namespace Microsoft.Office.Interop.PowerPoint
{
    /// <summary>
    /// These values must equal the PowerPoint type library integers.
    /// </summary>
    [Guid("ADEADB7E-F268-4574-90FE-BC0BF4B28B3C")]
    public enum PpPlaceholderType
    {
        /// <summary>
        /// The -2 "mixed" value uses the same convention as MsoShapeType and MsoTriState. No member
        /// is 0, so default(PpPlaceholderType) is not a named value.
        /// </summary>
        ppPlaceholderMixed = -2,
        ppPlaceholderTitle = 1,
        ppPlaceholderBody = 2,
        ppPlaceholderCenterTitle = 3,
        ppPlaceholderSubtitle = 4,
        ppPlaceholderVerticalTitle = 5,
        ppPlaceholderVerticalBody = 6,
        ppPlaceholderObject = 7,
        ppPlaceholderChart = 8,
        ppPlaceholderBitmap = 9,
        ppPlaceholderMediaClip = 10,
        ppPlaceholderOrgChart = 11,
        ppPlaceholderTable = 12,
        ppPlaceholderSlideNumber = 13,
        ppPlaceholderHeader = 14,
        ppPlaceholderFooter = 15,
        ppPlaceholderDate = 16,
        ppPlaceholderVerticalObject = 17,
        ppPlaceholderPicture = 18
    }

    /// <summary>
    /// DefaultMember("Caption") and Caption's DispId 0 point at the same member, so a late-bound
    /// default-member read returns the caption. Unlike the core types, this interface has no
    /// _IMsoDispObj base.
    /// </summary>
    [Guid("91493457-5A91-11CF-8700-00AA0060263B")]
    [ComImport]
    [DefaultMember("Caption")]
    public interface DocumentWindow
    {
        /// <summary>
        /// The returned Selection is read in two steps: its Type tells which PpSelectionType it is,
        /// and SlideRange is a separate call.
        /// </summary>
        [DispId(2003)]
        Selection Selection
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(2003)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        /// <summary>
        /// View exposes its Slide only as object, so callers cast the result to the interface they
        /// expect.
        /// </summary>
        [DispId(2004)]
        View View
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(2004)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        [DispId(0)]
        string Caption
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(0)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        /// <summary>
        /// The window handle is exposed as a 32-bit int.
        /// </summary>
        [DispId(2020)]
        int HWND
        {
            // On these getters MethodImpl comes before DispId, while the core file lists them the
            // other way round. Attribute order has no effect in C#.
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(2020)]
            get;
        }

        /// <summary>
        /// Panes declares no indexer, so its items are reached by foreach through the DispId -4
        /// enumerator. The pane count comes from the inherited Count.
        /// </summary>
        [DispId(2022)]
        Panes Panes
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(2022)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
    }

    /// <summary>
    /// Count comes from Microsoft.Office.Core.Collection at DispId 11. This interface adds only the
    /// integer indexer.
    /// </summary>
    [Guid("91493455-5A91-11CF-8700-00AA0060263B")]
    [ComImport]
    public interface DocumentWindows : Microsoft.Office.Core.Collection
    {
        /// <summary>
        /// The index is passed to the COM collection as is. Office collections are 1-based.
        /// </summary>
        [DispId(0)]
        DocumentWindow this[[In] int Index]
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(0)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
    }
    /// <summary>
    /// PageSetup is reached through Presentation.PageSetup. Setting SlideHeight or SlideWidth
    /// writes straight back to the presentation; nothing is cached on the managed side.
    /// </summary>
    [Guid("91493466-5A91-11CF-8700-00AA0060263B")]
    [ComImport]
    public interface PageSetup
    {
        /// <summary>
        /// Slide dimensions are in points.
        /// </summary>
        [DispId(2004)]
        float SlideHeight
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(2004)]
            get;
            // [param: In] marshals the new value only toward COM; nothing is copied back after the
            // call.
            [DispId(2004)]
            [param: In]
            [MethodImpl(MethodImplOptions.InternalCall)]
            set;
        }

        [DispId(2005)]
        float SlideWidth
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(2005)]
            get;
            [param: In]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(2005)]
            set;
        }
    }
    /// <summary>
    /// A Pane is obtained by enumerating DocumentWindow.Panes. Its ViewType compares against the
    /// PpViewType values below.
    /// </summary>
    [Guid("914934CC-5A91-11CF-8700-00AA0060263B")]
    [ComImport]
    public interface Pane
    {
        /// <summary>
        /// Activate returns nothing. A failure comes back only as an exception.
        /// </summary>
        [DispId(2001)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Activate();

        /// <summary>
        /// Reports which view the pane shows. Activate is declared above.
        /// </summary>
        [DispId(2004)]
        PpViewType ViewType
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(2004)]
            get;
        }
    }
    /// <summary>
    /// DefaultMember("Item") names a member that this declaration does not list, so managed code
    /// walks the panes with foreach.
    /// </summary>
    [Guid("914934CB-5A91-11CF-8700-00AA0060263B")]
    [DefaultMember("Item")]
    [ComImport]
    public interface Panes : Microsoft.Office.Core.Collection
    {
        /// <summary>
        /// DispId -4 is the standard new-enumerator id. The custom marshaler wraps the COM
        /// enumerator as an IEnumerator so foreach works.
        /// </summary>
        [DispId(-4)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        IEnumerator GetEnumerator();
    }
    /// <summary>
    /// PlaceholderFormat is read from Shape.PlaceholderFormat. Its Type maps onto the
    /// PpPlaceholderType integers declared at the top of this file.
    /// </summary>
    [Guid("91493477-5A91-11CF-8700-00AA0060263B")]
    [ComImport]
    public interface PlaceholderFormat
    {
        /// <summary>
        /// This Type getter returns the placeholder kind as a PpPlaceholderType value.
        /// </summary>
        [DispId(2003)]
        PpPlaceholderType Type
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(2003)]
            get;
        }
    }

    /// <summary>
    /// These are the values Pane.ViewType can be compared with. They run without gaps from 1 to 12,
    /// plus -2 for mixed.
    /// </summary>
    public enum PpViewType
    {
        ppViewMixed = -2,
        ppViewSlide = 1,
        ppViewSlideMaster = 2,
        ppViewNotesPage = 3,
        ppViewHandoutMaster = 4,
        ppViewNotesMaster = 5,
        ppViewOutline = 6,
        ppViewSlideSorter = 7,
        ppViewTitleMaster = 8,
        ppViewNormal = 9,
        ppViewPrintPreview = 10,
        ppViewThumbnails = 11,
        ppViewMasterThumbnails = 12
    }

    /// <summary>
    /// Only four layouts are named, and the values jump from 2 to 11. A C# enum is not closed, so a
    /// cast such as (PpSlideLayout)7 still compiles and is passed to Slides.Add unchanged.
    /// </summary>
    public enum PpSlideLayout
    {
        ppLayoutTitle = 1,
        ppLayoutText = 2,
        ppLayoutTitleOnly = 11,
        ppLayoutBlank = 12
    }

    /// <summary>
    /// Because ppSelectionNone is 0, default(PpSelectionType) and an uninitialised field both read
    /// as "no selection".
    /// </summary>
    public enum PpSelectionType
    {
        ppSelectionNone = 0,
        ppSelectionSlides = 1,
        ppSelectionShapes = 2,
        ppSelectionText = 3
    }

    /// <summary>
    /// _Application carries the callable members only. Application below adds the events by also
    /// inheriting EApplication_Event.
    /// </summary>
    [Guid("91493442-5A91-11CF-8700-00AA0060263B")]
    [ComImport]
    public interface _Application
    {
        [DispId(2018)]
        string Version
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(2018)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        /// <summary>
        /// ActivePresentation is the usual entry into Presentation, from which Slides, PageSetup
        /// and Windows are read.
        /// </summary>
        [DispId(2005)]
        Presentation ActivePresentation
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(2005)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        /// <summary>
        /// This collection is a second route to a Presentation, through
        /// ProtectedViewWindow.Presentation, separate from ActivePresentation.
        /// </summary>
        [DispId(2120)]
        ProtectedViewWindows ProtectedViewWindows
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(2120)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
    }

    /// <summary>
    /// The PowerPoint events that an add-in handles; each is raised after the act it names.
    /// </summary>
    [ComVisible(false)]
    public interface EApplication_Event
    {
        /// <summary>
        /// ComVisible(false) keeps this managed-only event interface out of COM type exports.
        /// Handlers attach with += on an Application reference.
        /// </summary>
        event EApplication_PresentationOpenEventHandler PresentationOpen;
        event EApplication_AfterPresentationOpenEventHandler AfterPresentationOpen;
        event EApplication_AfterNewPresentationEventHandler AfterNewPresentation;
        event EApplication_PresentationCloseEventHandler PresentationClose;
        event EApplication_PresentationCloseFinalEventHandler PresentationCloseFinal;
        event EApplication_NewPresentationEventHandler NewPresentation;
        event EApplication_PresentationSaveEventHandler PresentationSave;
        event EApplication_SlideShowBeginEventHandler SlideShowBegin;
        event EApplication_SlideShowNextSlideEventHandler SlideShowNextSlide;
        event EApplication_SlideShowEndEventHandler SlideShowEnd;
        event EApplication_SlideSelectionChangedEventHandler SlideSelectionChanged;
        event EApplication_PresentationNewSlideEventHandler PresentationNewSlide;
        event EApplication_WindowSelectionChangeEventHandler WindowSelectionChange;
    }

    /// <summary>
    /// Every delegate is void and takes one argument. The presentation events and SlideShowEnd pass
    /// a Presentation, SlideShowBegin and SlideShowNextSlide pass a SlideShowWindow, and the
    /// remaining three pass a SlideRange, Slide or Selection.
    /// </summary>
    public delegate void EApplication_PresentationOpenEventHandler(Presentation Pres);
    public delegate void EApplication_AfterPresentationOpenEventHandler(Presentation Pres);
    public delegate void EApplication_AfterNewPresentationEventHandler(Presentation Pres);
    public delegate void EApplication_PresentationCloseEventHandler(Presentation Pres);
    public delegate void EApplication_PresentationCloseFinalEventHandler(Presentation Pres);
    public delegate void EApplication_NewPresentationEventHandler(Presentation Pres);
    public delegate void EApplication_PresentationSaveEventHandler(Presentation Pres);
    public delegate void EApplication_SlideShowBeginEventHandler(SlideShowWindow Wn);
    public delegate void EApplication_SlideShowNextSlideEventHandler(SlideShowWindow Wn);
    public delegate void EApplication_SlideShowEndEventHandler(Presentation Pres);
    public delegate void EApplication_SlideSelectionChangedEventHandler(SlideRange SldRange);
    public delegate void EApplication_PresentationNewSlideEventHandler(Slide Sld);
    public delegate void EApplication_WindowSelectionChangeEventHandler(Selection Sel);

    /// <summary>
    /// The empty body is intentional in effect: the interface only joins _Application's members and
    /// EApplication_Event's events under one Guid, so one cast gives both.
    /// </summary>
    [Guid("91493441-5A91-11CF-8700-00AA0060263B")]
    [ComImport]
    public interface Application : _Application, EApplication_Event
    {
    }

    /// <summary>
    /// Presentation is the hub of the model. Slides, PageSetup, Windows and SlideShowWindow hang
    /// off it, and Save and Close act on the whole file.
    /// </summary>
    [Guid("9149349D-5A91-11CF-8700-00AA0060263B")]
    [ComImport]
    public interface Presentation
    {
        [DispId(2011)]
        Slides Slides
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(2011)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        [DispId(2012)]
        PageSetup PageSetup
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(2012)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        /// <summary>
        /// Windows returns DocumentWindows, whose integer indexer yields a DocumentWindow with
        /// Selection, View and Panes.
        /// </summary>
        [DispId(2024)]
        DocumentWindows Windows
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(2024)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        /// <summary>
        /// SlideShowWindow leads to SlideShowView, which holds the current Slide and the Next,
        /// Previous and Exit controls.
        /// </summary>
        [DispId(2013)]
        SlideShowWindow SlideShowWindow
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(2013)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        [DispId(2009)]
        string FullName
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(2009)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        [DispId(2010)]
        string Name
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(2010)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        /// <summary>
        /// ReadOnly is an MsoTriState, not a bool. Compare it with MsoTriState.msoTrue, which is
        /// -1; a test against 1 (msoCTrue) would not match a true value of -1.
        /// </summary>
        [DispId(2029)]
        MsoTriState ReadOnly
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(2029)]
            get;
        }

        /// <summary>
        /// Final is declared as bool, unlike ReadOnly, so the two flags are tested in different
        /// ways. It is the only property here with a setter.
        /// </summary>
        [DispId(2064)]
        bool Final
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(2064)]
            get;
            [DispId(2064)]
            [param: In]
            [MethodImpl(MethodImplOptions.InternalCall)]
            set;
        }

        /// <summary>
        /// Save takes no arguments here and returns nothing. An error arrives as a COMException,
        /// not as a return value.
        /// </summary>
        [DispId(2035)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Save();

        [DispId(2039)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Close();
    }

    /// <summary>
    /// Slides are 1-based, in show order.
    /// </summary>
    [Guid("91493469-5A91-11CF-8700-00AA0060263B")]
    [ComImport]
    public interface Slides : Microsoft.Office.Core.Collection
    {
        /// <summary>
        /// Adds a slide with that layout at Index, moving the slides from there on.
        /// </summary>
        [DispId(2011)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Slide Add([In] int Index, [In] PpSlideLayout Layout);

        /// <summary>
        /// The object index travels as a VARIANT, so slides[1] sends a boxed integer. The
        /// DocumentWindows and Placeholders indexers take a plain int instead.
        /// </summary>
        [DispId(0)]
        Slide this[[In] object Index]
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(0)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
    }

    /// <summary>
    /// A notes page is a SlideRange whose Shapes hold the notes.
    /// </summary>
    [Guid("9149346B-5A91-11CF-8700-00AA0060263B")]
    [ComImport]
    public interface SlideRange : Microsoft.Office.Core.Collection
    {
        /// <summary>
        /// Same object-typed indexer as Slides, so the index is sent as a VARIANT.
        /// </summary>
        [DispId(0)]
        Slide this[[In] object Index]
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(0)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        [DispId(2003)]
        Shapes Shapes
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(2003)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        /// <summary>
        /// DispId 2011 is also used by Slides.Add. DispIds are scoped to their own interface, so
        /// the two do not clash.
        /// </summary>
        [DispId(2011)]
        int SlideIndex
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(2011)]
            get;
        }
    }

    /// <summary>
    /// A Slide exposes three separate integers, SlideID, SlideIndex and SlideNumber, each read by
    /// its own DispId. Its Shapes, Tags and NotesPage lead to the content.
    /// </summary>
    [Guid("91493445-5A91-11CF-8700-00AA0060263B")]
    [ComImport]
    public interface Slide
    {
        /// <summary>
        /// Saves the slide as a picture; a zero width or height is the slide's size at 96 DPI.
        /// </summary>
        [DispId(2030)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Export([In, MarshalAs(UnmanagedType.BStr)] string FileName, [In, MarshalAs(UnmanagedType.BStr)] string FilterName, [In] int ScaleWidth = 0, [In] int ScaleHeight = 0);

        [DispId(2003)]
        Shapes Shapes
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(2003)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        /// <summary>
        /// The Tags read here belong to this slide. Shape.Tags gives a separate collection for a
        /// single shape.
        /// </summary>
        [DispId(2005)]
        Tags Tags
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(2005)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        [DispId(2010)]
        int SlideID
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(2010)]
            get;
        }

        [DispId(2011)]
        int SlideIndex
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(2011)]
            get;
        }

        [DispId(2012)]
        int SlideNumber
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(2012)]
            get;
        }

        /// <summary>
        /// NotesPage returns a SlideRange rather than a Slide, so the notes shapes are read through
        /// SlideRange.Shapes.
        /// </summary>
        [DispId(2016)]
        SlideRange NotesPage
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(2016)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
    }

    /// <summary>
    /// Shapes offers two views of the same slide: the object indexer over all shapes and
    /// Placeholders over the placeholder shapes.
    /// </summary>
    [Guid("91493475-5A91-11CF-8700-00AA0060263B")]
    [ComImport]
    public interface Shapes : Microsoft.Office.Core.Collection
    {
        /// <summary>
        /// Adds the picture from the file; position and size are in points.
        /// </summary>
        [DispId(2015)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Shape AddPicture([In, MarshalAs(UnmanagedType.BStr)] string FileName, [In] MsoTriState LinkToFile, [In] MsoTriState SaveWithDocument, [In] float Left, [In] float Top, [In] float Width, [In] float Height);

        /// <summary>
        /// Like Slides, the index is object-typed and sent as a VARIANT. Placeholders, by contrast,
        /// takes an int.
        /// </summary>
        [DispId(0)]
        Shape this[[In] object Index]
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(0)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        [DispId(2003)]
        Placeholders Placeholders
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(2003)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
    }

    [Guid("91493476-5A91-11CF-8700-00AA0060263B")]
    [ComImport]
    public interface Placeholders : Microsoft.Office.Core.Collection
    {
        /// <summary>
        /// Placeholders returns the same Shape interface as Shapes, so size, tags and text are read
        /// the same way on either.
        /// </summary>
        [DispId(0)]
        Shape this[[In] int Index]
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(0)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
    }

    /// <summary>
    /// A Shape's position and size are read and written as four separate properties. Each setter is
    /// its own COM call, so moving and resizing a shape takes up to four round trips.
    /// </summary>
    [Guid("91493479-5A91-11CF-8700-00AA0060263B")]
    [ComImport]
    public interface Shape
    {
        [DispId(2016)]
        string Name
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(2016)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        /// <summary>
        /// Type returns an MsoShapeType. When it is msoPlaceholder (14), PlaceholderFormat.Type
        /// gives the finer PpPlaceholderType.
        /// </summary>
        [DispId(112)]
        MsoShapeType Type
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(112)]
            get;
        }

        /// <summary>
        /// Left, Top, Width and Height share the points unit used by AddPicture and by PageSetup's
        /// slide size.
        /// </summary>
        [DispId(127)]
        float Left
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(127)]
            get;
            [DispId(127)]
            [param: In]
            [MethodImpl(MethodImplOptions.InternalCall)]
            set;
        }

        [DispId(140)]
        float Top
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(140)]
            get;
            [DispId(140)]
            [param: In]
            [MethodImpl(MethodImplOptions.InternalCall)]
            set;
        }

        [DispId(141)]
        float Width
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(141)]
            get;
            [DispId(141)]
            [param: In]
            [MethodImpl(MethodImplOptions.InternalCall)]
            set;
        }

        [DispId(122)]
        float Height
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(122)]
            get;
            [DispId(122)]
            [param: In]
            [MethodImpl(MethodImplOptions.InternalCall)]
            set;
        }

        [DispId(2004)]
        Tags Tags
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(2004)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        [DispId(2006)]
        PlaceholderFormat PlaceholderFormat
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(2006)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        /// <summary>
        /// HasTextFrame is tri-state like Presentation.ReadOnly, so a true value is -1 (msoTrue),
        /// not 1.
        /// </summary>
        [DispId(2010)]
        MsoTriState HasTextFrame
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(2010)]
            get;
        }

        /// <summary>
        /// TextFrame2 leads into the core types: TextRange gives Text and Font, Font gives Fill,
        /// and Fill gives ForeColor, whose RGB is an int.
        /// </summary>
        [DispId(2045)]
        TextFrame2 TextFrame2
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(2045)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        /// <summary>
        /// Delete removes the shape from its slide. Any Shape reference still held afterwards
        /// points at an object that no longer exists.
        /// </summary>
        [DispId(2011)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Delete();
    }

    /// <summary>
    /// Name/value pairs kept with a slide or shape; names are upper-cased.
    /// </summary>
    [Guid("914934B9-5A91-11CF-8700-00AA0060263B")]
    [ComImport]
    public interface Tags : Microsoft.Office.Core.Collection
    {
        /// <summary>
        /// The indexer looks a tag up by name and marshals both name and value as BSTR.
        /// </summary>
        [DispId(0)]
        string this[[In, MarshalAs(UnmanagedType.BStr)] string Name]
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(0)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        /// <summary>
        /// Add takes both name and value as strings. Delete takes only the name.
        /// </summary>
        [DispId(2003)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Add([In, MarshalAs(UnmanagedType.BStr)] string Name, [In, MarshalAs(UnmanagedType.BStr)] string Value);

        [DispId(2004)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Delete([In, MarshalAs(UnmanagedType.BStr)] string Name);

        /// <summary>
        /// Name(i) and Value(i) read one pair by position. Paired with the inherited Count, they
        /// let a caller walk every tag from 1 to Count.
        /// </summary>
        [DispId(2005)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string Name([In] int Index);

        [DispId(2006)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string Value([In] int Index);
    }

    /// <summary>
    /// Selection is reached from DocumentWindow.Selection or passed into the WindowSelectionChange
    /// handler.
    /// </summary>
    [Guid("91493453-5A91-11CF-8700-00AA0060263B")]
    [ComImport]
    public interface Selection
    {
        [DispId(2004)]
        PpSelectionType Type
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(2004)]
            get;
        }

        [DispId(2005)]
        SlideRange SlideRange
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(2005)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
    }

    /// <summary>
    /// Slide is typed object here, while SlideShowView.Slide returns the Slide interface directly.
    /// </summary>
    [Guid("91493458-5A91-11CF-8700-00AA0060263B")]
    [ComImport]
    public interface View
    {
        [DispId(2005)]
        object Slide
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(2005)]
            get;
        }
    }

    /// <summary>
    /// This window's HWND is at DispId 2008, while DocumentWindow's HWND is at 2020. Both are read
    /// as int.
    /// </summary>
    [Guid("91493456-5A91-11CF-8700-00AA0060263B")]
    [ComImport]
    public interface SlideShowWindow
    {
        [DispId(2003)]
        SlideShowView View
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(2003)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        [DispId(2004)]
        Presentation Presentation
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(2004)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        [DispId(2008)]
        int HWND
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(2008)]
            get;
        }
    }

    /// <summary>
    /// SlideShowView is reached through SlideShowWindow.View. Slide and CurrentShowPosition report
    /// where the show is.
    /// </summary>
    [Guid("91493459-5A91-11CF-8700-00AA0060263B")]
    [ComImport]
    public interface SlideShowView
    {
        [DispId(2004)]
        Slide Slide
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(2004)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        [DispId(2021)]
        int CurrentShowPosition
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(2021)]
            get;
        }

        /// <summary>
        /// Next, Previous and Exit take no arguments and return nothing. Their effect shows up in
        /// later reads of Slide and CurrentShowPosition.
        /// </summary>
        [DispId(2026)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Next();

        [DispId(2027)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Previous();

        [DispId(2030)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Exit();
    }

    /// <summary>
    /// The integer indexer at DispId 0 yields a ProtectedViewWindow, and Count comes from the base
    /// Collection.
    /// </summary>
    [Guid("BA72E552-4FF5-48F4-8215-5505F990966F")]
    [ComImport]
    public interface ProtectedViewWindows : Microsoft.Office.Core.Collection
    {
        [DispId(0)]
        ProtectedViewWindow this[[In] int Index]
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(0)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
    }

    [Guid("BA72E551-4FF5-48F4-8215-5505F990966F")]
    [ComImport]
    public interface ProtectedViewWindow
    {
        /// <summary>
        /// This Presentation property uses DispId 2007, while SlideShowWindow's uses 2004; each is
        /// bound only within its own interface.
        /// </summary>
        [DispId(2007)]
        Presentation Presentation
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(2007)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
    }
}
