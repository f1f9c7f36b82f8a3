/*
 * Lays out ToolStrip items in rows of a Grid that comes from the control's template. After the
 * template is applied, it waits for the items presenter's first layout pass, finds the Grid named
 * PART_LayoutRoot among the presenter's children, stores it and then forces a new measure. Each
 * measure then rebuilds the rows and places each strip in its row. Later strips in the same row
 * are pushed right by the widths of the strips placed before them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace System.Windows.Controls
{
    public class ToolStripContainer : ItemsControl
    {
        /// <summary>
        /// Set only in OnPresenter_LayoutUpdated. While it is null, MeasureOverride skips row
        /// layout and only runs the base measure.
        /// </summary>
        protected Grid _itemsPanel;

        public ToolStripContainer()
        {
            this.DefaultStyleKey = typeof(ToolStripContainer);
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            Size size = availableSize;
            if (size.Width > 0 && size.Height > 0)
            {
                if (_itemsPanel != null)
                {
                    if (Items.Count > 0)
                    {
                        _itemsPanel.RowDefinitions.Clear();
                        var layoutRows = new List<List<ToolStrip>>();
                        // Creates one more row than there are items, each auto-sized with a
                        // minimum height of 35. For example, 3 items give rows 0 to 3.
                        for (int i = 0; i < Items.Count + 1; i++)
                        {
                            layoutRows.Add(new List<ToolStrip>());
                            _itemsPanel.RowDefinitions.Add(new RowDefinition { MinHeight = 35, Height = GridLength.Auto });
                        }


                        for (int i = 0; i < Items.Count; i++)
                        {
                            // Items that are not ToolStrip instances get no row and no margin
                            // change.
                            if (Items[i] is ToolStrip)
                            {
                                var item = Items[i] as ToolStrip;

                                // A Row beyond the last grid row is reset to 0 and written back to
                                // the strip. For example, with 2 items there are 3 rows, so Row 5
                                // becomes 0.
                                if (item.Row > _itemsPanel.RowDefinitions.Count - 1)
                                {
                                    item.Row = 0;
                                }

                                Grid.SetRow(item, item.Row);

                                if (layoutRows[item.Row].Count > 0)
                                {
                                    var margin = item.Margin;
                                    // The left margin is the sum of the ActualWidth values of the
                                    // strips already in the row, plus 1, taken from the previous
                                    // layout pass. For example, widths 100 and 80 give 181.
                                    margin.Left = layoutRows[item.Row].Sum(s => s.ActualWidth) + 1;
                                    item.Margin = margin;
                                }

                                layoutRows[item.Row].Add(item);
                            }
                        }
                    }
                }


            }

            return base.MeasureOverride(availableSize);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            var presenter = this.GetTemplateChild("PART_ItemsPresenter") as ItemsPresenter;
            if (presenter != null) presenter.LayoutUpdated += new EventHandler(OnPresenter_LayoutUpdated);
        }

        protected void OnPresenter_LayoutUpdated(object sender, EventArgs e)
        {
            var presenter = this.GetTemplateChild("PART_ItemsPresenter") as ItemsPresenter;
            // Unsubscribes so the panel search runs once per subscription made in OnApplyTemplate.
            presenter.LayoutUpdated -= new EventHandler(OnPresenter_LayoutUpdated);
            int count = VisualTreeHelper.GetChildrenCount(presenter);
            for (int i = 0; i < count; i++)
            {
                var panel = VisualTreeHelper.GetChild(presenter, i);
                if (panel is Grid)
                {
                    _itemsPanel = panel as Grid;
                    // A Grid with any other name is discarded, so only PART_LayoutRoot is kept.
                    if (_itemsPanel.Name == "PART_LayoutRoot")
                    {
                        break;
                    }
                    else
                    {
                        _itemsPanel = null;
                    }
                }
            }
            // Forces a new measure now that the panel is known, so the rows are actually built.
            InvalidateMeasure();
            UpdateLayout();
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
        }
    }
}
