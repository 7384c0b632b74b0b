/*
 * Holds one marker flag's settings: a Guid naming its kind, icon indexes for the unchecked and
 * checked states, a checked state, and foreground and background colours. The static Guids name
 * the five standard kinds that Type can be set to.
 */
using System;
using System.Drawing;

namespace Garviria.Common
{
	public class Flag
	{
		/// <summary>
		/// Leaves Type as Guid.Empty, both colours as Color.Empty, Checked false and both icon
		/// indexes at -1.
		/// </summary>
		public Flag() {}

		public Flag(Guid type, int iconIndex, int checkedIconIndex, bool check, Color foreColor, Color backColor)		
		{
			this.fType = type;
			this.fIconIndex = iconIndex;
			this.fCheckedIconIndex = checkedIconIndex;
			this.fChecked = check;
			this.fForeColor = foreColor;
			this.fBackColor = backColor;
		}

		#region Private Variables

		Guid fType;
		bool fChecked;
		Color fForeColor;
		Color fBackColor;
		/// <summary>
		/// -1 stands for no icon and stays unless a constructor or setter replaces it.
		/// </summary>
		int fIconIndex = -1;
		int fCheckedIconIndex = -1;

		#endregion

		#region Public Variables

		public Guid Type
		{
			get { return fType; }
			set { fType = value; }
		}

      public int IconIndex
		{
			get { return fIconIndex; }
			set { fIconIndex = value; }
		}

 		public int CheckedIconIndex
		{
			get { return fCheckedIconIndex; }
			set { fCheckedIconIndex = value; }
 		}

		public bool Checked
		{
			get { return fChecked; }
			set { fChecked = value; }
		}

		public Color ForeColor
		{
			get { return fForeColor; }
			set { fForeColor = value; }
		}

		public Color BackColor
		{
			get { return fBackColor; }
			set { fBackColor = value; }
		}

		#endregion

		#region Flags

		/// <summary>
		/// Readonly and fixed, so each kind keeps the same identity across runs.
		/// </summary>
		public static readonly Guid ToDo = new Guid("{8406B8EF-F120-47D3-8323-A120899FB1A8}");
		public static readonly Guid Important = new Guid("{EADA5555-B75C-4512-818E-962DBE3AEABE}");
		public static readonly Guid Question = new Guid("{BB055516-7E55-4E52-8EC5-83CA8B1307E0}");
		public static readonly Guid RememberForLater = new Guid("{C42D0D65-F785-48B4-934B-84F8AA7CFAE2}");
		public static readonly Guid Definition = new Guid("{AA5B40AB-FEAA-43A0-8843-B90D5E8A4341}");
		#endregion

	}
}
