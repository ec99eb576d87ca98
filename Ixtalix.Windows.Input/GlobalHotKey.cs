using Microsoft.VisualBasic.Devices;
using System;
using System.Collections;
using Ixtalix.Windows.Hooks;
using System.Windows.Forms;
using System.Diagnostics;

namespace Ixtalix.Windows.Input
{
    /// <summary>
    /// One shared instance receives presses from both hooks and checks each against the registered
    /// list. A press counts only when the key plus held modifiers equals a registered value
    /// exactly.
    /// </summary>
    public class GlobalHotKey
    {
        //The singleton GlobalHotKey instance
        private static GlobalHotKey _instance = null;

        //ArrayList used for registered shortcut keys
        private ArrayList _hotKeys;

        //Keyboard and Mouse hooks
        private GlobalKeyboardHook keyboardHook;
        private GlobalMouseHook mouseHook;

        //Event for when a shortcut key is sent
        public event HotKeyEventHandler Fired;

        /// <summary>
		/// Create an Instance of the Hot Key Instance.
		/// </summary>
        public static GlobalHotKey Instance
        {
            get
            {
                // Creating the instance on first access also installs the hooks, so reading
                // Instance or constructing a HotKey starts watching the desktop.
                if (_instance == null)
                {
                    _instance = new GlobalHotKey();
                }

                return _instance;
            }
        }

        /// <summary>
		/// Gets the Hot Key List
		/// </summary>
        public ArrayList HotKeys
        {
            get
            {
                return _hotKeys;
            }
            set
            {
                _hotKeys = value;

            }
        }

        /// <summary>
        ///  intialize the class
        /// </summary>
        private GlobalHotKey()
        {


            _hotKeys = new ArrayList();

            //fire up our hooks
            keyboardHook = new GlobalKeyboardHook();
            keyboardHook.KeyDown += new HookKeyEventHandler(keyboardHook_KeyDown);
            keyboardHook.SysKeyDown += new HookKeyEventHandler(keyboardHook_SysKeyDown);
            mouseHook = new GlobalMouseHook();
            mouseHook.LeftButtonDown += new HookMouseEventHandler(mouseHook_LeftButtonDown);
            mouseHook.RightButtonDown += new HookMouseEventHandler(mouseHook_RightButtonDown);
            mouseHook.MiddleButtonDown += new HookMouseEventHandler(mouseHook_MiddleButtonDown);

            // A hooking failure is only written to debug output. The instance still exists but
            // raises nothing until a later StartWatch call succeeds.
            try { StartWatch(); }
            catch (Exception ex) { Debug.WriteLine(ex.Message); }
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~GlobalHotKey()
        {
            try { StopWatch(); }
            catch (Exception ex) { Debug.WriteLine(ex.Message); }
        }



        /// <summary>
        /// Middle mouse click event.
        /// </summary>
        private void mouseHook_MiddleButtonDown(object sender, HookMouseEventArgs e)
        {
            e.Handled = HandleKey(Keys.MButton);
        }


        /// <summary>
        /// Right mouse click event.
        /// </summary>        
        private void mouseHook_RightButtonDown(object sender, HookMouseEventArgs e)
        {
            e.Handled = HandleKey(Keys.RButton);

        }

        /// <summary>
        /// Left mouse click event.
        /// </summary>
        private void mouseHook_LeftButtonDown(object sender, HookMouseEventArgs e)
        {
            // Mouse buttons are turned into Keys values so they combine with modifiers the same
            // way keyboard keys do, for example Keys.LButton | Keys.Control.
            e.Handled = HandleKey(Keys.LButton);
        }

        /// <summary>
        /// Used to handle alt plus keydowns.
        /// </summary>
        private void keyboardHook_SysKeyDown(object sender, HookKeyEventArgs e)
        {
            // Keys pressed while Alt is held arrive here instead of KeyDown, so Alt combinations
            // need this handler to be matched at all.
            e.Handled = HandleKey(e.KeyData);
        }


        /// <summary>
        /// Handle regular key events
        /// </summary>
        private void keyboardHook_KeyDown(object sender, HookKeyEventArgs e)
        {
            e.Handled = HandleKey(e.KeyData);
        }

        /// <summary>
        /// This sees if we have a shortcut key for this key being pressed.
        /// </summary>
        private bool HandleKey(Keys sourceKey)
        {
            //Get the hot key we are checking, eg Shift+LButton
            Keys hotKey = GetHotKey(sourceKey);

            //See if the hot key is registered
            if (IsRegistered(hotKey))
            {
                //Alert anyone who is listerning
                if (Fired != null)
                {
                    // The hook's Handled is taken from whatever listeners leave on these args, so
                    // listeners decide what is reported back to the hook.
                    HotKeyEventArgs e = new HotKeyEventArgs(hotKey);
                    Fired(this, e);
                    return e.Handled;
                }
            }

            // Unregistered combinations, and presses with no listener attached, report false to
            // the hook.
            return false;
        }

        /// <summary>
        /// This combines the source key with the modifier keys currently held down. Eg Shift+W
        /// </summary>
        private Keys GetHotKey(Keys sourceKey)
        {
            //Start off with our current source key
            Keys hotKey = sourceKey;

            //Read the modifier key states
            Keyboard keyboard = new Keyboard();

            //Check for the alt key
            if (keyboard.AltKeyDown)
            {
                hotKey = hotKey | Keys.Alt;
            }

            //Check for the SHIFT key
            if (keyboard.ShiftKeyDown)
            {
                // Each modifier adds its flag bit. Keys.W pressed with Shift held becomes Keys.W |
                // Keys.Shift, which matches a registration of Shift+W but not W alone.
                hotKey = hotKey | Keys.Shift;
            }

            //Check for the CONTROL key
            if (keyboard.CtrlKeyDown)
            {
                hotKey = hotKey | Keys.Control;
            }

            return hotKey;
        }

        /// <summary>
        /// Register a shortcut key
        /// </summary>
        public void Register(Keys key)
        {
            if (!IsRegistered(key))
            {
                // A combination is stored at most once, so UnRegister removes the only copy.
                _hotKeys.Add(key);
            }
        }

        /// <summary>
        /// Unregister a shortcut key
        /// </summary>        
        public void UnRegister(Keys hotKey)
        {
            if (IsRegistered(hotKey))
            {
                foreach (Keys key in HotKeys)
                {
                    if (key == hotKey)
                    {
                        HotKeys.Remove(key);
                        // Leaving the loop straight after Remove is required because an ArrayList
                        // enumerator throws on the next step once the list has changed.
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// See if a HotKey is registered
        /// </summary>        
        public bool IsRegistered(Keys hotKey)
        {
            foreach (Keys key in HotKeys)
            {
                if (hotKey == key)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Start listening for key's being pressed
        /// </summary>
        public void StartWatch()
        {
            keyboardHook.Hook();
            mouseHook.Hook();
        }

        /// <summary>
        /// Stop listening for key's being pressed
        /// </summary>
        public void StopWatch()
        {
            mouseHook.Unhook();
            keyboardHook.Unhook();
        }

    }

}
