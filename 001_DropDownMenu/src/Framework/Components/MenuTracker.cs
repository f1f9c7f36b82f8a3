/*
 * Drives mouse and keyboard interaction for a drop-down menu. It keeps one highlighted MenuItem,
 * opens and closes popups, moves the highlight with arrow keys, fires clicks for leaf items, and
 * shows or hides access keys. The constructor hooks mouse handlers on a root element, and key
 * handlers too when the tracker is the root one. OnRoot_KeyUp is the central state machine: it
 * checks shortcut gestures first, then access keys, the activation key, Escape, and finally arrow
 * and Enter navigation through NavigateMenu. State is held in a few flags shared between the key
 * handlers, and some paths reset the menu-level tracker and the trackers of parent items directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
namespace System.Windows.Controls
{
    /// <summary>
    /// One tracker is created per menu level; the one built with IsRoot true also owns keyboard
    /// handling for the whole menu.
    /// </summary>
    internal class MenuTracker
    {
        /// <summary>
        /// The item that keyboard and mouse actions apply to. At the root this is a top-level item,
        /// and its open submenu chain is reached through GetLastOpenedChild; null means nothing is
        /// highlighted.
        /// </summary>
        private MenuItem _highlighted = null;
        /// <summary>
        /// Element whose events are hooked. It is also the coordinate space for click hit tests and
        /// the start point for finding the visual root in ShowPopup.
        /// </summary>
        private FrameworkElement _root;
        /// <summary>
        /// OnMenu_MouseMove does nothing until this is true. It is set on mouse enter and by the
        /// activation-key paths, and cleared after a leaf is clicked with the mouse.
        /// </summary>
        private bool _tracking;
        private Menu _menu;
        /// <summary>
        /// Only the root tracker attaches key handlers and runs the root-only branches of the
        /// handlers.
        /// </summary>
        private bool _IsRoot = false;
        /// <summary>
        /// True while the menu is in its active state, set by keyboard activation or by opening a
        /// top-level popup. It gates arrow navigation and Escape, and is exposed as
        /// IsMenuActivated.
        /// </summary>
        private bool _menu_was_activated = false;
        /// <summary>
        /// True once the activation key or arrow keys are in use. It changes how Right and mouse
        /// hovering treat the currently highlighted child.
        /// </summary>
        private bool _menu_keyboard_navigation = false;
        /// <summary>
        /// Makes the next activation-key branch of OnRoot_KeyUp return once, so a toggle already
        /// done by the access-key branch is not repeated.
        /// </summary>
        private bool _do_not_process_next_keyup = false;
        /// <summary>
        /// Supplies InternalItems, the items searched for shortcut gestures and hit-tested on mouse
        /// move.
        /// </summary>
        private IItemsControl _owner;
        /// <summary>
        /// Marks a key-up that was consumed as a shortcut, as a modifier combination, or as an
        /// access-key click. The following KeyDown, or the cleanup step later in KeyUp, consumes
        /// and clears it.
        /// </summary>
        private bool _last_keyup_was_gesture = false;

        /// <summary>
        /// Hooks events right away, so the tracker reacts as soon as it is constructed. A null root
        /// leaves it unhooked.
        /// </summary>
        public MenuTracker(Menu menu, IItemsControl owner, FrameworkElement root, bool IsRoot)
        {
            _IsRoot = IsRoot;
            _root = root;
            _owner = owner;
            _menu = menu;
            HookMenu();
        }

        private void HookMenu()
        {
            if (_root != null)
            {
                _root.MouseEnter += new MouseEventHandler(OnMenu_MouseEnter);
                _root.MouseLeave += new MouseEventHandler(OnMenu_MouseLeave);
                _root.MouseMove += new MouseEventHandler(OnMenu_MouseMove);
                _root.MouseLeftButtonDown += new MouseButtonEventHandler(OnMenu_MouseLeftButtonDown);
                // Key handlers go only on the root so that each keystroke is processed by a single
                // tracker.
                if (_IsRoot)
                {
                    _root.KeyUp += new KeyEventHandler(OnRoot_KeyUp);
                    _root.KeyDown += new KeyEventHandler(OnRoot_KeyDown);
                }
            }
        }

        /// <summary>
        /// Key-down only reacts to the activation key. It switches on keyboard navigation and shows
        /// access keys on every item, recursively.
        /// </summary>
        protected void OnRoot_KeyDown(object sender, KeyEventArgs e)
        {
            // A gesture consumed by the previous key-up swallows this key-down and clears the
            // flag, so the gesture's own key press does not also activate the menu.
            if (_last_keyup_was_gesture)
            {
                _last_keyup_was_gesture = false;
                return;
            }

            if (_IsRoot)
            {
                // Only the key is compared here. Exact modifier matching happens in
                // IsMenuKeyPressed on the key-up path.
                if (_menu.ActivationKeyGesture.Gesture == e.Key)
                {
                    _menu_keyboard_navigation = true;
                    List<MenuItem> items = _menu.Items.Cast<MenuItem>().ToList();
                    items.ForEach(item => { ActivateAccessKey(item, true); });
                    return;
                }
            }
        }

        /// <summary>
        /// Steps run in a fixed order, and several of them return early. The order is: shortcut
        /// gestures, modifier guard, access keys while inactive, access keys while active,
        /// pending-gesture cleanup, activation-key toggle, Escape, then arrows and Enter.
        /// </summary>
        protected void OnRoot_KeyUp(object sender, KeyEventArgs e)
        {
            MenuItem g_item = null;
            ModifierKeys mod = System.Windows.Input.Keyboard.Modifiers;

            // Runs a depth-first search over the owner's items. Once g_item is set, the remaining
            // iterations return immediately, so the first match in item order wins.
            _owner.InternalItems.ToList().ForEach(item =>
            {
                if (g_item != null) return;
                g_item = FindItemForGesture(item, e.Key, mod);
            });
            if (g_item != null)
            {
                // After a shortcut fires, the flag suppresses the next KeyDown. Popups are closed,
                // access keys hidden and the highlight dropped so that the menu returns to rest.
                _last_keyup_was_gesture = true;
                g_item.FireClickEvent();
                _menu.ClosePopups();
                //clear highlight selections 
                List<MenuItem> items = _menu.Items.Cast<MenuItem>().ToList();
                items.ForEach(i => { ActivateAccessKey(i, false); });
                _highlighted = null;
                return;
            }
            // With modifiers held and no gesture matched, a key-up outside keyboard navigation is
            // treated as consumed and nothing else runs.
            if (mod != ModifierKeys.None)
            {
                if (!_menu_keyboard_navigation)
                {
                    _last_keyup_was_gesture = true;
                    return;
                }
            }

            if (_IsRoot)
            {
                // While the menu is inactive but keyboard navigation was started by the activation
                // key, a key matching a top-level access key activates the menu the same way the
                // activation key would.
                if (IsMenuActivated == false)
                {
                    if (_menu_keyboard_navigation)
                    {
                        if (LookUpAccessKeyItem(_menu.Items.Cast<MenuItem>(), false, e.PlatformKeyCode))
                        {
                            // Prevents the activation-key block below from toggling again on the
                            // next activation-key release.
                            _do_not_process_next_keyup = true;
                            _tracking = true;
                            if (_highlighted != null)
                            {
                                // An open branch is closed. The highlight stays only if the mouse
                                // is over the item, and the activation and access-key display are
                                // cleared.
                                if (_highlighted.IsOpened)
                                {
                                    CloseAllChildPopups(_highlighted, true);
                                    //if it is so temporary highlight
                                    if (_highlighted.IsMouseOver == false)
                                    {
                                        _highlighted.IsHighlighted = false;
                                        _highlighted = null;
                                    }
                                    else
                                        _highlighted.SetHighlightedDirect(true);
                                    _menu_keyboard_navigation = false;
                                    _menu_was_activated = false;
                                    List<MenuItem> items = _menu.Items.Cast<MenuItem>().ToList();
                                    items.ForEach(item => { ActivateAccessKey(item, false); });
                                }
                                else
                                {
                                    // With the popup closed, this toggles: an active menu is
                                    // deactivated, otherwise the highlight moves to the first
                                    // top-level item and the menu becomes active.
                                    if (_menu_was_activated)
                                    {
                                        _highlighted.SetHighlightedDirect(false);
                                        _menu_keyboard_navigation = false;
                                        _menu_was_activated = false;

                                        _menu.Items.Cast<MenuItem>().ToList().ForEach(item => { item.ActivateAccessKey(false); });

                                    }
                                    else
                                    {
                                        _menu_was_activated = true;
                                        CloseAllChildPopups(_highlighted, true);
                                        _highlighted.IsHighlighted = false;
                                        // An empty menu leaves _highlighted null, and the menu
                                        // does not become active.
                                        _highlighted = _menu.Items.Count() > 0 ? _menu.Items.Cast<MenuItem>().First() : null;
                                        if (_highlighted != null)
                                        {
                                            _highlighted.IsHighlighted = true;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // With nothing highlighted, activation starts at the first
                                // top-level item; an empty menu stays inactive.
                                _highlighted = _menu.Items.Count() > 0 ? _menu.Items.Cast<MenuItem>().First() : null;
                                if (_highlighted != null)
                                {
                                    _highlighted.IsHighlighted = true;
                                    _menu_was_activated = true;
                                }
                            }

                        }
                    }
                }
            }
            // With the menu active, the key is resolved as an access key. It is matched among
            // top-level items when the highlighted popup is closed, otherwise among the items of
            // the deepest open submenu. This means the same key-up that activates the menu also
            // selects the matching item.
            if (_highlighted != null && (IsMenuActivated || _menu._menu_tracker.IsMenuActivated))
            {
                if (_highlighted.IsOpened == false)
                {
                    FindAccessKeyItem(_menu.Items.Cast<MenuItem>(), false, e.PlatformKeyCode);
                }
                else
                {
                    IEnumerable<MenuItem> items = _highlighted.GetLastOpenedChild() != null ? _highlighted.GetLastOpenedChild().Items
                                                                                : _highlighted.Items;
                    FindAccessKeyItem(items, true, e.PlatformKeyCode);
                }
            }
            // A gesture flagged during this key-up, for example an access-key click in
            // FindAccessKeyItem, ends processing here after hiding access keys.
            if (_last_keyup_was_gesture)
            {
                _last_keyup_was_gesture = false;
                List<MenuItem> items = _menu.Items.Cast<MenuItem>().ToList();
                items.ForEach(item => { item.ActivateAccessKey(false); });
                return;
            }

            if (_IsRoot)
            {
                // The activation key, with exactly its modifiers, toggles the active state. It
                // follows the same branches as the access-key block above.
                if (IsMenuKeyPressed(e.Key))
                {
                    // Skipped once when the access-key block already did the toggle.
                    if (_do_not_process_next_keyup == true)
                    {
                        _do_not_process_next_keyup = false;
                        return;
                    }
                    _tracking = true;
                    if (_highlighted != null)
                    {
                        if (_highlighted.IsOpened)
                        {
                            CloseAllChildPopups(_highlighted, true);
                            //if it is so temporary highlight
                            if (_highlighted.IsMouseOver == false)
                            {
                                _highlighted.IsHighlighted = false;
                                _highlighted = null;
                            }
                            else
                                _highlighted.SetHighlightedDirect(true);
                            _menu_keyboard_navigation = false;
                            _menu_was_activated = false;
                            List<MenuItem> items = _menu.Items.Cast<MenuItem>().ToList();
                            items.ForEach(item => { ActivateAccessKey(item, false); });
                        }
                        else
                        {
                            if (_menu_was_activated)
                            {
                                _highlighted.SetHighlightedDirect(false);
                                _menu_keyboard_navigation = false;
                                _menu_was_activated = false;
                                _menu.Items.Cast<MenuItem>().ToList().ForEach(item => { item.ActivateAccessKey(false); });
                            }
                            else
                            {
                                _menu_was_activated = true;
                                CloseAllChildPopups(_highlighted, true);
                                _highlighted.IsHighlighted = false;
                                _highlighted = _menu.Items.Count() > 0 ? _menu.Items.Cast<MenuItem>().First() : null;

                                if (_highlighted != null)
                                {
                                    _highlighted.IsHighlighted = true;
                                }
                            }
                        }
                    }
                    else
                    {
                        _highlighted = _menu.Items.Count() > 0 ? _menu.Items.Cast<MenuItem>().First() : null;
                        if (_highlighted != null)
                        {
                            _highlighted.IsHighlighted = true;
                            _menu_was_activated = true;
                        }
                    }
                }
            }

            // intercepting Esc key
            if (_IsRoot)
            {
                // Escape only acts while the menu is active. It closes any open branch, keeps the
                // highlight only under the mouse, and leaves the active state.
                if (e.Key == Key.Escape && _menu_was_activated)
                {
                    if (_highlighted != null)
                    {
                        if (_highlighted.IsOpened)
                        {
                            CloseAllChildPopups(_highlighted, true);
                        }
                        //if it is so temporary highlight
                        if (_highlighted.IsMouseOver == false)
                        {
                            _highlighted.IsHighlighted = false;
                            _highlighted = null;
                        }
                        _menu_keyboard_navigation = false;
                        _menu_was_activated = false;
                        _menu.Items.Cast<MenuItem>().ToList().ForEach(item => { item.ActivateAccessKey(false); });
                    }


                }
            }
            // Navigation runs when the root is active or when the menu's Tracker reports
            // activation. NavigateMenu ignores keys other than the four arrows.
            if ((_IsRoot && _menu_was_activated) || _menu.Tracker.IsMenuActivated)
            {
                NavigateMenu(e.Key);

                // Enter acts on the highlighted child of the deepest open submenu, or of the
                // top-level item when no submenu is open.
                if (e.Key == Key.Enter)
                {
                    if (_highlighted != null)
                    {
                        MenuItem o_child = _highlighted.GetLastOpenedChild();
                        MenuItem u_item = o_child != null ? o_child.GetHighlightedChild()
                                                            : _highlighted.GetHighlightedChild();

                        if (u_item != null)
                        {
                            // A leaf is clicked and the whole menu is reset.
                            if (u_item.Items.Count == 0)
                            {
                                u_item.FireClickEvent();
                                CloseAllChildPopups(u_item, true);
                                _menu_keyboard_navigation = false;
                                _menu_was_activated = false;
                                List<MenuItem> items = _menu.Items.Cast<MenuItem>().ToList();
                                items.ForEach(i => { ActivateAccessKey(i, false); });
                                _highlighted = null;
                            }
                            else
                            {
                                // A branch opens its submenu and highlights the first child. This
                                // branch only runs when the item has children, so First() has an
                                // element.
                                ShowPopup(u_item);
                                u_item.Items.Cast<MenuItem>().First().IsHighlighted = true;
                            }
                        }
                    }
                }
            }

        } //OnRoot_KeyUp

        /// <summary>
        /// Casts the platform key code to a char and compares it case-insensitively with each
        /// item's AccessKey.Key. For example, code 70 gives "f", which matches an access key of "F"
        /// or "f". Only one-character keys can match.
        /// </summary>
        protected bool LookUpAccessKeyItem(IEnumerable<MenuItem> items, bool IsRootOpen, int KeyCode)
        {
            IEnumerable<MenuItem> fitems = items.Cast<MenuItem>().Where(i => { return i.AccessKey != null && !string.IsNullOrEmpty(i.AccessKey.Key) && (i.AccessKey.Key.Length > 0) && (i.AccessKey.Key.ToLower() == ((char)KeyCode).ToString().ToLower()); });
            return fitems.Count() > 0;
        }

        /// <summary>
        /// Uses the same matching as LookUpAccessKeyItem but acts on the first match. A leaf is
        /// clicked and both this tracker and the menu tracker are reset. A branch is highlighted
        /// and opened with its first child selected.
        /// </summary>
        protected void FindAccessKeyItem(IEnumerable<MenuItem> items, bool IsRootOpen, int KeyCode)
        {
            IEnumerable<MenuItem> fitems = items.Cast<MenuItem>().Where(i => { return i.AccessKey != null && !string.IsNullOrEmpty(i.AccessKey.Key) && (i.AccessKey.Key.Length > 0) && (i.AccessKey.Key.ToLower() == ((char)KeyCode).ToString().ToLower()); });
            if (fitems.Count() > 0)
            {
                if (fitems.First().Items.Count == 0)
                {
                    _last_keyup_was_gesture = true;
                    fitems.First().FireClickEvent();
                    _menu.ClosePopups();
                    //clear highlight selections 
                    List<MenuItem> mitems = _menu.Items.Cast<MenuItem>().ToList();
                    mitems.ForEach(i => { ActivateAccessKey(i, false); });
                    // The menu-level tracker is reset directly, because the click may come from a
                    // tracker other than the menu's own.
                    _menu._menu_tracker._menu_was_activated = false;
                    _menu._menu_tracker._highlighted = null;
                    _highlighted = null;
                    return;
                }
                // Any child already highlighted under the same parent is cleared before the
                // matched item is highlighted, so only one item per level shows as selected.
                _menu_keyboard_navigation = true;
                //clear all selections at the same level
                if (fitems.First().ParentItem != null && fitems.First().ParentItem.GetHighlightedChild() != null) fitems.First().ParentItem.GetHighlightedChild().IsHighlighted = false;
                fitems.First().IsHighlighted = true;
                //clear selection of root popup
                if (IsRootOpen == false && _highlighted != fitems.First())
                {
                    while (_highlighted != fitems.First()) NavigateMenu(Key.Right);
                }
                _menu_was_activated = true;
                // Down opens the top-level popup and selects its first non-separator child. Right,
                // with keyboard navigation on, opens the matched child's submenu and selects its
                // first item.
                NavigateMenu(IsRootOpen ? Key.Right : Key.Down);

                List<MenuItem> items1 = _menu.Items.Cast<MenuItem>().ToList();
                // Access keys stay visible while the user keeps navigating by keyboard.
                items1.ForEach(item => { ActivateAccessKey(item, true); });
            }
        }

        /// <param name="key">Key not modificator</param>
        protected void NavigateMenu(Key key)
        {
            // Every move starts from _highlighted, the top-level item. Left and Right move across
            // the menu bar or into and out of submenus; Up and Down move within the deepest open
            // list.
            if (_highlighted != null)
            {
                List<MenuItem> items = null;
                MenuItem u_item;
                int index = 0;
                MenuItem o_child;
                switch (key)
                {
                    #region Left
                    // With the popup closed, Left moves to the previous top-level item with
                    // wraparound. For example, with 4 items index 0 becomes 3 and index 2 becomes
                    // 1.
                    case Key.Left:
                        {
                            if (_highlighted.IsOpened == false)
                            {
                                items = _menu.Items.Cast<MenuItem>().ToList();
                                index = items.IndexOf(_highlighted);
                                if (index == 0)
                                    index = items.Count - 1;
                                else
                                    index = ((index - 1) < 0 || index == 0) ? index : index - 1;
                                _highlighted.IsHighlighted = false;
                                _highlighted = items[index];
                                _highlighted.IsHighlighted = true;
                            }
                            else
                            {
                                // With the popup open, Left first closes the deepest open submenu
                                // and keeps its parent entry highlighted. Only when no submenu is
                                // open does it move to the previous top-level item and open that
                                // item's popup.
                                if (_highlighted.TopLevel)
                                {

                                    if (_highlighted.HasOpenedChild)
                                    {
                                        o_child = _highlighted.GetLastOpenedChild();
                                        if (o_child != null)
                                        {
                                            o_child.HidePopup();
                                            o_child.IsHighlighted = true;
                                            _menu_keyboard_navigation = true;
                                        }
                                    }
                                    else
                                    {
                                        items = _menu.Items.Cast<MenuItem>().ToList();

                                        index = items.IndexOf(_highlighted);
                                        if (index == 0) index = items.Count - 1;
                                        else
                                            index = ((index - 1) < 0 || index == 0) ? index : index - 1;
                                        _highlighted.IsHighlighted = false;
                                        CloseAllChildPopups(_highlighted, true);
                                        _highlighted = items[index];
                                        _highlighted.IsHighlighted = true;

                                        ShowPopup(_highlighted);
                                        if (_highlighted.Items.Count > 0)
                                        {
                                            _highlighted.Items.Cast<MenuItem>().First().IsHighlighted = true;
                                        }

                                    }
                                }
                            }
                        }
                        break;
                    #endregion
                    #region Right
                    // With the popup closed, Right moves to the next top-level item with
                    // wraparound. For example, with 4 items index 3 becomes 0.
                    case Key.Right:
                        {
                            if (_highlighted.IsOpened == false)
                            {
                                items = _menu.Items.Cast<MenuItem>().ToList();
                                index = items.IndexOf(_highlighted);
                                if (index == items.Count - 1)
                                    index = 0;
                                else
                                    index = ((index + 1) <= items.Count) ? index + 1 : index;
                                _highlighted.IsHighlighted = false;
                                _highlighted = items[index];
                                _highlighted.IsHighlighted = true;
                            }
                            else
                            {
                                if (_highlighted.TopLevel)
                                {
                                    // When the popup was opened by mouse, Right moves straight to
                                    // the next top-level item and opens it with its first child
                                    // highlighted.
                                    if (_menu_keyboard_navigation == false)
                                    {
                                        items = _menu.Items.Cast<MenuItem>().ToList();
                                        index = items.IndexOf(_highlighted);
                                        if (index == items.Count - 1)
                                            index = 0;
                                        else
                                            index = ((index + 1) <= items.Count) ? index + 1 : index;

                                        _highlighted.IsHighlighted = false;
                                        CloseAllChildPopups(_highlighted, true);
                                        _highlighted = items[index];
                                        _highlighted.IsHighlighted = true;

                                        ShowPopup(_highlighted);
                                        if (_highlighted.Items.Count > 0) _highlighted.Items.Cast<MenuItem>().First().IsHighlighted = true;

                                    }
                                    else if (_menu_keyboard_navigation)
                                    {
                                        MenuItem child = _highlighted.GetLastOpenedChild();
                                        if (child != null)
                                            u_item = child.GetHighlightedChild();
                                        else
                                            u_item = _highlighted.GetHighlightedChild();

                                        if (u_item != null)
                                        {
                                            if (u_item.Items.Count == 0)
                                            {
                                                items = _menu.Items.Cast<MenuItem>().ToList();
                                                index = items.IndexOf(_highlighted);
                                                if (index == items.Count - 1)
                                                    index = 0;
                                                else
                                                    index = ((index + 1) <= items.Count) ? index + 1 : index;

                                                _highlighted.IsHighlighted = false;
                                                CloseAllChildPopups(_highlighted, true);
                                                _highlighted = items[index];
                                                _highlighted.IsHighlighted = true;

                                                ShowPopup(_highlighted);
                                                if (_highlighted.Items.Count > 0) _highlighted.Items.Cast<MenuItem>().First().IsHighlighted = true;
                                            }
                                            else
                                            {
                                                ShowPopup(u_item);
                                                if (u_item.Items.Count > 0)
                                                {
                                                    u_item = u_item.Items.Cast<MenuItem>().First();
                                                    u_item.IsHighlighted = true;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        break;
                    #endregion
                    // up
                    case Key.Up:
                        {
                            u_item = null;
                            // The list comes from the top-level item's children, or from the
                            // deepest open submenu when one is open. An empty list ends the move.
                            if (_highlighted.HasOpenedChild == false)
                            {
                                items = _highlighted.Items.Cast<MenuItem>().ToList();
                            }
                            else
                            {
                                u_item = _highlighted.GetLastOpenedChild();
                                items = u_item.Items.Cast<MenuItem>().ToList();
                            }
                            if (items.Count == 0)
                                break;
                            u_item = u_item == null ? _highlighted.GetHighlightedChild() : u_item.GetHighlightedChild();
                            // Steps up one entry with wraparound and repeats while the entry is a
                            // separator. With no highlighted child the index starts at 0 and wraps
                            // to the last. For example, with 5 items and none highlighted the
                            // index goes to 4, and if item 4 is a separator the next pass goes to
                            // 3.
                            do
                            {
                                index = u_item != null ? items.IndexOf(u_item) : 0;

                                if (u_item != null)
                                {
                                    u_item.IsHighlighted = false;
                                    // Closes only the submenus below the previously highlighted
                                    // child; its parents stay open.
                                    CloseAllChildPopups(u_item, false);
                                }
                                if (index == 0)
                                    index = items.Count - 1;
                                else
                                    if (u_item != null)
                                        index = ((index - 1) < 0 || index == 0) ? index : index - 1;
                                u_item = items[index];
                            }
                            while (u_item.IsSeparator);
                            u_item.IsHighlighted = true;
                            _menu_keyboard_navigation = true;
                            // Opens the top-level popup if it was closed, so Up on a closed menu
                            // opens it with the last entry highlighted.
                            if (_highlighted.IsOpened == false) ShowPopup(_highlighted);

                        }
                        break;
                    // down
                    case Key.Down:
                        {
                            u_item = null;
                            if (_highlighted.HasOpenedChild == false)
                            {
                                items = _highlighted.Items.Cast<MenuItem>().ToList();
                            }
                            else
                            {
                                u_item = _highlighted.GetLastOpenedChild();
                                items = u_item.Items.Cast<MenuItem>().ToList();
                            }
                            if (items.Count == 0)
                                break;
                            u_item = u_item == null ? _highlighted.GetHighlightedChild() : u_item.GetHighlightedChild();
                            // Steps down one entry with wraparound, skipping separators. With no
                            // highlighted child, u_item is null, so the index stays 0 and the
                            // first item is chosen. With 3 items and item 2 highlighted, the index
                            // wraps to 0.
                            do
                            {
                                index = u_item != null ? items.IndexOf(u_item) : 0;

                                if (u_item != null)
                                {
                                    u_item.IsHighlighted = false;
                                    CloseAllChildPopups(u_item, false);
                                }
                                if (index == items.Count - 1)
                                    index = 0;
                                else
                                    if (u_item != null)
                                        index = ((index + 1) <= items.Count) ? index + 1 : index;
                                u_item = items[index];
                            }
                            while (u_item.IsSeparator);

                            if (_highlighted.IsOpened == false) ShowPopup(_highlighted);
                            _menu_keyboard_navigation = true;
                            u_item.IsHighlighted = true;
                            // Keeps the top-level item highlighted while one of its children
                            // carries the keyboard highlight.
                            _highlighted.IsHighlighted = true;

                        }
                        break;
                }

            }
        }

        /// <summary>
        /// True only when the key matches and the current modifiers equal the gesture's modifiers
        /// exactly. When no activation gesture is set, it returns false.
        /// </summary>
        protected bool IsMenuKeyPressed(Key key)
        {
            ModifierKeys mod = System.Windows.Input.Keyboard.Modifiers;
            if (_menu.ActivationKeyGesture != null)
            {
                if (_menu.ActivationKeyGesture.Gesture == key && mod == _menu.ActivationKeyGesture.ModifierKey)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Searches depth-first, checking the item itself before its children, and returns the
        /// first item whose gesture key and exact modifiers match. It returns null if nothing
        /// matches.
        /// </summary>
        protected MenuItem FindItemForGesture(MenuItem item, Key key, ModifierKeys mod)
        {
            if (item.KeyGesture != null)
            {
                if (item.KeyGesture.Gesture == key && item.KeyGesture.ModifierKey == mod)
                    return item;
            }
            MenuItem g_item = null;
            item.Items.Cast<MenuItem>().ToList().ForEach(citem =>
            {
                if (g_item != null) return;
                g_item = FindItemForGesture(citem, key, mod);
            });
            return g_item;
        }

        /// <summary>
        /// On the root, a click outside the highlighted item closes its branch and deactivates the
        /// menu. That includes clicks on other top-level items, which are then handled on a later
        /// press.
        /// </summary>
        protected void OnMenu_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (_IsRoot)
            {
                if (_highlighted != null)
                {
                    FrameworkElement root = _root;
                    MenuItem item = _highlighted;
                    // The item's origin and the click point are both mapped into _root
                    // coordinates. The rectangle takes its size from the item's hit area.
                    Point loc = item.TransformToVisual(root).Transform(new Point(0, 0));

                    Point ptr = item.TransformToVisual(root).Transform(e.GetPosition(item.HitTestArea));
                    Rect r = new Rect(loc.X, loc.Y, item.HitTestArea.ActualWidth,
                                                item.HitTestArea.ActualHeight);

                    bool contains = r.Contains(ptr);
                    if (contains == false)  //cilck but out of highlighted item
                    {
                        CloseAllChildPopups(_highlighted, true);
                        List<MenuItem> items = _menu.Items.Cast<MenuItem>().ToList();
                        items.ForEach(i => { ActivateAccessKey(i, false); });
                        _menu._menu_tracker._menu_was_activated = false;
                        _menu._menu_tracker._highlighted = null;
                        _highlighted = null;
                        return;
                    }
                }
            }

            // Otherwise a branch item opens its popup. A leaf is clicked, tracking stops, and
            // highlight and activation are cleared on every ancestor and on the menu tracker.
            if (_highlighted != null)
            {
                if (_highlighted.Items.Count > 0)
                {
                    ShowPopup(_highlighted);
                }
                else
                    if (_highlighted.Items.Count == 0)
                    {
                        CloseAllChildPopups(_highlighted, true);
                        _highlighted.FireClickEvent();
                        _tracking = false;
                        _highlighted.IsHighlighted = false;
                        _menu_was_activated = false;
                        if (_highlighted.ParentItem != null)
                        {
                            MenuItem t_item = _highlighted.ParentItem;
                            // Walks up the ParentItem chain and resets each ancestor's own
                            // tracker, not only this one.
                            while (t_item != null)
                            {
                                t_item.IsHighlighted = false;
                                t_item._menu_tracker._menu_was_activated = false;
                                t_item._menu_tracker._highlighted = null;
                                t_item = t_item.ParentItem;
                            }
                        }
                        List<MenuItem> items = _menu.Items.Cast<MenuItem>().ToList();
                        items.ForEach(i => { ActivateAccessKey(i, false); });
                        _menu._menu_tracker._menu_was_activated = false;
                        _menu._menu_tracker._highlighted = null;
                        _highlighted = null;
                    }
            }
        } //OnMenu_MouseLeftButtonDown

        /// <summary>
        /// Applies the setting to the item and to all its descendants, recursively.
        /// </summary>
        protected void ActivateAccessKey(MenuItem item, bool Activate)
        {
            item.ActivateAccessKey(Activate);
            item.Items.Cast<MenuItem>().ToList().ForEach(i => { ActivateAccessKey(i, Activate); });
        }

        protected void HidePopup(MenuItem item)
        {
            // Skips items whose popup is not open.
            if (!item.IsOpened) return;
            item.HidePopup();
        }

        protected void ShowPopup(MenuItem item)
        {
            // Does nothing for an item that is already open or that has no children.
            if (item.IsOpened || item.Items.Count == 0) return;
            if (item.TopLevel)
            {
                // Opening a top-level popup also makes the menu active, so that arrow keys take
                // effect afterwards.
                _menu_was_activated = true;
                FrameworkElement root = TypeExtensions.GetRoot(_root);
                Point loc = item.TransformToVisual(root).Transform(new Point(0, 0));
                var r = new Rect(loc.X, loc.Y, item.HitTestArea.ActualWidth, item.HitTestArea.ActualHeight);
                // Places the popup just below the item, overlapping it by 3 pixels. After a layout
                // pass the actual popup height is known.
                item.ShowPopup(new Point(0, r.Height - 3));
                item.Popup.UpdateLayout();
                // If the popup would run past the root's height, it is reopened above the item.
                // For example, with item Y 500, height 20, popup 150 and root 600: 500+20-1+150 =
                // 669 exceeds 600, so r.Y becomes 500-170 = 330 and the offset passed is (0,
                // -170).
                if (r.Y + r.Height - 1 + item.Popup.ActualHeight > root.Height)
                {
                    item.HidePopup();
                    r.Y -= item.Popup.ActualHeight + r.Height;
                    item.ShowPopup(new Point(r.X - loc.X, r.Y - loc.Y));
                }
            }
            else
            {
                // Hides the popups of all siblings first, so that only one submenu per level is
                // open. The submenu then opens to the right of the item.
                item.ParentItem.Items.Cast<MenuItem>().ToList().ForEach(ch => { ch.HidePopup(); });
                FrameworkElement root = TypeExtensions.GetRoot(_root);

                Point loc = item.TransformToVisual(root).Transform(new Point(0, 0));
                Rect r = new Rect(loc.X, loc.Y, item.HitTestArea.ActualWidth,
                                                item.HitTestArea.ActualHeight);
                item.ShowPopup(new Point(r.Width - 1, 1));
            }
        }

        protected Rect GetPopupBounds(Popup popup)
        {
            // Returns the size of the popup's child element, placed at the origin.
            return new Rect(0, 0, (popup.Child as FrameworkElement).ActualWidth, (popup.Child as FrameworkElement).ActualHeight);
        }

        /// <summary>
        /// Unhighlights the item. With IncludeParent set, it also unhighlights and hides every
        /// ancestor, then recursively unhighlights and hides all descendants. Because the flag is
        /// passed down, each recursive call walks the ancestor chain again.
        /// </summary>
        public void CloseAllChildPopups(MenuItem item, bool IncludeParent)
        {
            item.IsHighlighted = false;
            if (IncludeParent && item.ParentItem != null)
            {
                MenuItem pItem = item.ParentItem;

                while (pItem != null)
                {
                    pItem.IsHighlighted = false;
                    pItem.HidePopup();
                    pItem = pItem.ParentItem;
                }
            }
            item.Items.OfType<MenuItem>().ToList().ForEach(nitem =>
            {
                nitem.IsHighlighted = false;
                nitem.HidePopup();
                CloseAllChildPopups(nitem, IncludeParent);
            });
        }

        protected virtual void OnMenu_MouseMove(object sender, MouseEventArgs e)
        {
            // Mouse hover only takes effect after the pointer has entered or the menu was
            // activated.
            if (_tracking)
            {
                // While the menu is active, items that are not under the pointer lose their
                // highlight, except the tracked one.
                List<MenuItem> lst = new List<MenuItem>(_owner.InternalItems.Where(item => !item.IsMouseOver));
                lst.ForEach(item =>
                {
                    if (_menu_was_activated && item != _highlighted)
                        item.IsHighlighted = false;
                });
                _owner.InternalItems.Where(item => item.IsMouseOver).ToList().ForEach(item =>
               {
                   if (_highlighted != null && _highlighted != item)
                   {
                       // Moving from one highlighted item to another closes the previous branch.
                       // If the new item is top-level and the previous popup was open, its popup
                       // opens at once, so sliding across the menu bar keeps menus open.
                       bool Adjust = false;
                       if (item.TopLevel)
                       {
                           Adjust = _highlighted.IsOpened;
                           CloseAllChildPopups(_highlighted, false);
                       }
                       HidePopup(_highlighted);
                       _highlighted = item;
                       item.IsHighlighted = true;
                       if (Adjust) ShowPopup(_highlighted);
                   }
                   else
                   {
                       // When hovering the tracked item again, or when nothing is tracked, a
                       // sibling highlighted by the keyboard is cleared first so that two entries
                       // are not highlighted together.
                       if (_menu_keyboard_navigation)
                       {
                           if (item.ParentItem != null && item.ParentItem.GetHighlightedChild() != null)
                           {
                               MenuItem hchild = item.ParentItem.GetHighlightedChild();
                               CloseAllChildPopups(hchild, false);
                               hchild.IsHighlighted = false;
                               hchild.HidePopup();
                           }
                       }
                       _highlighted = item;
                       item.IsHighlighted = true;
                       // Hovering a submenu entry opens its popup, while top-level items open only
                       // through a click or the switch above.
                       if (item.TopLevel == false)
                       {
                           ShowPopup(_highlighted);
                       }
                   }
               });
                // Reasserts the tracked item's highlight while the menu is active, since the pass
                // above may have changed it.
                if (_highlighted != null)
                {
                    if (_menu_was_activated) { _highlighted.IsHighlighted = true; }
                }
            }
        }

        protected virtual void OnMenu_MouseEnter(object sender, MouseEventArgs e)
        {
            // Entering the element enables tracking, and leaving it does not turn tracking off.
            _tracking = true;
        }

        protected virtual void OnMenu_MouseLeave(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Read by the root tracker through the menu's tracker to decide whether keys should
        /// navigate.
        /// </summary>
        public bool IsMenuActivated { get { return _menu_was_activated; } }
    }
}
