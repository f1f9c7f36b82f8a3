/*
 * A plain control that stores an arbitrary Content value in a dependency property, which defaults
 * to null, so it can be bound or styled.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace System.Windows.Controls
{
    public class ToolStripItem : Control
    {
        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register("Content", typeof(object), typeof(ToolStripItem), new PropertyMetadata(null));

        public ToolStripItem()
        {

        }

        public object Content
        {
            get
            {
                return GetValue(ContentProperty);
            }
            set
            {
                SetValue(ContentProperty, value);
            }
        }
    }
}
