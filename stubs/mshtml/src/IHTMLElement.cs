// 替身：MSHTML 互操作程序集中的 mshtml.IHTMLElement（createElement 的返回类型）。
// 协议窗口只把它转换成 IHTMLScriptElement，不调用它的成员，所以这里不声明成员。
using System.Runtime.InteropServices;

namespace mshtml
{
    /// <summary>
    /// HTML 元素
    /// </summary>
    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIDispatch), Guid("3050F1FF-98B5-11CF-BB82-00AA00BDCE0B")]
    public interface IHTMLElement
    {
    }
}
