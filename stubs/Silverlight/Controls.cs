// Stands in for Silverlight's controls (System.Windows.Controls): templates from themes/generic.xaml,
// content, items and panels. Renders nothing and arranges nothing: panels only hold their children.
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;

namespace System.Windows.Controls
{
    public enum Orientation
    {
        Vertical,
        Horizontal
    }

    public class Control : FrameworkElement
    {
        public static readonly DependencyProperty TemplateProperty =
            DependencyProperty.Register("Template", typeof(ControlTemplate), typeof(Control), null);

        private Dictionary<string, object> _templateScope = new Dictionary<string, object>();
        private bool _templateApplied;
        internal FrameworkElement TemplateRoot;

        public Control()
        {
            IsEnabled = true;
        }

        protected object DefaultStyleKey { get; set; }
        /// <summary>
        /// In this stub these font properties are plain values that no child inherits, and FontSize
        /// starts at 0. In Silverlight they are inherited dependency properties with a nonzero
        /// default size.
        /// </summary>
        public FontFamily FontFamily { get; set; }
        public double FontSize { get; set; }
        public FontWeight FontWeight { get; set; }
        public FontStyle FontStyle { get; set; }
        public FontStretch FontStretch { get; set; }
        public Brush Foreground { get; set; }
        /// <summary>
        /// A plain value here: it does not pass to the children, and Button ignores it. In
        /// Silverlight a disabled parent disables everything inside it.
        /// </summary>
        public bool IsEnabled { get; set; }

        public ControlTemplate Template
        {
            get { return (ControlTemplate)GetValue(TemplateProperty); }
            set { SetValue(TemplateProperty, value); }
        }

        public bool Focus()
        {
            // Focus always succeeds here. Silverlight's Control.Focus returns false, and leaves
            // focus where it was, for a control that is disabled, hidden or not a tab stop.
            InputManager.Focused = this;
            return true;
        }

        protected DependencyObject GetTemplateChild(string childName)
        {
            object child;
            return _templateScope.TryGetValue(childName, out child) ? child as DependencyObject : null;
        }

        protected virtual void OnMouseEnter(MouseEventArgs e)
        {
        }

        protected virtual void OnMouseLeave(MouseEventArgs e)
        {
        }

        internal void PointerEntered(MouseEventArgs e)
        {
            OnMouseEnter(e);
        }

        internal void PointerLeft(MouseEventArgs e)
        {
            OnMouseLeave(e);
        }

        // Template, else the default style's, built with its own name scope, then OnApplyTemplate.
        internal void ApplyTemplate()
        {
            // The template is built once, so a Template set after the first Measure is never built
            // here. Silverlight applies the new template on the next layout pass.
            if (_templateApplied)
                return;
            _templateApplied = true;
            var style = DefaultStyleKey is Type ? Style.Default((Type)DefaultStyleKey) : null;
            if (style != null)
                style.ApplyTo(this);
            TemplateRoot = Template != null ? Template.Build(this, _templateScope) : DefaultTemplateRoot();
            if (TemplateRoot != null)
                TemplateRoot.VisualParent = this;
            OnApplyTemplate();
        }

        internal virtual FrameworkElement DefaultTemplateRoot()
        {
            return null;
        }

        internal override IEnumerable<UIElement> VisualChildren
        {
            get { return Tree.Only(TemplateRoot); }
        }
    }

    // What a ContentControl or ContentPresenter shows: an element as it is, anything else in a TextBlock of its own.
    internal sealed class ContentView
    {
        internal object Content;
        internal UIElement Shown;

        internal void Set(UIElement host, object content)
        {
            Tree.Detach(host, Content);
            if (Shown != null && Shown.VisualParent == host)
                Shown.VisualParent = null;
            Content = content;
            Shown = content == null ? null : content as UIElement ?? new TextBlock() { Text = content.ToString() };
            Tree.Attach(host, Shown, true);
        }
    }

    [ContentProperty("Content")]
    public class ContentControl : Control
    {
        private readonly ContentView _view = new ContentView();

        public object Content
        {
            get { return _view.Content; }
            set { _view.Set(this, value); }
        }

        internal override IEnumerable<UIElement> VisualChildren
        {
            get { return TemplateRoot != null ? base.VisualChildren : Tree.Only(_view.Shown); }
        }
    }

    [ContentProperty("Content")]
    public class ContentPresenter : FrameworkElement
    {
        private readonly ContentView _view = new ContentView();

        public object Content
        {
            get { return _view.Content; }
            set { _view.Set(this, value); }
        }

        internal override IEnumerable<UIElement> VisualChildren
        {
            get { return Tree.Only(_view.Shown); }
        }
    }

    [ContentProperty("Content")]
    public class UserControl : Control
    {
        private UIElement _content;

        public UIElement Content
        {
            get { return _content; }
            set { _content = Tree.Replace(this, _content, value); }
        }

