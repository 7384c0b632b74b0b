/*
 * Steps through an array of recognised text pieces and exposes each piece's text and rectangle as
 * the current token.
 */
using System;
using System.Collections;
using System.Drawing;

namespace Garviria.OnCourse.Ink
{
	internal class EmfImageTokenizer : IBinderTokenizer 
	{
		private TextAndRect[] fTerms;
		private int fIndex;

		public EmfImageTokenizer(TextAndRect[] terms) 
		{
			fTerms = terms;
			// Starts at -1 so that the first MoveNext lands on index 0. Reading Token before that
			// call fails.
			fIndex = -1;
		}

		public String Token 
		{
			get { return fTerms[fIndex].Text; }
		}

		string[] ITokenizer.Alternates() { return null; }

		object IEnumerator.Current 
		{
			get { return Token; }
		}

		public Rectangle BoundingBox 
		{
			get { return fTerms[fIndex].Rect; }
		}

		void IEnumerator.Reset()
		{
			fIndex = -1;
		}

		public bool MoveNext() 
		{
			fIndex++;
			return fIndex < fTerms.Length;
		}
	}
}
