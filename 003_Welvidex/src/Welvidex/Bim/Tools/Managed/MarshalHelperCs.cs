/*
 * Turns a native wide string into a managed string by reading its c_str buffer as UTF-16 up to the
 * first null character.
 */
using Welvidex.Bim.Tools.Native;
using System;
using System.Runtime.InteropServices;

namespace Welvidex.Bim.Tools.Managed
{
    public class MarshalHelperCs
    {
        #region Methods

        /// <summary>
        /// Wraps the ref overload so callers get the string as a return value.
        /// </summary>
        public static unsafe string ConvertStdStringToSysString(std.wstring* strToConvert)
        {
            string strResult = null;

            ConvertStdStringToSysString(strToConvert, ref strResult);
            return strResult;
        }

        public static unsafe void ConvertStdStringToSysString(std.wstring* strToConvert, ref string strResult)
        {
            IntPtr pStr = new IntPtr((void*)strToConvert->c_str());
            strResult = Marshal.PtrToStringUni(pStr);
        }

        #endregion Methods
    }
}
