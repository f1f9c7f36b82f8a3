/*
 * Lays ToolStrips of 50-wide buttons into a 400 by 100 ToolStripContainer that is the root visual,
 * starting the plugin so layout runs, then checks where each strip lands, which buttons collapse
 * for lack of room, that every Click handler of a button runs, and how the overrun button's
 * highlight follows the pointer.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using SilverlightHost;
using Xunit;

namespace Tests
{
    public class ToolStripTests
    {
        private static ToolStrip Strip(double width, int row, params string[] buttons)
        {
            var strip = new ToolStrip() { Width = width, Height = 30, Row = row };
            foreach (var button in buttons)
                strip.Items.Add(new ToolStripButton() { Content = button, Width = 50, Height = 24 });
            return strip;
        }

        private static Plugin Lay(params ToolStrip[] strips)
        {
            var container = new ToolStripContainer() { Width = 400, Height = 100 };
            foreach (var strip in strips)
                container.Items.Add(strip);
            return Plugin.Start(new Application() { RootVisual = container });
        }

        [Fact]
        public void StripsGoOnTheirRowsAfterTheStripsBeforeThem()
        {
            var first = Strip(120, 0, "Cut");
            var second = Strip(100, 0, "Bold");
            var below = Strip(60, 1, "Zoom");
            var pastTheLastRow = Strip(80, 9, "Spell");

            Lay(first, second, below, pastTheLastRow);

            Assert.Equal(new[] { 0, 0, 1, 0 }, new[] { first, second, below, pastTheLastRow }.Select(Grid.GetRow));
            Assert.Equal(0, pastTheLastRow.Row);
            // The first strip starts at 0 and the second at 121, after the first's 120; the row-9
            // strip is moved to row 0 at 221, after both, and its Row is rewritten to 0; below
            // starts row 1 at 0.
            Assert.Equal(new[] { 0.0, 121, 0, 221 }, new[] { first, second, below, pastTheLastRow }.Select(s => s.Margin.Left));
        }

        [Fact]
        public void ItemsPastTheStripsWidthCollapse()
        {
            // Three 50-wide buttons need 150 against the strip's 120, so the third collapses, and
            // Find, which skips collapsed elements, cannot see it.
            var strip = Strip(120, 0, "Cut", "Copy", "Paste");

            var plugin = Lay(strip);
            plugin.Update();

            Assert.Equal(new[] { Visibility.Visible, Visibility.Visible, Visibility.Collapsed }, strip.Items.OfType<ToolStripItem>().Select(i => i.Visibility));
            Assert.Null(plugin.Find("Paste"));
        }

        [Fact]
        public void ClickingAToolStripButtonRunsItsClickHandlers()
        {
            var strip = Strip(120, 0, "Cut");
            var clicks = 0;
            ((ToolStripButton)strip.Items[0]).Click += (sender, e) => clicks++;
            var plugin = Lay(strip);
            ((ToolStripButton)strip.Items[0]).Click += (sender, e) => clicks += 10;

            plugin.ClickOn(plugin.Find("Cut"));

            Assert.Equal(11, clicks);
        }

        [Fact]
        public void TheOverrunButtonHighlightsWhileThePointerIsOverIt()
        {
            var plugin = Lay(Strip(120, 0, "Cut"));
            // The overrun button shows even though the only button fits; its Highlight is found by
            // name from its text's visual parent.
            var overrun = plugin.Find("»");
            var highlight = (UIElement)((FrameworkElement)VisualTreeHelper.GetParent(overrun)).FindName("Highlight");

            plugin.MoveTo(overrun);
            // Highlight is fully opaque only while the pointer is over the overrun button, and
            // drops back to 0 once it moves to Cut.
            Assert.Equal(1, highlight.Opacity);
            plugin.MoveTo(plugin.Find("Cut"));

            Assert.Equal(0, highlight.Opacity);
        }
    }
}
