/*
 * Assigns access keys across a Windows Forms control tree and its menus. GetControlsInTabOrder
 * flattens the tree in tab order. Each eligible control then either keeps its existing key, whose
 * letter joins a shared list of used letters, or is queued. Queued controls and top-level menu
 * items first get matching standard keys, then letters from SelectHotKey, and their text is
 * rewritten in the style CultureFormat gives. Submenus and context menus are handled afterwards,
 * each menu level with its own list of used letters. Settings are static and read on every call,
 * so set the format, standard keys and options before calling AssignHotKeys.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;

using Garviria.Win32;

namespace Garviria.OnCourse
{
  internal class HotKeyAssignment : HotKeyAssignmentBase
  {
    /// <summary>
    /// Read by ControlCanHaveHotKey. When true, a form's AcceptButton and CancelButton are left
    /// without keys.
    /// </summary>
    private static bool sIgnoreAcceptAndCancelButtons = false;

    public static bool IgnoreAcceptAndCancelButtons
    {
      get
      {
        return sIgnoreAcceptAndCancelButtons;
      }
      set
      {
        sIgnoreAcceptAndCancelButtons = value;
      }
    }

    /// <summary>
    /// Raised once for each control examined, with a null sender, after the built-in decision is
    /// made. A handler can overwrite CanHaveHotKey in the arguments, and all handlers share one
    /// arguments object, so each sees what the previous one set.
    /// </summary>
    public static event ControlCanHaveHotKeyEventHandler OnControlCanHaveHotKey;

    /// <summary>
    /// Resolves Culture from the current thread's UI language on every read. A thread with UI
    /// culture ja-JP therefore writes "Open (&amp;O)", while an English one writes "&amp;Open". Any
    /// other Format is returned as set.
    /// </summary>
    public static HotKeyFormat CultureFormat
    {
      get
      {
        if (Format == HotKeyFormat.Culture)
        {
          // Chinese ( zh ), Japanese ( Ja ), and Korean ( Ko )
          string currentUILanguage = Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName;
          if (currentUILanguage == "zh" || currentUILanguage == "ko" || currentUILanguage == "ja")
          {
            return HotKeyFormat.BracketedSuffixEmbedded;
          }
          else if (currentUILanguage == "sv")
          {
            return HotKeyFormat.SimpleEmbedded;
          }
          else
          {
            // English, etc
            return HotKeyFormat.Embedded;
          }
        }
        else
        {
          return Format;
        }
      }
    }

    /// <summary>
    /// Keeps any keys already present in captions.
    /// </summary>
    public static void AssignHotKeys(Control control)
    {
      AssignHotKeys(control, true);
    }

    /// <summary>
    /// Only the controls and menus that exist at the time of the call are visited. With
    /// preserveExistingHotKeys false, every eligible control and menu item is re-keyed and its old
    /// marker removed in the current style.
    /// </summary>
    public static void AssignHotKeys(Control control, bool preserveExistingHotKeys)
    {
      // Make a list of the current controls, sorted by tab order
      Control[] controls = GetControlsInTabOrder(control);

      // Assign hot keys for each control, using the specified list of controls
      AssignHotKeysToControls(control, controls, preserveExistingHotKeys);
    }

    protected static void AssignHotKeysToControls(Control control, Control[] controls, bool preserveExistingHotKeys)
    {
      // Get a list of all controls which need assigned a hot key,
      // and a list of characters already assigned.
      ArrayList controlsNeedingHotKeys = new ArrayList();
      ArrayList assignedCharacters = new ArrayList();
      // Runs first so the letters of kept keys are in assignedCharacters before anything new is
      // chosen.
      GetControlsNeedingHotKeys(controls, controlsNeedingHotKeys, assignedCharacters, preserveExistingHotKeys);

      // Get a list of all menu items which need assigned a hot key,
      // and a list of characters already assigned to them.
      ArrayList menuItemsNeedingHotKeys = new ArrayList();
      if (control is Form && ((Form)control).Menu != null)
      {
        MainMenu menu = ((Form)control).Menu;
        // Shares assignedCharacters with the controls, so letters chosen automatically for
        // top-level menu items and form controls never clash.
        GetMenuItemsNeedingHotKeys(menu.MenuItems, menuItemsNeedingHotKeys, assignedCharacters, preserveExistingHotKeys);
      }

      // Assign standard hot keys to the controls and menu items
      // we have identified as needing hot keys.  We do this before
      // the other automatic hot keys, so that the standard hot keys
      // always take precedence.
      AssignStandardHotKeys(controlsNeedingHotKeys);
      AssignStandardHotKeysToMenuItems(menuItemsNeedingHotKeys);

      // Once we know which controls can have hot keys,
      // assign hot keys for each of those controls.
      AssignHotKeysToControlsNeedingHotKeys(controlsNeedingHotKeys, assignedCharacters);
      // Controls are keyed before menu items, so they get first pick of the free letters.
      AssignHotKeysToMenuItemsNeedingHotKeys(menuItemsNeedingHotKeys, assignedCharacters);

      // Assign triggers for all MenuItem controls under the specified control
      AssignHotKeysToSubMenus(control, preserveExistingHotKeys);
    }

    /// <summary>
    /// Queues eligible controls that have no key, in tab order, and records the upper-cased letter
    /// of those that do. When preserveExistingHotKeys is false, every eligible control is queued
    /// and nothing is recorded.
    /// </summary>
    protected static void GetControlsNeedingHotKeys(Control[] controls, ArrayList controlsNeedingHotKeys, ArrayList assignedCharacters, bool preserveExistingHotKeys)
    {
      foreach (Control control in controls)
      {
        if (ControlCanHaveHotKey(control))
        {
          if (preserveExistingHotKeys)
          {
            char hotKey = GetHotKey(control);
            if (hotKey == NullChar)
            {
              controlsNeedingHotKeys.Add(control);
            }
            else
            {
              // GetHotKey returns the letter as written, so "E&xit" yields 'x'. It is stored as
              // 'X' so SelectHotKey's upper-case comparisons find it.
              assignedCharacters.Add(Char.ToUpper(hotKey, CultureInfo.InvariantCulture));
            }
          }
          else
          {
            controlsNeedingHotKeys.Add(control);
          }
        }
      }
    }

    /// <summary>
    /// Top-level items of the main menu were keyed with the form's controls, so recursion starts at
    /// their children. Only the context menus of the control's direct children are visited.
    /// </summary>
    protected static void AssignHotKeysToSubMenus(Control control, bool preserveExistingHotKeys)
    {
      // Assign hot keys to the main menu
      if (control is Form && ((Form)control).Menu != null)
      {
        MainMenu menu = ((Form)control).Menu;

        // Iterate all menu items in the main menu
        foreach (MenuItem menuItem in menu.MenuItems)
        {
          AssignHotKeysToMenuItemCollection(menuItem.MenuItems, preserveExistingHotKeys);
        }
      }

      // Assign hot keys to any context menus
      foreach (Control c in control.Controls)
      {
        if (c.ContextMenu != null)
        {
          // Assign hot keys to this context menu
          AssignHotKeysToMenuItemCollection(c.ContextMenu.MenuItems, preserveExistingHotKeys);
        }
      }
    }

    /// <summary>
    /// Keys one menu level with a fresh list of used letters, so siblings get distinct keys but may
    /// reuse letters from the parent level. It then recurses into each item's submenu; an empty
    /// collection ends the recursion.
    /// </summary>
    protected static void AssignHotKeysToMenuItemCollection(Menu.MenuItemCollection menuItems, bool preserveExistingHotKeys)
    {
      if (menuItems.Count > 0)
      {
        // Get a list of all controls which need assigned a hot key,
        // and a list of characters already assigned.
        ArrayList menuItemsNeedingHotKeys = new ArrayList();
        ArrayList assignedCharacters = new ArrayList();
        GetMenuItemsNeedingHotKeys(menuItems, menuItemsNeedingHotKeys, assignedCharacters, preserveExistingHotKeys);

        // Assind standard hot keys to the menu items we have
        // identified as needing hot keys.  We do this before
        // the other automatic hot keys, so that the standard hot 
        // keys always take precedence.
        AssignStandardHotKeysToMenuItems(menuItemsNeedingHotKeys);

        // Once we know which controls and menu items can have hot keys,
        // assign hot keys for each.
        AssignHotKeysToMenuItemsNeedingHotKeys(menuItemsNeedingHotKeys, assignedCharacters);

        // Iterate all menu items in the menu
        foreach (MenuItem menuItem in menuItems)
        {
          // Assign sub-menu keys
          AssignHotKeysToMenuItemCollection(menuItem.MenuItems, preserveExistingHotKeys);
        }
      }
    }

    /// <summary>
    /// Separators, whose caption is "-", are neither queued nor counted.
    /// </summary>
    protected static void GetMenuItemsNeedingHotKeys(Menu.MenuItemCollection menuItems, ArrayList menuItemsNeedingHotKeys, ArrayList assignedCharacters, bool preserveExistingHotKeys)
    {
      foreach (MenuItem menuItem in menuItems)
      {
        // Ignore separators
        if (menuItem.Text != "-")
        {
          if (preserveExistingHotKeys)
          {
            char hotKey = GetHotKey(menuItem.Text);
            if (hotKey == NullChar)
            {
              menuItemsNeedingHotKeys.Add(menuItem);
            }
            else
            {
              assignedCharacters.Add(Char.ToUpper(hotKey, CultureInfo.InvariantCulture));
            }
          }
          else
          {
            menuItemsNeedingHotKeys.Add(menuItem);
          }
        }
      }
    }

    protected static void AssignHotKeysToControlsNeedingHotKeys(ArrayList controlsNeedingHotKeys, ArrayList assignedCharacters)
    {
      foreach (Control control in controlsNeedingHotKeys)
      {
        // Returns an upper-case letter. NullChar means every valid key is taken, and the control
        // is left as it is.
        char hotKey = SelectHotKey(control, assignedCharacters);
        if (hotKey != NullChar)
        {
          // Recorded before the next control is handled, so no two controls in this pass get the
          // same letter.
          assignedCharacters.Add(hotKey);
          ApplyHotKey(control, hotKey);
        }
      }
    }

    protected static void AssignHotKeysToMenuItemsNeedingHotKeys(ArrayList menuItemsNeedingHotKeys, ArrayList assignedCharacters)
    {
      foreach (MenuItem menuItem in menuItemsNeedingHotKeys)
      {
        char hotKey = SelectHotKey(menuItem.Text, assignedCharacters);
        if (hotKey != NullChar)
        {
          assignedCharacters.Add(hotKey);
          ApplyHotKey(menuItem, hotKey);
        }
      }
    }

    /// <summary>
    /// Standard keys are not added to assignedCharacters. None is needed, because SelectHotKey
    /// never picks a letter held by a standard key.
    /// </summary>
    protected static void AssignStandardHotKeys(ArrayList controlsNeedingHotKeys)
    {
      // Make sure there are standard hot keys to assign
      if (StandardHotKeys.GetLength(0) > 0)
      {
        // Iterate each control
        for (int i = 0; i < controlsNeedingHotKeys.Count; i++)
        {
          Control control = (Control)controlsNeedingHotKeys[i];

          // Try to find the control on the list of standard hot keys that
          // match this control, based on its text.
          char hotKey = SelectStandardHotKey(control);

          // A match was found in the standard hot keys, so
          // assign the hot key, and remove the control from
          // the list of controls needing a hot key.
          if (hotKey != NullChar)
          {
            ApplyHotKey(control, hotKey);
            // Removing the item and stepping i back keeps the index on the item that moved into
            // this slot. With [OK, Name] and OK matched at 0, i becomes -1 and then 0, which is
            // Name.
            controlsNeedingHotKeys.RemoveAt(i);
            i--;
          }
        }
      }
    }

    protected static void AssignStandardHotKeysToMenuItems(ArrayList menuItemsNeedingHotKeys)
    {
      // Make sure there are standard hot keys to assign
      if (StandardHotKeys.GetLength(0) > 0)
      {
        // Iterate each control and menu item
        for (int i = 0; i < menuItemsNeedingHotKeys.Count; i++)
        {
          MenuItem menuItem = (MenuItem)menuItemsNeedingHotKeys[i];

          // Try to find the control on the list of standard hot keys that
          // match this control, based on its text.
          char hotKey = SelectStandardHotKey(menuItem.Text);

          // A match was found in the standard hot keys, so
          // assign the hot key, and remove the control from
          // the list of controls needing a hot key.
          if (hotKey != NullChar)
          {
            ApplyHotKey(menuItem, hotKey);
            // Same index handling as for controls: the next item slides into slot i and is
            // examined next.
            menuItemsNeedingHotKeys.RemoveAt(i);
            i--;
          }
        }
      }
    }

    /// <summary>
    /// A label with UseMnemonic off shows ampersands literally, so it never gets a standard key.
    /// Other controls are matched on their Text property, read through reflection.
    /// </summary>
    protected static char SelectStandardHotKey(Control control)
    {
      // If the control is a label...
      if (control is Label)
      {
        // ...and is not using a mnemonic...
        if (((Label)control).UseMnemonic == false)
        {
          // ...it is not a candidate to have a hot key assigned
          return NullChar;
        }

        // Find a match for the label text in the standard hot keys
        return SelectStandardHotKey(((Label)control).Text);
      }

      // Get the Text property of the control if it has one
      PropertyInfo p = control.GetType().GetProperty("Text");
      if (p == null)
      {
        return NullChar;
      }
      else
      {
        // Get the text
        string text = (string)p.GetValue(control, new object[0]);

        // Find a match for the control and text in the standard hot keys
        return SelectStandardHotKey(text);
      }
    }

    /// <summary>
    /// Reads and writes Text through reflection on the runtime type, and resolves the style through
    /// CultureFormat on each call.
    /// </summary>
    protected static void ApplyHotKey(Control control, char hotKey)
    {
      // Get the Text property of the control
      PropertyInfo p = control.GetType().GetProperty("Text");
      string text = (string)p.GetValue(control, new object[0]);
      text = ApplyHotKey(text, hotKey, CultureFormat);
      p.SetValue(control, text, new object[0]);
    }

    protected static void ApplyHotKey(MenuItem menuItem, char hotKey)
    {
      menuItem.Text = ApplyHotKey(menuItem.Text, hotKey, CultureFormat);
    }

    /// <summary>
    /// Passes the caption to the base class's three-pass search.
    /// </summary>
    protected static char SelectHotKey(Control control, ArrayList assignedCharacters)
    {
      // A label not using a mnemonic shows ampersands literally, so it gets no key
      if (control is Label && ((Label)control).UseMnemonic == false)
      {
        return NullChar;
      }

      // Get the Text property of the control
      PropertyInfo p = control.GetType().GetProperty("Text");
      string text = (string)p.GetValue(control, new object[0]);
      return SelectHotKey(text, assignedCharacters);
    }

    /// <summary>
    /// Reports no key for a label with UseMnemonic off, whatever its text contains; other controls
    /// are checked through their Text property.
    /// </summary>
    protected static char GetHotKey(Control control)
    {
      // If the control is a label...
      if (control is Label)
      {
        // ...and is not using a mnemonic...
        if (((Label)control).UseMnemonic == false)
        {
          // ...it is not a candidate to have a hot key assigned
          return NullChar;
        }

        // Find the hot key based on the existing ampersand
        return GetHotKey(((Label)control).Text);
      }

      // Get the Text property of the control if it has one
      PropertyInfo p = control.GetType().GetProperty("Text");
      if (p == null)
      {
        return NullChar;
      }
      else
      {
        // Get the text excluding the hot key, and
        // the character used as the hot key.
        string text = (string)p.GetValue(control, new object[0]);

        // Find the hot key based on the existing ampersand
        return GetHotKey(text);
      }
    }

    /// <summary>
    /// Finds the first ampersand followed by a valid key letter and returns that letter as written.
    /// "E&amp;xit" gives 'x', while "Fish &amp; Chips" gives NullChar because a space follows the
    /// ampersand.
    /// </summary>
    protected static char GetHotKey(string text)
    {
      int startIndex = 0;
      int ampersandPos;

      // Keep doing this until nothing is found.
      while ((ampersandPos = text.IndexOf("&", startIndex)) > -1)
      {
        // A doubled ampersand is a literal ampersand, so skip both characters
        if (ampersandPos < text.Length - 1 && text[ampersandPos + 1] == '&')
        {
          startIndex = ampersandPos + 2;
          continue;
        }

        // Make sure we aren't at the end of the string, and that
        // the next character is a valid hot key.
        if (ampersandPos < text.Length - 1 && IsValidHotKey(text[ampersandPos + 1]))
        {
          return text[ampersandPos + 1];
        }

        // Increment the start index to the next character
        startIndex = ampersandPos + 1;
      }

      return NullChar;
    }

    /// <summary>
    /// Buttons qualify unless IgnoreAcceptAndCancelButtons is set and the button is its form's
    /// accept or cancel button. Form, Label, GroupBox, CheckBox and RadioButton qualify, and
    /// anything else does not, unless an OnControlCanHaveHotKey handler decides otherwise.
    /// </summary>
    protected static bool ControlCanHaveHotKey(Control control)
    {
      bool canHaveHotKey;
      if (control is Button)
      {
        // When IgnoreAcceptAndCancelButtons is true, a button serving
        // as the accept or cancel button gets no hot key.
        if (sIgnoreAcceptAndCancelButtons == true)
        {
          canHaveHotKey = !IsAcceptOrCancelButton((Button)control);
        }
        else
        {
          canHaveHotKey = true;
        }
      }
      else
      {
        // Only certain controls can have hot keys
        canHaveHotKey = ((control is Form) || (control is Label) || (control is GroupBox) || 
          (control is CheckBox) || (control is RadioButton));
      }

      // Get the event raised each time a control is marked as having a hot key, so
      // the developer can get involved in determining if a control can have a hot key.
      if (OnControlCanHaveHotKey != null)
      {
        ControlCanHaveHotKeyEventArgs e = new ControlCanHaveHotKeyEventArgs(control, canHaveHotKey);
        OnControlCanHaveHotKey(null, e);
        canHaveHotKey = e.CanHaveHotKey;
      }

      return canHaveHotKey;
    }

    /// <summary>
    /// Climbs the parent chain to the nearest Form. A button with no Form above it is treated as
    /// neither an accept nor a cancel button.
    /// </summary>
    protected static bool IsAcceptOrCancelButton(Button button)
    {
      // Look for the form the button lives on
      Form form = null;
      Control parentControl = button.Parent;
      while (parentControl != null)
      {
        if (parentControl is Form)
        {
          form = (Form)parentControl;
          break;
        }
        parentControl = parentControl.Parent;
      }
      if (form == null)
      {
        return false;
      }

      // Return true is the button is the accept or cancel button.
      return button == form.AcceptButton || button == form.CancelButton;
    }

    /// <summary>
    /// Lists the children of control, each followed by its own descendants, ordered by TabIndex.
    /// idx tries tab indexes 0, 1, 2 and so on, and n counts the indexes that matched. Example with
    /// children at TabIndex 0, 1 and 5: indexes 0 and 1 match and 2 matches nothing. At 3, idx
    /// reaches the child count, so GetRemainingControls appends the child at 5.
    /// </summary>
    protected static Control[] GetControlsInTabOrder(Control control)
    {
      ArrayList controls = new ArrayList();

      int n = 0;
      int idx = 0;

      while (n < control.Controls.Count)
      {
        // Reached when tab indexes have gaps or repeats. With TabIndex 0, 0, 1, two children share
        // one index and n stops at 2.
        if (idx >= control.Controls.Count)
        {
          // Find any controls that are not based on a TabIndex
          GetRemainingControls(controls, control);
          break;
        }

        Control[] foundControls = FindControlsByTabIndex(control.Controls, idx);

        if (foundControls.GetLength(0) > 0)
        {
          foreach (Control c in foundControls)
          {
            controls.Add(c);
          }
          n++;
        }

        idx++;
      }

      return (Control[])controls.ToArray(typeof(Control));
    }

    /// <summary>
    /// Adds each child not yet listed, in collection order, each followed by its subtree in tab
    /// order.
    /// </summary>
    protected static void GetRemainingControls(ArrayList controls, Control control)
    {
      // Loop through each control
      foreach (Control c in control.Controls)
      {
        // If the control is already in the list there is no reason to
        // process it again.  This fixes a buggy runaway loop that
        // would occur where one control would be added to the list
        // ten times, then the control in question would be processed,
        // which would add its sub controls to the list, then it proceeds
        // to the next control in the first list again ten times, and
        // on it goes.
        if (!controls.Contains(c))
        {
          // Add the control
          controls.Add(c);

          // If the control is a container, ensure that
          // all of its children are added
          controls.AddRange(GetControlsInTabOrder(c));
        }
      }
    }

    /// <summary>
    /// Returns the direct children with the given TabIndex in collection order, each immediately
    /// followed by its own descendants in tab order, which makes the overall walk depth first.
    /// </summary>
    protected static Control[] FindControlsByTabIndex(Control.ControlCollection controls, int tabIndex)
    {
      ArrayList controlsCollection = new ArrayList();

      // Loop through each control
      foreach (Control c in controls)
      {
        // The tab index matches so add it
        if (c.TabIndex == tabIndex)
        {
          controlsCollection.Add(c);

          // If the control has sub controls, ensure that
          // all of its children are added.  Don't allow
          // MenuItem controls to be processed in this way.
          if (c.Controls.Count > 0 && c.GetType() != typeof(MenuItem))
          {
            Control[] subControls = GetControlsInTabOrder(c);
            foreach (Control subControl in subControls)
            {
              controlsCollection.Add(subControl);
            }
          }
        }
      }

      return (Control[])controlsCollection.ToArray(typeof(Control));
    }

  }
  /// <summary>
  /// Carries the control under test and the built-in decision to OnControlCanHaveHotKey handlers.
  /// Whatever CanHaveHotKey holds after they run is the final answer.
  /// </summary>
  internal class ControlCanHaveHotKeyEventArgs : EventArgs
  {
    private Control control;
    private bool canHaveHotKey;

    public ControlCanHaveHotKeyEventArgs(Control control, bool canHaveHotKey)
    {
      this.control = control;
      this.canHaveHotKey = canHaveHotKey;
    }

    public Control Control
    {
      get
      {
        return control;
      }
      set
      {
        control = value;
      }
    }

    public bool CanHaveHotKey
    {
      get
      {
        return canHaveHotKey;
      }
      set
      {
        canHaveHotKey = value;
      }
    }
  }
}
