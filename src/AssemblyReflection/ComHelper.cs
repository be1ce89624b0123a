using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace GrapeCity.Installers.EvteVexWebInstaller.AssemblyReflection
{
    internal class ComHelper
    {
        // 通过 coObj 获得 类型名
        /// <summary>
        /// Gets the name of the type.
        /// </summary>
        /// <param name="comObj">The com object.</param>
        /// <returns></returns>
        internal static string GetTypeName(object comObj)
        {
            // confirm whether the arguments are correct or not.
            if (comObj == null)
            {
                return string.Empty;
            }

            // confirm whether the object was created as a managed object or not.
            if (!Marshal.IsComObject(comObj))
            {
                return string.Empty;
            }

            // confirm whether the COM object implements IDispatch interface or not.
            IDispatch dispatch = comObj as IDispatch;
            if (dispatch == null)
            {
                return string.Empty;
            }

            // get ITypeInfo interface.
            ITypeInfo ti = null;
            try
            {
                try
                {
                    dispatch.GetTypeInfo(0, 0, out ti);
                }
                catch (Exception)
                {
                    // objType not have COM registered type
                    return string.Empty;
                }

                string strTypeName = "";
                try
                {
                    string docString, helpFile;
                    int helpContext = -1;
                    // get ITypeInfo.GetDocumentation Method.
                    ti.GetDocumentation(-1, out strTypeName, out docString, out helpContext, out helpFile);
                }
                catch (Exception)
                {
                    return string.Empty;
                }

                return strTypeName;
            }
            catch (Exception)
            {
                return string.Empty;
            }
            finally
            {
                if (ti != null)
                {
                    Marshal.ReleaseComObject(ti);
                }
            }
        }
    }
}
