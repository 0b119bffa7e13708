using System;
using System.Runtime.InteropServices;

namespace Common.WinInterop.Win32
{
    /// <summary>
    /// kernel32 calls the parts make by hand.
    /// </summary>
    public static class NativeCode
    {
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern IntPtr GetModuleHandle(string moduleName);

        [DllImport("kernel32.dll", CharSet = CharSet.Ansi, SetLastError = true, ExactSpelling = true)]
        public static extern IntPtr GetProcAddress(IntPtr module, string procName);
    }
}
