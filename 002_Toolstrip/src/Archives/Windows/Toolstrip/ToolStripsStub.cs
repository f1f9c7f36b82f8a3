/*
 * An empty class with no members in the ToolStrips namespace.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace ToolStrips
{
    public class ToolStripsStub
    {
    }
}
