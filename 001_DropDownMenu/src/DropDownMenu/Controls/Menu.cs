namespace System.Windows.Controls {
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Represents a menu control that has a hierarchical set of header
    /// and sub-menu items.
    /// </summary>
    [TemplatePart(Name = "RootElement", Type = typeof(FrameworkElement))]
    public class Menu : ItemsControl, IItemsControl {
        #region Properties
        /// <summary>
        /// Gets the menu tracker.
        /// </summary>
        /// <value>The menu tracker.</value>
        internal MenuTracker _menu_tracker;
        /// <summary>
        /// Weak references to all menu instances that have been created.
        /// </summary>
        internal static List<WeakReference> _instances = new List<WeakReference>();
        #endregion
        #region ActivationKeyGestureProperty
        /// <summary>
        /// Identifies the ActivationKeyGesture dependency property.
        /// </summary>
        /// <value>ActivationKeyGesture dependency property.</value>
        public static readonly DependencyProperty ActivationKeyGestureProperty = DependencyProperty.Register(
                "ActivationKeyGesture",
                typeof(MenuKeyGesture),
                typeof(Menu),
                new PropertyMetadata(new MenuKeyGesture() { Gesture = Input.Key.Ctrl, ModifierKey = Input.ModifierKeys.None },
                    delegate(DependencyObject d, DependencyPropertyChangedEventArgs e) {
                    }));
        #endregion
        #region Members
        /// <summary>
        /// Key for this menu's cached fade storyboard in a popup's resources. It is unique per
        /// menu, so menus never reuse each other's storyboard.
        /// </summary>
        private Guid _uniq_anime_guid = Guid.NewGuid();
        #endregion
        #region Constructors
        static Menu() { }
        /// <summary>
        /// Initializes a new instance of the <see cref="Menu"/> class.
        /// </summary>
        public Menu() {
            DefaultStyleKey = typeof(Menu);
            Loaded += delegate(object sender, RoutedEventArgs e) {
                // The tracker is created only on Loaded, when GetRoot can walk the menu's parents.
                // Until then Tracker is null.
                _menu_tracker = new MenuTracker(this, this, this.GetRoot(), true);
            };
            // Held weakly, so the static list does not keep menus alive. CloseAllPopups reaches
            // every live menu through it.
            lock (_instances) _instances.Add(new WeakReference(this));
        }
        /// <summary>
        /// Prunes every dead entry, not just this one. Finalizers run on another thread, hence the
        /// lock.
        /// </summary>
        ~Menu() { lock (_instances) _instances.RemoveAll(menu => !menu.IsAlive); }
        /// <summary>
        /// Fades the popup's child from 0 to 1 over 250 ms. The storyboard is built once per popup,
        /// cached under this menu's key and restarted on later calls. Opacity is zeroed first so
        /// the child does not show at full opacity before the fade starts.
        /// </summary>
        public void AnimatePopup(Primitives.Popup popup) {
            Media.Animation.Storyboard story = null;
            popup.Child.Opacity = 0;
            if (!popup.Resources.Contains(_uniq_anime_guid.ToString())) {
                var dr = new Duration(TimeSpan.FromMilliseconds(250));

                var anime = new Media.Animation.DoubleAnimation() { Duration = dr };
                story = new Media.Animation.Storyboard() { Duration = dr };
                story.Children.Add(anime);
                Media.Animation.Storyboard.SetTarget(anime, popup.Child);
                Media.Animation.Storyboard.SetTargetProperty(anime, new PropertyPath("(UIElement.Opacity)"));
                anime.To = 1;

                popup.Resources.Add(_uniq_anime_guid.ToString(), story);
                story.Begin();
            }
            else {
                story = popup.Resources[_uniq_anime_guid.ToString()] as Media.Animation.Storyboard;
                story.Begin();
            }
        }

        /// <summary>
        /// 使所有的Menu缩回去
        /// </summary>
        public static void CloseAllPopups() {
            List<Menu> menus;
            // Live targets are copied under the lock and closed outside it. Collected menus yield
            // null and are dropped.
            lock (_instances) menus = _instances.Select(menu => menu.Target as Menu).Where(menu => menu != null).ToList();
            menus.ForEach(((menu) => {
                // A failure in one menu, such as one not yet loaded with a null tracker, is
                // swallowed so the others still close.
                try { menu.ClosePopups(); } catch { }
            }));
        }
        #endregion
        #region Overrides
        /// <summary>
        /// Creates or identifies the element that is used to display the
        /// given item.
        /// </summary>
        /// <returns>The element that is used to display the given item.</returns>
        protected override DependencyObject GetContainerForItemOverride() {
            return new MenuItem();
        }

        /// <summary>
        /// Determines if the specified item is (or is eligible to be) its own
        /// container.
        /// </summary>
        /// <param name="item">The item to check.</param>
        /// <returns>True if the item is (or is eligible to be) its own
        /// container; otherwise, false.</returns>
        protected override bool IsItemItsOwnContainerOverride(object item) {
            return item is MenuItem;
        }

        /// <summary>
        /// Prepares the specified element to display the specified item.
        /// </summary>
        /// <param name="element">Element used to display the specified
        /// item.</param>
        /// <param name="item">Specified item.</param>
        protected override void PrepareContainerForItemOverride(DependencyObject element, object item) {
            if (element is MenuItem) {
                MenuItem menuItem = element as MenuItem;
                // Items that are already MenuItems keep their own Header. Only data items become
                // the header.
                if (!IsItemItsOwnContainerOverride(item))
                    menuItem.Header = item;

                // pass these down to the children
                menuItem.Menu = this;
                // Every container made here is linked back to this menu and marked top-level.
                menuItem.TopLevel = true;
            }

            base.PrepareContainerForItemOverride(element, item);
        }
        #endregion
        #region Methods
        /// <summary>
        /// Closes all nested menus
        /// </summary>
        internal void ClosePopups() {
            // Only MenuItem entries are closed, and this needs the tracker created on Loaded.
            this.Items.OfType<MenuItem>().ToList().ForEach((item) => {
                _menu_tracker.CloseAllChildPopups(item, true);
            });
        }
        #endregion
        #region Public Properties
        /// <summary>
        /// Gets the menu tracker currently in use by this menu.
        /// </summary>
        /// <value>Menu tracker currently in use by this menu.</value>
        internal MenuTracker Tracker {
            get { return _menu_tracker; }
        }

        /// <summary>
        /// Gets or sets the gesture that activate the top menu.
        /// </summary>
        /// <value>The menu key gesture that activate the top menu.</value>
        public MenuKeyGesture ActivationKeyGesture {
            get { return (MenuKeyGesture)GetValue(ActivationKeyGestureProperty); }
            set { SetValue(ActivationKeyGestureProperty, value); }
        }
        #endregion

        IEnumerable<MenuItem> IItemsControl.InternalItems {
            get { return this.Items.OfType<MenuItem>(); }
        }
    }
}
