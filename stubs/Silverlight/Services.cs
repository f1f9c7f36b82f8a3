// Stands in for the rest of the Silverlight runtime that the project names: the dispatcher (one queue that
// the host runs, on the thread that created the Application), data binding (Source and a property path, one
// step deep), automation's accelerator key, and System.Windows.Ink, which the files only name in a using.
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Windows.Markup;

namespace System.Windows.Threading
{
    public class Dispatcher
    {
        private static readonly Queue<Action> _queue = new Queue<Action>();

        internal static readonly Dispatcher Current = new Dispatcher();

        internal Thread Thread;

        private Dispatcher()
        {
        }

        public bool CheckAccess()
        {
            return Thread == Thread.CurrentThread;
        }

        public DispatcherOperation BeginInvoke(Action a)
        {
            lock (_queue)
                _queue.Enqueue(a);
            return new DispatcherOperation();
        }

        public DispatcherOperation BeginInvoke(Delegate d, params object[] args)
        {
            return BeginInvoke(() => d.DynamicInvoke(args));
        }

        // Runs what is queued, and what that queues, each call guarded.
        internal static void Run()
        {
            Action next;
            while ((next = Next()) != null)
                Application.Guard(next);
        }

        private static Action Next()
        {
            lock (_queue)
                return _queue.Count > 0 ? _queue.Dequeue() : null;
        }
    }

    public sealed class DispatcherOperation
    {
        internal DispatcherOperation()
        {
        }
    }
}

namespace System.Windows.Data
{
    /// <summary>
    /// There is no OneTime here, while Silverlight's enum also has OneTime, as 0.
    /// </summary>
    public enum BindingMode
    {
        OneWay = 1,
        TwoWay = 3
    }

    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    public class Binding
    {
        public Binding(string path)
        {
            Path = new PropertyPath(path);
            Mode = BindingMode.OneWay;
        }

        public PropertyPath Path { get; set; }
        public BindingMode Mode { get; set; }
        public object Source { get; set; }

        // The target takes the source's value now and as it changes; TwoWay writes changes back.
        internal void Attach(DependencyObject target, DependencyProperty property)
        {
            var source = Source as DependencyObject;
            var sourceProperty = source == null ? null : DependencyProperty.Find(source.GetType(), Path.Path);
            // With no Source this throws, since the value is read from Source itself, while
            // Silverlight falls back to the target's DataContext.
            target.SetValue(property, XamlLoader.GetMember(Source, Path.Path));
            if (sourceProperty != null)
                source.ValueChanged += changed =>
                {
                    if (changed == sourceProperty)
                        target.SetValue(property, source.GetValue(sourceProperty));
                };
            if (Mode == BindingMode.TwoWay)
                target.ValueChanged += changed =>
                {
                    if (changed == property)
                        XamlLoader.SetMember(Source, Path.Path, target.GetValue(property));
                };
        }
    }
}

namespace System.Windows.Automation
{
    public static class AutomationProperties
    {
        public static readonly DependencyProperty AcceleratorKeyProperty =
            DependencyProperty.RegisterAttached("AcceleratorKey", typeof(string), typeof(AutomationProperties), null);

        public static void SetAcceleratorKey(DependencyObject element, string value)
        {
            element.SetValue(AcceleratorKeyProperty, value);
        }
    }
}

namespace System.Windows.Ink
{
    public sealed class Stroke
    {
    }
}
