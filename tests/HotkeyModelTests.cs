/*
 * Checks that HotkeyModel reads the same key and modifiers whatever the order, case or spacing,
 * gives one name for both spellings, and throws ArgumentException for bad input.
 */
using System;
using System.Windows.Input;
using Xunit;

namespace WASearchBar.Tests
{
    public class HotkeyModelTests
    {
        [Fact]
        public void ParsesKeyAndModifiersWhateverTheSpellingAndRejectsUnknownKeys()
        {
            var hotkey = new HotkeyModel("Ctrl + Alt + Space");
            var respelled = new HotkeyModel("alt+CTRL+space");

            Assert.Equal(Key.Space, hotkey.CharKey);
            Assert.Equal(ModifierKeys.Control | ModifierKeys.Alt, hotkey.ModifierKeys);
            Assert.Equal(hotkey.CharKey, respelled.CharKey);
            Assert.Equal(hotkey.ModifierKeys, respelled.ModifierKeys);
            // MainWindow registers and removes under this name, so both spellings must give one.
            Assert.Equal(hotkey.ToString(), respelled.ToString());

            Assert.Throws<ArgumentException>(() => new HotkeyModel("Ctrl + Alt + Spacebar"));
            // A name starting with a digit is turned away before Enum.TryParse, which would
            // otherwise accept "5" as a number.
            Assert.Throws<ArgumentException>(() => new HotkeyModel("Ctrl + 5"));
            // With only modifiers, CharKey stays None and the final check throws.
            Assert.Throws<ArgumentException>(() => new HotkeyModel("Ctrl + Alt"));
        }
    }
}
