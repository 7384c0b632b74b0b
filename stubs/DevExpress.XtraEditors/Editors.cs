/*
 * Stand-in for the DevExpress.XtraEditors editors: plain Windows Forms controls inside a BaseEdit.
 * TextEdit wraps a TextBox; ButtonEdit adds the item's buttons; ComboBoxEdit and DateEdit drop down
 * a list or a month calendar and raise CloseUp before they take the chosen value; CheckEdit wraps a
 * CheckBox and PictureEdit a PictureBox. EditValue is the value a grid or tree list reads back when
 * its in-place editor closes.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraEditors
{
	public class BaseEdit : UserControl
	{
		private RepositoryItem fProperties;
		private object fEditValue;
		private bool fSettingValue;

		public BaseEdit()
		{
			Size = new Size(100, 20);
		}

		public RepositoryItem Properties
		{
			get
			{
				if (fProperties == null) SetProperties(CreateDefaultProperties());
				return fProperties;
			}
		}

		protected virtual RepositoryItem CreateDefaultProperties()
		{
			return new RepositoryItemTextEdit();
		}

		internal void SetProperties(RepositoryItem properties)
		{
			fProperties = properties;
			properties.Hook(this);
			OnPropertiesChanged();
		}

		protected virtual void OnPropertiesChanged()
		{
		}

		public bool IsModified { get; set; }

		public bool ReadOnly
		{
			get { return Properties.ReadOnly; }
			set { Properties.ReadOnly = value; OnPropertiesChanged(); }
		}

		public virtual object EditValue
		{
			get { return fEditValue; }
			set
			{
				if (fSettingValue) return;
				fSettingValue = true;
				try
				{
					fEditValue = value;
					ShowValue(value);
				}
				finally
				{
					fSettingValue = false;
				}
			}
		}

		/// <summary>Shows a value set from code; no change events.</summary>
		protected virtual void ShowValue(object value)
		{
		}

		/// <summary>Takes a value the user typed or picked and raises the change events.</summary>
		protected void UserChangedValue(object value)
		{
			if (fSettingValue) return;
			ChangingEventArgs changing = new ChangingEventArgs(fEditValue, value);
			if (EditValueChanging != null) EditValueChanging(this, changing);
			if (changing.Cancel)
			{
				EditValue = fEditValue;
				return;
			}
			fEditValue = changing.NewValue;
			IsModified = true;
			if (EditValueChanged != null) EditValueChanged(this, EventArgs.Empty);
		}

		public virtual void SelectAll()
		{
		}

		public event EventHandler EditValueChanged;
		public event ChangingEventHandler EditValueChanging;
		internal event EventHandler EditorEnter, EditorLeave, EditorClick, EditorDoubleClick, EditorMouseEnter, EditorMouseLeave;
		internal event KeyEventHandler EditorKeyDown, EditorKeyUp;
		internal event KeyPressEventHandler EditorKeyPress;
		internal event MouseEventHandler EditorMouseDown, EditorMouseUp, EditorMouseMove;

		/// <summary>Passes the key, mouse and focus events of an inner control on as this editor's.</summary>
		protected void Relay(Control inner)
		{
			inner.KeyDown += delegate(object s, KeyEventArgs e) { OnKeyDown(e); };
			inner.KeyUp += delegate(object s, KeyEventArgs e) { OnKeyUp(e); };
			inner.KeyPress += delegate(object s, KeyPressEventArgs e) { OnKeyPress(e); };
			inner.MouseDown += delegate(object s, MouseEventArgs e) { OnMouseDown(Translate(inner, e)); };
			inner.MouseUp += delegate(object s, MouseEventArgs e) { OnMouseUp(Translate(inner, e)); };
			inner.MouseMove += delegate(object s, MouseEventArgs e) { OnMouseMove(Translate(inner, e)); };
			inner.MouseEnter += delegate(object s, EventArgs e) { OnMouseEnter(e); };
			inner.MouseLeave += delegate(object s, EventArgs e) { OnMouseLeave(e); };
			inner.Click += delegate(object s, EventArgs e) { OnClick(e); };
			inner.DoubleClick += delegate(object s, EventArgs e) { OnDoubleClick(e); };
		}

		private MouseEventArgs Translate(Control inner, MouseEventArgs e)
		{
			return new MouseEventArgs(e.Button, e.Clicks, e.X + inner.Left, e.Y + inner.Top, e.Delta);
		}

		protected override void OnKeyDown(KeyEventArgs e) { base.OnKeyDown(e); if (EditorKeyDown != null) EditorKeyDown(this, e); }
		protected override void OnKeyUp(KeyEventArgs e) { base.OnKeyUp(e); if (EditorKeyUp != null) EditorKeyUp(this, e); }
		protected override void OnKeyPress(KeyPressEventArgs e) { base.OnKeyPress(e); if (EditorKeyPress != null) EditorKeyPress(this, e); }
		protected override void OnMouseDown(MouseEventArgs e) { base.OnMouseDown(e); if (EditorMouseDown != null) EditorMouseDown(this, e); }
		protected override void OnMouseUp(MouseEventArgs e) { base.OnMouseUp(e); if (EditorMouseUp != null) EditorMouseUp(this, e); }
		protected override void OnMouseMove(MouseEventArgs e) { base.OnMouseMove(e); if (EditorMouseMove != null) EditorMouseMove(this, e); }
		protected override void OnMouseEnter(EventArgs e) { base.OnMouseEnter(e); if (EditorMouseEnter != null) EditorMouseEnter(this, e); }
		protected override void OnMouseLeave(EventArgs e) { base.OnMouseLeave(e); if (EditorMouseLeave != null) EditorMouseLeave(this, e); }
		protected override void OnClick(EventArgs e) { base.OnClick(e); if (EditorClick != null) EditorClick(this, e); }
		protected override void OnDoubleClick(EventArgs e) { base.OnDoubleClick(e); if (EditorDoubleClick != null) EditorDoubleClick(this, e); }
		protected override void OnEnter(EventArgs e) { base.OnEnter(e); if (EditorEnter != null) EditorEnter(this, e); }
		// The repository item's Leave comes first, while the grid still has this as its active editor.
		protected override void OnLeave(EventArgs e) { if (EditorLeave != null) EditorLeave(this, e); base.OnLeave(e); }
	}

	public class TextEdit : BaseEdit
	{
		private TextBox fBox = new TextBox();

		public TextEdit()
		{
			fBox.BorderStyle = BorderStyle.FixedSingle;
			fBox.Dock = DockStyle.Fill;
			fBox.TextChanged += delegate { UserChangedValue(TextToValue(fBox.Text)); OnTextChanged(EventArgs.Empty); };
			Relay(fBox);
			Controls.Add(fBox);
		}

		public new RepositoryItemTextEdit Properties
		{
			get { return (RepositoryItemTextEdit)base.Properties; }
		}

		protected TextBox Box
		{
			get { return fBox; }
		}

		protected override void OnPropertiesChanged()
		{
			RepositoryItemTextEdit properties = base.Properties as RepositoryItemTextEdit;
			// The item's PasswordChar and Mask settings are never applied to the box here, so text
			// shows as typed and no edit mask is enforced, unlike the library's TextEdit, which
			// hides characters behind PasswordChar and keeps input to the mask.
			fBox.ReadOnly = base.Properties.ReadOnly || IsTextReadOnly();
			if (properties == null) return;
			if (properties.MaxLength > 0) fBox.MaxLength = properties.MaxLength;
			fBox.CharacterCasing = properties.CharacterCasing;
			if (properties.Appearance.Options.UseForeColor) fBox.ForeColor = properties.Appearance.ForeColor;
			if (properties.Appearance.Options.UseBackColor) fBox.BackColor = properties.Appearance.BackColor;
			if (properties.Appearance.Options.UseFont) fBox.Font = properties.Appearance.Font;
		}

		protected virtual bool IsTextReadOnly()
		{
			return false;
		}

		/// <summary>The value the typed text stands for (the text itself here).</summary>
		protected virtual object TextToValue(string text)
		{
			return text;
		}

		protected override void ShowValue(object value)
		{
			fBox.Text = Properties == null ? (value == null ? "" : value.ToString()) : base.Properties.GetDisplayText(value);
		}

		public override string Text
		{
			get { return fBox.Text; }
			set { fBox.Text = value; }
		}

		public int SelectionStart
		{
			get { return fBox.SelectionStart; }
			set { fBox.SelectionStart = value; }
		}

		public int SelectionLength
		{
			get { return fBox.SelectionLength; }
			set { fBox.SelectionLength = value; }
		}

		public string SelectedText
		{
			get { return fBox.SelectedText; }
			set { fBox.SelectedText = value; }
		}

		public bool CanUndo
		{
			get { return fBox.CanUndo; }
		}

		public override void SelectAll()
		{
			fBox.SelectAll();
		}

		public void Copy()
		{
			fBox.Copy();
		}

		public void Cut()
		{
			fBox.Cut();
		}

		public void Paste()
		{
			fBox.Paste();
		}

		public void Undo()
		{
			fBox.Undo();
		}

		protected override void OnGotFocus(EventArgs e)
		{
			base.OnGotFocus(e);
			fBox.Focus();
		}
	}

	public class ButtonEdit : TextEdit
	{
		private Panel fButtons = new Panel();

		public ButtonEdit()
		{
			fButtons.Dock = DockStyle.Right;
			fButtons.Width = 0;
			Controls.Add(fButtons);
		}

		protected override RepositoryItem CreateDefaultProperties()
		{
			return new RepositoryItemButtonEdit();
		}

		public new RepositoryItemButtonEdit Properties
		{
			get { return (RepositoryItemButtonEdit)base.Properties; }
		}

		/// <summary>
		/// Any style other than Standard only makes the text box read-only here, while the library
		/// hides the text box entirely for HideTextEditor.
		/// </summary>
		protected override bool IsTextReadOnly()
		{
			RepositoryItemButtonEdit properties = base.Properties as RepositoryItemButtonEdit;
			return properties != null && properties.TextEditStyle != TextEditStyles.Standard;
		}

		protected override void OnPropertiesChanged()
		{
			base.OnPropertiesChanged();
			RepositoryItemButtonEdit properties = base.Properties as RepositoryItemButtonEdit;
			if (properties == null || fButtons == null) return;
			fButtons.Controls.Clear();
			int width = 0;
			for (int i = properties.Buttons.Count - 1; i >= 0; i--)
			{
				EditorButton editorButton = properties.Buttons[i];
				if (!editorButton.Visible) continue;
				Button button = new Button();
				button.FlatStyle = FlatStyle.Flat;
				button.Width = editorButton.Width > 0 ? editorButton.Width : 18;
				button.Dock = DockStyle.Right;
				button.Enabled = editorButton.Enabled;
				button.Image = editorButton.Image;
				button.Text = editorButton.Image == null ? ButtonText(editorButton) : "";
				button.Tag = editorButton;
				button.Click += delegate(object s, EventArgs e) { OnButtonClick((EditorButton)((Button)s).Tag); };
				fButtons.Controls.Add(button);
				width += button.Width;
			}
			fButtons.Width = width;
		}

		private static string ButtonText(EditorButton button)
		{
			if (!string.IsNullOrEmpty(button.Caption)) return button.Caption;
			switch (button.Kind)
			{
				case ButtonPredefines.Combo:
				case ButtonPredefines.DropDown:
				case ButtonPredefines.Down:
					return "v";
				case ButtonPredefines.Ellipsis:
					return "...";
				case ButtonPredefines.Plus:
					return "+";
				case ButtonPredefines.Minus:
					return "-";
				default:
					return "";
			}
		}

		protected virtual void OnButtonClick(EditorButton button)
		{
			Properties.RaiseButtonClick(this, button);
		}

		public void PerformClick(EditorButton button)
		{
			OnButtonClick(button);
		}
	}

	/// <summary>A button edit that drops a popup below itself and raises CloseUp when it closes.</summary>
	public class PopupBaseEdit : ButtonEdit
	{
		private ToolStripDropDown fPopup;

		protected override RepositoryItem CreateDefaultProperties()
		{
			return new RepositoryItemPopupBase();
		}

		public new RepositoryItemPopupBase Properties
		{
			get { return (RepositoryItemPopupBase)base.Properties; }
		}

		protected override void OnButtonClick(EditorButton button)
		{
			base.OnButtonClick(button);
			// Only a click on a Combo or DropDown button opens the popup here, and the item's
			// ShowDropDown, PopupWidth and ShowPopupShadow are never read, whereas the library
			// uses them for how the popup opens, its width and its shadow.
			if (button.Kind == ButtonPredefines.Combo || button.Kind == ButtonPredefines.DropDown) ShowPopup();
		}

		public bool IsPopupOpen
		{
			get { return fPopup != null && fPopup.Visible; }
		}

		public void ShowPopup()
		{
			Control content = CreatePopupContent();
			if (content == null) return;
			fPopup = new ToolStripDropDown();
			ToolStripControlHost host = new ToolStripControlHost(content);
			fPopup.Items.Add(host);
			Properties.RaisePopup(this);
			fPopup.Show(this, new Point(0, Height));
		}

		/// <summary>Closes the popup; the value goes through CloseUp and is taken if accepted.</summary>
		public void ClosePopup(object value, bool accept)
		{
			if (fPopup != null)
			{
				fPopup.Close();
				fPopup = null;
			}
			CloseUpEventArgs e = new CloseUpEventArgs(value, accept);
			if (Properties.RaiseCloseUp(this, e))
			{
				EditValue = e.Value;
				UserChangedValue(e.Value);
			}
		}

		protected virtual Control CreatePopupContent()
		{
			return null;
		}
	}

	public class ComboBoxEdit : PopupBaseEdit
	{
		protected override RepositoryItem CreateDefaultProperties()
		{
			return new RepositoryItemComboBox();
		}

		public new RepositoryItemComboBox Properties
		{
			get { return (RepositoryItemComboBox)base.Properties; }
		}

		public int SelectedIndex
		{
			get { return Properties.Items.IndexOf(EditValue); }
			set
			{
				EditValue = value >= 0 && value < Properties.Items.Count ? Properties.Items[value] : null;
				Properties.RaiseSelectedIndexChanged(this);
			}
		}

		public object SelectedItem
		{
			get { return SelectedIndex >= 0 ? EditValue : null; }
			set { SelectedIndex = Properties.Items.IndexOf(value); }
		}

		protected override Control CreatePopupContent()
		{
			ListBox list = new ListBox();
			foreach (object item in Properties.Items) list.Items.Add(item);
			list.SelectedIndex = SelectedIndex;
			list.Width = Math.Max(Width, 80);
			list.Height = Math.Min(Math.Max(Properties.Items.Count, 1), Math.Max(Properties.DropDownRows, 1)) * list.ItemHeight + 4;
			list.MouseClick += delegate
			{
				if (list.SelectedIndex < 0) return;
				ClosePopup(Properties.Items[list.SelectedIndex], true);
				Properties.RaiseSelectedIndexChanged(this);
			};
			return list;
		}
	}

	public class ImageComboBoxEdit : ComboBoxEdit
	{
		protected override RepositoryItem CreateDefaultProperties()
		{
			return new RepositoryItemImageComboBox();
		}

		public new RepositoryItemImageComboBox Properties
		{
			get { return (RepositoryItemImageComboBox)base.Properties; }
		}

		protected override Control CreatePopupContent()
		{
			ListBox list = new ListBox();
			foreach (ImageComboBoxItem item in Properties.Items) list.Items.Add(item);
			list.Width = Math.Max(Width, 80);
			// DropDownRows is not read here, so the list grows with the item count, while the
			// library caps the visible rows by DropDownRows as the plain combo box above does.
			list.Height = Math.Max(Properties.Items.Count, 1) * list.ItemHeight + 4;
			list.MouseClick += delegate
			{
				ImageComboBoxItem item = list.SelectedItem as ImageComboBoxItem;
				if (item != null) ClosePopup(item.Value, true);
			};
			return list;
		}
	}

	public class DateEdit : PopupBaseEdit
	{
		public DateEdit()
		{
			EditValueChanged += delegate { Properties.RaiseDateTimeChanged(this); };
		}

		protected override RepositoryItem CreateDefaultProperties()
		{
			return new RepositoryItemDateEdit();
		}

		public new RepositoryItemDateEdit Properties
		{
			get { return (RepositoryItemDateEdit)base.Properties; }
		}

		public DateTime DateTime
		{
			get { return EditValue is DateTime ? (DateTime)EditValue : DateTime.MinValue; }
			set { EditValue = value; }
		}

		protected override object TextToValue(string text)
		{
			DateTime date;
			if (DateTime.TryParse(text, out date)) return date;
			return text;
		}

		protected override Control CreatePopupContent()
		{
			MonthCalendar calendar = new MonthCalendar();
			// The item's MinValue, MaxValue, ShowClear and ShowToday are not applied to this
			// calendar, so any date can be picked, whereas the library's DateEdit keeps the choice
			// within MinValue and MaxValue.
			calendar.MaxSelectionCount = 1;
			if (EditValue is DateTime) calendar.SetDate((DateTime)EditValue);
			calendar.DateSelected += delegate(object s, DateRangeEventArgs e) { ClosePopup(e.Start, true); };
			return calendar;
		}
	}

	public class CheckEdit : BaseEdit
	{
		private CheckBox fBox = new CheckBox();

		public CheckEdit()
		{
			// The inner CheckBox never gets ThreeState, so a click only switches between checked
			// and unchecked even when AllowGrayed is set, whereas the library's CheckEdit then
			// also passes through the grayed state.
			fBox.Dock = DockStyle.Fill;
			fBox.CheckedChanged += delegate
			{
				UserChangedValue(StateToValue(fBox.CheckState));
				Properties.RaiseCheckedChanged(this);
				if (CheckedChanged != null) CheckedChanged(this, EventArgs.Empty);
			};
			Relay(fBox);
			Controls.Add(fBox);
		}

		protected override RepositoryItem CreateDefaultProperties()
		{
			return new RepositoryItemCheckEdit();
		}

		public new RepositoryItemCheckEdit Properties
		{
			get { return (RepositoryItemCheckEdit)base.Properties; }
		}

		public event EventHandler CheckedChanged;

		public bool Checked
		{
			get { return fBox.Checked; }
			set { fBox.Checked = value; }
		}

		public CheckState CheckState
		{
			get { return fBox.CheckState; }
			set { fBox.CheckState = value; }
		}

		private object StateToValue(CheckState state)
		{
			switch (state)
			{
				case CheckState.Checked:
					return Properties.ValueChecked;
				case CheckState.Unchecked:
					return Properties.ValueUnchecked;
				default:
					return Properties.ValueGrayed;
			}
		}

		protected override void ShowValue(object value)
		{
			fBox.CheckState = Properties.GetCheckState(value);
		}

		protected override void OnPropertiesChanged()
		{
			fBox.Text = Properties.Caption;
			fBox.Enabled = !Properties.ReadOnly;
		}

		/// <summary>Turns the box over, as a click on the cell does.</summary>
		public void Toggle()
		{
			fBox.Checked = !fBox.Checked;
		}
	}

	public class PictureEdit : BaseEdit
	{
		private PictureBox fBox = new PictureBox();

		public PictureEdit()
		{
			fBox.Dock = DockStyle.Fill;
			// The item's SizeMode is never read, so the picture is always centred at its own size,
			// whereas the library's PictureEdit sizes the picture by SizeMode.
			fBox.SizeMode = PictureBoxSizeMode.CenterImage;
			Relay(fBox);
			Controls.Add(fBox);
		}

		protected override RepositoryItem CreateDefaultProperties()
		{
			return new RepositoryItemPictureEdit();
		}

		public Image Image
		{
			get { return fBox.Image; }
			set { EditValue = value; }
		}

		protected override void ShowValue(object value)
		{
			fBox.Image = value as Image;
		}
	}
}
