using System;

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
    /// Windows' low-level mouse hook (WH_MOUSE_LL).
    /// </summary>
    public class GlobalMouseHook : GlobalHook
    {
        private const int WH_MOUSE_LL = 14;
        private const int WM_LBUTTONDOWN = 0x201;
        private const int WM_RBUTTONDOWN = 0x204;
        private const int WM_MBUTTONDOWN = 0x207;

        public event HookMouseEventHandler LeftButtonDown;

        public event HookMouseEventHandler RightButtonDown;

        public event HookMouseEventHandler MiddleButtonDown;

        public GlobalMouseHook() : base(WH_MOUSE_LL)
        {
        }

        protected override bool OnMessage(int message, IntPtr lParam)
        {
            // Only button-down messages are raised. Moves, button-ups and wheel messages always
            // pass on.
            HookMouseEventHandler handler = message == WM_LBUTTONDOWN ? LeftButtonDown
                : message == WM_RBUTTONDOWN ? RightButtonDown
                : message == WM_MBUTTONDOWN ? MiddleButtonDown : null;
            if (handler == null)
            {
                return false;
            }
            // The args carry no position or button data; the raised event alone identifies the
            // button.
            HookMouseEventArgs e = new HookMouseEventArgs();
            handler(this, e);
            return e.Handled;
        }
    }
}
