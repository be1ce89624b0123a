// Stands in for Interop.SHDocVw.dll, the COM interop assembly that tlbimp generates from Windows'
// "Microsoft Internet Controls" type library (shdocvw.dll / ieframe.dll). It declares only what the
// installer uses: the ShellWindows coclass and the IShellWindows / IWebBrowser2 dispatch interfaces,
// with Windows' own CLSID, IIDs and DISPIDs (exdisp.idl, exdispid.h).
using System.Runtime.InteropServices;

namespace SHDocVw
{
    /// <summary>The collection of open shell (Explorer and browser) windows.</summary>
    [ComImport, Guid("9BA05972-F6A8-11CF-A442-00A0C90A8F39")]
    public class ShellWindows
    {
    }

    [ComImport, Guid("85CB6900-4D95-11CF-960C-0080C7F4EE85"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IShellWindows
    {
        [DispId(0x60020000)]
        int Count { get; }

        [DispId(0)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        object Item([In, MarshalAs(UnmanagedType.Struct)] object index);
    }

    [ComImport, Guid("D30C1661-CDAF-11D0-8A3E-00C04FC9E26E"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IWebBrowser2
    {
        [DispId(211)]
        string LocationURL { get; }

        [DispId(300)]
        void Quit();
    }
}
