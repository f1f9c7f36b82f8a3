/*
 * A content control with its own default style key that switches to the "MouseOver" visual state
 * when the pointer enters and to "Normal" when it leaves, without transition animations.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace System.Windows.Controls
{
    public class ToolStripOverrunButton : ContentControl
    {
        public ToolStripOverrunButton()
        {
            this.DefaultStyleKey = typeof(ToolStripOverrunButton);
        }

        protected override void OnMouseEnter(Input.MouseEventArgs e)
        {
            VisualStateManager.GoToState(this, "MouseOver", false);
        }

        protected override void OnMouseLeave(Input.MouseEventArgs e)
        {
            VisualStateManager.GoToState(this, "Normal", false);
        }
    }
}
