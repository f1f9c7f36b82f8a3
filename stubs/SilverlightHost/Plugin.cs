// Stands in for the Silverlight browser plug-in: starts an Application, lays out and loads its RootVisual,
// runs the dispatcher queue, turns the user's input into mouse and keyboard events and shows, as text, what
// the screen holds. It draws nothing: the screen is each visible text on a line of its own.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace SilverlightHost
{
    public class Plugin
    {
        private Plugin(Application app)
        {
            App = app;
        }

        public Application App { get; private set; }

        public static Plugin Start(Application app)
        {
            app.RaiseStartup();
            var plugin = new Plugin(app);
            plugin.Update();
            return plugin;
        }

        // After start and each input: the queue, a layout pass (Loaded with it), and what that queued.
        public void Update()
        {
            Dispatcher.Run();
            App.RootVisual.UpdateLayout();
            Dispatcher.Run();
        }

        public void MoveTo(UIElement element)
        {
            InputManager.MoveTo(element);
            Update();
        }

        public void ClickOn(UIElement element)
        {
            InputManager.MoveTo(element);
            InputManager.Press();
            InputManager.Release();
            Update();
        }

        // "Ctrl+O": the modifiers held while the last key goes down and up. False, and no input, for a name that is no key.
        public bool Key(string keys)
        {
            var chord = new List<Key>();
            foreach (var name in keys.Split('+'))
            {
                Key key;
                if (!Enum.TryParse(name.Trim(), true, out key))
                    return false;
                chord.Add(key);
            }
            InputManager.Chord(chord);
            Update();
            return true;
        }

        public void Quit()
        {
            App.RaiseExit();
        }

        // The visible TextBlock that shows the text, or null.
        public TextBlock Find(string text)
        {
            return Visible(App.RootVisual, 0).Select(t => t.Item1).FirstOrDefault(t => t.Text == text);
        }

        public string Screen()
        {
            var screen = new StringBuilder();
            foreach (var shown in Visible(App.RootVisual, 0).Where(t => t.Item1.Text.Length > 0))
                screen.AppendLine(new string(' ', shown.Item2) + shown.Item1.Text);
            if (App.Host.Content.IsFullScreen)
                screen.AppendLine("full screen");
            return screen.ToString();
        }

        // Each TextBlock whose parents are all Visible and whose Popups are open, with its popup depth as indent.
        private static IEnumerable<Tuple<TextBlock, int>> Visible(DependencyObject element, int indent)
        {
            var ui = element as UIElement;
            if (ui == null || ui.Visibility != Visibility.Visible)
                yield break;
            if (element is Popup)
            {
                if (!((Popup)element).IsOpen)
                    yield break;
                indent += 2;
            }
            if (element is TextBlock)
                yield return Tuple.Create((TextBlock)element, indent);
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
                foreach (var shown in Visible(VisualTreeHelper.GetChild(element, i), indent))
                    yield return shown;
        }
    }
}
