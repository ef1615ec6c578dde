/*
 * Declares the COM interop interfaces and enums through which the program reads and changes Office
 * objects and the ribbon. Each interface is ComImport and its members are InternalCall, so every
 * call goes to the COM object by DispId and nothing here has a managed body. Text color is reached
 * by chaining getters: TextFrame2.TextRange gives a TextRange2, its Font gives a Font2, Font2.Fill
 * gives a FillFormat, and FillFormat.ForeColor gives the ColorFormat whose RGB holds the color. On
 * the ribbon side, IRibbonControl carries a control's Id and IRibbonUI asks the host to refresh
 * controls or switch tabs.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Permissions;

namespace Microsoft.Office.Core
{
    /// <summary>
    /// Interop type, shared by every assembly. The Guid must match the Office type library for COM
    /// casts to work. Only the members declared here can be called, and their DispIds must
    /// match the library.
    /// </summary>
    [Guid("000C0312-0000-0000-C000-000000000046")]
    [ComImport]
    [DefaultMember("RGB")]
    public interface ColorFormat : _IMsoDispObj
    {
        /// <summary>
        /// DispId 0 is the COM default value and pairs with DefaultMember("RGB"), so late-bound
        /// code that reads the object itself gets this property.
        /// </summary>
        [DispId(0)]
        int RGB
        {
            [DispId(0)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
            [DispId(0)]
            [param: In]
            [MethodImpl(MethodImplOptions.InternalCall)]
            set;
        }
    }

    [Guid("000C0314-0000-0000-C000-000000000046")]
    [ComImport]
    public interface FillFormat : _IMsoDispObj
    {
        /// <summary>
        /// The getter returns an interface pointer wrapped as ColorFormat, so reading a color takes
        /// two COM calls: this getter, then RGB.
        /// </summary>
        [DispId(101)]
        ColorFormat ForeColor
        {
            [DispId(101)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
            [DispId(101)]
            [param: In]
            [param: MarshalAs(UnmanagedType.Interface)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            set;
        }

        [DispId(111)]
        float Transparency
        {
            [DispId(111)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
            [DispId(111)]
            [param: In]
            [MethodImpl(MethodImplOptions.InternalCall)]
            set;
        }
    }

    [Guid("000C039A-0000-0000-C000-000000000046")]
    [ComImport]
    public interface Font2 : _IMsoDispObj
    {
        /// <summary>
        /// Only a getter is declared, so the fill itself can't be replaced; change the color
        /// through Fill.ForeColor.RGB instead.
        /// </summary>
        [DispId(15)]
        FillFormat Fill
        {
            [DispId(15)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
    }

    /// <summary>
    /// The numbers cross COM as plain ints, so each must stay equal to the type library's value;
    /// nothing is 0, so default(MsoShapeType) names no real shape type.
    /// </summary>
    public enum MsoShapeType
    {
        msoShapeTypeMixed = -2,
        msoAutoShape = 1,
        msoCallout = 2,
        msoChart = 3,
        msoComment = 4,
        msoFreeform = 5,
        msoGroup = 6,
        msoEmbeddedOLEObject = 7,
        msoFormControl = 8,
        msoLine = 9,
        msoLinkedOLEObject = 10,
        msoLinkedPicture = 11,
        msoOLEControlObject = 12,
        msoPicture = 13,
        msoPlaceholder = 14,
        msoTextEffect = 15,
        msoMedia = 16,
        msoTextBox = 17,
        msoScriptAnchor = 18,
        msoTable = 19,
        msoCanvas = 20,
        msoDiagram = 21,
        msoInk = 22,
        msoInkComment = 23,
        msoSmartArt = 24,
        msoSlicer = 25,
        msoWebVideo = 26
    }

    public enum MsoTextOrientation
    {
        msoTextOrientationMixed = -2,
        msoTextOrientationHorizontal = 1,
        msoTextOrientationUpward = 2,
        msoTextOrientationDownward = 3,
        msoTextOrientationVerticalFarEast = 4,
        msoTextOrientationVertical = 5,
        msoTextOrientationHorizontalRotatedFarEast = 6
    }

    /// <summary>
    /// msoTrue is -1, the COM boolean true, while msoCTrue is 1; a test for == msoTrue misses a
    /// result of 1, and a test for != msoFalse also accepts Mixed (-2) and Toggle (-3).
    /// </summary>
    public enum MsoTriState
    {
        msoTrue = -1,
        msoFalse = 0,
        msoCTrue = 1,
        msoTriStateToggle = -3,
        msoTriStateMixed = -2
    }

    /// <summary>
    /// No values are given, so the members run from 0 to 5 in declaration order; reordering them
    /// changes the numbers sent over COM.
    /// </summary>
    public enum MsoZOrderCmd
    {
        msoBringToFront,
        msoSendToBack,
        msoBringForward,
        msoSendBackward,
        msoBringInFrontOfText,
        msoSendBehindText
    }

    [DefaultMember("Text")]
    [Guid("000C0397-0000-0000-C000-000000000046")]
    [ComImport]
    public interface TextRange2 : _IMsoDispObj, IEnumerable
    {
        /// <summary>
        /// DispId 0 together with DefaultMember("Text") makes the text the range's default value;
        /// the string crosses as a BSTR in both directions.
        /// </summary>
        [DispId(0)]
        string Text
        {
            [DispId(0)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [DispId(0)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            set;
        }

        [DispId(11)]
        Font2 Font
        {
            [DispId(11)]
            [return: MarshalAs(UnmanagedType.Interface)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
    }
    /// <summary>
    /// Base of the Office collections; Count is the number of items, which are 1-based.
    /// </summary>
    [Guid("91493450-5A91-11CF-8700-00AA0060263B")]
    [ComImport]
    public interface Collection : IEnumerable
    {
        [DispId(11)]
        int Count
        {
            [DispId(11)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
    }

    /// <summary>
    /// Declares no members, so an object cast only to this interface exposes nothing to call; the
    /// derived interfaces carry every usable member.
    /// </summary>
    [Guid("000C0300-0000-0000-C000-000000000046")]
    [ComImport]
    public interface _IMsoDispObj
    {
    }

    [Guid("000C0395-0000-0000-C000-000000000046")]
    [ComImport]
    public interface IRibbonControl
    {
        [DispId(1)]
        string Id
        {
            [DispId(1)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
    }

    [Guid("000C03A7-0000-0000-C000-000000000046")]
    [ComImport]
    public interface IRibbonUI
    {
        /// <summary>
        /// Makes the host query the callbacks of every control again; InvalidateControl limits that
        /// to one control.
        /// </summary>
        [DispId(1)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Invalidate();

        /// <summary>
        /// ControlID is passed as a BSTR and should be an id that appears in the custom UI markup.
        /// </summary>
        [DispId(2)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void InvalidateControl([In, MarshalAs(UnmanagedType.BStr)] string ControlID);

        [DispId(4)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void ActivateTab([In, MarshalAs(UnmanagedType.BStr)] string ControlID);
    }

    /// <summary>
    /// The host asks the add-in for its custom UI markup through this interface.
    /// </summary>
    [Guid("000C0396-0000-0000-C000-000000000046")]
    [ComImport]
    public interface IRibbonExtensibility
    {
        /// <summary>
        /// RibbonID names the ribbon being loaded; the markup comes back as a BSTR string.
        /// </summary>
        [DispId(1)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetCustomUI([In, MarshalAs(UnmanagedType.BStr)] string RibbonID);
    }

    [Guid("000C0398-0000-0000-C000-000000000046")]
    [ComImport]
    public interface TextFrame2 : _IMsoDispObj
    {
        [DispId(2003)]
        TextRange2 TextRange
        {
            [DispId(2003)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
    }
}
