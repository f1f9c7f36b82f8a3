// Does what Silverlight's build generates from Page.xaml: loads it and sets a field per x:Name.
using System.Windows.Controls;

namespace DropDownMenu {
    public partial class Page {
        internal Grid LayoutRoot;
        internal MenuItem view_checked_1;
        internal MenuItem view_checked_gr_1;
        internal MenuItem view_checked_gr_2;
        internal MenuItem view_checked_gr_3;
        internal TextBlock _click_text;
        private bool _contentLoaded;

        public void InitializeComponent() {
            if (_contentLoaded)
                return;
            _contentLoaded = true;
            System.Windows.Application.LoadComponent(this, new System.Uri("/DropDownMenu;component/Page.xaml", System.UriKind.Relative));
            this.LayoutRoot = (Grid)this.FindName("LayoutRoot");
            this.view_checked_1 = (MenuItem)this.FindName("view_checked_1");
            this.view_checked_gr_1 = (MenuItem)this.FindName("view_checked_gr_1");
            this.view_checked_gr_2 = (MenuItem)this.FindName("view_checked_gr_2");
            this.view_checked_gr_3 = (MenuItem)this.FindName("view_checked_gr_3");
            this._click_text = (TextBlock)this.FindName("_click_text");
        }
    }
}
