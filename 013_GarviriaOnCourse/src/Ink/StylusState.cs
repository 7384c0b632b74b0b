/*
 * Holds the current stylus mode and the last non-temporary one, so a temporary mode can be undone
 * with RestoreLastPermanentMode. ModeChanging fires before every assignment and ModeChanged after
 * it, even when the same mode is assigned again.
 */
using System;

namespace Garviria.OnCourse.Ink
{
	public class StylusState
	{
		private StylusMode fMode;
		private StylusMode fLastPermanentMode;
		private EraserMode fEraserMode;

		public StylusState()
		{
			Init();
		}

		public void RestoreLastPermanentMode()
		{
			// When the current mode is permanent, nothing changes and no event fires.
			if (fMode.Temporary && (fMode != fLastPermanentMode))
			{
				OnModeChanging(new EventArgs());
				fMode = fLastPermanentMode;
				OnModeChanged(new EventArgs());
			}
		}

		public StylusMode StylusMode
		{
			get
			{
				return fMode;
			}
			set
			{
				OnModeChanging(new EventArgs());
				fMode = value;
				if (!fMode.Temporary)
				{
					fLastPermanentMode = fMode;
				}
				// The most recent eraser mode is kept, so the eraser setting survives switching to
				// other modes.
				if (fMode is EraserMode)
				{
					fEraserMode = fMode as EraserMode;
				}
				OnModeChanged(new EventArgs());
			}
		}

		public EraserMode EraserMode
		{
			get
			{
				return fEraserMode;
			}
			set
			{
				fEraserMode = value;
			}
		}

		public event EventHandler ModeChanging;
		public event EventHandler ModeChanged;

		protected virtual void OnModeChanging(EventArgs e)
		{
			if (ModeChanging != null)
			{
				ModeChanging(this, e);
			}
		}

		protected virtual void OnModeChanged(EventArgs e)
		{
			if (ModeChanged != null)
			{
				ModeChanged(this, e);
			}
		}

		private void Init()
		{
			fMode = new PenMode();
			fLastPermanentMode = fMode;
			fEraserMode = new EraserMode();
		}
	}
}
