/*
 * Static extension helpers for the menu controls: lenient parsing of strings to numbers with
 * optional clamping, small LINQ to XML lookups, array and sequence helpers, tree walks,
 * cross-thread dependency-property access, a two-way binding helper and scroll-viewer visibility
 * checks. Each method is independent and keeps no state. The tree helpers use different trees:
 * FindAncestor follows VisualTreeHelper, while GetAllParents, GetRoot and IsActuallyVisible follow
 * FrameworkElement.Parent.
 */
namespace System.Windows.Controls {
    using System.Linq;

    public static class TypeExtensions {
        #region string扩展
        /// <summary>
        /// Null, empty or unparsable input yields DefaultValue, so "12" gives 12 and "abc" gives
        /// DefaultValue.
        /// </summary>
        public static int ToInt32(this string s, int DefaultValue) {
            if (string.IsNullOrEmpty(s))
                return DefaultValue;

            int result;
            return int.TryParse(s, out result) ? result : DefaultValue;
        }

        /// <summary>
        /// A parsed value is clamped into MinValue..MaxValue, e.g. "150" with range 0..100 gives
        /// 100. DefaultValue is returned as is, without clamping, when parsing fails.
        /// </summary>
        public static int ToInt32(this string s, int DefaultValue, int MinValue, int MaxValue) {
            if (string.IsNullOrEmpty(s))
                return DefaultValue;

            int result;
            if (!int.TryParse(s, out result))
                return DefaultValue;
            return result > MaxValue ? MaxValue :
                result < MinValue ? MinValue : result;
        }

        public static uint ToUInt32(this string s, uint DefaultValue) {
            if (string.IsNullOrEmpty(s))
                return DefaultValue;

            uint result;
            return uint.TryParse(s, out result) ? result : DefaultValue;
        }

        /// <summary>
        /// Works like the Int32 clamp overload; a negative string such as "-5" fails uint.TryParse
        /// and gives DefaultValue.
        /// </summary>
        public static uint ToUInt32(this string s, uint DefaultValue, uint MinValue, uint MaxValue) {
            if (string.IsNullOrEmpty(s))
                return DefaultValue;

            uint result;
            if (!uint.TryParse(s, out result))
                return DefaultValue;
            return result > MaxValue ? MaxValue :
                result < MinValue ? MinValue : result;
        }

        /// <summary>
        /// Any non-zero value, including negatives, maps to true.
        /// </summary>
        public static bool ToBoolean(this int i) {
            return i != 0;
        }
        #endregion

        #region XML相关扩展
        /// <summary>
        /// Null becomes an empty CDATA section instead of passing null to XCData.
        /// </summary>
        public static System.Xml.Linq.XCData XGetAsCDATA(this string s) {
            return new System.Xml.Linq.XCData(string.IsNullOrEmpty(s) ? "" : s);
        }

        /// <summary>
        /// Any parse failure, including null input, is caught and returns null.
        /// </summary>
        public static System.Xml.Linq.XElement XParse(this string s) {
            try {
                return System.Xml.Linq.XElement.Parse(s);
            }
            catch {
                return null;
            }
        }

        /// <summary>
        /// Returns one entry per name, in the same order, with null where a name or path has no
        /// match. Null or empty names give null, not an empty list. Instance syntax with a single
        /// name binds to XContainer.Elements(XName) rather than to this method.
        /// </summary>
        public static System.Collections.Generic.List<System.Xml.Linq.XElement> Elements(this System.Xml.Linq.XElement xl, params string[] names) {
            if (names == null || names.Length == 0)
                return null;

            var ret = new System.Collections.Generic.List<System.Xml.Linq.XElement>();
            names.ToList().ForEach(name =>
            {
                System.Xml.Linq.XElement rox = null;
                // A path such as "a/b/c" is walked one child at a time: xl.Element("a"), then
                // .Element("b"), then .Element("c"). The walk stops at the first missing step,
                // which leaves rox null.
                if (name.Contains('/')) {
                    var ns = name.Split('/');
                    for (int i = 0; i < ns.Length; i++) {
                        rox = i == 0 ? xl.Element(ns[i]) :
                            rox != null ? rox.Element(ns[i]) : null;
                        if (rox == null) { break; }
                    }
                }
                else
                    rox = xl.Element(name);

                ret.Add(rox);
            });
            return ret;
        }

