/*
 * Implements one entry of a drop-down menu as a templated control. Each entry can hold child
 * entries and opens them in a popup. Adding a child stamps it with this entry's Menu and
 * ParentItem and marks it not top level. OnApplyTemplate reads the template parts, creates a
 * MenuTracker, pushes Menu down the child tree, and lays the entry out as a top-level, nested or
 * separator ("-") entry. It also turns string headers into TextBlocks, drawing an underline for an
 * underscore access key. ShowPopup and HidePopup keep IsOpened, the highlight visuals and the
 * popup in step. IsChecked with a GroupName behaves like a radio group among siblings. Menu must
 * be set before the template is applied or the popup shown, because the tracker, mouse-leave
 * handling and popup animation all read it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace System.Windows.Controls
{
    [TemplatePart(Name = "PART_HitTest", Type = typeof(FrameworkElement))]
    [TemplatePart(Name = "PART_LeftBar", Type = typeof(FrameworkElement))]
    [TemplatePart(Name = "PART_Header", Type = typeof(ContentControl))]
    [TemplatePart(Name = "PART_Opened", Type = typeof(FrameworkElement))]
    [TemplatePart(Name = "PART_Selected", Type = typeof(FrameworkElement))]
    [TemplatePart(Name = "RootElement", Type = typeof(FrameworkElement))]
    [ContentProperty("Items")]
    [TemplatePart(Name = "PART_PopupTopRect", Type = typeof(Rectangle))]
    [TemplatePart(Name = "PART_Popup", Type = typeof(Popup))]
    [TemplatePart(Name = "PART_Separator", Type = typeof(FrameworkElement))]
    [TemplatePart(Name = "PART_SubMenuGrip", Type = typeof(FrameworkElement))]
    public class MenuItem : Control, IItemsControl
    {
        #region Members

        /// <summary>
        /// Raised by OnClick after IsChecked has been updated; other code in the assembly triggers
        /// it through FireClickEvent.
        /// </summary>
        public event RoutedEventHandler Click;

        // Events raised when submenu is being opened/closed
        public event RoutedEventHandler Opening;

        // Popup subtree was rendered for the first time
        public event RoutedEventHandler Opened;


        /// <summary>
        /// Set by the parent's collection handler or by InitializeChildren; it stays null for
        /// entries that sit directly in a Menu, which the IsChecked group logic relies on to pick
        /// Menu.Items instead.
        /// </summary>
        private MenuItem ParentItemValue = null;
        /// <summary>
        /// Copied down from the parent entry; OnMouseLeave on a top-level entry reads Menu.Tracker
        /// and ShowPopup calls Menu.AnimatePopup, so both need it non-null.
        /// </summary>
        private Menu MenuValue = null;
        /// <summary>
        /// Taken from PART_Popup and used without null checks in OnApplyTemplate, ShowPopup and
        /// HidePopup, so the template must supply a Popup with that name.
        /// </summary>
        private Popup _popup = null;
        private ContentControl _HeaderControl = null;
        private FrameworkElement _PART_Separator = null;
        private FrameworkElement _PART_Selected = null;
        private FrameworkElement _PART_Opened = null;
        private FrameworkElement _RootElement = null;
        private Rectangle _PART_LeftBar = null;
        private Rectangle _PART_PopupTopRect = null;
        /// <summary>
        /// Cast as Rectangle, so a PART_HitTest of any other element type leaves this null;
        /// HitTestArea exposes it.
        /// </summary>
        private Rectangle _PART_HitTest = null;
        private FrameworkElement _PART_SubMenuGrip = null;
        /// <summary>
        /// Created per entry in OnApplyTemplate over this entry's popup child;
        /// OnRootVisual_MouseLeftButtonDown asks it to close child popups.
        /// </summary>
        internal MenuTracker _menu_tracker = null;

        /// <summary>
        /// A plain field rather than a dependency property; the IsHighlighted setter changes it
        /// with guards, SetHighlightedDirect without them.
        /// </summary>
        bool _is_highlighted = false;
        /// <summary>
        /// True between ShowPopup and HidePopup; it is kept separately from Popup.IsOpen and is
        /// what HasOpenedChild and the highlight setter read.
        /// </summary>
        bool _is_opened = false;

        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.RegisterAttached("Command", typeof(ICommand), typeof(MenuItem),
            new PropertyMetadata(null, (d, e) =>
            {
            }));
        /// <summary>
        /// Radio-group rule: when an entry with a non-empty GroupName becomes checked, every other
        /// checked sibling with the same GroupName is set to false. Siblings come from
        /// ParentItem.Items, or Menu.Items when there is no parent. For example, with A, B, C in
        /// group "g" and B checked, checking A sets B false. B's own callback then sees false and
        /// does nothing further. Unchecking, or an entry with neither parent nor Menu, changes
        /// nothing else.
        /// </summary>
        public static readonly DependencyProperty IsCheckedProperty =
            DependencyProperty.RegisterAttached("IsChecked", typeof(bool), typeof(MenuItem),
            new PropertyMetadata(false, (d, e) =>
            {

                MenuItem item = d as MenuItem;
                if (item != null)
                {
                    if (!String.IsNullOrEmpty(item.GroupName))
                    {
                        if ((bool)e.NewValue)
                        {
                            IEnumerable<MenuItem> checkedItems = null;
                            if (item.ParentItem != null)
                            {
                                // The filter includes the item itself, so the count is at least
                                // one whenever the item is in its parent's Items.
                                checkedItems = item.ParentItem.Items.Where(i => i.GroupName == item.GroupName);
                                if (checkedItems.Count() > 0)
                                {
                                    checkedItems = checkedItems.Where(i => i != item && i.IsChecked);
                                   // ToList fixes the set of entries to uncheck before any
                                   // IsChecked is changed, since each change runs this callback
                                   // again and the lazy filter reads IsChecked.
                                   checkedItems.ToList().ForEach(i => { i.IsChecked = false; });
                                }
                            }
                            else if (item.Menu != null)
                            {
                                // Cast requires every entry of Menu.Items to be a MenuItem; any
                                // other element makes the enumeration throw InvalidCastException.
                                checkedItems = item.Menu.Items.Cast<MenuItem>().Where(i => i.GroupName == item.GroupName);
                                if (checkedItems.Count() > 0)
                                {
                                    checkedItems = checkedItems.Where(i => i != item && i.IsChecked);
                                   checkedItems.ToList().ForEach(i => { i.IsChecked = false; });
                                }
                            }
                        }
                    }
                }

            }));

        public static readonly DependencyProperty GroupNameProperty =
            DependencyProperty.RegisterAttached("GroupName", typeof(string), typeof(MenuItem),
            new PropertyMetadata(null, (d, e) =>
            {
            
            }));

        public static readonly DependencyProperty ItemsProperty =
           DependencyProperty.RegisterAttached("Items", typeof(ObservableCollection<MenuItem>), typeof(MenuItem),
           new PropertyMetadata(null, (d, e) =>
           {
               
           }));

        /// <summary>
        /// The constructor sets this to false explicitly; the collection handler also sets it false
        /// on every added child, so only entries configured otherwise are top level.
        /// </summary>
        public static readonly DependencyProperty TopLevelProperty =
            DependencyProperty.RegisterAttached("TopLevel", typeof(bool), typeof(MenuItem),
            new PropertyMetadata((d, e) =>
            {
               
            }));

        /// <summary>
        /// Holds a string, the separator text "-", or a FrameworkElement; OnApplyTemplate may
        /// replace a string with a TextBlock or a Grid.
        /// </summary>
        public static readonly DependencyProperty HeaderProperty =
            DependencyProperty.RegisterAttached("Header", typeof(object), typeof(MenuItem),
             new PropertyMetadata((d, e) =>
             {
                
             }));

        /// <summary>
        /// Set true by OnMouseEnter only while enabled and false by OnMouseLeave; the setter is
        /// internal.
        /// </summary>
        public static readonly DependencyProperty IsMouseOverProperty =
            DependencyProperty.Register("IsMouseOver", typeof(bool), typeof(MenuItem), null);

        /// <summary>
        /// When a gesture with a real key is assigned, its ToString is published as the automation
        /// accelerator key; a gesture with Key.None leaves the automation property untouched.
        /// </summary>
        public static readonly DependencyProperty KeyGestureProperty =
            DependencyProperty.Register("KeyGesture", typeof(MenuKeyGesture), typeof(MenuItem),
            new PropertyMetadata(new MenuKeyGesture() { Gesture = Key.None, ModifierKey = ModifierKeys.None }, (d, e) =>
            {

                MenuItem item = d as MenuItem;
                if (item != null)
                {
                    if (e.NewValue != null)
                    {
                        MenuKeyGesture key = e.NewValue as MenuKeyGesture;
                        if (key.Gesture != Key.None)
                        {
                            AutomationProperties.SetAcceleratorKey(item, key.ToString()); 
                        }
                    }
                }

            }));

        /// <summary>
        /// Pairs the access character that follows the underscore with the underline Border drawn
        /// under it in the header Grid.
        /// </summary>
        public class ItemAccessKey
        {
            private string key;
            public string Key
            {
                get { return key; }
                set { key = value; }
            }
            private Border mBorder;
            public Border Border
            {
                get { return mBorder; }
                set { mBorder = value; }
            }
        }
        /// <summary>
        /// Built at most once per instance, from the first underscore in the header that has a
        /// character after it.
        /// </summary>
        private ItemAccessKey _accessKey = null;
        #endregion

        #region Constructor(s)

        /// <summary>
        /// Each instance gets its own collection through SetValue, and the handler is attached
        /// before XAML content, which goes into Items, adds any children.
        /// </summary>
        public MenuItem()
        {
            TopLevel = false;
            this.SetValue(ItemsProperty, new ObservableCollection<MenuItem>());
            Items.CollectionChanged += new NotifyCollectionChangedEventHandler(OnItems_CollectionChanged);
            DefaultStyleKey = typeof(MenuItem);
        }

        /// <summary>
        /// Only Add is handled; Remove, Replace and Reset are ignored, so a removed child keeps its
        /// ParentItem and Menu.
        /// </summary>
        protected void OnItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    if (e.NewItems != null)
                    {
                        e.NewItems.Cast<MenuItem>().ToList().ForEach(item =>
                        {
                            // Shows the submenu grip on nested entries once the template exists;
                            // before that, OnApplyTemplate makes the same check.
                            if (this.TopLevel == false && Items.Count > 0 && this._PART_SubMenuGrip != null)
                                this._PART_SubMenuGrip.Visibility = Visibility.Visible;
                            item.TopLevel = false;
                            // While XAML is still being parsed, this.Menu may still be null here;
                            // InitializeChildren in OnApplyTemplate assigns Menu again across the
                            // whole subtree.
                            item.Menu = this.Menu;
                            item.ParentItem = this;
                        });
                    }
                    break;
            }
        }

        /// <summary>
        /// Depth-first walk that gives every descendant this entry's Menu and sets each child's
        /// ParentItem to the entry whose Items contains it.
        /// </summary>
        protected void InitializeChildren(MenuItem item)
        {
            item.Items.ToList().ForEach(i =>
            {
                i.Menu = this.Menu;
                i.ParentItem = item;
                this.InitializeChildren(i);
            });
        }

        #endregion

        #region Overrides

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            _RootElement = GetTemplateChild("RootElement") as FrameworkElement;
            _popup = GetTemplateChild("PART_Popup") as Popup;
            _PART_PopupTopRect = GetTemplateChild("PART_PopupTopRect") as Rectangle;
            // The popup starts closed whenever a template is applied, even if it was open in an
            // earlier template.
            _popup.IsOpen = false;
            _PART_Selected = GetTemplateChild("PART_Selected") as FrameworkElement;
            _PART_Opened = GetTemplateChild("PART_Opened") as FrameworkElement;
            _HeaderControl = GetTemplateChild("PART_Header") as ContentControl;
            _PART_LeftBar = GetTemplateChild("PART_LeftBar") as Rectangle;
            _PART_HitTest = GetTemplateChild("PART_HitTest") as Rectangle;
            _PART_Separator = GetTemplateChild("PART_Separator") as FrameworkElement;
            _PART_SubMenuGrip = GetTemplateChild("PART_SubMenuGrip") as FrameworkElement;

            // The tracker captures this.Menu now, so Menu must already be assigned when the
            // template is applied.
            _menu_tracker = new MenuTracker(this.Menu, this, _popup.Child as FrameworkElement, false);

            this.InitializeChildren(this);

            if (TopLevel == false)
            {
                if (Items.Count > 0 && _PART_SubMenuGrip != null)
                    _PART_SubMenuGrip.Visibility = Visibility.Visible;

                if (_RootElement != null)
                {
                    // A header whose text is exactly "-" makes a 7-pixel separator row, and any
                    // other header a 26-pixel row. PART_Separator is used without a null check
                    // here, so nested templates with a RootElement must include it.
                    bool isSeparator = false;
                    if (Header != null)
                        isSeparator = Header.ToString().Equals("-");
                    _RootElement.Height = isSeparator ? 7 : 26;
                    if (isSeparator)
                    {
                        _PART_Separator.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        _PART_Separator.Visibility = Visibility.Collapsed;
                    }
                }
                if (_HeaderControl != null)
                {
                    // Nested entries get a left-aligned header with a 4-pixel indent; top-level
                    // entries instead get a -17 left margin further down.
                    _HeaderControl.HorizontalAlignment = HorizontalAlignment.Left;
                    _HeaderControl.Margin = new Thickness(4, 0, 0, 0);
                }
                if (_PART_LeftBar != null)
                {
                    _PART_LeftBar.Visibility = Visibility.Visible;
                }
                // CornerRadius runs top-left, top-right, bottom-right, bottom-left, so nested
                // entries get a square top-right corner and top-level entries a square
                // bottom-right one.
                if (_PART_Opened != null && _PART_Opened is Border)
                {
                    (_PART_Opened as Border).CornerRadius = new CornerRadius(2.0, 0.0, 2.0, 2.0);
                }
            }
            else
            {
                // Top level
                if (_RootElement is Grid)
                {
                    (_RootElement as Grid).ColumnDefinitions[2].Width = new GridLength(6.0);
                }
                // Top-level templates must also contain PART_Separator, because it is dereferenced
                // here without a check.
                _PART_Separator.Visibility = Visibility.Collapsed;
                if (_PART_Opened != null && _PART_Opened is Border)
                {
                    (_PART_Opened as Border).CornerRadius = new CornerRadius(2.0, 2.0, 0.0, 2.0);
                }
                if (_HeaderControl != null)
                {
                    _HeaderControl.Margin = new Thickness(-17, 0, 0, 0);
                }
            }
            // Shows the highlight if IsHighlighted was set before the template parts existed.
            if (IsHighlighted)
            {
                if (_PART_Selected != null)
                {
                    _PART_Selected.Visibility = Visibility.Visible;
                }
            }

            // An access key applies when the header is a string of length two or more containing
            // '_', or when a descendant tagged "accesskey" has text that meets the same test.
            bool hasAccessKey = false;
            string HeaderAccessKey = String.Empty;

            if (Header != null && typeof(string) == Header.GetType() && Header.ToString().Length >= 2 && Header.ToString().Contains('_'))
            {
                hasAccessKey = true;
                HeaderAccessKey = Header.ToString();
            }
            else if (Header != null && Header is FrameworkElement)
            {
                HeaderAccessKey = FindAccessKeyHeaderControlText(Header as FrameworkElement);
                if (!String.IsNullOrEmpty(HeaderAccessKey)
                    && HeaderAccessKey.Length >= 2
                    && HeaderAccessKey.Contains('_'))
                    hasAccessKey = true;
                else
                    HeaderAccessKey = null;
            }

            // The header becomes a Grid holding one TextBlock built from Runs, plus a Border laid
            // over it as the underline.
            if (hasAccessKey)
            {
                char[] headerTextChars = HeaderAccessKey.ToCharArray();
                TextBlock control = null;
                Grid grid = new Grid();

                // A string header is replaced by the Grid. For an element header, the Grid goes
                // into the tagged ContentControl. If no such ContentControl is found, the method
                // returns early and the header is left as it was.
                if (Header is string)
                {
                    Header = grid;
                }
                else
                {
                    FrameworkElement header = FindAccessKeyHeaderControl(Header as FrameworkElement);
                    if (header is ContentControl)
                    {
                        (header as ContentControl).Content = grid;
                    }
                    else
                        return;
                }
                // Running x offset of the text laid out so far; it becomes the left margin of the
                // underline.
                double oldLinedWidth = 0.0;

                control = new TextBlock()
                {
                    Text = "",
                    FontFamily = this.FontFamily,
                    FontSize = this.FontSize,
                    FontWeight = this.FontWeight,
                    FontStyle = this.FontStyle,
                    FontStretch = this.FontStretch,
                    Foreground = this.Foreground,
                    Margin = new Thickness(0, 0, 0, 0),
                    VerticalAlignment = System.Windows.VerticalAlignment.Top,
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Left
                };
                grid.Children.Add(control);
                double oldTextBlockWidth = 0.0;
                // Walks the header one character at a time. For "_File": at index 0, '_' adds no
                // run; 'F' is added, measured and underlined from offset 0 with the width of "F".
                // Key becomes "F", the index skips past 'F', and the offset grows by the new width
                // plus 0.1. "ile" then follows as ordinary runs.
                for (int headerTextChars_i = 0; headerTextChars_i < headerTextChars.Length; headerTextChars_i++)
                {
                    // Width before this step's run is added; the difference after layout is the
                    // width of the characters added in this step.
                    oldTextBlockWidth = (control == null ? 0.0 : control.ActualWidth);
                    if(!headerTextChars[headerTextChars_i].ToString().Equals("_"))
                    {
                        Run run = new Run()
                        {
                            Text = headerTextChars[headerTextChars_i].ToString(),
                            FontFamily = this.FontFamily,
                            FontSize = this.FontSize,
                            FontWeight = this.FontWeight,
                            FontStyle = this.FontStyle,
                            FontStretch = this.FontStretch,
                            Foreground = this.Foreground
                        };
                        control.Inlines.Add(run);
                    }
                    // Only the first underscore with a following character is handled. Later
                    // underscores, and a trailing one, are dropped from the text because the
                    // branch above never adds '_'. "__" underlines a literal underscore.
                    if (_accessKey == null && headerTextChars[headerTextChars_i].ToString().Equals("_")
                        && headerTextChars_i + 1 < headerTextChars.Length)
                    {
                        Run run = new Run()
                        {
                            Text = headerTextChars[headerTextChars_i + 1].ToString(),
                            FontFamily = this.FontFamily,
                            FontSize = this.FontSize,
                            FontWeight = this.FontWeight,
                            FontStyle = this.FontStyle,
                            FontStretch = this.FontStretch,
                            Foreground = this.Foreground
                        };
                        control.Inlines.Add(run);
                        // Forces layout so that ActualWidth and ActualHeight include the new run
                        // before the underline is sized.
                        if (control != null) control.UpdateLayout();
                        this.UpdateLayout();
                        _accessKey = new ItemAccessKey();
                        _accessKey.Border = new Border()
                                   {
                                       BorderThickness = new Thickness(0, 0, 0, 1),
                                       BorderBrush = this.Foreground,
                                       Margin = new Thickness(oldLinedWidth, (control == null ? 0.0 : control.ActualHeight - 4.0), 0, 0),
                                       VerticalAlignment = System.Windows.VerticalAlignment.Top,
                                       HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                                       Width = control.ActualWidth - oldTextBlockWidth,
                                       Height = 2.0
                                   };
                        _accessKey.Key = ((headerTextChars_i + 1) >= headerTextChars.Length ? "" : headerTextChars[headerTextChars_i + 1].ToString());
                        grid.Children.Add(_accessKey.Border);
                        // Skips the character just consumed as the access key so it is not added a
                        // second time.
                        headerTextChars_i++;
                    }
                    if (control != null) control.UpdateLayout();
                    this.UpdateLayout();
                    oldLinedWidth += (control == null ? 0.0 : control.ActualWidth + 0.1) - oldTextBlockWidth;
                }
                // The underline stays invisible until ActivateAccessKey(true) is called.
                if (_accessKey != null)
                    _accessKey.Border.Opacity = 0.0;
            }
            else
            {
                // Plain string headers other than "-" are wrapped in a TextBlock with the
                // control's font. Separators stay the string "-", which the IsSeparator and
                // IsHighlighted checks depend on.
                if (Header != null
                    && typeof(string) == Header.GetType()
                    && !Header.ToString().Equals("-"))
                {
                    TextBlock control = new TextBlock()
                    {
                        Text = Header.ToString(),
                        FontFamily = this.FontFamily,
                        FontSize = this.FontSize,
                        FontWeight = this.FontWeight,
                        FontStyle = this.FontStyle,
                        FontStretch = this.FontStretch,
                        Foreground = this.Foreground,
                        Margin = new Thickness(0, 0, 0, 0),
                        VerticalAlignment = System.Windows.VerticalAlignment.Top,
                        HorizontalAlignment = System.Windows.HorizontalAlignment.Left
                    };
                    Header = control;
                }
            }
        }

        /// <summary>
        /// Depth-first search through the visual tree. It returns the first TextBlock text, even an
        /// empty one, or the first non-empty string Content of a ContentControl, following
        /// FrameworkElement content recursively. An element with no visual children is tested
        /// itself.
        /// </summary>
        public string FindHeaderControlText(FrameworkElement element)
        {
            int childrenCount = VisualTreeHelper.GetChildrenCount(element);
            string headerText = null;
            // Get how many children our element has
            if (childrenCount > 0)
            {
                // If it does, than we shuld query the child objects for
                // every child object it contains.
                for (int i = 0; i < childrenCount; i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(element, i);
                    if (child is FrameworkElement)
                    {
                        if (child is ContentControl || child is TextBlock)
                        {
                            if (child is TextBlock)
                            {
                                headerText = (child as TextBlock).Text;
                                return headerText;
                            }
                            if (child is ContentControl)
                            {
                                if ((child as ContentControl).Content != null
                                    && (child as ContentControl).Content is string)
                                    headerText = (child as ContentControl).Content.ToString();
                                else if ((child as ContentControl).Content is FrameworkElement)
                                {
                                    headerText = FindHeaderControlText((child as ContentControl).Content as FrameworkElement);
                                }
                            }
                            if (!String.IsNullOrEmpty(headerText))
                                return headerText;
                        }
                    }
                    if (headerText != null)
                        return headerText;
                    if (child != null && child is FrameworkElement)
                        headerText = FindHeaderControlText(child as FrameworkElement);
                    if (headerText != null)
                        return headerText;
                }
            }
            else
            {
                if (element is TextBlock)
                {
                    headerText = (element as TextBlock).Text;
                    return headerText;
                }
                if (element is ContentControl)
                {
                    if ((element as ContentControl).Content != null
                        && (element as ContentControl).Content is string)
                        headerText = (element as ContentControl).Content.ToString();
                    else if ((element as ContentControl).Content is FrameworkElement)
                    {
                        headerText = FindHeaderControlText((element as ContentControl).Content as FrameworkElement);
                    }
                }
                return headerText;
            }
            return headerText;
        }

        /// <summary>
        /// Same walk, but it considers only descendants whose Tag is a string equal to "accesskey",
        /// ignoring case. The first tagged TextBlock or ContentControl ends the search with
        /// whatever text it yields, even null. The element passed in is never tested itself.
        /// </summary>
        public string FindAccessKeyHeaderControlText(FrameworkElement element)
        {
            int childrenCount = VisualTreeHelper.GetChildrenCount(element);
            string headerText = null;
            // Get how many children our element has
            if (childrenCount > 0)
            {
                // If it does, than we shuld query the child objects for
                // every child object it contains.
                for (int i = 0; i < childrenCount; i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(element, i);
                    if (child is FrameworkElement
                        && (child as FrameworkElement).Tag != null
                        && (child as FrameworkElement).Tag.GetType() == typeof(string)
                        && !String.IsNullOrEmpty((child as FrameworkElement).Tag.ToString())
                        && (child as FrameworkElement).Tag.ToString().ToLower().Equals("accesskey"))
                    {
                        if (child is ContentControl || child is TextBlock)
                        {
                            if (child is TextBlock)
                            {
                                headerText = (child as TextBlock).Text;
                                return headerText;
                            }
                            if (child is ContentControl)
                            {
                                if ((child as ContentControl).Content != null
                                    && (child as ContentControl).Content is string)
                                    headerText = (child as ContentControl).Content.ToString();
                                else if ((child as ContentControl).Content is FrameworkElement)
                                {
                                    headerText = FindAccessKeyHeaderControlText((child as ContentControl).Content as FrameworkElement);
                                }
                            }
                            return headerText;
                        }
                    }
                    if (headerText != null)
                        return headerText;
                    if (child != null && child is FrameworkElement)
                        headerText = FindAccessKeyHeaderControlText(child as FrameworkElement);
                    if (headerText != null)
                        return headerText;
                }
            }
            return headerText;
        }

        /// <summary>
        /// Returns the first descendant tagged "accesskey" that is a ContentControl. A tagged
        /// element of another type is not returned, but its children are still searched; null means
        /// none was found.
        /// </summary>
        public FrameworkElement FindAccessKeyHeaderControl(FrameworkElement element)
        {
            int childrenCount = VisualTreeHelper.GetChildrenCount(element);
            FrameworkElement returnElement = null;
            // Get how many children our element has
            if (childrenCount > 0)
            {
                // If it does, than we shuld query the child objects for
                // every child object it contains.
                for (int i = 0; i < childrenCount; i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(element, i);
                    if (child is FrameworkElement
                        && (child as FrameworkElement).Tag != null
                        && (child as FrameworkElement).Tag.GetType() == typeof(string)
                        && !String.IsNullOrEmpty((child as FrameworkElement).Tag.ToString())
                        && (child as FrameworkElement).Tag.ToString().ToLower().Equals("accesskey"))
                    {
                        if (child is ContentControl)
                        {
                            returnElement = child as FrameworkElement;
                            return returnElement;
                        }
                    }
                    if (returnElement != null)
                        return returnElement;
                    if (child != null && child is FrameworkElement)
                        returnElement = FindAccessKeyHeaderControl(child as FrameworkElement);
                    if (returnElement != null)
                        return returnElement;
                }
            }
            return returnElement;
        }

        /// <summary>
        /// Shows or hides the access-key underline; nothing happens when the header had no access
        /// key.
        /// </summary>
        internal void ActivateAccessKey(bool IsActive)
        {
            if (_accessKey != null)
                _accessKey.Border.Opacity = IsActive ? 1.0 : 0.0;
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            if (IsEnabled)
                IsMouseOver = true;
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            IsMouseOver = false;
            // A closed top-level entry stays highlighted while the menu's tracker reports the menu
            // as activated; in every other case, leaving a closed entry clears the highlight.
            if (!IsOpened)
            {
                if (TopLevel)
                {
                    MenuTracker tracker = this.Menu.Tracker;
                    if (tracker.IsMenuActivated)
                    {
                        this.IsHighlighted = true;
                        return;
                    }
                }
                this.IsHighlighted = false;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Going through Items means the collection handler sets the new child's Menu, ParentItem
        /// and TopLevel.
        /// </summary>
        public void Add(MenuItem item)
        {
            Items.Add(item);
        }

        internal void FireClickEvent()
        {
            OnClick(new RoutedEventArgs());
        }

        /// <summary>
        /// Without a GroupName a click toggles IsChecked. With one, a click only ever checks:
        /// clicking an already-checked grouped entry leaves it checked, and siblings are unchecked
        /// by the IsChecked callback.
        /// </summary>
        protected virtual void OnClick(RoutedEventArgs e)
        {
                if (String.IsNullOrEmpty(GroupName))
                    this.IsChecked = !this.IsChecked;
                else
                {
                    if (!this.IsChecked)
                        this.IsChecked = !this.IsChecked;
                }
                
                if (Click != null)
                    Click(this, e);
        }

        #endregion

        #region Properties

        #region Attached Properties

        #region IsChecked property

        /// <summary>
        /// IsChecked property
        /// </summary>
        public bool IsChecked
        {
            get { return (bool)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }

        #endregion

        #region GroupName property

        /// <summary>
        /// GroupName property
        /// </summary>
        public string GroupName
        {
            get { return (string)GetValue(GroupNameProperty); }
            set { SetValue(GroupNameProperty, value); }
        }
        IEnumerable<MenuItem> IItemsControl.InternalItems
        {
            get
            {
                return this.Items;
            }
        }

        internal ItemAccessKey AccessKey
        {
            get
            {
                return _accessKey;
            }
        }
        internal MenuTracker Tracker
        {
            get
            {
                return _menu_tracker;
            }
        }

        #endregion

        #region Items property

        /// <summary>
        /// Items property
        /// </summary>
        public ObservableCollection<MenuItem> Items
        {
            get
            {
                return (ObservableCollection<MenuItem>)GetValue(ItemsProperty);
            }
        }

        #endregion

        #region IsMouseOver property

        /// <summary>
        /// IsMouseOver property
        /// </summary>
        public bool IsMouseOver
        {
            get
            {
                return (bool)GetValue(IsMouseOverProperty);
            }
            internal set
            {
                SetValue(IsMouseOverProperty, value);
            }
        }

        #endregion

        #region Header property

        /// <summary>
        /// Header property
        /// </summary>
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

        #endregion

        #region KeyGesture property

        /// <summary>
        /// KeyGesture property
        /// </summary>
        public MenuKeyGesture KeyGesture
        {
            get { return (MenuKeyGesture)GetValue(KeyGestureProperty); }
            set { SetValue(KeyGestureProperty, value); }
        }

        #endregion

        /// <summary>
        /// Command property
        /// </summary>
        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        #region TopLevel property

        /// <summary>
        /// TopLevel property
        /// </summary>
        public bool TopLevel
        {
            get
            {
                return (bool)GetValue(TopLevelProperty);
            }
            set
            {
                SetValue(TopLevelProperty, value);
            }
        }

        #endregion

        #region IsOpened property

        /// <summary>
        /// IsOpened property
        /// </summary>
        public bool IsOpened
        {
            get
            {
                return _is_opened;
            }
            set
            {
                _is_opened = value;
            }
        }

        #endregion

        /// <summary>
        /// Sets the highlight state and PART_Selected visibility unconditionally, skipping the
        /// separator, disabled and opened checks of the IsHighlighted setter.
        /// </summary>
        internal void SetHighlightedDirect(bool value)
        {
            _is_highlighted = value;
            if (value)
            {
                if (_PART_Selected != null)
                    this._PART_Selected.Visibility = Visibility.Visible;
            }
            else
            {
                if (_PART_Selected != null)
                    this._PART_Selected.Visibility = Visibility.Collapsed;
            }
        }

        #region IsHighlighted property

        /// <summary>
        /// IsHighlighted property
        /// </summary>
        public bool IsHighlighted
        {
            get
            {
                return _is_highlighted;
            }
            set
            {
                // Separators and disabled entries ignore the assignment entirely, so the stored
                // value does not change either.
                if ((Header != null && Header.ToString().Equals("-")) || !IsEnabled)
                    return;
                _is_highlighted = value;
                if (value)
                {
                    // An opened top-level entry shows PART_Opened instead, so the selection visual
                    // is not shown even though the stored value becomes true.
                    if (IsOpened && TopLevel)
                        return; //Horizontal
                    if (_PART_Selected != null)
                        this._PART_Selected.Visibility = Visibility.Visible;
                }
                else
                {
                    // Collapse only if popup is closed
                    if (IsOpened)
                        return; // Horizontal
                    if (_PART_Selected != null)
                        this._PART_Selected.Visibility = Visibility.Collapsed;
                }
            }
        }

        #endregion

        /// <summary>
        /// IsOpened is cleared before IsHighlighted is set false, because the setter keeps
        /// PART_Selected visible while the entry counts as opened. Setting IsOpen false lets the
        /// Closed handler added in ShowPopup remove the root click handler.
        /// </summary>
        public void HidePopup()
        {
            if (!IsOpened)
                return;
            IsOpened = false;
            _popup.IsOpen = false;
            IsHighlighted = false;
            // Top-level entries also hide PART_Opened and PART_Selected explicitly, returning the
            // header to its idle look.
            if (TopLevel)
            {
                if (_PART_Selected != null)
                    this._PART_Selected.Visibility = Visibility.Collapsed;
                if (_PART_Opened != null)
                    this._PART_Opened.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// IsOpened is set before IsHighlighted so that, for a top-level entry, the setter returns
        /// before showing PART_Selected; PART_Opened is shown in its place.
        /// </summary>
        public void ShowPopup(Point position)
        {
            if (IsOpened)
                return;

            IsOpened = true;
            IsHighlighted = true;
            if (TopLevel)
            {
                if (_PART_Selected != null)
                    this._PART_Selected.Visibility = Visibility.Collapsed;
                if (_PART_Opened != null)
                    _PART_Opened.Visibility = Visibility.Visible;
            }
            // Clears only the selection visuals of direct children; their stored highlight state
            // is left as it was.
            var list = Items.OfType<MenuItem>().Where(i => i._PART_Selected != null).ToList();
            list.ForEach(item => item._PART_Selected.Visibility = Visibility.Collapsed);

            if (TopLevel)
            {
                // PART_PopupTopRect is used without a null check, so top-level templates must
                // include it; it is made 2 pixels narrower than the entry.
                _PART_PopupTopRect.Visibility = Visibility.Visible;
                _PART_PopupTopRect.Width = this.ActualWidth - 2;
            }
            // The given point becomes the popup's offsets from its placement origin.
            _popup.HorizontalOffset = position.X;
            _popup.VerticalOffset = position.Y;

            // Each opening adds one root-visual click handler and one Closed handler. The Closed
            // handler removes both, so repeated open and close cycles do not pile up handlers.
            Application.Current.RootVisual.MouseLeftButtonDown += new MouseButtonEventHandler(OnRootVisual_MouseLeftButtonDown);
            EventHandler popup_closed_handler = null;
            _popup.Closed += popup_closed_handler = (popup_closed, popup_args) =>
            {
                Application.Current.RootVisual.MouseLeftButtonDown -= new MouseButtonEventHandler(OnRootVisual_MouseLeftButtonDown);
                _popup.Closed -= popup_closed_handler;
            };
            // Opening is raised before the popup becomes visible, and Opened after it is shown and
            // handed to Menu.AnimatePopup.
            OnPopupOpening(new RoutedEventArgs());
            _popup.IsOpen = true;

            this.Menu.AnimatePopup(_popup);
            OnPopupOpened(new RoutedEventArgs());

        }

        protected void OnPopupOpening(RoutedEventArgs e)
        {
            if (Opening != null)
                Opening(this, e);
        }
        protected void OnPopupOpened(RoutedEventArgs e)
        {
            if (Opened != null)
                Opened(this, e);
        }

        /// <summary>
        /// Any left button press on the application's root visual while this popup is open asks the
        /// tracker to close the child popups under this entry.
        /// </summary>
        protected void OnRootVisual_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _menu_tracker.CloseAllChildPopups(this, true);
        }

        public MenuItem ParentItem
        {
            get
            {
                return this.ParentItemValue;
            }
            set
            {
                this.ParentItemValue = value;
            }
        }

        public Menu Menu
        {
            get
            {
                return this.MenuValue;
            }
            set
            {
                this.MenuValue = value;
            }
        }

        public FrameworkElement RootElement
        {
            get
            {
                return _RootElement;
            }
        }

        public Rectangle HitTestArea
        {
            get
            {
                return _PART_HitTest;
            }
        }

        public Popup Popup
        {
            get
            {
                return _popup;
            }
        }

        /// <summary>
        /// False both for a null gesture and for one whose key is Key.None.
        /// </summary>
        public bool HasKeyGesture
        {
            get
            {
                return KeyGesture != null && KeyGesture.Gesture != Key.None;
            }
        }

        public bool HasOpenedChild
        {
            get
            {
                // Counts only direct children whose IsOpened flag is set.
                return Items.Cast<MenuItem>().Where(child => child.IsOpened).Count() > 0;
            }
        }

        public MenuItem OpenedChild
        {
            get
            {
                // First throws when no child is opened, so callers check HasOpenedChild first, as
                // GetLastOpenedChild does.
                return Items.Cast<MenuItem>().Where(child => child.IsOpened).First();
            }
        }

        /// <summary>
        /// Follows the chain of opened children down to the deepest one. If this entry has opened
        /// child A, which has opened child A1, the result is A1; with no opened child the result is
        /// null.
        /// </summary>
        public MenuItem GetLastOpenedChild()
        {
            MenuItem LastOpened = null;
            if (HasOpenedChild)
                GetLastOpenedChild(this.OpenedChild, ref LastOpened);
            return LastOpened;
        }

        /// <summary>
        /// Returns the first direct child whose stored highlight is true, or null when there is
        /// none.
        /// </summary>
        public MenuItem GetHighlightedChild()
        {
            var query = Items.Cast<MenuItem>().Where(item => item.IsHighlighted);
            if (query.Count() > 0)
                return query.First();
            else
                return null;
        }

        #endregion

        #endregion

        #region Private methods

        /// <summary>
        /// Recursive step for GetLastOpenedChild: records the item when it is opened, then descends
        /// into its first opened child.
        /// </summary>
        protected void GetLastOpenedChild(MenuItem item, ref MenuItem LastOpened)
        {
            if (item.IsOpened)
                LastOpened = item;
            if (item.HasOpenedChild)
                item.GetLastOpenedChild(item.OpenedChild, ref LastOpened);
        }

        #endregion

        #region Private properties

        /// <summary>
        /// True only when the header's text form is exactly "-"; element headers use their own
        /// ToString, which normally does not produce that.
        /// </summary>
        public bool IsSeparator
        {
            get
            {
                return this.Header != null && this.Header.ToString().Equals("-");
            }
        }

        #endregion
    }
}