        internal override IEnumerable<UIElement> VisualChildren
        {
            get { return Tree.Only(_content); }
        }
    }

    public class ScrollViewer : ContentControl
    {
        public double HorizontalOffset { get; private set; }
        public double VerticalOffset { get; private set; }
        public Thickness Padding { get; set; }

        public double ViewportWidth
        {
            get { return Math.Max(0, ActualWidth - Padding.Left - Padding.Right); }
        }

        public double ViewportHeight
        {
            get { return Math.Max(0, ActualHeight - Padding.Top - Padding.Bottom); }
        }

        public void ScrollToHorizontalOffset(double offset)
        {
            // The offset is kept at once and only floored at 0. Silverlight also caps it at the
            // scrollable extent and applies it after layout.
            HorizontalOffset = Math.Max(0, offset);
        }

        public void ScrollToVerticalOffset(double offset)
        {
            VerticalOffset = Math.Max(0, offset);
        }
    }

    public class Button : ContentControl
    {
        private bool _pressed;

        public Button()
        {
            MouseLeftButtonDown += (sender, e) => _pressed = true;
            MouseLeftButtonUp += (sender, e) =>
            {
                if (!_pressed)
                    return;
                _pressed = false;
                // Click follows any button-up that comes after a button-down on this button,
                // whatever IsEnabled says. Silverlight's Button raises no Click while disabled,
                // and it also clicks from the Space and Enter keys.
                if (Click != null)
                    Click(this, new RoutedEventArgs());
            };
        }

        public event RoutedEventHandler Click;
    }

    public class ItemCollection : PresentationFrameworkCollection<object>
    {
        internal ItemCollection(UIElement owner)
            : base(owner, false)
        {
        }
    }

    public class UIElementCollection : PresentationFrameworkCollection<UIElement>
    {
        internal UIElementCollection(UIElement owner)
            : base(owner, true)
        {
        }
    }

    [ContentProperty("Items")]
    public class ItemsControl : Control
    {
        public static readonly DependencyProperty ItemsPanelProperty =
            DependencyProperty.Register("ItemsPanel", typeof(ItemsPanelTemplate), typeof(ItemsControl), null);

        private IEnumerable _itemsSource;
        internal ItemsPresenter Presenter;

        public ItemsControl()
        {
            Items = new ItemCollection(this);
            Items.CollectionChanged += OnItemsChanged;
        }

        public ItemCollection Items { get; private set; }

        public IEnumerable ItemsSource
        {
            get { return _itemsSource; }
            set
            {
                if (_itemsSource is INotifyCollectionChanged)
                    ((INotifyCollectionChanged)_itemsSource).CollectionChanged -= OnItemsChanged;
                // Setting ItemsSource here leaves Items as it is, just hidden behind the source.
                // Silverlight throws if Items already holds elements, and makes Items read-only
                // while a source is set.
                _itemsSource = value;
                if (value is INotifyCollectionChanged)
                    ((INotifyCollectionChanged)value).CollectionChanged += OnItemsChanged;
                OnItemsChanged(this, null);
            }
        }

        public ItemsPanelTemplate ItemsPanel
        {
            get { return (ItemsPanelTemplate)GetValue(ItemsPanelProperty); }
            set { SetValue(ItemsPanelProperty, value); }
        }

        internal IEnumerable ShownItems
        {
            get { return _itemsSource ?? Items; }
        }

        protected virtual DependencyObject GetContainerForItemOverride()
        {
            return new ContentPresenter();
        }

        protected virtual bool IsItemItsOwnContainerOverride(object item)
        {
            return item is UIElement;
        }

        protected virtual void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            if (element != item && element is ContentPresenter)
                ((ContentPresenter)element).Content = item;
        }

        internal UIElement ContainerFor(object item)
        {
            var container = IsItemItsOwnContainerOverride(item) ? (DependencyObject)item : GetContainerForItemOverride();
            PrepareContainerForItemOverride(container, item);
            return (UIElement)container;
        }

        internal override FrameworkElement DefaultTemplateRoot()
        {
            return new ItemsPresenter() { TemplatedParent = this };
        }