        /// <summary>
        /// Matches on a substring of the local name, so "item" also finds &lt;menuitem&gt;; the
        /// first match in list order wins, or null if none matches.
        /// </summary>
        public static System.Xml.Linq.XElement XGetByName(this System.Collections.Generic.List<System.Xml.Linq.XElement> xl, string name) {
            var x = xl.Where((a) => a.Name.LocalName.Contains(name));
            return x.Count() > 0 ? x.First() : null;
        }

        public static void AddWidthClear(this System.Xml.Linq.XElement x, object content, bool ClearContent) {
            // XElement.RemoveAll removes both the attributes and the child nodes before the new
            // content is added.
            if (ClearContent) x.RemoveAll();
            x.Add(content);
        }

        /// <summary>
        /// Returns null instead of throwing when the slice runs past the end: with a length of 5,
        /// index 3 and count 3 give 6 &gt; 5, so the result is null. Index 1 and count 2 give a new
        /// two-element array.
        /// </summary>
        public static T[] GetRange<T>(this T[] s, int index, int count) {
            return (index + count) > s.Length ? null : new System.Collections.Generic.List<T>(s).GetRange(index, count).ToArray();
        }

        /// <summary>
        /// An empty sequence yields default(T), e.g. null for reference types or 0 for int.
        /// </summary>
        public static T FirstSafe<T>(this System.Collections.Generic.IEnumerable<T> col) {
            return col.Count() > 0 ? col.First() : default(T);
        }
        #endregion

        #region 查找某特定类类型的父类，一直找到根(可用于查找某特定的Binding)
        /// <summary>
        /// The search starts at the parent, so target itself is never returned even if it is a T.
        /// It climbs the visual tree until a T is found or the root's parent is null.
        /// </summary>
        public static T FindAncestor<T>(this System.Windows.DependencyObject target)
             where T : class {
            while (target != null) {
                target = System.Windows.Media.VisualTreeHelper.GetParent(target);
                if (target is T)
                    return target as T;
            }

            return default(T);
        }
        #endregion

        #region DependencyObjectExtension
        public static object GetThreadDependancyObjectProperty(this System.Windows.DependencyObject o,
            System.Windows.DependencyProperty prop) {
            GetThreadDependancyObjectPropertyHandler getValue = (property) =>
                {
                    return o.GetValue(property);
                };

            // On the UI thread the value is read directly. Otherwise the read is queued on the
            // dispatcher and the calling thread blocks on the event until that queued read has
            // run.
            if (o.Dispatcher.CheckAccess())
                return getValue(prop);
            object value = null;
            var done = new System.Threading.ManualResetEvent(false);
            o.Dispatcher.BeginInvoke(() => { value = getValue(prop); done.Set(); });
            done.WaitOne();
            return value;
        }

        private delegate object GetThreadDependancyObjectPropertyHandler(System.Windows.DependencyProperty prop);

        /// <summary>
        /// Always queued with BeginInvoke, even on the UI thread, so the property may not yet hold
        /// the value when this returns.
        /// </summary>
        public static void SetThreadDependancyObjectProperty(this System.Windows.DependencyObject o, System.Windows.DependencyProperty prop, object value) {
            SetThreadDependancyObjectPropertyHandler setValue = (property, val) =>
                {
                    o.SetValue(property, val);
                };

            o.Dispatcher.BeginInvoke(setValue, prop, value);
        }

        private delegate void SetThreadDependancyObjectPropertyHandler(System.Windows.DependencyProperty prop, object value);
        #endregion

