// 替身：MSHTML 互操作程序集中的 mshtml.IHTMLDOMNode（DOM 节点）。
// 协议窗口只把脚本元素转换成它再交给 appendChild，不调用它的成员，所以这里不声明成员。
using System.Runtime.InteropServices;

namespace mshtml
{
    /// <summary>
    /// DOM 节点
    /// </summary>
    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIDispatch), Guid("3050F5DA-98B5-11CF-BB82-00AA00BDCE0B")]
    public interface IHTMLDOMNode
    {
    }
}
