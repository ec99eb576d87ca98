using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Ixtalix.Windows.Hooks
{
    /// <summary>
    /// A Windows low-level hook for the whole desktop: installs its procedure through user32 and
    /// passes on to the next hook what its listeners do not handle.
    /// </summary>
    public abstract class GlobalHook
    {
        private readonly int hookType;
        private IntPtr hookHandle = IntPtr.Zero;

        //Kept in a field so that the delegate handed to Windows is not collected
        private readonly NativeMethods.HookProc hookProc;

        protected GlobalHook(int hookType)
        {
            this.hookType = hookType;
            hookProc = new NativeMethods.HookProc(HookCallback);
        }

        public void Hook()
        {
            if (hookHandle == IntPtr.Zero)
            {
                hookHandle = NativeMethods.SetWindowsHookEx(hookType, hookProc, Marshal.GetHINSTANCE(GetType().Module), 0);
                if (hookHandle == IntPtr.Zero)
                {
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }
            }
        }

        public void Unhook()
        {
            if (hookHandle != IntPtr.Zero)
            {
                NativeMethods.UnhookWindowsHookEx(hookHandle);
                hookHandle = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Raises the event of the message, if any; true when a listener handled it.
        /// </summary>
        protected abstract bool OnMessage(int message, IntPtr lParam);

        private IntPtr HookCallback(int nCode, IntPtr wParam, IntPtr lParam)
        {
            if (nCode >= 0 && OnMessage(wParam.ToInt32(), lParam))
            {
                return (IntPtr)1;
            }
            return NativeMethods.CallNextHookEx(hookHandle, nCode, wParam, lParam);
        }
    }

    internal static class NativeMethods
    {
        public delegate IntPtr HookProc(int nCode, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern IntPtr SetWindowsHookEx(int idHook, HookProc lpfn, IntPtr hMod, uint dwThreadId);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool UnhookWindowsHookEx(IntPtr hhk);

        [DllImport("user32.dll")]
        public static extern IntPtr CallNextHookEx(IntPtr hhk, int nCode, IntPtr wParam, IntPtr lParam);
    }
}
