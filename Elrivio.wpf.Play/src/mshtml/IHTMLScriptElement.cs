/*
 * COM interop interface that reads and writes a script element's text through IDispatch.
 */
using System;

namespace mshtml {
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIDispatch), Guid("3050F28B-98B5-11CF-BB82-00AA00BDCE0B")]
    public interface IHTMLScriptElement {
        /// <summary>
        /// The property and both accessors share one dispatch id, and the text is marshalled as
        /// BSTR.
        /// </summary>
        [DispId(0x3ee)]
        string text { [DispId(0x3ee), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.BStr)] get; [DispId(0x3ee), MethodImpl(MethodImplOptions.InternalCall)] [param: MarshalAs(UnmanagedType.BStr), In] set; }
    }
}
