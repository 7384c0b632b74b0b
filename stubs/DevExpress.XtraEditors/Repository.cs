/*
 * Stand-in for DevExpress.XtraEditors.Repository: the repository items, i.e. the settings and events
 * of an editor kind. A grid or tree list column names one as its ColumnEdit; the cell shows the
 * item's display text and, when edited, gets the editor that CreateEditor builds. Events that the
 * callers attach to an item (key, mouse, focus, value changes) are raised by every editor made
 * from it, with the editor as sender.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors.Controls;

namespace DevExpress.XtraEditors.Repository
{
	public class RepositoryItem : Component, ISupportInitialize
	{
		private AppearanceObject fAppearance = new AppearanceObject();
		/// <summary>
		/// AppearanceFocused is stored only; the editors here read the plain Appearance alone,
		/// whereas the library paints a focused editor with this appearance.
		/// </summary>
		private AppearanceObject fAppearanceFocused = new AppearanceObject();

		public RepositoryItem()
		{
			AutoHeight = true;
			AllowFocused = true;
			NullText = "";
		}

		public string Name { get; set; }
		public bool AutoHeight { get; set; }
		public bool ReadOnly { get; set; }
		public bool AllowFocused { get; set; }
		public string NullText { get; set; }
		public BorderStyles BorderStyle { get; set; }
		public object Tag { get; set; }
		public ContextMenu ContextMenu { get; set; }
		public DefaultBoolean AllowNullInput { get; set; }
		public AccessibleRole AccessibleRole { get; set; }

		public AppearanceObject Appearance
		{
			get { return fAppearance; }
		}

		public AppearanceObject AppearanceFocused
		{
			get { return fAppearanceFocused; }
		}

		public event EventHandler EditValueChanged;
		public event ChangingEventHandler EditValueChanging;
		public event EventHandler Enter;
		public event EventHandler Leave;
		public event EventHandler Click;
		public event EventHandler DoubleClick;
		public event KeyEventHandler KeyDown;
		public event KeyEventHandler KeyUp;
		public event KeyPressEventHandler KeyPress;
		public event MouseEventHandler MouseDown;
		public event MouseEventHandler MouseUp;
		public event MouseEventHandler MouseMove;
		public event EventHandler MouseEnter;
		public event EventHandler MouseLeave;
		public event CancelEventHandler Validating;

		/// <summary>Makes a new editor of this kind that uses this item's settings and events.</summary>
		public BaseEdit CreateEditor()
		{
			BaseEdit editor = CreateEditorCore();
			editor.SetProperties(this);
			if (ContextMenu != null) editor.ContextMenu = ContextMenu;
			return editor;
		}

		protected virtual BaseEdit CreateEditorCore()
		{
			return new TextEdit();
		}

		/// <summary>The text a cell shows for a value when no editor is open.</summary>
		public virtual string GetDisplayText(object value)
		{
			if (value == null || value is DBNull) return NullText;
			return value.ToString();
		}

		public void BeginInit()
		{
		}

		public void EndInit()
		{
		}

		internal void Hook(BaseEdit editor)
		{
			editor.EditValueChanged += delegate(object s, EventArgs e) { if (EditValueChanged != null) EditValueChanged(s, e); };
			editor.EditValueChanging += delegate(object s, ChangingEventArgs e) { if (EditValueChanging != null) EditValueChanging(s, e); };
			editor.EditorEnter += delegate(object s, EventArgs e) { if (Enter != null) Enter(s, e); };
			editor.EditorLeave += delegate(object s, EventArgs e) { if (Leave != null) Leave(s, e); };
			editor.EditorClick += delegate(object s, EventArgs e) { if (Click != null) Click(s, e); };
			editor.EditorDoubleClick += delegate(object s, EventArgs e) { if (DoubleClick != null) DoubleClick(s, e); };
			editor.EditorKeyDown += delegate(object s, KeyEventArgs e) { if (KeyDown != null) KeyDown(s, e); };
			editor.EditorKeyUp += delegate(object s, KeyEventArgs e) { if (KeyUp != null) KeyUp(s, e); };
			editor.EditorKeyPress += delegate(object s, KeyPressEventArgs e) { if (KeyPress != null) KeyPress(s, e); };
			editor.EditorMouseDown += delegate(object s, MouseEventArgs e) { if (MouseDown != null) MouseDown(s, e); };
			editor.EditorMouseUp += delegate(object s, MouseEventArgs e) { if (MouseUp != null) MouseUp(s, e); };
			editor.EditorMouseMove += delegate(object s, MouseEventArgs e) { if (MouseMove != null) MouseMove(s, e); };
			editor.EditorMouseEnter += delegate(object s, EventArgs e) { if (MouseEnter != null) MouseEnter(s, e); };
			editor.EditorMouseLeave += delegate(object s, EventArgs e) { if (MouseLeave != null) MouseLeave(s, e); };
			editor.Validating += delegate(object s, CancelEventArgs e) { if (Validating != null) Validating(s, e); };
		}
	}

	public class MaskProperties
	{
		public string EditMask { get; set; }
		public bool UseMaskAsDisplayFormat { get; set; }
	}

	public class RepositoryItemTextEdit : RepositoryItem
	{
		private MaskProperties fMask = new MaskProperties();

		public int MaxLength { get; set; }
		public CharacterCasing CharacterCasing { get; set; }
		public char PasswordChar { get; set; }

		public MaskProperties Mask
		{
			get { return fMask; }
		}
	}

	public class RepositoryItemButtonEdit : RepositoryItemTextEdit
	{
		private EditorButtonCollection fButtons = new EditorButtonCollection();

		public RepositoryItemButtonEdit()
		{
			fButtons.Add(new EditorButton(ButtonPredefines.Ellipsis));
		}

		public EditorButtonCollection Buttons
		{
			get { return fButtons; }
		}

		public TextEditStyles TextEditStyle { get; set; }

		public event ButtonPressedEventHandler ButtonClick;
		public event ButtonPressedEventHandler ButtonPressed;

		protected override BaseEdit CreateEditorCore()
		{
			return new ButtonEdit();
		}

		internal void RaiseButtonClick(object sender, EditorButton button)
		{
			ButtonPressedEventArgs e = new ButtonPressedEventArgs(button);
			if (ButtonPressed != null) ButtonPressed(sender, e);
			if (ButtonClick != null) ButtonClick(sender, e);
		}
	}

	public class RepositoryItemPopupBase : RepositoryItemButtonEdit
	{
		public RepositoryItemPopupBase()
		{
			Buttons.Clear();
			Buttons.Add(new EditorButton(ButtonPredefines.Combo));
			ShowDropDown = ShowDropDown.SingleClick;
		}

		public ShowDropDown ShowDropDown { get; set; }
		public bool ShowPopupShadow { get; set; }
		public int PopupWidth { get; set; }

		public event CloseUpEventHandler CloseUp;
		public event EventHandler Popup;

		internal bool RaiseCloseUp(object sender, CloseUpEventArgs e)
		{
			if (CloseUp != null) CloseUp(sender, e);
			return e.AcceptValue;
		}

		internal void RaisePopup(object sender)
		{
			if (Popup != null) Popup(sender, EventArgs.Empty);
		}
	}

	public class RepositoryItemComboBox : RepositoryItemPopupBase
	{
		private ComboBoxItemCollection fItems;

		public RepositoryItemComboBox()
		{
			fItems = CreateItems();
			DropDownRows = 7;
		}

		protected virtual ComboBoxItemCollection CreateItems()
		{
			return new ComboBoxItemCollection();
		}

		public ComboBoxItemCollection Items
		{
			get { return fItems; }
		}

		public int DropDownRows { get; set; }
		public int DropDownItemHeight { get; set; }
		public bool ImmediatePopup { get; set; }
		public bool AutoComplete { get; set; }
		/// <summary>
		/// Sorted, AutoComplete, ImmediatePopup and DropDownItemHeight are stored only and no
		/// editor here reads them, whereas the library's combo box sorts its items and completes
		/// typed text by them.
		/// </summary>
		public bool Sorted { get; set; }
		public bool UseCtrlScroll { get; set; }

		public event EventHandler SelectedIndexChanged;
		public event EventHandler SelectedValueChanged;

		internal void RaiseSelectedIndexChanged(object sender)
		{
			if (SelectedIndexChanged != null) SelectedIndexChanged(sender, EventArgs.Empty);
			if (SelectedValueChanged != null) SelectedValueChanged(sender, EventArgs.Empty);
		}

		protected override BaseEdit CreateEditorCore()
		{
			return new ComboBoxEdit();
		}
	}

	public class RepositoryItemImageComboBox : RepositoryItemComboBox
	{
		protected override ComboBoxItemCollection CreateItems()
		{
			return new ImageComboBoxItemCollection();
		}

		public new ImageComboBoxItemCollection Items
		{
			get { return (ImageComboBoxItemCollection)base.Items; }
		}

		public object SmallImages { get; set; }
		public object LargeImages { get; set; }

		public override string GetDisplayText(object value)
		{
			ImageComboBoxItem item = Items.GetItem(value);
			return item != null ? item.Description : base.GetDisplayText(value);
		}

		protected override BaseEdit CreateEditorCore()
		{
			return new ImageComboBoxEdit();
		}
	}

	public class RepositoryItemDateEdit : RepositoryItemPopupBase
	{
		public RepositoryItemDateEdit()
		{
			NullDate = DateTime.MinValue;
		}

		public object NullDate { get; set; }
		public DefaultBoolean VistaDisplayMode { get; set; }
		public DateTime MinValue { get; set; }
		public DateTime MaxValue { get; set; }
		public bool ShowClear { get; set; }
		public bool ShowToday { get; set; }

		public event EventHandler DateTimeChanged;

		internal void RaiseDateTimeChanged(object sender)
		{
			if (DateTimeChanged != null) DateTimeChanged(sender, EventArgs.Empty);
		}

		public override string GetDisplayText(object value)
		{
			if (value is DateTime)
			{
				if (Equals(value, NullDate)) return NullText;
				return ((DateTime)value).ToShortDateString();
			}
			return base.GetDisplayText(value);
		}

		protected override BaseEdit CreateEditorCore()
		{
			return new DateEdit();
		}
	}

	public class RepositoryItemCheckEdit : RepositoryItem
	{
		public RepositoryItemCheckEdit()
		{
			ValueChecked = true;
			ValueUnchecked = false;
			ValueGrayed = null;
			Caption = "";
		}

		public object ValueChecked { get; set; }
		public object ValueUnchecked { get; set; }
		public object ValueGrayed { get; set; }
		public StyleIndeterminate NullStyle { get; set; }
		public string Caption { get; set; }
		public bool AllowGrayed { get; set; }
		public HorzAlignment GlyphAlignment { get; set; }

		public event EventHandler CheckedChanged;

		internal void RaiseCheckedChanged(object sender)
		{
			if (CheckedChanged != null) CheckedChanged(sender, EventArgs.Empty);
		}

		/// <summary>The check state a cell value stands for.</summary>
		public CheckState GetCheckState(object value)
		{
			if (Equals(value, ValueChecked) || (value is bool && (bool)value && ValueChecked is bool)) return CheckState.Checked;
			if (Equals(value, ValueUnchecked) || (value is bool && !(bool)value)) return CheckState.Unchecked;
			if (value is string && ValueChecked is bool)
			{
				bool parsed;
				if (bool.TryParse((string)value, out parsed)) return parsed ? CheckState.Checked : CheckState.Unchecked;
			}
			return NullStyle == StyleIndeterminate.Unchecked ? CheckState.Unchecked : CheckState.Indeterminate;
		}

		public override string GetDisplayText(object value)
		{
			return GetCheckState(value) == CheckState.Checked ? "Checked" : "Unchecked";
		}

		protected override BaseEdit CreateEditorCore()
		{
			return new CheckEdit();
		}
	}

	public class RepositoryItemPictureEdit : RepositoryItem
	{
		public int CustomHeight { get; set; }
		public PictureSizeMode SizeMode { get; set; }
		public bool ShowMenu { get; set; }

		public override string GetDisplayText(object value)
		{
			return "";
		}

		protected override BaseEdit CreateEditorCore()
		{
			return new PictureEdit();
		}
	}

	public class RepositoryItemImageEdit : RepositoryItemPopupBase
	{
		/// <summary>An ImageList or ImageCollection whose images the popup offers.</summary>
		public object Images { get; set; }
		public PictureSizeMode SizeMode { get; set; }
		public bool ShowMenu { get; set; }

		public override string GetDisplayText(object value)
		{
			return "";
		}

		/// <summary>
		/// The editor built here is a PictureEdit with no drop-down, while the library builds an
		/// ImageEdit that shows the image in a popup.
		/// </summary>
		protected override BaseEdit CreateEditorCore()
		{
			return new PictureEdit();
		}
	}

	public class RepositoryItemSpinEdit : RepositoryItemButtonEdit
	{
		public RepositoryItemSpinEdit()
		{
			// The buttons are cleared and CreateEditorCore returns a plain TextEdit here, so the
			// cell has no spin buttons and Increment, MinValue and MaxValue are never applied,
			// whereas the library builds a SpinEdit whose buttons step the value by Increment
			// within that range.
			Buttons.Clear();
			Increment = 1;
			MaxValue = 0;
			MinValue = 0;
		}

		public bool IsFloatValue { get; set; }
		public decimal Increment { get; set; }
		public decimal MinValue { get; set; }
		public decimal MaxValue { get; set; }

		protected override BaseEdit CreateEditorCore()
		{
			return new TextEdit();
		}
	}

	public enum PictureSizeMode
	{
		Clip,
		Stretch,
		Zoom,
		Squeeze
	}
}
