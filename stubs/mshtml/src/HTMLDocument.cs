// 替身：MSHTML 互操作程序集中的 mshtml.HTMLDocument（文档对象，WebBrowser.Document 返回的 COM 对象）。
// 只声明协议窗口调用的两个方法。按 IDispatch 调用（DispId 与 MSHTML 类型库一致），
// 所以只声明部分成员也不会调错 COM 对象的槽位。
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace mshtml
{
    /// <summary>
    /// HTML 文档（DispHTMLDocument）
    /// </summary>
    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIDispatch), Guid("3050F55F-98B5-11CF-BB82-00AA00BDCE0B")]
    public interface HTMLDocument
    {
        /// <summary>
        /// 按标签名取元素集合
        /// </summary>
        [DispId(1087), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.Interface)]
        IHTMLElementCollection getElementsByTagName([In, MarshalAs(UnmanagedType.BStr)] string v);

        /// <summary>
        /// 创建元素
        /// </summary>
        [DispId(1067), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.Interface)]
        IHTMLElement createElement([In, MarshalAs(UnmanagedType.BStr)] string eTag);
    }
}
