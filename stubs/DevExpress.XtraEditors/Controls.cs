/*
 * Stand-in for DevExpress.XtraEditors.Controls: editor buttons, combo items, their collections,
 * the enums the designers set and the event arguments of the editors' buttons and drop-downs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using DevExpress.Utils;

namespace DevExpress.XtraEditors.Controls
{
	/// <summary>
	/// Enums, button and item holders, collections and event arguments for the editors, all of
	/// which only store values. EditorButton and ImageComboBoxItem keep what their constructors or
	/// setters are given, and the collections wrap the CollectionBase list. GetItem walks the image
	/// items in order and returns the first whose Value equals the given one by object Equals, or
	/// null when none does.
	/// </summary>
	public enum ButtonPredefines
	{
		Glyph,
		Close,
		Right,
		Left,
		Up,
		Down,
		Ellipsis,
		Combo,
		DropDown,
		Plus,
		Minus,
		Delete,
		OK,
		Undo,
		Redo,
		SpinUp,
		SpinDown,
		SpinLeft,
		SpinRight
	}

	public enum BorderStyles
	{
		Default,
		NoBorder,
		Simple,
		Flat,
		HotFlat,
		UltraFlat,
		Style3D,
		Office2003
	}

	public enum ShowDropDown
	{
		Never,
		SingleClick,
		DoubleClick
	}

	public enum StyleIndeterminate
	{
		Unchecked,
		Grayed,
		Inactive,
		InactiveChecked
	}

	public enum TextEditStyles
	{
		Standard,
		DisableTextEditor,
		HideTextEditor
	}

	public class EditorButton
	{
		public EditorButton()
			: this(ButtonPredefines.Combo)
		{
		}

		public EditorButton(ButtonPredefines kind)
		{
			Kind = kind;
			Caption = "";
			Width = -1;
			Enabled = true;
			Visible = true;
			ImageAlignment = HorzAlignment.Center;
			ToolTip = "";
		}

		public EditorButton(ButtonPredefines kind, string caption, int width, bool enabled, bool visible, bool isLeft,
			HorzAlignment imageAlignment, Image image, KeyShortcut shortcut, string toolTip)
		{
			Kind = kind;
			Caption = caption;
			Width = width;
			Enabled = enabled;
			Visible = visible;
			IsLeft = isLeft;
			ImageAlignment = imageAlignment;
			Image = image;
			Shortcut = shortcut;
			ToolTip = toolTip;
		}

		public ButtonPredefines Kind { get; set; }
		public string Caption { get; set; }
		public int Width { get; set; }
		public bool Enabled { get; set; }
		public bool Visible { get; set; }
		public bool IsLeft { get; set; }
		public HorzAlignment ImageAlignment { get; set; }
		public Image Image { get; set; }
		public KeyShortcut Shortcut { get; set; }
		public string ToolTip { get; set; }
		public object Tag { get; set; }
	}

	public class EditorButtonCollection : CollectionBase
	{
		public EditorButton this[int index]
		{
			get { return (EditorButton)List[index]; }
		}

		public int Add(EditorButton button)
		{
			return List.Add(button);
		}

		public void AddRange(EditorButton[] buttons)
		{
			foreach (EditorButton button in buttons) List.Add(button);
		}
	}

	public class ComboBoxItemCollection : CollectionBase
	{
		public object this[int index]
		{
			get { return List[index]; }
			set { List[index] = value; }
		}

		public int Add(object item)
		{
			return List.Add(item);
		}

		public void AddRange(ICollection items)
		{
			foreach (object item in items) List.Add(item);
		}

		public void Insert(int index, object item)
		{
			List.Insert(index, item);
		}

		public void Remove(object item)
		{
			List.Remove(item);
		}

		public int IndexOf(object item)
		{
			return List.IndexOf(item);
		}

		public bool Contains(object item)
		{
			return List.Contains(item);
		}
	}

	public class ImageComboBoxItem
	{
		public ImageComboBoxItem()
			: this("", null, -1)
		{
		}

		public ImageComboBoxItem(string description, object value, int imageIndex)
		{
			Description = description;
			Value = value;
			ImageIndex = imageIndex;
		}

		public string Description { get; set; }
		public object Value { get; set; }
		public int ImageIndex { get; set; }

		public override string ToString()
		{
			return Description;
		}
	}

	public class ImageComboBoxItemCollection : ComboBoxItemCollection
	{
		public new ImageComboBoxItem this[int index]
		{
			get { return (ImageComboBoxItem)List[index]; }
			set { List[index] = value; }
		}

		public ImageComboBoxItem GetItem(object value)
		{
			foreach (ImageComboBoxItem item in List)
			{
				if (Equals(item.Value, value)) return item;
			}
			return null;
		}
	}

	public class ButtonPressedEventArgs : EventArgs
	{
		private EditorButton fButton;

		public ButtonPressedEventArgs(EditorButton button)
		{
			fButton = button;
		}

		public EditorButton Button
		{
			get { return fButton; }
		}
	}

	public delegate void ButtonPressedEventHandler(object sender, ButtonPressedEventArgs e);

	public class CloseUpEventArgs : EventArgs
	{
		public CloseUpEventArgs(object value)
			: this(value, true)
		{
		}

		public CloseUpEventArgs(object value, bool acceptValue)
		{
			Value = value;
			AcceptValue = acceptValue;
		}

		public object Value { get; set; }
		public bool AcceptValue { get; set; }
	}

	public delegate void CloseUpEventHandler(object sender, CloseUpEventArgs e);
}

namespace DevExpress.XtraEditors.Controls
{
	public class ChangingEventArgs : System.ComponentModel.CancelEventArgs
	{
		public ChangingEventArgs(object oldValue, object newValue)
		{
			OldValue = oldValue;
			NewValue = newValue;
		}

		public object OldValue { get; private set; }
		public object NewValue { get; set; }
	}

	public delegate void ChangingEventHandler(object sender, ChangingEventArgs e);
}
