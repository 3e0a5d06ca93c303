using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace WASearchBar
{
    /// <summary>
    /// An engine chip on screen. The flags change after the chip is shown, so each change is raised
    /// to the bindings in MainWindow.xaml.
    /// </summary>
    public class SearchEngineItem : SimpleSearchEngineItem, INotifyPropertyChanged
    {
        private bool _canRemove;
        private bool _isSelected;
        private bool _filtered;

        public event PropertyChangedEventHandler PropertyChanged;

        public bool CanRemove
        {
            get => _canRemove;
            set => SetFlag(ref _canRemove, value);
        }

        public bool IsSelected
        {
            get => _isSelected;
            set => SetFlag(ref _isSelected, value);
        }

        public bool Filtered
        {
            get => _filtered;
            set => SetFlag(ref _filtered, value);
        }

        private void SetFlag(ref bool field, bool value, [CallerMemberName] string propertyName = null)
        {
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
