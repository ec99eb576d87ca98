using System;
using System.Windows.Forms;

namespace Ixtalix.Windows.Input
{
    /// <summary>
    /// Event signature of GlobalHotKey.Fired.
    /// </summary>
    public delegate void HotKeyEventHandler(object sender, HotKeyEventArgs e);

    /// <summary>
    /// The hot key that was pressed; a listener that sets Handled swallows the press.
    /// </summary>
    public class HotKeyEventArgs : EventArgs
    {
        public HotKeyEventArgs(Keys key)
        {
            Key = key;
        }

        public Keys Key { get; private set; }

        public bool Handled { get; set; }
    }
}
