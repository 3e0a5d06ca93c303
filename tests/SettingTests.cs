/*
 * Saves a Setting with the same parameters MainWindow uses, reads it back, and checks that text,
 * order and values survive; then reads hand-written JSON and checks that left-out members keep the
 * defaults set in Setting.
 */
using System.Collections.Generic;
using fastJSON;
using Xunit;

namespace WASearchBar.Tests
{
    public class SettingTests
    {
        [Fact]
        public void SavedSettingReloadsWithItsEnginesAndMissingMembersTakeDefaults()
        {
            var setting = new Setting
            {
                SelectedId = 1,
                SearchEngines = new List<SimpleSearchEngineItem>
                {
                    new SimpleSearchEngineItem { Id = 0, Name = "百度", Alias = "baidu", Url = "https://www.baidu.com/s?wd=%s", Color = "#4d8cf4" },
                    new SimpleSearchEngineItem { Id = 1, Name = "Notepad", Alias = "np", Url = "notepad | {query}", Color = "#333" }
                },
                Theme = "DARK"
            };

            // The same parameters as MainWindow.SaveSetting.
            var json = JSON.ToNiceJSON(setting, new JSONParameters { UseExtensions = false, UseEscapedUnicode = false });
            var loaded = JSON.ToObject<Setting>(json);

            Assert.Contains("\"百度\"", json);
            // UseExtensions false maps to TypeNameHandling.None, so no type names are written.
            Assert.DoesNotContain("$type", json);
            Assert.Equal(1, loaded.SelectedId);
            Assert.Equal("DARK", loaded.Theme);
            Assert.Equal(new[] { 0, 1 }, loaded.SearchEngines.ConvertAll(t => t.Id));
            Assert.Equal("百度", loaded.SearchEngines[0].Name);
            Assert.Equal("notepad | {query}", loaded.SearchEngines[1].Url);

            // Width, Height, Theme, BackgroundImageOpacity and Hotkey are left out, so each keeps
            // the value from its property initializer.
            var handEdited = JSON.ToObject<Setting>("{ \"SearchEngines\": [ { \"Id\": 3, \"Name\": \"Bing\", \"Url\": \"https://www.bing.com/search?q=%s\" } ] }");

            Assert.Equal(3, handEdited.SearchEngines[0].Id);
            Assert.Equal(600, handEdited.Width);
            Assert.Equal(300, handEdited.Height);
            Assert.Equal("LIGHT", handEdited.Theme);
            Assert.Equal(1, handEdited.BackgroundImageOpacity);
            // The default text parses to Control, Alt and Space, and ToString writes Ctrl before
            // Alt, so it comes back unchanged.
            Assert.Equal("Ctrl + Alt + Space", new HotkeyModel(handEdited.Hotkey).ToString());
        }
    }
}
