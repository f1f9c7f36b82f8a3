// Stands in for Silverlight's UIElement and FrameworkElement (System.Windows): the element tree, its
// events and the layout pass. Renders nothing: sizes are the ones set (0 while collapsed), transforms are the
// identity.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace System.Windows
{
    public class UIElement : DependencyObject
    {
        private readonly Dictionary<string, Delegate> _handlers = new Dictionary<string, Delegate>();

        // Where the element is placed for display: VisualTreeHelper.GetParent and routed events follow it.
        internal UIElement VisualParent;

        public UIElement()
        {
            Opacity = 1;
        }

        public Visibility Visibility { get; set; }
        public double Opacity { get; set; }

        public event MouseEventHandler MouseEnter { add { On("MouseEnter", value); } remove { Off("MouseEnter", value); } }
        public event MouseEventHandler MouseLeave { add { On("MouseLeave", value); } remove { Off("MouseLeave", value); } }
        public event MouseEventHandler MouseMove { add { On("MouseMove", value); } remove { Off("MouseMove", value); } }
        public event MouseButtonEventHandler MouseLeftButtonDown { add { On("MouseLeftButtonDown", value); } remove { Off("MouseLeftButtonDown", value); } }
        public event MouseButtonEventHandler MouseLeftButtonUp { add { On("MouseLeftButtonUp", value); } remove { Off("MouseLeftButtonUp", value); } }
        public event KeyEventHandler KeyDown { add { On("KeyDown", value); } remove { Off("KeyDown", value); } }
        public event KeyEventHandler KeyUp { add { On("KeyUp", value); } remove { Off("KeyUp", value); } }

        internal void On(string name, Delegate handler)
        {
            Delegate current;
            _handlers.TryGetValue(name, out current);
            _handlers[name] = Delegate.Combine(current, handler);
        }

        internal void Off(string name, Delegate handler)
        {
            Delegate current;
            if (_handlers.TryGetValue(name, out current))
                _handlers[name] = Delegate.Remove(current, handler);
        }

        // The handlers as they stand now: a handler added while they run waits for the next raising.
        internal Delegate[] Handlers(string name)
        {
            Delegate current;
            return _handlers.TryGetValue(name, out current) && current != null ? current.GetInvocationList() : new Delegate[0];
        }

        internal void Raise(string name, EventArgs e)
        {
            foreach (var handler in Handlers(name))
                Application.Guard(() => handler.DynamicInvoke(this, e));
        }

        internal virtual IEnumerable<UIElement> VisualChildren
        {
            get { return Enumerable.Empty<UIElement>(); }
        }

        public GeneralTransform TransformToVisual(UIElement visual)
        {
            return new GeneralTransform();
        }

        public void UpdateLayout()
        {
            LayoutManager.Update(this);
        }

        public void InvalidateMeasure()
        {
            // Every layout pass measures the whole tree, so there is nothing to mark.
        }
    }

    public class FrameworkElement : UIElement
    {
        private ResourceDictionary _resources;

        internal DependencyObject LogicalParent;
        internal Dictionary<string, object> NameScope;
        internal DependencyObject TemplatedParent;
        internal bool IsLoaded;

        public FrameworkElement()
        {
            Width = double.NaN;
            Height = double.NaN;
        }

        public DependencyObject Parent
        {
            get { return LogicalParent; }
        }

        public string Name { get; set; }
        public object Tag { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public Thickness Margin { get; set; }
        public HorizontalAlignment HorizontalAlignment { get; set; }
        public VerticalAlignment VerticalAlignment { get; set; }

        public double ActualWidth
        {
            get { return Visibility == Visibility.Collapsed || double.IsNaN(Width) ? 0 : Width; }
        }

        public double ActualHeight
        {
            get { return Visibility == Visibility.Collapsed || double.IsNaN(Height) ? 0 : Height; }
        }

        public ResourceDictionary Resources
        {
            get { return _resources ?? (_resources = new ResourceDictionary()); }
            set { _resources = value; }
        }

        public event RoutedEventHandler Loaded { add { On("Loaded", value); } remove { Off("Loaded", value); } }
        public event EventHandler LayoutUpdated { add { On("LayoutUpdated", value); } remove { Off("LayoutUpdated", value); } }

        public void SetBinding(DependencyProperty dp, Binding binding)
        {
            // This stub's SetBinding returns nothing, where Silverlight's returns the binding's
            // expression.
            binding.Attach(this, dp);
        }

        public object FindName(string name)
        {
            for (var element = this; element != null; element = element.Parent as FrameworkElement)
            {
                object found;
                if (element.NameScope != null)
                    return element.NameScope.TryGetValue(name, out found) ? found : null;
            }
            return null;
        }

        public virtual void OnApplyTemplate()
        {
        }

        protected virtual Size MeasureOverride(Size availableSize)
        {
            foreach (var child in VisualChildren.OfType<FrameworkElement>().ToList())
                child.Measure(availableSize);
            return new Size();
        }

        internal void Measure(Size available)
        {
            // Margin, alignment and minimum or maximum sizes play no part here. Silverlight takes
            // the margin out of the available size before measuring.
            var size = new Size(double.IsNaN(Width) ? available.Width : Width, double.IsNaN(Height) ? available.Height : Height);
            var control = this as Controls.Control;
            if (control != null)
                control.ApplyTemplate();
            var presenter = this as Controls.ItemsPresenter;
            if (presenter != null)
                presenter.Generate();
            MeasureOverride(size);
        }
    }

    // Keeps Parent (logical) and VisualParent (display) in step as elements are placed and removed.
    internal static class Tree
    {
        internal static void Attach(UIElement owner, object child, bool display)
        {
            var element = child as FrameworkElement;
            if (element != null && element.LogicalParent == null)
                element.LogicalParent = owner;
            if (display && child is UIElement)
                ((UIElement)child).VisualParent = owner;
        }

        internal static void Detach(UIElement owner, object child)
        {
            var element = child as FrameworkElement;
            if (element != null && element.LogicalParent == owner)
                element.LogicalParent = null;
            if (child is UIElement && ((UIElement)child).VisualParent == owner)
                ((UIElement)child).VisualParent = null;
        }

        internal static UIElement Replace(UIElement owner, UIElement old, UIElement value)
        {
            Detach(owner, old);
            Attach(owner, value, true);
            return value;
        }

        internal static IEnumerable<UIElement> Only(UIElement element)
        {
            return element == null ? Enumerable.Empty<UIElement>() : new[] { element };
        }

        internal static IEnumerable<UIElement> Descendants(UIElement root)
        {
            yield return root;
            foreach (var child in root.VisualChildren.ToList())
                foreach (var element in Descendants(child))
                    yield return element;
        }
    }

    public class PresentationFrameworkCollection<T> : ObservableCollection<T>
    {
        private readonly UIElement _owner;
        private readonly bool _display;

        internal PresentationFrameworkCollection(UIElement owner, bool display)
        {
            _owner = owner;
            _display = display;
        }

        protected override void InsertItem(int index, T item)
        {
            Tree.Attach(_owner, item, _display);
            base.InsertItem(index, item);
        }

        protected override void RemoveItem(int index)
        {
            Tree.Detach(_owner, this[index]);
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            foreach (var item in this)
                Tree.Detach(_owner, item);
            base.ClearItems();
        }
    }

    // The layout pass and Loaded.
    internal static class LayoutManager
    {
        // The plug-in's content size, given to the root visual.
        internal static readonly Size HostSize = new Size(800, 600);

        private static bool _inPass;

        internal static void Update(UIElement element)
        {
            if (_inPass)
                return;
            var root = element;
            while (root.VisualParent != null)
                root = root.VisualParent;
            var isRootVisual = Application.Current != null && Application.Current.RootVisual == root;
            _inPass = true;
            try
            {
                var top = root as FrameworkElement;
                if (top != null)
                    top.Measure(isRootVisual ? HostSize : new Size(top.Width, top.Height));
            }
            finally
            {
                _inPass = false;
            }
            foreach (var each in Tree.Descendants(root).ToList())
                each.Raise("LayoutUpdated", EventArgs.Empty);
            if (!isRootVisual)
                return;
            foreach (var each in Tree.Descendants(root).OfType<FrameworkElement>().Where(e => !e.IsLoaded).ToList())
            {
                each.IsLoaded = true;
                each.Raise("Loaded", new RoutedEventArgs());
            }
        }
    }
}
