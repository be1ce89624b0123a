using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace GrapeCity.Installers.EvteVexWebInstaller.AssemblyReflection
{
    /// <summary>
    /// The COM IDispatch interface, in vtable order up to the member ComHelper calls.
    /// </summary>
    [ComImport, Guid("00020400-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IDispatch
    {
        [PreserveSig]
        int GetTypeInfoCount(out uint count);

        void GetTypeInfo(int iTInfo, int lcid, out ITypeInfo typeInfo);
    }
}
