/*
 * Imports the Win32 GetTimeFormat function with Unicode strings, plus the user-default locale
 * value and the TIME_NOSECONDS flag, which leaves seconds out of formatted times.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace TORSARA
{
    static class NativeMethods
    {
        public const int LOCALE_USER_DEFAULT = 0x0400;
        public const int TIME_NOSECONDS=2;
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern bool GetTimeFormat(int locale, int flag, IntPtr time, IntPtr format, [Out] StringBuilder str, int count);
    }
}
