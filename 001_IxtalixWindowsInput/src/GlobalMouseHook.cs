using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Ixtalix.Windows.Hooks
{
    /// <summary>
    /// Event signature of the mouse hook; a listener that sets Handled swallows the click.
    /// </summary>
    public delegate void HookMouseEventHandler(object sender, HookMouseEventArgs e);

    public class HookMouseEventArgs : EventArgs
    {
        public bool Handled { get; set; }
    }

    /// <summary>
    /// Windows' low-level mouse hook (WH_MOUSE_LL) for the whole desktop.
    /// </summary>
    public class GlobalMouseHook
    {
        private const int WH_MOUSE_LL = 14;
        private const int WM_LBUTTONDOWN = 0x201;
        private const int WM_RBUTTONDOWN = 0x204;
        private const int WM_MBUTTONDOWN = 0x207;

        private IntPtr hookHandle = IntPtr.Zero;

        //Kept in a field so that the delegate handed to Windows is not collected
        private readonly NativeMethods.HookProc hookProc;

        public event HookMouseEventHandler LeftButtonDown;

        public event HookMouseEventHandler RightButtonDown;

        public event HookMouseEventHandler MiddleButtonDown;

        public GlobalMouseHook()
        {
            hookProc = new NativeMethods.HookProc(HookCallback);
        }

        public void Hook()
        {
            if (hookHandle == IntPtr.Zero)
            {
                hookHandle = NativeMethods.SetWindowsHookEx(WH_MOUSE_LL, hookProc, Marshal.GetHINSTANCE(typeof(GlobalMouseHook).Module), 0);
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
                HookMouseEventHandler handler = null;
                switch (wParam.ToInt32())
                {
                    case WM_LBUTTONDOWN:
                        handler = LeftButtonDown;
                        break;
                    case WM_RBUTTONDOWN:
                        handler = RightButtonDown;
                        break;
                    case WM_MBUTTONDOWN:
                        handler = MiddleButtonDown;
                        break;
                }

                if (handler != null)
                {
                    HookMouseEventArgs e = new HookMouseEventArgs();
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
}
