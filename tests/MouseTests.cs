/*
 * Drives menus with the mouse through ClickOn and MoveTo, each followed by a dispatcher run and a
 * layout pass, on the DropDownMenu app or on MenuXaml. The tests cover opening and closing popups,
 * the check state of plain and grouped items, the host's full screen, moving an open menu by
 * hovering, nested popups, clicks outside the menu, and closing every popup from code.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Xunit;

namespace Tests
{
    public class MouseTests
    {
        [Fact]
        public void ClickingALeafItemClosesThePopupTogglesItAndSaysWhichItem()
        {
            var plugin = Harness.StartApp();
            var view = plugin.PageMenu().Items.Item("View");
            var raised = "";
            // Both events fire within the one click, Opening first.
            view.Opening += (sender, e) => raised += "opening ";
            view.Opened += (sender, e) => raised += "opened";

            plugin.Click("View");
            Assert.True(view.Popup.IsOpen);
            Assert.Equal("opening opened", raised);
            plugin.Click("Group 1");

            Assert.False(view.Popup.IsOpen);
            // Group 1 starts unchecked, so the click itself checked it.
            Assert.True(view.Items.Item("Group 1").IsChecked);
            Assert.Equal(new[] { "View", "You have clicked item [Group 1]" }, plugin.Screen().Trim().Split('\n'));
        }

        [Fact]
        public void ClickingAGroupItemChecksOnlyItAndKeepsItChecked()
        {
            var plugin = Harness.StartApp();
            var view = plugin.PageMenu().Items.Item("View");
            // Giving the three items one GroupName turns them into a group.
            foreach (var name in new[] { "Group 1", "Group 2", "Group 3" })
                view.Items.Item(name).GroupName = "groups";

            plugin.Click("View");
            plugin.Click("Group 1");
            plugin.Click("View");
            plugin.Click("Group 2");
            Assert.False(view.Items.Item("Group 1").IsChecked);
            // Clicking a group item that is already checked leaves it checked instead of toggling
            // it off.
            plugin.Click("View");
            plugin.Click("Group 2");

            Assert.True(view.Items.Item("Group 2").IsChecked);
        }

        [Fact]
        public void FullScreenTogglesTheHostsFullScreen()
        {
            var plugin = Harness.StartApp();

            plugin.Click("View");
            plugin.Click("Full Screen");
            // The flag lives on the host's content, which Screen also reports with a full screen
            // line.
            Assert.True(Application.Current.Host.Content.IsFullScreen);
            plugin.Click("View");
            plugin.Click("Full Screen");

            Assert.False(Application.Current.Host.Content.IsFullScreen);
        }

        [Fact]
        public void MovingToAnotherTopLevelItemMovesTheOpenPopup()
        {
            var plugin = Harness.Show(Harness.MenuXaml);
            var file = plugin.Named<MenuItem>("file");
            var edit = plugin.Named<MenuItem>("edit");

            plugin.Click("File");
            // A move with no click: while one top-level popup is open, hovering another top-level
            // item moves the open popup to it.
            plugin.MoveTo(plugin.Find("Edit"));

            Assert.False(file.Popup.IsOpen);
            Assert.True(edit.Popup.IsOpen);
        }

        [Fact]
        public void HoveringAnItemWithSubItemsOpensItsPopup()
        {
            var plugin = Harness.Show(Harness.MenuXaml);

            plugin.Click("File");
            plugin.MoveTo(plugin.Find("Recent"));

            Assert.True(plugin.Named<MenuItem>("recent").Popup.IsOpen);
            // Four spaces of indent: Screen adds 2 for each open Popup above a text, and One lies
            // in Recent's popup inside File's popup, 2 + 2 = 4.
            Assert.Contains("    One", plugin.Screen().Split('\n'));
        }

        [Fact]
        public void AClickOutsideClosesTheOpenMenuAndCtrlDownOpensItAgain()
        {
            var plugin = Harness.StartApp();
            var view = plugin.PageMenu().Items.Item("View");

            plugin.Click("View");
            // Clicking the page's own content counts as a click outside the menu; keyboard
            // navigation can still open it afterwards.
            plugin.ClickOn(((UserControl)plugin.App.RootVisual).Content);
            Assert.False(view.Popup.IsOpen);
            plugin.Key("Ctrl");
            plugin.Key("Down");

            Assert.True(view.Popup.IsOpen);
        }

        [Fact]
        public void CloseAllPopupsClosesTheOpenMenu()
        {
            var plugin = Harness.StartApp();
            var view = plugin.PageMenu().Items.Item("View");

            plugin.Click("View");
            // Update is not called, so the popup closes at once, without the dispatcher queue
            // running.
            Menu.CloseAllPopups();

            Assert.False(view.Popup.IsOpen);
        }
    }
}
