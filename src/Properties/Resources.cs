using System.Drawing;

namespace WASearchBar.Properties
{
    /// <summary>
    /// The tray icon, embedded as Properties/search.ico (a blank placeholder until the art is drawn).
    /// </summary>
    internal static class Resources
    {
        public static Icon search => new Icon(typeof(Resources), "search.ico");
    }
}
