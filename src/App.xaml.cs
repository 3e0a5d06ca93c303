using System.Windows;

namespace WASearchBar
{
    public partial class App : Application
    {
    }
}