        #region 从以前一个System Controls源码里抄下来的
        /// <summary>
        /// Despite the parameter names, the binding's Source is target: Bind(a, P, b, "X") makes
        /// a.P and b.X track each other in both directions.
        /// </summary>
        internal static void Bind(System.Windows.FrameworkElement source, System.Windows.DependencyProperty sourceDProperty, System.Windows.FrameworkElement target, string targetPropertyPath) {
            System.Windows.Data.Binding bind = new System.Windows.Data.Binding(targetPropertyPath);
            bind.Mode = System.Windows.Data.BindingMode.TwoWay;
            bind.Source = target;

            source.SetBinding(sourceDProperty, bind);
        }
        #endregion

        #region 从父元素开始一直找到自己
        /// <summary>
        /// Lists logical ancestors nearest first, excluding elem itself. The walk stops at the
        /// first parent that is not a FrameworkElement. A null elem gives an empty list.
        /// </summary>
        public static System.Collections.Generic.IList<System.Windows.FrameworkElement> GetAllParents(this System.Windows.FrameworkElement elem) {
            System.Collections.Generic.List<System.Windows.FrameworkElement> list = new System.Collections.Generic.List<System.Windows.FrameworkElement>();

            if (elem != null) {
                System.Windows.FrameworkElement currentElement = elem;
                while (currentElement.Parent is System.Windows.FrameworkElement) {
                    currentElement = (System.Windows.FrameworkElement)currentElement.Parent;
                    list.Add(currentElement);
                }
            }

            return list;
        }

        /// <summary>
        /// Returns the topmost logical FrameworkElement ancestor, or elem itself when it has no
        /// such parent.
        /// </summary>
        public static System.Windows.FrameworkElement GetRoot(this System.Windows.FrameworkElement elem) {
            System.Windows.FrameworkElement element = elem;
            while (element.Parent is System.Windows.FrameworkElement) {
                element = (System.Windows.FrameworkElement)element.Parent;
            }

            return element;
        }
        #endregion

        #region 显示以及滚动
        /// <summary>
        /// Determines whether the specified scroll viewer's scrollable
        /// area contains the provided rectangle.
        /// </summary>
        /// <param name="sv">The scroll viewer.</param>
        /// <param name="r">The rectangle.</param>
        /// <returns>
        /// 	<c>true</c> if [is visible] [the specified scroll viewer]; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsVisible(this System.Windows.Controls.ScrollViewer sv, System.Windows.Rect r) {
            // True only if the rectangle lies wholly in the viewport, shifted by padding. With
            // offset 0, ViewportWidth 100, no padding, Left 10 and Right 90: 0 <= 10 and 0 >= 90 -
            // 100 = -10, so it passes horizontally.
            return sv.HorizontalOffset <= r.Left + sv.Padding.Left
                && sv.HorizontalOffset >= r.Right - sv.ViewportWidth + sv.Padding.Left
                && sv.VerticalOffset <= r.Top + sv.Padding.Top
                && sv.VerticalOffset >= r.Bottom - sv.ViewportHeight + sv.Padding.Top;
        }

