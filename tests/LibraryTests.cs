/*
 * Exercises the DropDownMenu library apart from any page: building menu entries from XML, string
 * and menu resources, commands, value converters, string-to-number parsing with defaults and
 * bounds, XML path and array helpers, removing an element from its parent, scrolling a rectangle
 * into view, walking the visual tree, and setting or reading a dependency property through the
 * dispatcher queue.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Xml.Linq;
using DropDownMenu;
using DropDownMenu.Resources;
using Xunit;

namespace Tests
{
    public class LibraryTests
    {
        /// <summary>
        /// Braced Content binds to a strings resource by property name, command=NULL gives a null
        /// Command, a Content of '-' makes a separator, and an unknown property id gives
        /// placeholder text instead of failing.
        /// </summary>
        private const string MenuXml = @"<Menus>
          <Entry>
            <Content>{assembly=self;type=strings;property=id_file}</Content>
            <Handler>type=SELF;command=NULL</Handler>
            <EntryHandlers>
              <Entry><Content>Open</Content><Handler>type=SELF;command=DropDownMenu.MenuCommands.OpenCommand</Handler></Entry>
              <Entry><Content>-</Content><Handler>type=SELF;command=NULL</Handler></Entry>
              <Entry><Content>{assembly=self;type=strings;property=no_such_id}</Content><Handler>type=SELF;command=NULL</Handler></Entry>
            </EntryHandlers>
          </Entry>
        </Menus>";

        [Fact]
        public void CreateMenusBuildsItemsWithCommandsBoundContentAndSeparators()
        {
            var file = Assert.Single(XmlMenuItemBuilder.CreateMenus(XElement.Parse(MenuXml)));

            // The id_file property resolves to Strings.ID_FILE, whose value is File.
            Assert.Equal("File", file.Content);
            Assert.Null(file.Command);
            Assert.Equal(3, file.MenuItems.Count);
            Assert.Same(MenuCommands.OpenCommand, file.MenuItems[0].Command);
            Assert.True(file.MenuItems[1].IsSeperator);
            Assert.Equal("Bad binding...", file.MenuItems[2].Content);
        }

        [Fact]
        public void ResourcesAndCommandsHoldTheirValues()
        {
            Assert.Equal("File", Strings.ID_FILE);
            // Each menu element counts by its caption attribute or, lacking one, by its own text.
            Assert.Equal(new[] { "fmm", "FakeMain" }, Menus.MenuSource.XParse().Elements("menu").Select(m => (string)m.Attribute("caption") ?? m.Value));
            Assert.Equal("Open", MenuCommands.OpenCommand.Name);
            Assert.Equal("_Open", MenuCommands.OpenCommand.Caption);
        }

        [Fact]
        public void ConvertersGiveGestureTextAndVisibility()
        {
            var gestures = new MenuKeyGestureValueConverter();
            var visibility = new BooleanToVisibilityConverter();

            Assert.Equal("Ctrl+O", gestures.Convert(new MenuKeyGesture() { Gesture = Key.O, ModifierKey = ModifierKeys.Control }, typeof(string), null, null));
            // A default gesture, with no key and no modifier, converts to an empty string.
            Assert.Equal("", gestures.Convert(new MenuKeyGesture(), typeof(string), null, null));
            Assert.Equal(Visibility.Visible, visibility.Convert(true, typeof(Visibility), null, null));
            Assert.Equal(Visibility.Collapsed, visibility.Convert(false, typeof(Visibility), null, null));
        }

        [Fact]
        public void StringNumbersFallBackToTheDefaultAndKeepToTheirBounds()
        {
            // Parsed text comes back as is; unparseable or empty text gives the default.
            Assert.Equal(12, "12".ToInt32(5));
            Assert.Equal(5, "twelve".ToInt32(5));
            Assert.Equal(5, "".ToInt32(5));
            // With bounds the result is clamped: 50 drops to the maximum 10, and -3 rises to the
            // minimum 1 on the next line.
            Assert.Equal(10, "50".ToInt32(0, 1, 10));
            Assert.Equal(1, "-3".ToInt32(0, 1, 10));
            Assert.Equal(7, "x".ToInt32(7, 1, 10));
            // A negative number is no unsigned value, so the default 3 comes back.
            Assert.Equal(3u, "-1".ToUInt32(3));
            Assert.Equal(10u, "20".ToUInt32(0, 1, 10));
        }

        [Fact]
        public void XmlAndArrayHelpersFollowPathsAndStopPastTheEnd()
        {
            var root = XElement.Parse("<r><a><b>1</b></a><c>2</c></r>");

            // Each path is followed from the root, one step per slash; a path that finds nothing
            // yields null in its place, so results line up with the paths given.
            var found = TypeExtensions.Elements(root, "a/b", "c", "a/x");

            Assert.Equal(new[] { "1", "2", null }, found.Select(e => e == null ? null : e.Value));
            Assert.Equal("2", found.Where(e => e != null).ToList().XGetByName("c").Value);
            Assert.Equal(new[] { 2, 3 }, new[] { 1, 2, 3 }.GetRange(1, 2));
            // A range that runs past the end gives null rather than throwing.
            Assert.Null(new[] { 1, 2, 3 }.GetRange(1, 5));
        }

        [Fact]
        public void RemoveFromParentTakesAnElementFromEachKindOfParent()
        {
            var panel = new StackPanel();
            var inPanel = new TextBlock();
            panel.Children.Add(inPanel);
            var content = new ContentControl() { Content = new TextBlock() };
            var presenter = new ContentPresenter() { Content = new TextBlock() };
            var items = new ItemsControl();
            var inItems = new TextBlock();
            items.Items.Add(inItems);
            var border = new Border() { Child = new TextBlock() };
            var inBorder = border.Child;
            var popup = new Popup() { Child = new TextBlock() };
            var user = new UserControl() { Content = new TextBlock() };

            // One element removed from each kind of parent: panel children, ContentControl and
            // ContentPresenter content, ItemsControl items, Border child and Popup child.
            inPanel.RemoveFromParent();
            ((FrameworkElement)content.Content).RemoveFromParent();
            ((FrameworkElement)presenter.Content).RemoveFromParent();
            inItems.RemoveFromParent();
            ((FrameworkElement)border.Child).RemoveFromParent();
            ((FrameworkElement)popup.Child).RemoveFromParent();

            Assert.Empty(panel.Children);
            Assert.Null(inPanel.Parent);
            Assert.Null(content.Content);
            Assert.Null(presenter.Content);
            Assert.Empty(items.Items);
            // For a Border, the test asserts only that the old child is gone, not that Child is
            // null.
            Assert.NotSame(inBorder, border.Child);
            Assert.Null(popup.Child);
            // A UserControl parent gives ArgumentException instead of a removal.
            Assert.Throws<ArgumentException>(() => ((FrameworkElement)user.Content).RemoveFromParent());
        }

        [Fact]
        public void ScrollIntoViewBringsARectangleIntoTheViewport()
        {
            var viewer = new ScrollViewer() { Width = 100, Height = 50 };
            var right = new Rect(150, 0, 20, 10);

            Assert.False(viewer.IsVisible(right));
            viewer.ScrollIntoView(right);
            // The rectangle ends at 150 + 20 = 170; scrolling just far enough to show that right
            // edge in the 100-wide viewport gives 170 - 100 = 70.
            Assert.Equal(70, viewer.HorizontalOffset);
            Assert.True(viewer.IsVisible(right));
            viewer.ScrollIntoView(new Rect(10, 60, 20, 10));

            // Left edge 10 lies before the offset 70, so the view scrolls back to 10; the bottom
            // 60 + 10 = 70 lies past the 50-high viewport, so the vertical offset becomes 70 - 50
            // = 20.
            Assert.Equal(10, viewer.HorizontalOffset);
            Assert.Equal(20, viewer.VerticalOffset);
        }

        [Fact]
        public void TreeHelpersWalkPagesTree()
        {
            var plugin = Harness.StartApp();
            var page = (Page)plugin.App.RootVisual;
            var text = (TextBlock)page.FindName("_click_text");
            var view = plugin.PageMenu().Items.Item("View");

            // Parents are listed nearest first: the page's content, then the page itself.
            Assert.Equal(new FrameworkElement[] { (FrameworkElement)page.Content, page }, text.GetAllParents());
            Assert.Same(page, view.GetRoot());
            Assert.Same(plugin.PageMenu(), view.FindAncestor<Menu>());
            Assert.False(TypeExtensions.IsActuallyVisible(text));
            var sized = new Border() { Width = 10, Height = 10, Child = new Border() { Width = 5, Height = 5 } };
            Assert.True(TypeExtensions.IsActuallyVisible((FrameworkElement)sized.Child));
            sized.Visibility = Visibility.Collapsed;
            // Collapsing the parent hides the child even though the child's own Visibility is
            // unchanged.
            Assert.False(TypeExtensions.IsActuallyVisible((FrameworkElement)sized.Child));
        }

        [Fact]
        public void ADispatcherSetTakesEffectWhenTheQueueRuns()
        {
            var plugin = Harness.StartApp();
            var item = plugin.PageMenu().Items.Item("View");

            // The set is queued on the dispatcher, so GroupName stays null until Update runs the
            // queue.
            item.SetThreadDependancyObjectProperty(MenuItem.GroupNameProperty, "views");
            Assert.Null(item.GroupName);
            plugin.Update();

            Assert.Equal("views", item.GroupName);
            Assert.Equal("views", item.GetThreadDependancyObjectProperty(MenuItem.GroupNameProperty));
            object fromAnotherThread = null;
            var thread = new Thread(() => fromAnotherThread = item.GetThreadDependancyObjectProperty(MenuItem.GroupNameProperty));
            thread.Start();
            // While the other thread reads, the queue keeps running, so a read that goes through
            // the dispatcher can complete; the wait gives up after 500 joins of 10 ms each.
            for (int i = 0; i < 500 && !thread.Join(10); i++)
                plugin.Update();
            Assert.Equal("views", fromAnotherThread);
        }
    }
}
