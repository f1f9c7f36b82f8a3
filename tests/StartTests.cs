/*
 * Checks the app just after start: a Page whose only visible text is the closed View menu, which
 * is top-level, has five items and a hit-test area.
 */
using System.Linq;
using Xunit;

namespace Tests
{
    public class StartTests
    {
        [Fact]
        public void TheAppShowsPagesViewMenuWithItsItemsClosed()
        {
            var plugin = Harness.StartApp();

            Assert.Equal("View", plugin.Screen().Trim());
            Assert.IsType<DropDownMenu.Page>(plugin.App.RootVisual);
            var view = plugin.PageMenu().Items.Item("View");
            Assert.True(view.TopLevel);
            Assert.Equal(new[] { "Checked", "Group 1", "Group 2", "Group 3", "Full Screen" }, view.Items.Select(i => i.Text()));
            Assert.NotNull(view.HitTestArea);
            Assert.False(view.Popup.IsOpen);
        }
    }
}
