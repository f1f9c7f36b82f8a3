// Stands in for Silverlight's System.Windows.Media: brushes, fonts, images and transforms hold their values
// and draw nothing; the visual tree helper walks the display tree; a Storyboard sets each animated
// property to its end value at once, with no timing or easing.
using System.Collections.Generic;
using System.Linq;
using System.Windows.Markup;

namespace System.Windows.Media
{
    public abstract class Brush : DependencyObject
    {
    }

    public sealed class SolidColorBrush : Brush
    {
        // The color as XAML names it ("White", "#FF000000"): nothing is drawn with it.
        internal SolidColorBrush(string color)
        {
            Color = color;
        }

        internal string Color { get; private set; }
    }

    public class FontFamily
    {
    }

    public abstract class ImageSource : DependencyObject
    {
    }

    public class GeneralTransform : DependencyObject
    {
        /// <summary>
        /// Returns the point unchanged, unlike Silverlight, which applies the transform.
        /// </summary>
        public Point Transform(Point point)
        {
            return point;
        }
    }

    public static class VisualTreeHelper
    {
        public static DependencyObject GetParent(DependencyObject reference)
        {
            var element = reference as UIElement;
            return element == null ? null : element.VisualParent;
        }

        public static int GetChildrenCount(DependencyObject reference)
        {
            var element = reference as UIElement;
            return element == null ? 0 : element.VisualChildren.Count();
        }

        public static DependencyObject GetChild(DependencyObject reference, int childIndex)
        {
            return ((UIElement)reference).VisualChildren.ElementAt(childIndex);
        }
    }
}

namespace System.Windows.Media.Imaging
{
    public sealed class BitmapImage : ImageSource
    {
        public BitmapImage(Uri uriSource)
        {
            UriSource = uriSource;
        }

        internal Uri UriSource { get; private set; }
    }
}

namespace System.Windows.Media.Animation
{
    public abstract class Timeline : DependencyObject
    {
        internal DependencyObject Target;
        internal string TargetName;
        internal PropertyPath TargetProperty;

        public Duration Duration { get; set; }
    }

    public sealed class DoubleAnimation : Timeline
    {
        public double? To { get; set; }
    }

    [ContentProperty("Children")]
    public sealed class Storyboard : Timeline
    {
        public Storyboard()
        {
            Children = new List<Timeline>();
        }

        public List<Timeline> Children { get; private set; }

        public static void SetTarget(Timeline timeline, DependencyObject value)
        {
            timeline.Target = value;
        }

        public static void SetTargetName(Timeline element, string name)
        {
            element.TargetName = name;
        }

        public static void SetTargetProperty(Timeline element, PropertyPath path)
        {
            element.TargetProperty = path;
        }

        // Each animation's target property takes its To at once.
        public void Begin()
        {
            // An animation that has only a TargetName is skipped, unlike Silverlight, which finds
            // the named element.
            foreach (var animation in Children.OfType<DoubleAnimation>().Where(a => a.Target != null && a.TargetProperty != null && a.To.HasValue))
            {
                var name = animation.TargetProperty.Path.Trim('(', ')');
                XamlLoader.SetMember(animation.Target, name.Substring(name.LastIndexOf('.') + 1), animation.To.Value);
            }
        }
    }
}
