using System;
using System.Windows.Forms;

namespace Ixtalix.Windows.Input
{
    /// <summary>
    /// Every HotKey subscribes to the same shared event and filters by its own Keys, so each
    /// instance is called for every registered press.
    /// </summary>
    public class HotKey
    {
        //Whether or not this HOTKEY instance is enabled or not
        private bool _enabled = false;

        //The shortcut keys to use
        private Keys _keys;

        //Event handler for when a shortcut key is pressed
        public event EventHandler Fired;

        /// <summary>
        /// Tells us whether this HotKey instance is enabled or not
        /// </summary>
        public bool Enabled
        {
            get
            {
                return _enabled;
            }
            set
            {
                _enabled = value;
            }
        }

        /// <summary>
        /// Get/Set the Keys to listen for.
        /// </summary>
        public Keys Keys
        {
            get
            {
                return _keys;
            }
            set
            {
                _keys = value;
            }
        }

        /// <summary>
        /// Default constructor
        /// </summary>
        public HotKey()
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="hotKey"></param>
        public HotKey(Keys hotKey)
        {
            // Only this constructor registers and subscribes. An instance made with the
            // parameterless constructor listens to nothing and stays disabled.
            Keys = hotKey;

            //Register this shortcut key
            GlobalHotKey.Instance.Register(Keys);

            //Listen for when this particular shortcut key is pressed
            GlobalHotKey.Instance.Fired += new HotKeyEventHandler(Instance_Fired);

            Enabled = true;
        }


        /// <summary>
        /// Shortcut key was pressed.
        /// </summary>        
        private void Instance_Fired(object sender, HotKeyEventArgs e)
        {
            // The comparison includes modifier bits, so Control+W does not fire a HotKey set to W.
            if (e.Key == Keys)
            {
                // Disabling keeps the registration and subscription, so matching presses are still
                // reported but raise nothing here.
                if (Fired != null && Enabled)
                {
                    Fired(this, new EventArgs());
                }
            }

        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~HotKey()
        {
            GlobalHotKey.Instance.Fired -= new HotKeyEventHandler(Instance_Fired);
            GlobalHotKey.Instance.UnRegister(Keys);
        }

    }
}
