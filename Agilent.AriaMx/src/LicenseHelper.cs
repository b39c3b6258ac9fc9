/*
 * Wraps a native license-validation library through P/Invoke, exposing a host-ID lookup as a
 * managed string and passing license checks straight through.
 */
using System;
using System.Runtime.InteropServices;

namespace Agilent.AriaMx
{
    /// <summary>
    /// A license helper class to interop with native code - License Validation
    /// </summary>
    public static class LicenseHelper
    {
        /// <summary>
        /// Returns a pointer to a native string. It stays private and is read through
        /// GetSafeHostID.
        /// </summary>
        [DllImport("Agilent.AriaMx.LicenseValidation.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr GetHostID(ulong coInit);

        /// <summary>
        /// Both strings are marshalled as ANSI (LPStr). The meaning of the returned code is defined
        /// by the native library.
        /// </summary>
        [DllImport("Agilent.AriaMx.LicenseValidation.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 ValidateLicense([MarshalAs(UnmanagedType.LPStr)] String hostID, [MarshalAs(UnmanagedType.LPStr)] String licenseFilePath, [MarshalAs(UnmanagedType.U4)] int FeatureIndex);


        public static string GetSafeHostID(ulong coInit)
        {
            // The string is read with the platform default character set, matching CharSet.Auto on
            // the import. A zero pointer yields null.
            return Marshal.PtrToStringAuto(GetHostID(coInit));
        }

    }
}
