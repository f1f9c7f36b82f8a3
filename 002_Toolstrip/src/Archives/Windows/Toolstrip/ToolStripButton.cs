/*
 * Raises its own Click whenever the Button named PART_Button in its template is clicked.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace System.Windows.Controls
{
    public class ToolStripButton : ToolStripItem
    {
        public event RoutedEventHandler Click;

        public ToolStripButton()
        {
            this.DefaultStyleKey = typeof(ToolStripButton);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            Button button = null;
            // Without a PART_Button that is a Button, Click is never raised.
            if (this.GetTemplateChild("PART_Button") != null && (button = this.GetTemplateChild("PART_Button") as Button) != null)
            {
                // Subscribers receive the inner Button as sender, not this ToolStripButton.
                button.Click += (sender, e) => { if (this.Click != null) this.Click(sender, e); };
            }
        }

    }
}
