// Stands in for Silverlight's Application, Deployment, styles, templates and visual states (System.Windows),
// the plug-in's host object (System.Windows.Interop) and the page (System.Windows.Browser).
// Leaves out application services, downloads, implicit resource lookup and state transitions.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using System.Xml.Linq;

namespace System.Windows
{
    public delegate void StartupEventHandler(object sender, StartupEventArgs e);

    public sealed class StartupEventArgs : EventArgs
    {
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public ApplicationUnhandledExceptionEventArgs(Exception ex, bool handled)
        {
            ExceptionObject = ex;
            Handled = handled;
        }

        public Exception ExceptionObject { get; set; }
        public bool Handled { get; set; }
    }

    public class Application
    {
        public Application()
        {
            Current = this;
            Threading.Dispatcher.Current.Thread = System.Threading.Thread.CurrentThread;
            Host = new SilverlightHost();
            Resources = new ResourceDictionary();
        }

        public static Application Current { get; private set; }
        public UIElement RootVisual { get; set; }
        public SilverlightHost Host { get; private set; }
        public ResourceDictionary Resources { get; set; }

        public event StartupEventHandler Startup;
        public event EventHandler Exit;
        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        public static void LoadComponent(object component, Uri resourceLocator)
        {
            XamlLoader.LoadComponent(component, resourceLocator);
        }

        internal void RaiseStartup()
        {
            if (Startup != null)
                Startup(this, new StartupEventArgs());
        }

        internal void RaiseExit()
        {
            if (Exit != null)
                Exit(this, EventArgs.Empty);
        }

        // What a handler or a queued call throws goes to UnhandledException; unhandled, it ends the program.
        internal static void Guard(Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                var error = ex is TargetInvocationException && ex.InnerException != null ? ex.InnerException : ex;
                var args = new ApplicationUnhandledExceptionEventArgs(error, false);
                if (Current != null && Current.UnhandledException != null)
                    Current.UnhandledException(Current, args);
                if (!args.Handled)
                    ExceptionDispatchInfo.Capture(error).Throw();
            }
        }
    }

    public class Deployment : DependencyObject
    {
        private static readonly Deployment _current = new Deployment();

        public static Deployment Current
        {
            get { return _current; }
        }
    }

    public class ResourceDictionary : Dictionary<object, object>
    {
        public bool Contains(object key)
        {
            return ContainsKey(key);
        }
    }

    [ContentProperty("Setters")]
    public class Style
    {
        private static readonly Dictionary<Assembly, ResourceDictionary> _themes = new Dictionary<Assembly, ResourceDictionary>();

        public Style()
        {
            Setters = new List<Setter>();
        }

        public Type TargetType { get; set; }
        public List<Setter> Setters { get; private set; }

        // The style for the key in themes/generic.xaml of the key's assembly.
        internal static Style Default(Type key)
        {
            ResourceDictionary theme;
            if (!_themes.TryGetValue(key.Assembly, out theme))
                _themes[key.Assembly] = theme = XamlLoader.LoadTheme(key.Assembly);
            object style = null;
            if (theme != null)
                theme.TryGetValue(key, out style);
            return style as Style;
        }

        internal void ApplyTo(DependencyObject target)
        {
            foreach (var setter in Setters.Where(s => !target.HasLocalValue(s.Property)))
                target.SetValue(setter.Property, setter.Value);
        }
    }

    public class Setter
    {
        public DependencyProperty Property { get; set; }
        public object Value { get; set; }
    }

    // A template keeps its XAML and builds a new tree, with its own name scope, for each control.
    public abstract class FrameworkTemplate
    {
        internal XElement Content;
        internal Assembly Assembly;

        internal FrameworkElement Build(DependencyObject templatedParent, Dictionary<string, object> scope)
        {
            return Content == null ? null : (FrameworkElement)XamlLoader.Build(Content, Assembly, templatedParent, scope);
        }
    }

    public static class VisualStateManager
    {
        private static readonly DependencyProperty VisualStateGroupsProperty =
            DependencyProperty.RegisterAttached("VisualStateGroups", typeof(List<VisualStateGroup>), typeof(VisualStateManager), null);

        public static List<VisualStateGroup> GetVisualStateGroups(FrameworkElement obj)
        {
            var groups = (List<VisualStateGroup>)obj.GetValue(VisualStateGroupsProperty);
            if (groups == null)
                obj.SetValue(VisualStateGroupsProperty, groups = new List<VisualStateGroup>());
            return groups;
        }

        // Begins the named state's Storyboard, its targets named in the control's template.
        public static bool GoToState(Control control, string stateName, bool useTransitions)
        {
            var root = control.TemplateRoot;
            var state = root == null ? null : GetVisualStateGroups(root).SelectMany(g => g.States).FirstOrDefault(s => s.Name == stateName);
            if (state == null)
                return false;
            if (state.Storyboard != null)
            {
                foreach (var timeline in state.Storyboard.Children.Where(t => t.TargetName != null))
                    Storyboard.SetTarget(timeline, (DependencyObject)root.FindName(timeline.TargetName));
                // Each call begins the storyboard again, even for the state already shown, and the
                // state left behind in the same group keeps its Storyboard running. Silverlight's
                // VisualStateManager does nothing for the current state and stops the Storyboard
                // of the state it leaves.
                state.Storyboard.Begin();
            }
            return true;
        }
    }

    [ContentProperty("States")]
    public class VisualStateGroup : DependencyObject
    {
        public VisualStateGroup()
        {
            States = new List<VisualState>();
        }

        public string Name { get; set; }
        public List<VisualState> States { get; private set; }
    }

    [ContentProperty("Storyboard")]
    public class VisualState : DependencyObject
    {
        public string Name { get; set; }
        public Storyboard Storyboard { get; set; }
    }
}

namespace System.Windows.Interop
{
    public class SilverlightHost
    {
        internal SilverlightHost()
        {
            Content = new Content();
        }

        public Content Content { get; private set; }
    }

    public class Content
    {
        internal Content()
        {
        }

        /// <summary>
        /// Setting the flag only stores it here, whenever it is set. Silverlight enters full screen
        /// only from a handler of user input and raises FullScreenChanged when it does.
        /// </summary>
        public bool IsFullScreen { get; set; }
    }
}

namespace System.Windows.Browser
{
    public static class HtmlPage
    {
        private static readonly HtmlWindow _window = new HtmlWindow();

        public static HtmlWindow Window
        {
            get { return _window; }
        }
    }

    public sealed class HtmlWindow
    {
        internal HtmlWindow()
        {
        }

        // No browser here, so the script is written to standard error.
        public object Eval(string code)
        {
            Console.Error.WriteLine(code);
            // Eval gives null here whatever the script is. In Silverlight, HtmlWindow.Eval runs
            // the script in the page and returns its result.
            return null;
        }
    }
}