        private void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (Presenter != null)
                Presenter.Fill();
        }
    }

    // A panel from the ItemsControl's ItemsPanel (else a StackPanel) holding a container per item.
    public class ItemsPresenter : FrameworkElement
    {
        private Panel _panel;

        internal void Generate()
        {
            var owner = TemplatedParent as ItemsControl;
            if (_panel != null || owner == null)
                return;
            owner.Presenter = this;
            _panel = owner.ItemsPanel != null ? (Panel)owner.ItemsPanel.Build(owner, new Dictionary<string, object>()) : new StackPanel();
            _panel.VisualParent = this;
            Fill();
        }

        internal void Fill()
        {
            // Every change rebuilds the whole panel, so a container from before a change is
            // replaced by a new one, unlike Silverlight, which keeps the containers of items that
            // stay.
            _panel.Children.Clear();
            foreach (var item in ((ItemsControl)TemplatedParent).ShownItems.Cast<object>().ToList())
                _panel.Children.Add(((ItemsControl)TemplatedParent).ContainerFor(item));
        }

        internal override IEnumerable<UIElement> VisualChildren
        {
            get { return Tree.Only(_panel); }
        }
    }

    [ContentProperty("Children")]
    public class Panel : FrameworkElement
    {
        public Panel()
        {
            Children = new UIElementCollection(this);
        }

        public UIElementCollection Children { get; private set; }
        public Brush Background { get; set; }

        internal override IEnumerable<UIElement> VisualChildren
        {
            get { return Children; }
        }
    }

    public class StackPanel : Panel
    {
        public Orientation Orientation { get; set; }
    }

    public class Grid : Panel
    {
        public static readonly DependencyProperty RowProperty =
            DependencyProperty.RegisterAttached("Row", typeof(int), typeof(Grid), null);

        public Grid()
        {
            RowDefinitions = new List<RowDefinition>();
            ColumnDefinitions = new List<ColumnDefinition>();
        }

        public List<RowDefinition> RowDefinitions { get; private set; }
        public List<ColumnDefinition> ColumnDefinitions { get; private set; }

        public static void SetRow(FrameworkElement element, int value)
        {
            element.SetValue(RowProperty, value);
        }

        public static int GetRow(FrameworkElement element)
        {
            return (int)element.GetValue(RowProperty);
        }
    }

    public class RowDefinition
    {
        public RowDefinition()
        {
            Height = new GridLength(1, GridUnitType.Star);
        }

        public GridLength Height { get; set; }
        public double MinHeight { get; set; }
    }

    public class ColumnDefinition
    {
        public ColumnDefinition()
        {
            Width = new GridLength(1, GridUnitType.Star);
        }

        public GridLength Width { get; set; }
    }

    [ContentProperty("Child")]
    public class Border : FrameworkElement
    {
        private UIElement _child;

        public UIElement Child
        {
            get { return _child; }
            set { _child = Tree.Replace(this, _child, value); }
        }

        public Thickness BorderThickness { get; set; }
        public Brush BorderBrush { get; set; }
        public Brush Background { get; set; }
        public CornerRadius CornerRadius { get; set; }

        internal override IEnumerable<UIElement> VisualChildren
        {
            get { return Tree.Only(_child); }
        }
    }

    public class TextBlock : FrameworkElement
    {
        public TextBlock()
        {
            Inlines = new List<Documents.Inline>();
        }

        public List<Documents.Inline> Inlines { get; private set; }
        public FontFamily FontFamily { get; set; }
        public double FontSize { get; set; }
        public FontWeight FontWeight { get; set; }
        public FontStyle FontStyle { get; set; }
        public FontStretch FontStretch { get; set; }
        public Brush Foreground { get; set; }

        // The text is that of the Runs.
        public string Text
        {
            get { return string.Concat(Inlines.OfType<Documents.Run>().Select(run => run.Text)); }
            set
            {
                Inlines.Clear();
                Inlines.Add(new Documents.Run() { Text = value });
            }
        }
    }

    public class ControlTemplate : FrameworkTemplate
    {
        public Type TargetType { get; set; }
    }

    public class ItemsPanelTemplate : FrameworkTemplate
    {
    }
}

namespace System.Windows.Controls.Primitives
{
    [ContentProperty("Child")]
    public class Popup : FrameworkElement
    {
        private UIElement _child;
        private bool _isOpen;

        public UIElement Child
        {
            get { return _child; }
            set { _child = Tree.Replace(this, _child, value); }
        }

        public double HorizontalOffset { get; set; }
        public double VerticalOffset { get; set; }

        public bool IsOpen
        {
            get { return _isOpen; }
            set
            {
                var closing = _isOpen && !value;
                _isOpen = value;
                // Only closing raises an event in this stub. Silverlight's Popup also raises
                // Opened when it opens.
                if (closing && Closed != null)
                    Closed(this, EventArgs.Empty);
            }
        }

        public event EventHandler Closed;

        internal override IEnumerable<UIElement> VisualChildren
        {
            get { return Tree.Only(_child); }
        }
    }
}

namespace System.Windows.Documents
{
    public abstract class Inline : DependencyObject
    {
        public FontFamily FontFamily { get; set; }
        public double FontSize { get; set; }
        public FontWeight FontWeight { get; set; }
        public FontStyle FontStyle { get; set; }
        public FontStretch FontStretch { get; set; }
        public Brush Foreground { get; set; }
    }

    public sealed class Run : Inline
    {
        public string Text { get; set; }
    }
}

namespace System.Windows.Shapes
{
    public class Rectangle : FrameworkElement
    {
    }
}
