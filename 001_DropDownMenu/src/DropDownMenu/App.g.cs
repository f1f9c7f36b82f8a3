// Does what Silverlight's build generates from App.xaml.
namespace DropDownMenu {
    public partial class App {
        private bool _contentLoaded;

        public void InitializeComponent() {
            if (_contentLoaded)
                return;
            _contentLoaded = true;
            System.Windows.Application.LoadComponent(this, new System.Uri("/DropDownMenu;component/App.xaml", System.UriKind.Relative));
        }
    }
}
