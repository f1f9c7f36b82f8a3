/*
 * Checks that an exception thrown from a menu item's Click handler is written to standard error,
 * captured here by swapping Console.Error for a writer, and that the menu still opens and clicks
 * its items afterwards.
 */
using System;
using System.IO;
using Xunit;

namespace Tests
{
    public class ErrorTests
    {
        [Fact]
        public void AnUnhandledErrorIsReportedToThePageAndTheProgramGoesOn()
        {
            var plugin = Harness.StartApp();
            var view = plugin.PageMenu().Items.Item("View");
            view.Items.Item("Checked").Click += (sender, e) => { throw new InvalidOperationException("menu broke"); };
            var page = new StringWriter();
            var stderr = Console.Error;
            // Restored in finally, so a failing click cannot leave later tests writing their
            // errors into this writer.
            Console.SetError(page);
            try
            {
                plugin.Click("View");
                plugin.Click("Checked");
            }
            finally
            {
                Console.SetError(stderr);
            }

            Assert.Contains("Unhandled Error in Silverlight 2 Application menu broke", page.ToString());
            plugin.Click("View");
            plugin.Click("Group 2");
            Assert.Contains("You have clicked item [Group 2]", plugin.Screen());
        }
    }
}
