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
    [TypeIdentifier("91493440-5a91-11cf-8700-00aa0060263b", "Microsoft.Office.Interop.PowerPoint.PpPlaceholderType")]
    public enum PpPlaceholderType
    {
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

    [Guid("91493457-5A91-11CF-8700-00AA0060263B")]
    [TypeIdentifier]
    [ComImport]
    [DefaultMember("Caption")]
    public interface DocumentWindow
    {
        [DispId(2003)]
        Selection Selection
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(2003)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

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
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(2020)]
            get;
        }

        [DispId(2022)]
        Panes Panes
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(2022)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
    }

    [Guid("91493455-5A91-11CF-8700-00AA0060263B")]
    [TypeIdentifier]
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
    [Guid("91493466-5A91-11CF-8700-00AA0060263B")]
    [TypeIdentifier]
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
    [Guid("914934CC-5A91-11CF-8700-00AA0060263B")]
    [TypeIdentifier]
    [ComImport]
    public interface Pane
    {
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
    [Guid("914934CB-5A91-11CF-8700-00AA0060263B")]
    [TypeIdentifier]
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
    [Guid("91493477-5A91-11CF-8700-00AA0060263B")]
    [TypeIdentifier]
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
}
