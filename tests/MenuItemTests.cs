/*
 * Tests MenuItem without a host: checking an item with a GroupName unchecks the other items of the
 * same parent that share that name, while an item with no group keeps its own check;
 * MenuKeyGesture's type converter parses modifier-plus-key text, and ToString gives the same text
 * back.
 */
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Input;
using Xunit;

namespace Tests
{
    public class MenuItemTests
    {
        [Fact]
        public void CheckingAGroupItemUnchecksTheOthersOfItsGroupOnly()
        {
            var parent = new MenuItem();
            var first = new MenuItem() { GroupName = "g" };
            var second = new MenuItem() { GroupName = "g" };
            var free = new MenuItem();
            parent.Add(first);
            parent.Add(second);
            parent.Add(free);
            free.IsChecked = true;
            first.IsChecked = true;

            second.IsChecked = true;

            Assert.False(first.IsChecked);
            Assert.True(second.IsChecked);
            Assert.True(free.IsChecked);
        }

        [Fact]
        public void AGestureConvertsFromItsTextAndBack()
        {
            // Two modifiers combine as flags; the last part of the text is the key.
            var gesture = (MenuKeyGesture)TypeDescriptor.GetConverter(typeof(MenuKeyGesture)).ConvertFromInvariantString("Ctrl+Shift+O");

            Assert.Equal(Key.O, gesture.Gesture);
            Assert.Equal(ModifierKeys.Control | ModifierKeys.Shift, gesture.ModifierKey);
            Assert.Equal("Ctrl+Shift+O", gesture.ToString());
        }
    }
}
