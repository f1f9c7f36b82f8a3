/*
 * Code-behind for the demo page. One menu handler toggles browser full-screen mode. Another writes
 * the clicked MenuItem's header text into _click_text and then returns focus to the root visual.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace DropDownMenu {
    public partial class Page : UserControl {
        public Page() {
            InitializeComponent();

            Loaded += OnLoaded;
        }

        protected void OnLoaded(object sender, RoutedEventArgs e) {
       
        }

        private void OnFullScreenClick(object menu_sender, RoutedEventArgs menu_e) {
            // Flips the Silverlight host between full-screen and embedded display.
            Application.Current.Host.Content.IsFullScreen = !Application.Current.Host.Content.IsFullScreen;
        }

        private void OnMenuClick(object menu_sender, RoutedEventArgs menu_e) {
            // The work is deferred through the dispatcher, and the original sender and arguments
            // are passed along to the queued delegate.
            this.Dispatcher.BeginInvoke((EventHandler)((sender, e) =>
                {
                    if (sender is MenuItem) {
                        var item = (MenuItem)sender;

                        string header = string.Empty;
                        // A string header is used directly. For a FrameworkElement header the item
                        // extracts the text itself. A null or other header shows "Unknown".
                        if (item.Header != null && item.Header is string)
                            header = item.Header.ToString();
                        else if (item.Header is FrameworkElement)
                            header = item.FindHeaderControlText((FrameworkElement)item.Header);
                        else
                            header = "Unknown";

                        this._click_text.Text = string.Format("You have clicked item [{0}]", header);
                        (Application.Current.RootVisual as UserControl).Focus();
                    }
                }), menu_sender, menu_e);
        }
    }
}
