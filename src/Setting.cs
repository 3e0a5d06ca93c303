using System.Collections.Generic;

namespace WASearchBar
{
    /// <summary>
    /// The contents of Setting.json. A member the file leaves out keeps the default given here.
    /// </summary>
    public class Setting
    {
        public int SelectedId { get; set; }
        public List<SimpleSearchEngineItem> SearchEngines { get; set; }
        public double Left { get; set; }
        public double Top { get; set; }
        // Width and Height match the input row and the list in MainWindow.xaml.
        public double Width { get; set; } = 600;
        public double Height { get; set; } = 300;
        public double BackgroundImageOpacity { get; set; } = 1;
        public string BackgroundImage { get; set; }
        // LIGHT or DARK.
        public string Theme { get; set; } = "LIGHT";
        public string Hotkey { get; set; } = "Ctrl + Alt + Space";
    }
}
