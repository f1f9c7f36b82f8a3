// Stands in for Silverlight's System.Windows.Input: keys, modifiers and mouse and keyboard events, bubbling
// up the display tree. The pointer has no coordinates: GetPosition gives 0,0 where the pointer is over relativeTo's
// place (its element under relativeTo's visual parent, no open Popup between) and -1,-1 elsewhere; no capture, wheel or focus visuals.
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace System.Windows.Input
{
    public enum Key
    {
        None = 0, Back = 1, Tab = 2, Enter = 3, Shift = 4, Ctrl = 5, Alt = 6, CapsLock = 7, Escape = 8, Space = 9,
        PageUp = 10, PageDown = 11, End = 12, Home = 13, Left = 14, Up = 15, Right = 16, Down = 17, Insert = 18, Delete = 19,
        D0 = 20, D1 = 21, D2 = 22, D3 = 23, D4 = 24, D5 = 25, D6 = 26, D7 = 27, D8 = 28, D9 = 29,
        A = 30, B = 31, C = 32, D = 33, E = 34, F = 35, G = 36, H = 37, I = 38, J = 39, K = 40, L = 41, M = 42,
        N = 43, O = 44, P = 45, Q = 46, R = 47, S = 48, T = 49, U = 50, V = 51, W = 52, X = 53, Y = 54, Z = 55,
        F1 = 56, F2 = 57, F3 = 58, F4 = 59, F5 = 60, F6 = 61, F7 = 62, F8 = 63, F9 = 64, F10 = 65, F11 = 66, F12 = 67,
        Unknown = 255
    }

    [Flags]
    public enum ModifierKeys
    {
        None = 0,
        Alt = 1,
        Control = 2,
        Shift = 4,
        Windows = 8,
        Apple = 8
    }

    public static class Keyboard
    {
        /// <summary>
        /// Reflects InputManager.Modifiers, which Chord sets while a modifier key is held, not the
        /// real keyboard state that Silverlight reports.
        /// </summary>
        public static ModifierKeys Modifiers
        {
            get { return InputManager.Modifiers; }
        }
    }

    public delegate void KeyEventHandler(object sender, KeyEventArgs e);

    public delegate void MouseEventHandler(object sender, MouseEventArgs e);

    public delegate void MouseButtonEventHandler(object sender, MouseButtonEventArgs e);

    public sealed class KeyEventArgs : RoutedEventArgs
    {
        // Windows virtual-key codes of Key.None to Key.Delete.
        private static readonly int[] _virtualKeys = { 0, 8, 9, 13, 16, 17, 18, 20, 27, 32, 33, 34, 35, 36, 37, 38, 39, 40, 45, 46 };

        internal KeyEventArgs(Key key)
        {
            Key = key;
            // Always a Windows virtual-key code, whereas Silverlight reports the host platform's
            // own code; e.g. Key.F5 gives 112 + (60 - 56) = 116, and Key.Unknown gives 0.
            PlatformKeyCode = key >= Key.F1 && key <= Key.F12 ? 112 + (key - Key.F1)
                : key >= Key.A && key <= Key.Z ? 65 + (key - Key.A)
                : key >= Key.D0 && key <= Key.D9 ? 48 + (key - Key.D0)
                : key <= Key.Delete ? _virtualKeys[(int)key] : 0;
        }

        public Key Key { get; private set; }
        public int PlatformKeyCode { get; private set; }
    }

    public class MouseEventArgs : RoutedEventArgs
    {
        private UIElement _pointer;

        internal MouseEventArgs(UIElement pointer)
        {
            _pointer = pointer;
        }

        public Point GetPosition(UIElement relativeTo)
        {
            for (var element = _pointer; element != null; element = element.VisualParent)
            {
                // A null relativeTo throws here, whereas Silverlight accepts null and measures
                // from the plug-in's content area.
                if (element == relativeTo || element == relativeTo.VisualParent)
                    return new Point(0, 0);
                if (element is Popup && ((Popup)element).IsOpen)
                    break;
            }
            return new Point(-1, -1);
        }
    }

    public sealed class MouseButtonEventArgs : MouseEventArgs
    {
        internal MouseButtonEventArgs(UIElement pointer)
            : base(pointer)
        {
        }
    }

    // What the plug-in does with the user's pointer and keys.
    internal static class InputManager
    {
        private static List<UIElement> _over = new List<UIElement>();

        internal static UIElement Focused;
        internal static ModifierKeys Modifiers;

        private static List<UIElement> Route(UIElement element)
        {
            var route = new List<UIElement>();
            for (; element != null; element = element.VisualParent)
                route.Add(element);
            return route;
        }

        private static void Bubble(UIElement source, string name, EventArgs e)
        {
            // Nothing here checks Handled, so each handler listed along the route runs;
            // Silverlight stops calling handlers once one marks a routed event handled, unless
            // they were added with handledEventsToo.
            var calls = Route(source).SelectMany(element => element.Handlers(name).Select(handler => new { element, handler })).ToList();
            foreach (var call in calls)
                Application.Guard(() => call.handler.DynamicInvoke(call.element, e));
        }

        // Leave what the pointer left, enter what it newly entered, then MouseMove bubbling.
        internal static void MoveTo(UIElement target)
        {
            var route = Route(target);
            var e = new MouseEventArgs(target);
            foreach (var left in _over.Except(route).ToList())
            {
                if (left is Control)
                    Application.Guard(() => ((Control)left).PointerLeft(e));
                left.Raise("MouseLeave", e);
            }
            foreach (var entered in route.Except(_over).Reverse().ToList())
            {
                if (entered is Control)
                    Application.Guard(() => ((Control)entered).PointerEntered(e));
                entered.Raise("MouseEnter", e);
            }
            _over = route;
            Bubble(target, "MouseMove", e);
        }

        internal static void Press()
        {
            if (_over.Count > 0)
                Bubble(_over[0], "MouseLeftButtonDown", new MouseButtonEventArgs(_over[0]));
        }

        internal static void Release()
        {
            if (_over.Count > 0)
                Bubble(_over[0], "MouseLeftButtonUp", new MouseButtonEventArgs(_over[0]));
        }

        // Keys go to the focused element in the root visual's tree, else the root visual; they go down in order and up in reverse; a modifier is held from its KeyDown to its KeyUp.
        internal static void Chord(IList<Key> keys)
        {
            var root = Application.Current.RootVisual;
            var target = Route(Focused).Contains(root) ? Focused : root;
            foreach (var key in keys)
            {
                Modifiers |= ModifierOf(key);
                Bubble(target, "KeyDown", new KeyEventArgs(key));
            }
            foreach (var key in keys.Reverse())
            {
                Modifiers &= ~ModifierOf(key);
                Bubble(target, "KeyUp", new KeyEventArgs(key));
            }
        }

        private static ModifierKeys ModifierOf(Key key)
        {
            return key == Key.Ctrl ? ModifierKeys.Control : key == Key.Shift ? ModifierKeys.Shift : key == Key.Alt ? ModifierKeys.Alt : ModifierKeys.None;
        }
    }
}
