// One short example of the ToolStrips library: a ToolStripContainer of ToolStrips, laid out, clicked and
// hovered through the Silverlight stand-in and its plug-in stand-in.
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using SilverlightHost;

namespace ToolStripsExample
{
    public static class Program
    {
        public static void Main()
        {
            // The strips below ask for widths 120, 100, 60 and 80 and rows 0, 0, 1 and 9 in this
            // 400 by 100 container; the loop after Plugin.Start prints the row and left margin
            // each one ends up with.
            var container = new ToolStripContainer() { Width = 400, Height = 100 };
            // Three 50-wide buttons need 150 against this strip's 120, so the printed visibilities
            // show which of them the strip keeps.
            container.Items.Add(Strip("Edit", 120, 0, "Cut", "Copy", "Paste"));
            container.Items.Add(Strip("Format", 100, 0, "Bold", "Italic"));
            container.Items.Add(Strip("View", 60, 1, "Zoom", "Grid"));
            container.Items.Add(Strip("Tools", 80, 9, "Spell"));
            // Single throws unless exactly one button across all strips has the content "Bold";
            // only the Format strip has it.
            var bold = container.Items.OfType<ToolStrip>().SelectMany(s => s.Items.OfType<ToolStripButton>()).Single(b => (string)b.Content == "Bold");
            bold.Click += (sender, e) => Console.WriteLine("Bold's Click handler ran");

            // Start raises Startup and then runs the dispatcher queue and a layout pass, so the
            // rows, margins and visibilities printed next are those after layout.
            var plugin = Plugin.Start(new Application() { RootVisual = container });
            foreach (var strip in container.Items.OfType<ToolStrip>())
            {
                Console.WriteLine("{0}: row {1}, left margin {2}", strip.Header, Grid.GetRow(strip), strip.Margin.Left);
                foreach (var button in strip.Items.OfType<ToolStripButton>())
                    Console.WriteLine("  {0} {1}", button.Content, button.Visibility == Visibility.Visible ? "shows" : "collapses");
            }

            // Find sees only TextBlocks under Visible parents, so Bold must still show after
            // layout for this click to reach its handler.
            plugin.ClickOn(plugin.Find("Bold"));
            // If more than one strip shows "»", Find returns the first in visual-tree order.
            var overrun = plugin.Find("»");
            var highlight = (UIElement)((FrameworkElement)VisualTreeHelper.GetParent(overrun)).FindName("Highlight");
            plugin.MoveTo(overrun);
            Console.WriteLine("overrun button on enter: {0}", State(highlight));
            plugin.MoveTo(plugin.Find("Cut"));
            Console.WriteLine("overrun button on leave: {0}", State(highlight));
        }

        // The template's MouseOver state shows the highlight, its Normal state hides it.
        private static string State(UIElement highlight)
        {
            // Any opacity other than exactly 1, say 0.5, prints as Normal.
            return string.Format("{0} (highlight opacity {1})", highlight.Opacity == 1 ? "MouseOver" : "Normal", highlight.Opacity);
        }

        private static ToolStrip Strip(string header, double width, int row, params string[] buttons)
        {
            var strip = new ToolStrip() { Header = header, Width = width, Height = 30, Row = row };
            foreach (var button in buttons)
                strip.Items.Add(new ToolStripButton() { Content = button, Width = 50, Height = 24 });
            return strip;
        }
    }
}
