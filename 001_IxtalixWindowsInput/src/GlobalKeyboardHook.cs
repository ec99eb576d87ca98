using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Ixtalix.Windows.Hooks
{
    /// <summary>
    /// Event signature of the keyboard hook; a listener that sets Handled swallows the key.
    /// </summary>
    public delegate void HookKeyEventHandler(object sender, HookKeyEventArgs e);

    public class HookKeyEventArgs : EventArgs
    {
        public HookKeyEventArgs(Keys keyData)
        {
            KeyData = keyData;
        }

        public Keys KeyData { get; private set; }

        public bool Handled { get; set; }
    }

    /// <summary>
    /// Windows' low-level keyboard hook (WH_KEYBOARD_LL) for the whole desktop.
    /// </summary>
    public class GlobalKeyboardHook
    {
        private const int WH_KEYBOARD_LL = 13;
        private const int WM_KEYDOWN = 0x100;
        private const int WM_SYSKEYDOWN = 0x104;

        private IntPtr hookHandle = IntPtr.Zero;

        //Kept in a field so that the delegate handed to Windows is not collected
        private readonly NativeMethods.HookProc hookProc;

        public event HookKeyEventHandler KeyDown;

        public event HookKeyEventHandler SysKeyDown;

        public GlobalKeyboardHook()
        {
            hookProc = new NativeMethods.HookProc(HookCallback);
        }

        public void Hook()
        {
            if (hookHandle == IntPtr.Zero)
            {
                hookHandle = NativeMethods.SetWindowsHookEx(WH_KEYBOARD_LL, hookProc, Marshal.GetHINSTANCE(typeof(GlobalKeyboardHook).Module), 0);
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

        private IntPtr HookCallback(int nCode, IntPtr wParam, IntPtr lParam)
        {
            if (nCode >= 0)
            {
                HookKeyEventHandler handler = null;
                if (wParam.ToInt32() == WM_KEYDOWN)
                {
                    handler = KeyDown;
                }
                else if (wParam.ToInt32() == WM_SYSKEYDOWN)
                {
                    handler = SysKeyDown;
                }

                if (handler != null)
                {
                    //KBDLLHOOKSTRUCT starts with the virtual key code
                    HookKeyEventArgs e = new HookKeyEventArgs((Keys)Marshal.ReadInt32(lParam));
                    handler(this, e);
                    if (e.Handled)
                    {
                        return (IntPtr)1;
                    }
                }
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
