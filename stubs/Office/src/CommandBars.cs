/*
 * Stand-in for the Office command bars (Microsoft.Office.Core), part of the Outlook host stand-in:
 * the bars, their controls, buttons that raise Click, popups that hold more controls, and the
 * COMAddIn object a host hands to an add-in. Plain managed objects, not COM objects. Every change
 * raises CommandBars.Changed so that the stand-in Outlook window can draw the bars again. Events
 * reach each handler as Office's COM events do: what a handler throws is written to the console
 * and the host goes on.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Microsoft.Office.Interop.Outlook")]

namespace Microsoft.Office.Core
{
    public enum MsoControlType
    {
        msoControlCustom = 0,
        msoControlButton = 1,
        msoControlEdit = 2,
        msoControlDropdown = 3,
        msoControlComboBox = 4,
        msoControlPopup = 10
    }

    public enum MsoButtonStyle
    {
        msoButtonAutomatic = 0,
        msoButtonIcon = 1,
        msoButtonCaption = 2,
        msoButtonIconAndCaption = 3,
        msoButtonIconAndWrapCaption = 7,
        msoButtonIconAndCaptionBelow = 11,
        msoButtonWrapCaption = 14,
        msoButtonIconAndWrapCaptionBelow = 15
    }

    public enum MsoButtonState
    {
        msoButtonUp = 0,
        msoButtonDown = -1,
        msoButtonMixed = 2
    }

    public enum MsoBarPosition
    {
        msoBarLeft = 0,
        msoBarTop = 1,
        msoBarRight = 2,
        msoBarBottom = 3,
        msoBarFloating = 4,
        msoBarPopup = 5,
        msoBarMenuBar = 6
    }

    public enum MsoBarType
    {
        msoBarTypeNormal = 0,
        msoBarTypeMenuBar = 1,
        msoBarTypePopup = 2
    }

    public delegate void _CommandBarButtonEvents_ClickEventHandler(CommandBarButton Ctrl, ref bool CancelDefault);

    /// <summary>
    /// The bars of one window. The indexer takes a bar's name or its 1-based position and throws
    /// when there is none, as Office does.
    /// </summary>
    public class CommandBars : IEnumerable
    {
        private readonly List<CommandBar> m_bars = new List<CommandBar>();

        /// <summary>
        /// Raised after any bar or control of this set changes (stand-in only: the host redraws).
        /// </summary>
        public event EventHandler Changed;

        public int Count
        {
            get { return m_bars.Count; }
        }

        public CommandBar this[object Index]
        {
            get
            {
                if (Index is int)
                {
                    return m_bars[(int)Index - 1];
                }
                foreach (CommandBar bar in m_bars)
                {
                    if (string.Equals(bar.Name, Convert.ToString(Index), StringComparison.OrdinalIgnoreCase))
                    {
                        return bar;
                    }
                }
                throw new ArgumentException("No command bar named " + Index + ".");
            }
        }

        public CommandBar ActiveMenuBar
        {
            get
            {
                foreach (CommandBar bar in m_bars)
                {
                    if (bar.Type == MsoBarType.msoBarTypeMenuBar)
                    {
                        return bar;
                    }
                }
                return null;
            }
        }

        public CommandBar Add(object Name, object Position, object MenuBar, object Temporary)
        {
            CommandBar bar = new CommandBar(this, Name is string ? (string)Name : "Custom " + (m_bars.Count + 1),
                MenuBar is bool && (bool)MenuBar ? MsoBarType.msoBarTypeMenuBar : MsoBarType.msoBarTypeNormal);
            m_bars.Add(bar);
            OnChanged();
            return bar;
        }

        /// <summary>
        /// The first control on any bar (popups included) whose Id or Tag matches the given one.
        /// </summary>
        public CommandBarControl FindControl(object Type, object Id, object Tag, object Visible)
        {
            foreach (CommandBar bar in m_bars)
            {
                CommandBarControl found = bar.Controls.Find(Id, Tag);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        public IEnumerator GetEnumerator()
        {
            return m_bars.ToArray().GetEnumerator();
        }

        internal void Remove(CommandBar bar)
        {
            m_bars.Remove(bar);
            OnChanged();
        }

        internal void OnChanged()
        {
            if (Changed != null)
            {
                Changed(this, EventArgs.Empty);
            }
        }
    }

    public class CommandBar
    {
        private readonly CommandBars m_owner;
        private readonly CommandBarControls m_controls;
        private bool m_visible = true;

        internal CommandBar(CommandBars owner, string name, MsoBarType type)
        {
            m_owner = owner;
            Name = name;
            Type = type;
            m_controls = new CommandBarControls(this);
        }

        public string Name { get; set; }

        public string NameLocal
        {
            get { return Name; }
            set { Name = value; }
        }

        public MsoBarType Type { get; private set; }

        public CommandBarControls Controls
        {
            get { return m_controls; }
        }

        public bool Visible
        {
            get { return m_visible; }
            set { m_visible = value; OnChanged(); }
        }

        public bool Enabled { get; set; } = true;

        public void Delete()
        {
            if (m_owner != null)
            {
                m_owner.Remove(this);
            }
        }

        /// <summary>
        /// The bar that holds the popup this bar belongs to, if any; changes are passed up to it.
        /// </summary>
        internal CommandBar ChangedOwner;

        internal void OnChanged()
        {
            if (m_owner != null)
            {
                m_owner.OnChanged();
            }
            else if (ChangedOwner != null)
            {
                ChangedOwner.OnChanged();
            }
        }
    }

    /// <summary>
    /// The controls of one bar or popup. The indexer takes a caption (an '&' accelerator is
    /// ignored) or a 1-based position, and throws when none matches.
    /// </summary>
    public class CommandBarControls : IEnumerable
    {
        private readonly CommandBar m_bar;
        private readonly List<CommandBarControl> m_controls = new List<CommandBarControl>();

        internal CommandBarControls(CommandBar bar)
        {
            m_bar = bar;
        }

        public int Count
        {
            get { return m_controls.Count; }
        }

        public CommandBarControl this[object Index]
        {
            get
            {
                if (Index is int)
                {
                    return m_controls[(int)Index - 1];
                }
                string caption = Convert.ToString(Index).Replace("&", "");
                foreach (CommandBarControl control in m_controls)
                {
                    if (control.Caption != null && string.Equals(control.Caption.Replace("&", ""), caption, StringComparison.OrdinalIgnoreCase))
                    {
                        return control;
                    }
                }
                throw new ArgumentException("No control with the caption " + Index + ".");
            }
        }

        /// <summary>
        /// Adds a button, or a popup for msoControlPopup, before the 1-based position Before (at
        /// the end when it is missing or past the end).
        /// </summary>
        public CommandBarControl Add(object Type, object Id, object Parameter, object Before, object Temporary)
        {
            CommandBarControl control;
            if (Type is MsoControlType && (MsoControlType)Type == MsoControlType.msoControlPopup)
            {
                control = new CommandBarPopup(m_bar);
            }
            else
            {
                control = new CommandBarButton(m_bar);
            }
            if (Id is int)
            {
                control.Id = (int)Id;
            }
            if (Parameter is string)
            {
                control.Parameter = (string)Parameter;
            }
            int index = Before is int ? (int)Before - 1 : m_controls.Count;
            m_controls.Insert(Math.Max(0, Math.Min(index, m_controls.Count)), control);
            m_bar.OnChanged();
            return control;
        }

        public IEnumerator GetEnumerator()
        {
            return m_controls.ToArray().GetEnumerator();
        }

        internal void Remove(CommandBarControl control)
        {
            m_controls.Remove(control);
            m_bar.OnChanged();
        }

        internal CommandBarControl Find(object id, object tag)
        {
            foreach (CommandBarControl control in m_controls)
            {
                if ((id is int && control.Id == (int)id) || (tag is string && (string)tag == control.Tag))
                {
                    return control;
                }
                CommandBarPopup popup = control as CommandBarPopup;
                if (popup != null)
                {
                    CommandBarControl found = popup.Controls.Find(id, tag);
                    if (found != null)
                    {
                        return found;
                    }
                }
            }
            return null;
        }
    }

    public class CommandBarControl
    {
        private readonly CommandBar m_parent;
        private string m_caption;
        private bool m_visible = true;
        private bool m_enabled = true;
        private bool m_beginGroup;

        internal CommandBarControl(CommandBar parent)
        {
            m_parent = parent;
        }

        public CommandBar Parent
        {
            get { return m_parent; }
        }

        public int Id { get; set; } = 1;

        public string Tag { get; set; }

        public string Parameter { get; set; }

        public string TooltipText { get; set; }

        public string OnAction { get; set; }

        public string DescriptionText { get; set; }

        public string Caption
        {
            get { return m_caption; }
            set { m_caption = value; OnChanged(); }
        }

        public bool Visible
        {
            get { return m_visible; }
            set { m_visible = value; OnChanged(); }
        }

        public bool Enabled
        {
            get { return m_enabled; }
            set { m_enabled = value; OnChanged(); }
        }

        public bool BeginGroup
        {
            get { return m_beginGroup; }
            set { m_beginGroup = value; OnChanged(); }
        }

        public void Delete(object Temporary)
        {
            m_parent.Controls.Remove(this);
        }

        /// <summary>
        /// Runs the control as a click would.
        /// </summary>
        public virtual void Execute()
        {
        }

        internal void OnChanged()
        {
            m_parent.OnChanged();
        }
    }

    public class CommandBarButton : CommandBarControl
    {
        private MsoButtonStyle m_style;

        internal CommandBarButton(CommandBar parent) : base(parent)
        {
        }

        public event _CommandBarButtonEvents_ClickEventHandler Click;

        public MsoButtonStyle Style
        {
            get { return m_style; }
            set { m_style = value; OnChanged(); }
        }

        public MsoButtonState State { get; set; }

        public int FaceId { get; set; }

        public string ShortcutText { get; set; }

        public stdole.IPictureDisp Picture { get; set; }

        public stdole.IPictureDisp Mask { get; set; }

        /// <summary>
        /// Raises Click, as a user's click does.
        /// </summary>
        public override void Execute()
        {
            EventSinks.Raise(Click, this, false);
        }
    }

    /// <summary>
    /// Raises an event as Office and Outlook raise theirs into an add-in, one COM sink after the
    /// other: what a handler throws (or its method failing to load) fails that call alone, is
    /// written to the console, and the others are still called.
    /// </summary>
    internal static class EventSinks
    {
        /// <summary>Calls each handler with the arguments; a by-ref argument's value is left in them.</summary>
        internal static void Raise(Delegate handlers, params object[] args)
        {
            if (handlers == null)
            {
                return;
            }
            foreach (Delegate handler in handlers.GetInvocationList())
            {
                try
                {
                    handler.DynamicInvoke(args);
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine("An event handler failed: " + (ex is TargetInvocationException && ex.InnerException != null ? ex.InnerException : ex));
                }
            }
        }
    }

    public class CommandBarPopup : CommandBarControl
    {
        private readonly CommandBar m_commandBar;

        internal CommandBarPopup(CommandBar parent) : base(parent)
        {
            m_commandBar = new CommandBar(null, "", MsoBarType.msoBarTypePopup);
            m_commandBar.ChangedOwner = parent;
        }

        public CommandBar CommandBar
        {
            get { return m_commandBar; }
        }

        public CommandBarControls Controls
        {
            get { return m_commandBar.Controls; }
        }
    }

    /// <summary>
    /// The host's record of one COM add-in; it is handed to the add-in in OnConnection.
    /// </summary>
    public class COMAddIn
    {
        public COMAddIn(string progId, string description)
        {
            ProgId = progId;
            Description = description;
            Guid = "{" + System.Guid.NewGuid().ToString().ToUpper() + "}";
        }

        public string ProgId { get; private set; }

        public string Description { get; set; }

        public string Guid { get; private set; }

        public bool Connect { get; set; }

        public object Object { get; set; }
    }
}