        /// <summary>
        /// Removes the specified subject from the visual tree.
        /// </summary>
        /// <param name="elem">The subject to remove from the visual tree.</param>
        /// <exception cref="ArgumentException">Thrown when the parent of subject cannot be handled. - Determined the parent of the subject.</exception>
        public static void RemoveFromParent(this System.Windows.FrameworkElement elem) {
            // A null element or one without a parent is left alone.
            if ((elem != null) && (elem.Parent != null)) {
                System.Windows.Controls.Panel parentPanel = elem.Parent as System.Windows.Controls.Panel;
                System.Windows.Controls.ContentControl parentContent = elem.Parent as System.Windows.Controls.ContentControl;
                System.Windows.Controls.ContentPresenter parentPresenter = elem.Parent as System.Windows.Controls.ContentPresenter;
                System.Windows.Controls.ItemsControl parentItems = elem.Parent as System.Windows.Controls.ItemsControl;
                System.Windows.Controls.Border parentBorder = elem.Parent as System.Windows.Controls.Border;
                System.Windows.Controls.Primitives.Popup parentPopup = elem.Parent as System.Windows.Controls.Primitives.Popup;

                // Parent types are tried in this order, and the first match decides how elem is
                // detached.
                if (parentPanel != null) {
                    parentPanel.Children.Remove(elem);
                }
                else if (parentContent != null) {
                    parentContent.Content = null;
                }
                else if (parentPresenter != null) {
                    parentPresenter.Content = null;
                }
                else if (parentItems != null) {
                    parentItems.Items.Remove(elem);
                }
                else if (parentBorder != null) {
                    // The Border gets a new empty Border as its child instead of null.
                    parentBorder.Child = new System.Windows.Controls.Border();
                }
                else if (parentPopup != null) {
                    parentPopup.Child = null;
                }
                else {
                    // Any other parent type, such as a Canvas child of an unlisted host, raises
                    // ArgumentException.
                    throw new ArgumentException(String.Format("Cannot remove an element from a {0}", elem.Parent.GetType().Name));
                }
            }
        }

        /// <summary>
        /// Scrolls the scroll viewer to ensure that the provided target rectangle
        /// is inside of the scrollable region of the viewer.
        /// </summary>
        /// <param name="sv">The scroll viewer.</param>
        /// <param name="r">The target rectangle to show.</param>
        public static void ScrollIntoView(this System.Windows.Controls.ScrollViewer sv, System.Windows.Rect r) {
            // If some child item is to the LEFT of the scroll viewer's LEFT,
            // scroll the view to the LEFT.
            if (sv.HorizontalOffset > r.Left) {
                // The left edge takes precedence, so a rectangle wider than the viewport is
                // aligned to its left side.
                sv.ScrollToHorizontalOffset(r.Left);
            }
            // If some child item is to the RIGHT of the scroll viewer's RIGHT,
            // scroll the view to the RIGHT.
            else if (sv.HorizontalOffset < r.Right - sv.ViewportWidth) {
                // E.g. with offset 50, ViewportWidth 100 and r spanning 120..200: 50 < 100, so the
                // view scrolls to 100 and the right edge meets the viewport edge.
                sv.ScrollToHorizontalOffset(r.Right - sv.ViewportWidth);
            }

            // If some child item is ABOVE the TOP of the scroll viewer,
            // scroll the view UP.
            if (sv.VerticalOffset > r.Top) {
                sv.ScrollToVerticalOffset(r.Top);
            }
            // If some child item is BELOW the BOTTOM of the scroll viewer,
            // scroll the view DOWN.
            else if (sv.VerticalOffset < r.Bottom - sv.ViewportHeight) {
                sv.ScrollToVerticalOffset(r.Bottom - sv.ViewportHeight);
            }
        }

        /// <summary>
        /// Recurses through logical parents. Every element on the way up needs a positive actual
        /// width and height and Visibility.Visible. An element that has not been laid out yet has
        /// zero size and counts as not visible.
        /// </summary>
        public static bool IsActuallyVisible(System.Windows.FrameworkElement element) {
            bool IsLocallyVisible = element.ActualHeight > 0
                 && element.ActualWidth > 0
                 && element.Visibility == Visibility.Visible;

            if (!IsLocallyVisible) return false;

            System.Windows.FrameworkElement Parent = element.Parent as FrameworkElement;

            if (Parent != null) return IsActuallyVisible(Parent);

            return IsLocallyVisible;
        }

        /// <summary>
        /// Checks only the element's own Visibility, not its size or its ancestors, unlike
        /// IsActuallyVisible.
        /// </summary>
        public static bool IsVisible(this System.Windows.FrameworkElement element) {
            return element.Visibility == Visibility.Visible;
        }
        #endregion
    }
}
