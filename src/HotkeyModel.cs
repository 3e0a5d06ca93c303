using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace WASearchBar
{
    /// <summary>
    /// A hotkey read from the settings text, such as "Ctrl + Alt + Space": one key and any
    /// modifiers joined by '+', with spaces and letter case free.
    /// </summary>
    public class HotkeyModel
    {
        public Key CharKey { get; }
        public ModifierKeys ModifierKeys { get; }

        public HotkeyModel(string hotkeyString)
        {
            foreach (var part in hotkeyString.Split('+'))
            {
                var name = part.Trim().ToUpperInvariant();
                switch (name)
                {
                    case "CTRL":
                    case "CONTROL":
                        ModifierKeys |= ModifierKeys.Control;
                        break;
                    case "ALT":
                        ModifierKeys |= ModifierKeys.Alt;
                        break;
                    case "SHIFT":
                        ModifierKeys |= ModifierKeys.Shift;
                        break;
                    case "WIN":
                    case "WINDOWS":
                        ModifierKeys |= ModifierKeys.Windows;
                        break;
                    default:
                        // Key names start with a letter; this keeps Enum.TryParse from taking a
                        // number for a key.
                        if (CharKey != Key.None || name.Length == 0 || !char.IsLetter(name[0])
                            || !Enum.TryParse(name, true, out Key key) || key == Key.None)
                        {
                            throw new ArgumentException($"热键 \"{hotkeyString}\" 中的 \"{part.Trim()}\" 不是可用的按键");
                        }
                        CharKey = key;
                        break;
                }
            }
            if (CharKey == Key.None)
            {
                throw new ArgumentException($"热键 \"{hotkeyString}\" 没有指定按键");
            }
        }

        /// <summary>
        /// The name the hotkey is registered under, the same for every way of writing it.
        /// </summary>
        public override string ToString()
        {
            var parts = new List<string>();
            if (ModifierKeys.HasFlag(ModifierKeys.Control))
                parts.Add("Ctrl");
            if (ModifierKeys.HasFlag(ModifierKeys.Alt))
                parts.Add("Alt");
            if (ModifierKeys.HasFlag(ModifierKeys.Shift))
                parts.Add("Shift");
            if (ModifierKeys.HasFlag(ModifierKeys.Windows))
                parts.Add("Win");
            parts.Add(CharKey.ToString());
            return string.Join(" + ", parts);
        }
    }
}
