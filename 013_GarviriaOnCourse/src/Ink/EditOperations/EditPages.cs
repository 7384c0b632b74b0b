/*
 * Inserts, deletes and pastes whole pages of a Scribble's document as one undoable step, and
 * writes pages to XML. Insert, Delete or Paste fills fPages, a SortedList from page index to Page.
 * fInsert decides whether Redo inserts and Undo deletes, or the reverse, and fSelect makes an
 * insert return the inserted pages as the new selection. Copy wraps the sorted selected pages in
 * PageData. Paste reads the PageData XML back, loading stationeries first and then the pages that
 * use them.
 */
using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;
using System.Xml;

namespace Garviria.OnCourse.Ink.EditOperations
{
	internal class EditPages:EditOperation
	{
		private Scribble fScribble;
		private ScribbleSelection fSelection;
		private Page fCursorPage;

		/// <summary>
		/// Keys are positions in the document's page list; the SortedList keeps them in ascending
		/// order, which both InsertPages and DeletePages rely on.
		/// </summary>
		private SortedList fPages=new SortedList();
		private bool fInsert=false;
		private bool fSelect=false;
		/// <summary>
		/// Set when a delete removes every page; a blank page then takes their place, and
		/// InsertPages removes it again.
		/// </summary>
		private bool fAllPages=false;

		public EditPages(Scribble scribble):base(scribble) { fScribble=scribble; }

		public override Selection Undo (Selection selection)
		{
			if (fInsert)
				return DeletePages();
			else
				return InsertPages();
		}

		public override Selection Redo (Selection selection)
		{
			if (fInsert)
				return InsertPages();
			else
				return DeletePages();
		}

		public Selection Insert(Selection selection, int beginIndex, Page[] pages)
		{
			fSelection=selection as ScribbleSelection;
			// pages must not be empty; the first page becomes the caret page, and the pages are
			// keyed beginIndex, beginIndex+1 and so on.
			fCursorPage=pages[0];
			fInsert=true;
			fSelect=false;
			for(int i=0; i<pages.Length; ++i)
				fPages.Add(beginIndex+i, pages[i]);
			return InsertPages();
		}

		public Selection Delete(Selection selection)
		{
			// Only page selections can be deleted; any other selection is returned unchanged and
			// nothing is recorded.
			if(!(selection is PageSelection))
				return selection;

			fSelection=selection as ScribbleSelection;
			PageSelection pageSelection=selection as PageSelection;
			
			//Find the first unselected page after the first selected page
			int nextPageIndex=fScribble.Document.Pages.IndexOf(pageSelection[0]) + 1;
			while (nextPageIndex < fScribble.Document.Pages.Count)
			{
				Page page=fScribble.Document.Pages[nextPageIndex];
				bool found=false;
				foreach(Page pageTest in pageSelection)
				{
					if(page==pageTest)
					{
						found=true;
						break;
					}
				}
				if(!found)
					break;
				++nextPageIndex;
			}

			fCursorPage=null;
			if(nextPageIndex<fScribble.Document.Pages.Count)
				fCursorPage=fScribble.Document.Pages[nextPageIndex];
			fInsert=false;
			fSelect=false;

			//Place the pages in the deletion queue
			foreach(object oPage in pageSelection)
			{
				Page page=(Page)oPage;
				// The key is the page's current index; SortedList.Add throws if the same page is
				// listed twice.
				fPages.Add(fScribble.Document.Pages.IndexOf(page), page);
			}

			if(fPages.Count==fScribble.Document.Pages.Count)
				fAllPages=true;

			return DeletePages();
		}

		public Selection Paste (Selection selection, System.Windows.Forms.IDataObject data)
		{
			if (!CanPaste(data))
				return selection;

			fSelection=selection as ScribbleSelection;
			// Pasted pages are keyed from the caret page's index, so they are placed before it.
			int index=fScribble.Document.Pages.IndexOf(fSelection.CursorPage);

			if (data.GetDataPresent(PageData.ClipboardFormat.Name))
			{
				TextReader reader=new StringReader((string)data.GetData(PageData.ClipboardFormat.Name));
				LoadPagesFromXmlStream(index, reader);
			}

			// If the XML held no pages, nothing is recorded and the selection is returned
			// unchanged.
			if(fPages.Count==0)
				return selection;
			
			fInsert=true;
			fSelect=true;
			fCursorPage=fPages.GetByIndex(0) as Page;
			return InsertPages();
		}

		public static bool CanPaste(System.Windows.Forms.IDataObject data)
		{
			return data.GetDataPresent(PageData.ClipboardFormat.Name);    
		}

		public static System.Windows.Forms.IDataObject Copy(Selection selection)
		{
			ArrayList list=new ArrayList((ICollection)(selection as PageSelection));
			list.Sort();
			return new PageData(list.ToArray(typeof(Page)) as Page[]);
		}

