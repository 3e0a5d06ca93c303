/*
 * Runs an always-available search bar: a tray icon and a global hotkey bring the window up, and
 * the typed text goes to the selected engine either as a browser URL or as arguments to a program.
 * Engines and window settings live in a JSON file beside the executable. ReloadSetting reads that
 * file (or LoadDefaultSetting builds one engine in memory), fills the observable _seItems that the
 * list binds to, applies size, background and theme, and registers the hotkey; SaveSetting copies
 * position, selection and the current engines back into _setting and writes it out. Keyboard
 * handlers, list buttons and routed commands all share _selectedSE and the in-memory _histories
 * walked by _currentIndex.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using NHotkey;
using fastJSON;
using WASearchBar.Properties;
using System.IO;
using System.Windows.Controls;
using NHotkey.Wpf;
using NotifyIcon = System.Windows.Forms.NotifyIcon;
using ContextMenu = System.Windows.Forms.ContextMenu;
using MenuItem = System.Windows.Forms.MenuItem;

namespace WASearchBar
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Built from the application base directory, so the settings file sits beside the
        /// executable whatever the working directory; SaveSetting, ReloadSetting, Exit and
        /// OpenSettingFile all use this path.
        /// </summary>
        public static readonly string SettingPath = AppDomain.CurrentDomain.BaseDirectory + "Setting.json";
        /// <summary>
        /// Null until the first ReloadSetting; SaveSetting writes this same object back after
        /// overwriting its position, selection and engine list, so fields it does not touch keep
        /// their loaded values.
        /// </summary>
        private Setting _setting;
        /// <summary>
        /// Whether every list item currently shows its remove control; ShowRemove flips it and sets
        /// all items' CanRemove to match.
        /// </summary>
        private bool IsShowRemove = false;
        /// <summary>
        /// Session-only search history, oldest first, kept free of duplicates by AddToHistory; it
        /// is never written to the settings file.
        /// </summary>
        private readonly List<string> _histories = new List<string>();
        /// <summary>
        /// Cursor into _histories. A value equal to Count means past the newest entry, so the next
        /// Up shows the newest one; it is -1 only before the window was first shown by hotkey or
        /// anything was searched.
        /// </summary>
        private int _currentIndex = -1;
        /// <summary>
        /// Engines shown in the list; icSE binds to this collection, so adding or removing items
        /// updates the UI directly. Its order follows the settings sorted by Id.
        /// </summary>
        private readonly ObservableCollection<SearchEngineItem> _seItems = new ObservableCollection<SearchEngineItem>();
        /// <summary>
        /// Engine used when Return is pressed. Whenever it changes, the old item's IsSelected is
        /// cleared first so at most one item is marked.
        /// </summary>
        private SearchEngineItem _selectedSE;
        /// <summary>
        /// Set by LoadDefaultSetting: true when defaults stand in for a missing file, false when
        /// they replace a file that failed to load. Exit writes defaults only when this is true and
        /// no file exists.
        /// </summary>
        private bool _saveWhenExit;

        /// <summary>
        /// Created in the Loaded handler; Exit hides it before shutting the application down.
        /// </summary>
        private NotifyIcon notify;
        public MainWindow()
        {
            InitializeComponent();
            // Tray setup and the first settings load wait for Loaded, after the XAML tree exists,
            // because ReloadSetting touches named controls and ends by showing and activating the
            // window.
            Loaded += (_, __) =>
            {
                notify = new NotifyIcon
                {
                    Text = "搜索栏 v" + Assembly.GetExecutingAssembly().GetName().Version.ToString(3),
                    Icon = Properties.Resources.search,
                    ContextMenu = new ContextMenu(new[]
                    {
                        new MenuItem("主界面(&O)", (s,e)=>OnShowWindow(null,null)) {DefaultItem=true},
                        new MenuItem("-"),
                        new MenuItem("退出(&X)",(s,e)=>Exit(null,null))
                    }),
                    Visible = true
                };
                ReloadSetting(null, null);
            };
        }

        /// <summary>
        /// Hotkey and tray handler. Only when the window is not active does it show, activate,
        /// clear the input and set the history cursor to Count, so the next Up gives the newest
        /// entry; firing while already active does nothing.
        /// </summary>
        private void OnShowWindow(object sender, HotkeyEventArgs e)
        {
            if (!IsActive)
            {
                Show();
                Activate();
                tbInput.Clear();
                tbInput.Focus();
                _currentIndex = _histories.Count;
            }
        }

        private void tbInput_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Return:
                    e.Handled = true;
                    // Whitespace-only input is ignored, yet the key is still marked handled so it
                    // never reaches the text box.
                    if (!string.IsNullOrWhiteSpace(tbInput.Text.Trim()))
                    {
                        // A Url containing '|' marks a program launch rather than a web address.
                        if (_selectedSE != null && _selectedSE.Url.Contains('|'))
                            OpenApplication(tbInput.Text, _selectedSE);
                        else
                            OpenBrowser(tbInput.Text, _selectedSE);
                        // History is recorded after the launch attempt, even when that attempt
                        // only showed an error message.
                        AddToHistory();
                    }
                    break;
            }
        }

        /// <summary>
        /// Moves the current text to the end of _histories. Repeating the newest entry is a no-op;
        /// an older duplicate is removed first, so [a, b, c] plus b becomes [a, c, b]. The cursor
        /// then points at the newest entry.
        /// </summary>
        private void AddToHistory()
        {
            if (_histories.Count > 0 && _histories.Last() == tbInput.Text)
                return;

            if (_histories.Any(t => t == tbInput.Text))
            {
                _histories.RemoveAll(t => t == tbInput.Text);
            }
            _histories.Add(tbInput.Text);
            _currentIndex = _histories.Count - 1;
        }

        /// <summary>
        /// Steps the cursor back one entry and puts the caret at the end of the text; at index 0 or
        /// with no history nothing changes.
        /// </summary>
        private void MoveToPreviousHistory()
        {
            if (_histories.Count > 0 && _currentIndex > 0)
            {
                tbInput.Text = _histories[--_currentIndex];
                tbInput.CaretIndex = tbInput.Text.Length;
            }
        }

        /// <summary>
        /// Steps forward one entry; at the newest entry, or at Count after a reset, it stops and
        /// leaves the input as it is.
        /// </summary>
        private void MoveToNextHistory()
        {
            if (_currentIndex < _histories.Count - 1)
            {
                tbInput.Text = _histories[++_currentIndex];
                tbInput.CaretIndex = tbInput.Text.Length;
            }
        }

        /// <summary>
        /// Url form is 'program|arguments'. The split keeps at most two parts, so any further '|'
        /// stays in the arguments; empty parts are dropped, so 'app|' gives one part and only the
        /// format message is shown.
        /// </summary>
        private void OpenApplication(string keyword, SearchEngineItem se)
        {
            var parts = se.Url.Split(new[] { '|' }, 2, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length != 2)
            {
                MessageBox.Show($"格式错误，\"应用 | 参数 %s 或 {{query}} \"");
                return;
            }

            try
            {
                // {query} takes the raw keyword and %s the URL-encoded one; {query} wins if both
                // appear. With neither, the arguments are passed unchanged and the keyword is
                // ignored.
                if (parts[1].Contains("{query}"))
                {
                    Process.Start(new ProcessStartInfo(parts[0], parts[1].Replace("{query}", keyword)));
                }
                else if (parts[1].Contains("%s"))
                {
                    // UrlEncode turns spaces into '+' and escapes reserved characters, e.g. 'a
                    // b&c' becomes 'a+b%26c'.
                    var encodedKeyword = HttpUtility.UrlEncode(keyword);
                    Process.Start(new ProcessStartInfo(parts[0], parts[1].Replace("%s", encodedKeyword)));
                }
                else
                {
                    Process.Start(new ProcessStartInfo(parts[0], parts[1]));
                }
            }
            catch (Exception e)
            {
                // Launch failures, such as a program that cannot be found, end up in a message box
                // instead of ending the application.
                MessageBox.Show(e.Message);
            }
        }

        private void MoveWindow(object sender, MouseEventArgs e)
        {
            // DragMove is only valid while the left button is down, hence this check before
            // dragging the window.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        private void RemoveItem(object sender, MouseButtonEventArgs e)
        {
            // Marks the mouse event handled so it stops at the remove control, then plays a 0.3 s
            // slide-up and fade-out before removing the engine.
            e.Handled = true;
            // Walks up Border, Grid, Button, so this depends on the item template nesting the
            // remove Border directly in a Grid inside the Button.
            var itemButton = ((sender as Border).Parent as Grid).Parent as Button;
            // Top margin goes from 5 to -20 while the other sides stay 5, sliding the item up as
            // it fades.
            ThicknessAnimation ta = new ThicknessAnimation(new Thickness(5), new Thickness(5, -20, 5, 5), TimeSpan.FromSeconds(0.3));
            var ease = new CircleEase { EasingMode = EasingMode.EaseIn };
            ta.EasingFunction = ease;
            itemButton.BeginAnimation(MarginProperty, ta);
            DoubleAnimation da = new DoubleAnimation(1, 0, TimeSpan.FromSeconds(0.3));
            da.EasingFunction = ease;
            itemButton.BeginAnimation(OpacityProperty, da);
            // The 300 ms delay matches the animation length; the removal goes back through
            // Dispatcher because the bound collection must be changed on the UI thread.
            Task.Run(async () =>
            {
                await Task.Delay(300);
                Dispatcher.Invoke(() =>
                {
                    // The engine comes from the Border's DataContext; the removal reaches the
                    // settings file only when SaveSetting runs.
                    _seItems.Remove((sender as Border).DataContext as SearchEngineItem);
                });
            });
        }

        private void ShowRemove(object sender, MouseButtonEventArgs e)
        {
            // Toggles the remove controls of all engines together, keeping IsShowRemove and every
            // CanRemove in step.
            if (IsShowRemove)
            {
                foreach (var c in _seItems)
                {
                    c.CanRemove = false;
                }
                IsShowRemove = false;
            }
            else
            {
                foreach (var c in _seItems)
                {
                    c.CanRemove = true;
                }
                IsShowRemove = true;
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // With empty input a click only selects the engine; with text present it searches that
            // engine directly without changing _selectedSE.
            if (string.IsNullOrEmpty(tbInput.Text))
            {
                if (_selectedSE != null)
                    _selectedSE.IsSelected = false;
                _selectedSE = (sender as Button).DataContext as SearchEngineItem;
                _selectedSE.IsSelected = true;
                tbSelectedSE.Text = _selectedSE.Name;
            }
            else
            {
                var se = (sender as Button).DataContext as SearchEngineItem;
                if (se.Url.Contains('|'))
                    OpenApplication(tbInput.Text, se);
                else
                    OpenBrowser(tbInput.Text, se);
                AddToHistory();
            }
        }

        private void HideList(object sender, RoutedEventArgs e)
        {
            // Toggles between Visible and Collapsed; Collapsed also frees the list's layout space.
            gridList.Visibility = gridList.Visibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
        }

        private void OpenBrowser(string keyword, SearchEngineItem se)
        {

            // Same placeholder rules as OpenApplication. The whole string goes to Process.Start,
            // so it is opened by the shell's default handler, e.g. the browser for an http link.
            try
            {
                if (se.Url.Contains("{query}"))
                {
                    Process.Start(new ProcessStartInfo(se.Url.Replace("{query}", keyword)));
                }
                else if (se.Url.Contains("%s"))
                {
                    var encodedKeyword = HttpUtility.UrlEncode(keyword);
                    Process.Start(new ProcessStartInfo(se.Url.Replace("%s", encodedKeyword)));
                }
                else
                {
                    Process.Start(new ProcessStartInfo(se.Url));
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        private void SaveSetting(object sender, RoutedEventArgs e)
        {
            // Requires _setting to be non-null, which holds after any ReloadSetting; Theme,
            // Hotkey, size and background are written back as loaded.
            _setting.Top = Top;
            _setting.Left = Left;
            // With no engine selected, the file keeps its SelectedId.
            _setting.SelectedId = _selectedSE?.Id ?? _setting.SelectedId;
            // Cleared and refilled from _seItems, so removals made in the list are persisted and
            // the file mirrors the list in its displayed order.
            _setting.SearchEngines.Clear();
            foreach (var se in _seItems)
            {
                _setting.SearchEngines.Add(new SimpleSearchEngineItem
                {
                    Id = se.Id,
                    Name = se.Name,
                    Alias = se.Alias,
                    Url = se.Url,
                    Color = se.Color
                });
            }
            // UseExtensions off keeps fastJSON's type metadata out of the file, and
            // UseEscapedUnicode off writes non-ASCII names as they are, so the file stays
            // hand-editable.
            var json = JSON.ToNiceJSON(_setting, new JSONParameters { UseExtensions = false, UseEscapedUnicode = false });
            File.WriteAllText(SettingPath, json);
        }

        private void ReloadSetting(object sender, RoutedEventArgs e)
        {
            // Any exception while applying the file, from malformed JSON to a bad image path,
            // falls back to defaults without saving on exit and shows the full exception;
            // afterwards both paths rebind the list, restore the selection and show the window.
            if (File.Exists(SettingPath))
            {
                try
                {
                    if (_setting != null)
                    {
                        // The old hotkey is unregistered first because the new file may name
                        // another combination; on the first load _setting is null and nothing is
                        // removed.
                        RemoveHotkey(_setting.Hotkey);
                    }
                    // Cleared before parsing, so a failed parse leaves an empty list that
                    // LoadDefaultSetting then refills.
                    _seItems.Clear();
                    _selectedSE = null;
                    var json = File.ReadAllText(SettingPath);
                    _setting = JSON.ToObject<Setting>(json);
                    // Width sets both the input row and the list; Height caps the list's height.
                    gridInput.Width = svList.Width = _setting.Width;
                    svList.MaxHeight = _setting.Height;
                    borderBackgroundImage.Opacity = _setting.BackgroundImageOpacity;
                    if (!string.IsNullOrEmpty(_setting.BackgroundImage))
                    {
                        var brush = new ImageBrush { Stretch = Stretch.UniformToFill };
                        // RelativeOrAbsolute accepts both a full path or URL and a relative one.
                        brush.ImageSource = new BitmapImage(new Uri(_setting.BackgroundImage, UriKind.RelativeOrAbsolute));
                        borderBackgroundImage.Background = brush;
                    }
                    // A theme other than LIGHT or DARK, compared case-insensitively, is normalized
                    // to LIGHT, so the next save stores a valid value.
                    switch (_setting.Theme.ToUpper())
                    {
                        case "LIGHT":
                        case "DARK":
                            break;
                        default:
                            _setting.Theme = "LIGHT";
                            break;
                    }
                    if (_setting.Theme.ToUpper() == "LIGHT")
                    {
                        border.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#eee"));
                        tbInput.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#333"));
                        tbInput.CaretBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#888"));
                        tbSelectedSE.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#aaa"));
                    }
                    else
                    {
                        border.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#1f1f1f"));
                        tbInput.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#ddd"));
                        tbInput.CaretBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#eee"));
                        tbSelectedSE.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#888"));
                    }
                    // Ascending Id fixes the list order, which the next, previous and index
                    // selection commands all walk.
                    _setting.SearchEngines.Sort((a, b) => a.Id - b.Id);
                    // Every item starts filtered in and without remove controls; IsSelected marks
                    // the stored SelectedId, which the lookup after this block turns into
                    // _selectedSE.
                    _setting.SearchEngines.ForEach(t => _seItems.Add(new SearchEngineItem
                    {
                        Id = t.Id,
                        Name = t.Name,
                        Alias = t.Alias,
                        Url = t.Url,
                        Color = t.Color,
                        CanRemove = false,
                        IsSelected = t.Id == _setting.SelectedId,
                        Filtered = true
                    }));
                    // SetHotkey catches its own failures and only reports them, so a bad hotkey
                    // does not send the load into the default fallback.
                    SetHotkey(_setting.Hotkey, OnShowWindow);
                    Top = _setting.Top;
                    Left = _setting.Left;
                }
                catch (Exception ex)
                {
                    LoadDefaultSetting(false);
                    MessageBox.Show(ex.ToString());
                }
            }
            else
            {
                LoadDefaultSetting();
            }
            icSE.ItemsSource = _seItems;
            // If no item has IsSelected because SelectedId matches no engine, _selectedSE stays
            // null and the label keeps its previous text.
            var list = _seItems.Where(t => t.IsSelected);
            if (list != null && list.Count() > 0)
            {
                _selectedSE = list.First();
                tbSelectedSE.Text = _selectedSE.Name;
            }
            Show();
            Activate();
            tbInput.Focus();
        }

        /// <summary>
        /// Builds a one-engine setting centered horizontally and 30% down the primary screen: a
        /// 600-wide window on a 1920 by 1080 screen gets Left 660 and Top 324. Nothing here applies
        /// a theme or registers a hotkey.
        /// </summary>
        private void LoadDefaultSetting(bool saveWhenExit = true)
        {
            _setting = new Setting
            {
                SelectedId = 0,
                SearchEngines = new List<SimpleSearchEngineItem>
                        {
                            new SimpleSearchEngineItem
                            {
                                Id = 0,
                                Name="百度",
                                Alias="baidu",
                                Url="https://www.baidu.com/s?ie=UTF-8&wd=%s",
                                Color="#4d8cf4"
                            }
                        },
                Left = (SystemParameters.PrimaryScreenWidth - this.Width) / 2,
                Top = SystemParameters.PrimaryScreenHeight * 0.3,
            };
            _seItems.Clear();
            _setting.SearchEngines.ForEach(t => _seItems.Add(new SearchEngineItem
            {
                Id = t.Id,
                Name = t.Name,
                Alias = t.Alias,
                Url = t.Url,
                Color = t.Color,
                CanRemove = false,
                IsSelected = t.Id == _setting.SelectedId,
                Filtered = true
            }));
            Top = _setting.Top;
            Left = _setting.Left;
            _saveWhenExit = saveWhenExit;
        }

        private void Exit(object sender, RoutedEventArgs e)
        {
            // Saving happens only for a missing file, so changes made since loading an existing
            // file are not written here.
            if (notify != null)
                notify.Visible = false;
            // Defaults loaded for want of a file are written out, so the next start finds one.
            if (_saveWhenExit && !File.Exists(SettingPath))
                SaveSetting(null, null);
            Application.Current.Shutdown();
        }

        private void OpenSettingFile(object sender, RoutedEventArgs e)
        {
            // A missing file is first created from the current state, then Explorer opens with it
            // selected via the /select, switch.
            if (!File.Exists(SettingPath))
            {
                SaveSetting(null, null);
            }
            Process.Start("Explorer", "/select," + SettingPath);
        }

        private void tbInput_MouseMove(object sender, MouseEventArgs e)
        {
            // Marks mouse moves over the input handled so they stop there instead of bubbling to
            // parent handlers, such as a window-level drag.
            e.Handled = true;
        }

        private void SetHotkey(string hotkeyStr, EventHandler<HotkeyEventArgs> action)
        {
            SetHotkey(new HotkeyModel(hotkeyStr), action);
        }

        /// <summary>
        /// The registration name is the model's string form, the same name RemoveHotkey builds from
        /// the same text, so replace and remove find the same entry. AddOrReplace swaps any binding
        /// of that name; a failure, such as a combination already taken, is only reported.
        /// </summary>
        private void SetHotkey(HotkeyModel hotkey, EventHandler<HotkeyEventArgs> action)
        {
            var name = hotkey.ToString();
            try
            {
                HotkeyManager.Current.AddOrReplace(name, hotkey.CharKey, hotkey.ModifierKeys, action);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.ToString());
            }

        }

        private void RemoveHotkey(string hotkeyStr)
        {
            if (!string.IsNullOrEmpty(hotkeyStr))
            {
                HotkeyManager.Current.Remove(new HotkeyModel(hotkeyStr).ToString());
            }
        }

        private void tbInput_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // PreviewKeyDown sees Tab before the text box or focus navigation does.
            switch (e.Key)
            {
                case Key.Tab:
                    e.Handled = true;
                    // Tab turns the typed text into an engine filter: an engine stays visible if
                    // its Alias or Name contains it, case-sensitively. Empty text matches every
                    // engine, so Tab on an empty box resets the filter.
                    var key = tbInput.Text.Trim();
                    foreach (var t in _seItems)
                    {
                        // Alias may be null; comparing with true makes a null Alias count as no
                        // match.
                        t.Filtered = t.Alias?.Contains(key) == true || t.Name.Contains(key);
                    }
                    tbInput.Clear();
                    var list = _seItems.Where(t => t.Filtered);
                    if (list.Any())
                    {
                        if (_selectedSE != null)
                            _selectedSE.IsSelected = false;
                        _selectedSE = list.First();
                        _selectedSE.IsSelected = true;
                        tbSelectedSE.Text = _selectedSE.Name;
                    }
                    // The list is shown even when nothing matches, and then the previous selection
                    // stays in place.
                    gridList.Visibility = Visibility.Visible;
                    break;
                case Key.Up:
                    MoveToPreviousHistory();
                    break;
                case Key.Down:
                    MoveToNextHistory();
                    break;
            }
        }

        private void CommandBinding_FocusInput_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Each CanExecute handler in this window returns true, so these commands are always
            // enabled.
            e.CanExecute = true;
        }

        private void CommandBinding_FocusInput_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Repeated use steps through: focus the input, then clear its text and reset the
            // history cursor, then hide the window.
            if (!tbInput.IsFocused)
                tbInput.Focus();
            else if (!string.IsNullOrEmpty(tbInput.Text))
            {
                tbInput.Clear();
                _currentIndex = _histories.Count;
            }
            else
                Hide();
        }

        private void CommandBinding_SaveSetting_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void CommandBinding_SaveSetting_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            SaveSetting(null, null);
        }

        private void CommandBinding_ReloadSetting_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void CommandBinding_ReloadSetting_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ReloadSetting(null, null);
        }

        private void CommandBinding_OpenSetting_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void CommandBinding_OpenSetting_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            OpenSettingFile(null, null);
        }

        private void CommandBinding_ShowOrHideListPanel_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void CommandBinding_ShowOrHideListPanel_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            HideList(null, null);
        }

        private void CommandBinding_SelectNext_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void CommandBinding_SelectNext_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Moves within the filtered engines only and wraps: with three matches, next after the
            // last goes to the first. Nothing happens if no engine is selected or the selected one
            // is filtered out.
            var list = _seItems.Where(t => t.Filtered).ToList();
            if (list.Count < 1 || _selectedSE == null)
                return;

            var index = list.FindIndex(t => t.Id == _selectedSE.Id);
            if (index == -1)
                return;
            if (index == list.Count - 1)
            {
                _selectedSE.IsSelected = false;
                _selectedSE = list[0];
                _selectedSE.IsSelected = true;
                tbSelectedSE.Text = _selectedSE.Name;
            }
            else
            {
                _selectedSE.IsSelected = false;
                _selectedSE = list[++index];
                _selectedSE.IsSelected = true;
                tbSelectedSE.Text = _selectedSE.Name;
            }
        }

        private void CommandBinding_SelectPrevious_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void CommandBinding_SelectPrevious_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Mirror of SelectNext: previous from the first filtered engine wraps to the last.
            var list = _seItems.Where(t => t.Filtered).ToList();
            if (list.Count < 1 || _selectedSE == null)
                return;
            var index = list.FindIndex(t => t.Id == _selectedSE.Id);
            if (index == -1)
                return;
            if (index == 0)
            {
                _selectedSE.IsSelected = false;
                _selectedSE = list[list.Count - 1];
                _selectedSE.IsSelected = true;
                tbSelectedSE.Text = _selectedSE.Name;
            }
            else
            {
                _selectedSE.IsSelected = false;
                _selectedSE = list[--index];
                _selectedSE.IsSelected = true;
                tbSelectedSE.Text = _selectedSE.Name;
            }
        }

        private void CommandBinding_SelectIndexSearchEngine_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void CommandBinding_SelectIndexSearchEngine_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The parameter is a zero-based index string into the filtered engines, e.g. '0'
            // selects the first match; indexes past the end are ignored, and a selection must
            // already exist.
            var index = int.Parse(e.Parameter as string);
            var list = _seItems.Where(t => t.Filtered).ToList();
            if (list.Count >= 1 && _selectedSE != null && index <= list.Count - 1)
            {
                _selectedSE.IsSelected = false;
                _selectedSE = list[index];
                _selectedSE.IsSelected = true;
                tbSelectedSE.Text = _selectedSE.Name;
            }
        }

        private void CommandBinding_SelectHistory_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void CommandBinding_SelectHistory_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // 'N' steps forward in history; any other parameter, null included, steps back.
            var p = e.Parameter as string;
            if (p == "N")
            {
                MoveToNextHistory();
            }
            else
            {
                MoveToPreviousHistory();
            }
        }

        private void CommandBinding_ClearInput_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void CommandBinding_ClearInput_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var p = e.Parameter as string;
            // 'U' keeps only the text from the selection start onward, so 'hello world' with the
            // caret at 6 leaves 'world'; any other parameter clears everything.
            if (p == "U")
            {
                var start = tbInput.SelectionStart;
                tbInput.Text = tbInput.Text.Substring(start);
            }
            else
            {
                tbInput.Clear();
            }
        }
    }
}
