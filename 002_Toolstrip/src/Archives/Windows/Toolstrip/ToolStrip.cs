/*
 * Hides the toolbar items that do not fit in the available width. After the template is applied,
 * the items presenter's first layout pass is used once to find the StackPanel named
 * PART_LayoutRoot, and then a new measure is forced. Each measure then walks the ToolStripItems
 * left to right and collapses every item from the first one that would cross the available width.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace System.Windows.Controls
{
    public class ToolStrip : ItemsControl
    {
        /// <summary>
        /// Default null.
        /// </summary>
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(object), typeof(ToolStrip), new PropertyMetadata(null));

        /// <summary>
        /// Default 0.
        /// </summary>
        public static readonly DependencyProperty RowProperty = DependencyProperty.Register("Row", typeof(int), typeof(ToolStrip), new PropertyMetadata(0));

        /// <summary>
        /// Stays null until the one-time search finds the StackPanel named PART_LayoutRoot; while
        /// null, MeasureOverride collapses nothing.
        /// </summary>
        protected StackPanel _itemsPanel;

        /// <summary>
        /// Null when the template has no PART_Button or it is not a ToolStripOverrunButton.
        /// </summary>
        protected ToolStripOverrunButton _stripButton;

        // An item's width while it was last shown: a collapsed item's ActualWidth is 0.
        private Dictionary<ToolStripItem, double> _itemWidths = new Dictionary<ToolStripItem, double>();

        public ToolStrip()
        {
            // Selects the theme style keyed to ToolStrip for this control.
            this.DefaultStyleKey = typeof(ToolStrip);
        }

        public int Row
        {
            get
            {
                return (int)GetValue(RowProperty);
            }
            set
            {
                SetValue(RowProperty, value);
            }
        }

        public object Header
        {
            get
            {
                return GetValue(HeaderProperty);
            }
            set
            {
                SetValue(HeaderProperty, value);
            }
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
                base.PrepareContainerForItemOverride(element, item);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            var presenter = this.GetTemplateChild("PART_ItemsPresenter") as ItemsPresenter;
            _stripButton = this.GetTemplateChild("PART_Button") as ToolStripOverrunButton;
            // The handler is only attached when the presenter exists; it removes itself on its
            // first call.
            if (presenter != null) presenter.LayoutUpdated += new EventHandler(OnPresenter_LayoutUpdated);
        }

        protected void OnPresenter_LayoutUpdated(object sender, EventArgs e)
        {
            var presenter = this.GetTemplateChild("PART_ItemsPresenter") as ItemsPresenter;
            // Unsubscribing makes the panel search run once, not on every layout pass.
            presenter.LayoutUpdated -= new EventHandler(OnPresenter_LayoutUpdated);
            int count = VisualTreeHelper.GetChildrenCount(presenter);
            for (int i = 0; i < count; i++)
            {
                var panel = VisualTreeHelper.GetChild(presenter, i);
                if (panel is StackPanel)
                {
                    _itemsPanel = panel as StackPanel;
                    if (_itemsPanel.Name == "PART_LayoutRoot")
                    {
                        break;
                    }
                    else
                    {
                        // A StackPanel with another name is dropped, so a later match or null is
                        // what remains.
                        _itemsPanel = null;
                    }
                }
            }
            // Measure is forced again because any earlier measure skipped fitting while the panel
            // was unknown.
            InvalidateMeasure();
            UpdateLayout();
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            var size = availableSize;
            // An empty width or height skips fitting and leaves every visibility as it was.
            if (size.Width > 0 && size.Height > 0)
            {
                if (_itemsPanel != null)
                {
                    var parent = this.Parent as FrameworkElement;

                    if (parent != null)
                    {
                        double offset_x = 0;

                        var items = this.Items.OfType<ToolStripItem>();
                        items.ToList().ForEach(item =>
                               {
                                   if (item.Visibility == Visibility.Visible) _itemWidths[item] = item.ActualWidth;
                                   // An item never seen visible falls back to its ActualWidth,
                                   // which may be 0.
                                   double width = _itemWidths.ContainsKey(item) ? _itemWidths[item] : item.ActualWidth;
                                   if (width + offset_x > size.Width)
                                       item.Visibility = Visibility.Collapsed;
                                   else item.Visibility = Visibility.Visible;

                                   offset_x += width;
                               });
                    }
                }
            }

            // The base measure runs after visibilities are set, so collapsed items take no space.
            return base.MeasureOverride(availableSize);
        }
    }
}
