// 替身：MSHTML 互操作程序集中的 mshtml.HTMLHeadElement（head 元素）。
// 只声明协议窗口调用的 appendChild，按 IDispatch 调用。
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace mshtml
{
    /// <summary>
    /// head 元素（DispHTMLHeadElement）
    /// </summary>
    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIDispatch), Guid("3050F561-98B5-11CF-BB82-00AA00BDCE0B")]
    public interface HTMLHeadElement
    {
        /// <summary>
        /// 追加子节点
        /// </summary>
        [DispId(-2147417039), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.Interface)]
        IHTMLDOMNode appendChild([In, MarshalAs(UnmanagedType.Interface)] IHTMLDOMNode newChild);
    }
}