		/// <summary>
		/// Inserting in ascending key order makes each key the page's final index: inserting P at 1
		/// and then Q at 3 into [A,B,C] gives [A,P,B,Q,C].
		/// </summary>
		private Selection InsertPages()
		{
			//Delete implied blank page
			if(fAllPages)
				fScribble.Document.Pages.RemoveAt(0);

			//Insert pages and invalidate
			for(int i=0; i<fPages.Count; ++i)
			{
				int index=(int)fPages.GetKey(i);
				// fPages[index] looks the page up by key, which here returns the same page as
				// GetByIndex(i).
				fScribble.Document.Pages.Insert(index, fPages[index] as Page);
			}
			fScribble.Invalidate();
			fScribble.InternalChanged();

			//Create selection
			if(fInsert)
			{
				if(fSelect)
				{
					ArrayList list=new ArrayList();
					list.AddRange(fPages.Values);
					return PageSelection.CreateSelection(fCursorPage, list.ToArray(typeof(Page)) as Page[]);
				}
				else
					return ScribbleSelection.CreateSelection(fCursorPage, fScribble.DefaultCaretPosition(fCursorPage));
			}
			else
			{
				return fSelection;
			}
		}

		private Selection DeletePages()
		{
			//Delete pages and invalidate
			for(int i=fPages.Count-1; i>=0; --i)
				fScribble.Document.Pages.RemoveAt((int)fPages.GetKey(i));

			//Insert implied blank page
			if(fAllPages)
			{
				// The blank page reuses the stationery of the first removed page.
				Page newPage=new Page(fScribble.Document, (fPages.GetByIndex(0) as Page).Stationery);
				fScribble.Document.Pages.Insert(0, newPage);
			}

			fScribble.Invalidate();
			fScribble.InternalChanged();

			//Create selection
			if(!fInsert)
			{
				if(fCursorPage==null)
				{
					Page page=fScribble.Document.Pages[fScribble.Document.Pages.Count-1];
					return ScribbleSelection.CreateSelection(page, fScribble.DefaultCaretPosition(page));
				}
				else
				{
					return ScribbleSelection.CreateSelection(fCursorPage, fScribble.DefaultCaretPosition(fCursorPage));
				}
			}
			else
			{
				return fSelection;
			}
		}
	
		internal static void SerializePages(TextWriter writer, Page[] pages)
		{
			// Background analysis is waited for first, and the document lock is held while
			// writing. Each distinct stationery is written once, before any page, and every page's
			// Save receives that list.
			pages[0].Document.WaitForBackgroundAnalysis();
			lock(pages[0].Document)
			{
				XmlTextWriter xmlWriter=new XmlTextWriter(writer);
				xmlWriter.Formatting=Formatting.Indented;

				//Produce the pages xml.  A list of pages starts the process. The most important re-useable
				//part are the stationeries.
				xmlWriter.WriteStartElement("pages");
				xmlWriter.WriteAttributeString("xmlns", "http://www.inknotes.example/namespace/ink");
				xmlWriter.WriteAttributeString("version", "1.0");
		
				//Cull and save the stationeries
				ArrayList stationeries=new ArrayList();
				for(int i=0; i<pages.Length; ++i)
				{
					Page page=pages[i];
					if(!stationeries.Contains(page.Stationery))
						stationeries.Add(page.Stationery);
				}

				xmlWriter.WriteStartElement("stationeries");
				foreach(Stationery stationery in stationeries)
				{
					stationery.Save(xmlWriter);
				}
				xmlWriter.WriteEndElement();
			
				//Save the pages
				for(int i=0; i<pages.Length; ++i)
				{
					Page page=pages[i];
					page.Save(xmlWriter, stationeries);
				}

				//end source tag
				xmlWriter.WriteEndElement();
				xmlWriter.Flush();
			}
		}

		private void LoadPagesFromXmlStream(int beginIndex, TextReader reader)
		{
			XmlTextReader xmlReader=new XmlTextReader(reader);
			// With no resolver, no external entities or DTDs are fetched.
			xmlReader.XmlResolver=null;
			xmlReader.MoveToContent();
			// An empty root, or one not named "pages", loads nothing and leaves fPages empty.
			if(!xmlReader.IsEmptyElement && xmlReader.Name=="pages")
			{
				xmlReader.Read();
				ArrayList stationeries=new ArrayList();
				// Each pass either reads a whole known element or skips a node, and the loop ends
				// at the closing tag of "pages".
				while(xmlReader.NodeType!=XmlNodeType.EndElement)
				{
					if(xmlReader.NodeType==XmlNodeType.Element)
					{
						switch(xmlReader.Name)
						{
							case "stationeries":
								if(xmlReader.IsEmptyElement)
								{
									xmlReader.Read();
									break;
								}

								xmlReader.Read();
								while(xmlReader.NodeType!=XmlNodeType.EndElement)
								{
									if (xmlReader.NodeType==XmlNodeType.Element)
									{
										switch(xmlReader.Name)
										{
											case "stationery":
												// Stationeries are added in document order, so
												// Page.Load sees only the ones read before that
												// page.
												Stationery stationery=new Stationery();
												stationery.Load(xmlReader);
												stationeries.Add(stationery);
												break;

											default:
												xmlReader.Skip();
												break;
										}
									}
									else
									{
										xmlReader.Skip();
									}
								}
								xmlReader.Read();
								break;

							case "page":
								Page page=new Page(fScribble.Document);
								page.Load(xmlReader, stationeries);
								// beginIndex++ gives the pages consecutive positions in the order
								// they appear in the XML.
								fPages.Add(beginIndex++, page);
								break;

							default:
								xmlReader.Skip();
								break;
						}
					}
					else
					{
						xmlReader.Skip();
					}
				}
			}
		}
	}
}
