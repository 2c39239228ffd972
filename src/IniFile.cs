/*
 * Exposes functions of a native helper library that reads and writes ini settings; the class holds
 * no state, so all stored values live on the native side. Every string crosses as an ANSI pointer.
 */
using System;
using System.Runtime.InteropServices;

// Library for saving settings into ini files.
namespace CALVABEX
{
    public class IniFile
    {
        /// <summary>
        /// EntryPoint binds the managed name InitNetHelper to the export InitialiseDLL; the Int16
        /// result is handed back unchanged.
        /// </summary>
        [DllImport("IFOHelper.dll", EntryPoint = "InitialiseDLL", CharSet = CharSet.Auto)]
        public static extern Int16 InitNetHelper([MarshalAs(UnmanagedType.LPStr)]string text);

        /// <summary>
        /// Bool marshals the flag as a 4-byte Win32 BOOL.
        /// </summary>
        [DllImport("IFOHelper.dll", EntryPoint = "SetIniBool", CharSet = CharSet.Auto)]
        public static extern void SetIniBool(
            [MarshalAs(UnmanagedType.LPStr)]string ControlName, [MarshalAs(UnmanagedType.Bool)]Boolean TrueFalse);

        /// <summary>
        /// Returns a raw Int16 rather than bool, so callers decide how to read it.
        /// </summary>
        [DllImport("IFOHelper.dll", EntryPoint = "GetIniBool", CharSet = CharSet.Auto)]
        public static extern Int16 GetIniBool([MarshalAs(UnmanagedType.LPStr)]string ControlName);

        /// <summary>
        /// LPStr overrides CharSet.Auto, so both strings are converted to ANSI.
        /// </summary>
        [DllImport("IFOHelper.dll", EntryPoint = "SetIniString", CharSet = CharSet.Auto)]
        public static extern void SetIniString(
            [MarshalAs(UnmanagedType.LPStr)]string KeyName, [MarshalAs(UnmanagedType.LPStr)]string DataString);

        [DllImport("IFOHelper.dll", EntryPoint = "SetIniPath", CharSet = CharSet.Auto)]
        public static extern void SetIniPath(
            [MarshalAs(UnmanagedType.LPStr)]string KeyName, [MarshalAs(UnmanagedType.LPStr)]string DataString);
    }
}
