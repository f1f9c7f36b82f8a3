/*
 * Drives the menus by keys alone, through Plugin.Key, which runs the dispatcher queue and a layout
 * pass after each key, so every assertion between keys sees the input already handled. Ctrl turns
 * keyboard navigation on and highlights the first top-level item; Down opens and moves down, Left
 * and Right move between top-level items, Enter clicks, Escape closes, letters act as access keys
 * and a chord fires a key gesture.
 */
using System.Windows.Automation;
using System.Windows.Controls;
using System.Linq;
using Xunit;

namespace Tests
{
    public class KeyboardTests
    {
        [Fact]
        public void CtrlThenArrowsAndEnterClickAnItem()
        {
            var plugin = Harness.StartApp();
            var view = plugin.PageMenu().Items.Item("View");

            plugin.Key("Ctrl");
            Assert.True(view.IsHighlighted);
            // Enter ends on Group 1, the second of View's items, so the first Down both opens the
            // popup and lands on Checked.
            plugin.Key("Down");
            plugin.Key("Down");
            Assert.True(view.Popup.IsOpen);
            plugin.Key("Enter");

            Assert.False(view.Popup.IsOpen);
            Assert.Contains("You have clicked item [Group 1]", plugin.Screen());
        }

        [Fact]
        public void EscapeClosesTheOpenMenu()
        {
            var plugin = Harness.StartApp();
            var view = plugin.PageMenu().Items.Item("View");

            plugin.Key("Ctrl");
            plugin.Key("Down");
            plugin.Key("Escape");

            Assert.False(view.Popup.IsOpen);
            Assert.False(view.IsHighlighted);
        }

        [Fact]
        public void AccessKeysOpenAMenuAndClickItsItem()
        {
            var plugin = Harness.Show(Harness.MenuXaml);
            var clicks = 0;
            plugin.Named<MenuItem>("open").Click += (sender, e) => clicks++;

            // Ctrl comes first so that F is read as the access key of _File; O is then the access
            // key of _Open inside the opened popup.
            plugin.Key("Ctrl");
            plugin.Key("F");
            Assert.True(plugin.Named<MenuItem>("file").Popup.IsOpen);
            plugin.Key("O");

            Assert.Equal(1, clicks);
            Assert.False(plugin.Named<MenuItem>("file").Popup.IsOpen);
        }

        [Fact]
        public void AKeyGestureClicksItsItemWithoutOpeningTheMenu()
        {
            var plugin = Harness.Show(Harness.MenuXaml);
            var open = plugin.Named<MenuItem>("open");
            var clicks = 0;
            open.Click += (sender, e) => clicks++;

            // Plugin.Key holds Ctrl while O goes down and up; the gesture clicks Open directly,
            // and its text is also published as the item's accelerator key for automation.
            plugin.Key("Ctrl+O");

            Assert.Equal(1, clicks);
            Assert.Equal("Ctrl+O", open.GetValue(AutomationProperties.AcceleratorKeyProperty));
            Assert.False(plugin.Named<MenuItem>("file").Popup.IsOpen);
            Assert.False(plugin.Named<MenuItem>("file").IsHighlighted);
        }

        [Fact]
        public void LeftAndRightMoveBetweenTopLevelItems()
        {
            var plugin = Harness.Show(Harness.MenuXaml);
            var file = plugin.Named<MenuItem>("file");
            var edit = plugin.Named<MenuItem>("edit");

            plugin.Key("Ctrl");
            // Right from File reaches Edit, the next top-level item in MenuXaml.
            plugin.Key("Right");
            Assert.True(edit.IsHighlighted);
            Assert.False(file.IsHighlighted);
            plugin.Key("Left");

            Assert.True(file.IsHighlighted);
            Assert.False(edit.IsHighlighted);
        }

        [Fact]
        public void TheAccessKeyUnderlineShowsOnlyWhileKeyboardNavigationIsOn()
        {
            var plugin = Harness.Show(Harness.MenuXaml);
            // The header built from '_File' is a Grid, and its one Border is the underline under
            // the access key; it stays at opacity 0 until keyboard navigation is on.
            var underline = ((Grid)plugin.Named<MenuItem>("file").Header).Children.OfType<Border>().Single();
            Assert.Equal(0, underline.Opacity);

            plugin.Key("Ctrl");
            Assert.Equal(1, underline.Opacity);
            plugin.Key("Escape");

            Assert.Equal(0, underline.Opacity);
        }
    }
}
