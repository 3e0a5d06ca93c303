// Replacement for the NHotkey.Wpf package, which NuGet does not serve: only the members that
// WASearchBar calls. On Windows it registers system-wide hotkeys with user32 and calls the handler
// when WM_HOTKEY reaches the UI thread.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows.Input;
using System.Windows.Interop;

namespace NHotkey
{
    public class HotkeyEventArgs : EventArgs
    {
    }
}

namespace NHotkey.Wpf
{
    public class HotkeyManager
    {
        private const int WM_HOTKEY = 0x0312;
        private readonly Dictionary<string, int> _ids = new Dictionary<string, int>();
        private readonly Dictionary<int, EventHandler<HotkeyEventArgs>> _handlers = new Dictionary<int, EventHandler<HotkeyEventArgs>>();
        private int _lastId;

        /// <summary>The manager of the UI thread that first asks for it; hotkeys reach that thread.</summary>
        public static HotkeyManager Current { get; } = new HotkeyManager();

        private HotkeyManager()
        {
            ComponentDispatcher.ThreadFilterMessage += OnThreadFilterMessage;
        }

        /// <summary>
        /// Registers the hotkey under the name, dropping any hotkey of that name first. Throws when
        /// Windows refuses it, as when another program holds the same keys.
        /// </summary>
        public void AddOrReplace(string name, Key key, ModifierKeys modifiers, EventHandler<HotkeyEventArgs> handler)
        {
            Remove(name);
            // WPF's ModifierKeys values are the MOD_ flags RegisterHotKey takes.
            var id = ++_lastId;
            if (!RegisterHotKey(IntPtr.Zero, id, (uint)modifiers, (uint)KeyInterop.VirtualKeyFromKey(key)))
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }
            _ids[name] = id;
            _handlers[id] = handler;
        }

        public void Remove(string name)
        {
            if (_ids.TryGetValue(name, out var id))
            {
                UnregisterHotKey(IntPtr.Zero, id);
                _ids.Remove(name);
                _handlers.Remove(id);
            }
        }

        // A hotkey registered without a window posts WM_HOTKEY to the thread's queue, where the
        // dispatcher hands it here.
        private void OnThreadFilterMessage(ref MSG msg, ref bool handled)
        {
            if (msg.message == WM_HOTKEY && _handlers.TryGetValue(msg.wParam.ToInt32(), out var handler))
            {
                handler(this, new HotkeyEventArgs());
                handled = true;
            }
        }

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool RegisterHotKey(IntPtr hWnd, int id, uint fsModifiers, uint vk);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool UnregisterHotKey(IntPtr hWnd, int id);
    }
}
