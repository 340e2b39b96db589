/*
 * Declares a trimmed set of MSHTML COM interfaces, a delegate and an event interface, each
 * carrying only a few members, with GUIDs and dispatch IDs that have to match the real MSHTML
 * ones. Because of TypeIdentifier, the runtime treats each type as equivalent to any other type
 * with the same GUID. A document's parentWindow leads to IHTMLWindow2, whose execScript runs
 * script text. The onmousewheel event on HTMLDocumentEvents2_Event hands a handler an
 * IHTMLEventObj, whose returnValue and cancelBubble the handler can set.
 */
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

using mshtml;

namespace mshtml
{
    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIDispatch), Guid("3050F613-98B5-11CF-BB82-00AA00BDCE0B"), TypeIdentifier]
    public interface HTMLDocumentEvents2
    {
        [DispId(1033), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        bool onmousewheel([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj pEvtObj);
    }

    /// <summary>
    /// ComEventInterface maps this .NET event to the HTMLDocumentEvents2 source interface, so
    /// subscribing to onmousewheel connects a handler to the document's event source.
    /// </summary>
    [ComImport, ComEventInterface(typeof(HTMLDocumentEvents2), typeof(HTMLDocumentEvents2)), Guid("3050F1C5-98B5-11CF-BB82-00AA00BDCE0B"), TypeIdentifier("3050f1c5-98b5-11cf-bb82-00aa00bdce0b", "mshtml.HTMLDocumentEvents2_Event")]
    public interface HTMLDocumentEvents2_Event
    {
        event HTMLDocumentEvents2_onmousewheelEventHandler onmousewheel;
    }

    [TypeIdentifier("3050f1c5-98b5-11cf-bb82-00aa00bdce0b", "mshtml.HTMLDocumentEvents2_onmousewheelEventHandler")]
    public delegate bool HTMLDocumentEvents2_onmousewheelEventHandler([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj pEvtObj);

    [ComImport, Guid("332C4427-26CB-11D0-B483-00C04FD90119"), TypeIdentifier, DefaultMember("item")]
    public interface IHTMLWindow2 : IHTMLFramesCollection2
    {
        /// <summary>
        /// Redeclared with new so that IHTMLWindow2 keeps item at dispatch ID 0, its default
        /// member.
        /// </summary>
        [DispId(0), MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Struct)]
        new object item([In, MarshalAs(UnmanagedType.Struct)] ref object pvarIndex);

        /// <summary>
        /// If language is omitted, "JScript" is passed. The script's result comes back as a VARIANT
        /// marshalled to object.
        /// </summary>
        [DispId(1165), MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Struct)]
        object execScript([In, MarshalAs(UnmanagedType.BStr)] string code, [In, MarshalAs(UnmanagedType.BStr)] string language = "JScript");
    }

    [ComImport, Guid("332C4425-26CB-11D0-B483-00C04FD90119"), TypeIdentifier]
    public interface IHTMLDocument2 : IHTMLDocument
    {
        [DispId(1034)]
        IHTMLWindow2 parentWindow { [DispId(1034), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.Interface)] get; }
    }

    [ComImport, Guid("3050F32D-98B5-11CF-BB82-00AA00BDCE0B"), TypeIdentifier]
    public interface IHTMLEventObj
    {
        [DispId(1007)]
        object returnValue { [DispId(1007), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.Struct)] get; [DispId(1007), MethodImpl(MethodImplOptions.InternalCall)] [param: In, MarshalAs(UnmanagedType.Struct)] set; }

        /// <summary>
        /// Setting this to true stops the event from bubbling on to parent elements.
        /// </summary>
        [DispId(1008)]
        bool cancelBubble { [DispId(1008), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(1008), MethodImpl(MethodImplOptions.InternalCall)] [param: In] set; }
    }

    [ComImport, Guid("332C4426-26CB-11D0-B483-00C04FD90119"), DefaultMember("item"), TypeIdentifier]
    public interface IHTMLFramesCollection2
    {
        [DispId(0), MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Struct)]
        object item([In, MarshalAs(UnmanagedType.Struct)] ref object pvarIndex);
    }
}
