using System;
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
    /// Windows' low-level keyboard hook (WH_KEYBOARD_LL).
    /// </summary>
    public class GlobalKeyboardHook : GlobalHook
    {
        private const int WH_KEYBOARD_LL = 13;
        private const int WM_KEYDOWN = 0x100;
        private const int WM_SYSKEYDOWN = 0x104;

        public event HookKeyEventHandler KeyDown;

        public event HookKeyEventHandler SysKeyDown;

        public GlobalKeyboardHook() : base(WH_KEYBOARD_LL)
        {
        }

        protected override bool OnMessage(int message, IntPtr lParam)
        {
            HookKeyEventHandler handler = message == WM_KEYDOWN ? KeyDown : message == WM_SYSKEYDOWN ? SysKeyDown : null;
            if (handler == null)
            {
                return false;
            }
            //KBDLLHOOKSTRUCT starts with the virtual key code
            HookKeyEventArgs e = new HookKeyEventArgs((Keys)Marshal.ReadInt32(lParam));
            handler(this, e);
            return e.Handled;
        }
    }
}
