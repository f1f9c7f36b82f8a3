/*
 * Helpers the tests share: start the DropDownMenu app or a XAML tree under the Plugin host, then
 * reach menu items by x:Name, through the page's one Menu, or by the text their header shows.
 * Text, Item and Click work together so a test can name an item by the words a user sees, whether
 * its header is a plain string or a control built from it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using SilverlightHost;
using Xunit;

// The stand-in's runtime is one process-wide state (Application.Current, the dispatcher queue, focus).
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    internal static class Harness
    {
        // Two top-level menus, one with a nested menu, access keys and a key gesture.
        internal const string MenuXaml = @"<UserControl xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation'
            xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml'
            xmlns:c='clr-namespace:System.Windows.Controls;assembly=DropDownMenu'>
          <Grid>
            <c:Menu x:Name='menu'>
              <c:MenuItem x:Name='file' Header='_File'>
                <c:MenuItem x:Name='open' Header='_Open' KeyGesture='Ctrl+O' />
                <c:MenuItem x:Name='recent' Header='Recent'>
                  <c:MenuItem Header='One' />
                </c:MenuItem>
              </c:MenuItem>
              <c:MenuItem x:Name='edit' Header='_Edit'>
                <c:MenuItem Header='Paste' />
              </c:MenuItem>
            </c:Menu>
          </Grid>
        </UserControl>";

        internal static Plugin StartApp()
        {
            return Plugin.Start(new DropDownMenu.App());
        }

        // Shows the XAML's tree as an application's root visual.
        internal static Plugin Show(string xaml)
        {
            var app = new Application();
            app.RootVisual = (UIElement)XamlReader.Load(xaml);
            return Plugin.Start(app);
        }

        internal static T Named<T>(this Plugin plugin, string name)
        {
            // Names resolve in the root visual's name scope, so only elements declared in the
            // loaded tree are found.
            return (T)((FrameworkElement)plugin.App.RootVisual).FindName(name);
        }

        internal static Menu PageMenu(this Plugin plugin)
        {
            // Holds for the app's page and for MenuXaml alike: a UserControl whose Content is a
            // Grid with exactly one Menu among its children; Single throws on none or several.
            return ((Grid)((UserControl)plugin.App.RootVisual).Content).Children.OfType<Menu>().Single();
        }

        internal static string Text(this MenuItem item)
        {
            // A string header is its own text; otherwise the header is a control, and the item is
            // asked for the text inside it.
            return item.Header as string ?? item.FindHeaderControlText((FrameworkElement)item.Header);
        }

        internal static MenuItem Item(this IEnumerable<object> items, string text)
        {
            // Single throws when no item or more than one item of the list shows that text.
            return items.OfType<MenuItem>().Single(i => i.Text() == text);
        }

        internal static void Click(this Plugin plugin, string text)
        {
            // The text must be visible at that moment: an item inside a closed popup is not found
            // until its menu has been clicked open.
            plugin.ClickOn(plugin.Find(text));
        }
    }
}
