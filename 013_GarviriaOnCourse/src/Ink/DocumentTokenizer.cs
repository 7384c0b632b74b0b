/*
 * Lists every word of a document one token at a time for search, using a queue of pending work.
 * The queue holds enumerators and literal strings. MoveNext advances the enumerator at the head,
 * appends child enumerators and tokenizers for pages and elements at the tail, and returns strings
 * as tokens when they reach the head. A marker string is queued after each page's binder, HTML
 * part, text element and ink paragraph, and it comes out as a token once that source is used up,
 * so consumers can tell where one chunk ends. Recognized ink words yield their top alternate, and
 * Alternates exposes all of them for the current token.
 */
using System.Collections;
using System.Globalization;
using I = Microsoft.Ink;

namespace Garviria.OnCourse.Ink
{
    public class DocumentTokenizer 
        : ITokenizer
    {
				Document fDocument;
        Queue fQueue;
        string fToken;
				Alternates fAlternates;

        internal DocumentTokenizer( Document document )
        {
						fDocument = document;
            fQueue = new Queue();
						// Pages.GetEnumerator walks a copy, so pages added after this point are
						// not listed.
						lock ( fDocument )
                fQueue.Enqueue( fDocument.Pages.GetEnumerator() );
            fToken = string.Empty;
						fAlternates = null;
        }

        public string Token 
        {
            get { return fToken; }
        }

				public string[] Alternates()
				{
				  // Returns the texts of every recognizer alternate for the current token in
				  // stored order, or null when the token did not come from ink.
				  if ( fAlternates != null )
					{
						string[] aString = new string[ fAlternates.Count ];
						for ( int i = 0; i < aString.Length; i++ )
							aString[ i ] = fAlternates[ i ].Text;
						return aString;
					}
						
					return null;
				}

        #region IEnumerator Members

        object IEnumerator.Current
        {
            get { return Token; }
        }

        public bool MoveNext() 
        {
						// Cleared first so alternates from an earlier ink word never attach to a
						// text or HTML token.
						fAlternates = null;
            lock ( fDocument )
            {
                while ( fQueue.Count > 0 )
                {
                    // A string at the head is either a chunk marker or a token queued earlier; it
                    // is removed and returned.
                    if ( fQueue.Peek() is string )
                    {
                        fToken = (string)fQueue.Dequeue();
                        return true;
                    }
                
                    // The head enumerator stays in place until it is exhausted, and everything it
                    // spawns goes to the tail, so all pages are expanded before any page's content
                    // is read.
                    IEnumerator e = (IEnumerator)fQueue.Peek();
                    if ( e.MoveNext() )
                    {
                        if ( e.Current is Page )
                        {
                            Page p = (Page) e.Current;
                            if ( p.IBinder != null )
                            {
                                fQueue.Enqueue( p.IBinder.GetTokenizer());
                                fQueue.Enqueue("{<#@_CHUNK_@#>}");
                            }
                            if ( p.WebParts != null )
                            {
                              foreach ( WebPart webPart in p.WebParts )
                                if ( string.Compare( webPart.ContentType, 0, "text/html", 0, 9, true,  CultureInfo.InvariantCulture ) == 0 &&
                                     ( string.Compare( webPart.ContentTransferEncoding, "utf-8", true, CultureInfo.InvariantCulture ) == 0 ||
                                       string.Compare( webPart.ContentTransferEncoding, "Windows-1252", true, CultureInfo.InvariantCulture ) == 0 ) )
                                {
                                    fQueue.Enqueue( new HtmlTokenizer( webPart.Data ) );
                                    fQueue.Enqueue("{<#@_CHUNK_@#>}");
                                }
                            }
                            fQueue.Enqueue( p.DrawElements.GetEnumerator() );
                            fQueue.Enqueue( p.InkElements.GetEnumerator() );
                        }
                        else if ( e.Current is Element )
                        {
                            if ( e.Current is TextElement )
                            {
                                fQueue.Enqueue( new TextTokenizer( ( e.Current as TextElement ).GetRawText() ) );
                                fQueue.Enqueue("{<#@_CHUNK_@#>}");
                            }
                            else if ( e.Current is InkParagraphElement )
                            {
                                fQueue.Enqueue( ( e.Current as Element ).Elements.GetEnumerator() );
                                fQueue.Enqueue("{<#@_CHUNK_@#>}");
                            }
                            else if ( e.Current is InkWordElement )
                            {
                                InkWordElement inkWord = (InkWordElement) e.Current;
                                // Ink words with no alternates produce no token, and the loop
                                // moves on to the next item.
                                if ( inkWord.Alternates.Count > 0 )
                                {
                                    fToken = inkWord.Alternates[0].Text;
										                fAlternates = inkWord.Alternates;
                                    return true;
                                }
                            }
                            else if ( e.Current is InkDrawingElement )
                            {
                                InkDrawingElement inkDrawing = (InkDrawingElement) e.Current;
                                if ( inkDrawing.Alternates != null && inkDrawing.Alternates.Count > 0 )
                                {
                                    fToken = inkDrawing.Alternates[0].Text;
										                fAlternates = inkDrawing.Alternates;
                                    return true;
                                }
                            }
                            else
                                fQueue.Enqueue( ( e.Current as Element ).Elements.GetEnumerator() );
                        }
                        else if ( e.Current is string )
                        {
                            fToken = (string)e.Current;
                            return true;
                        }
                    }
                    else
                        fQueue.Dequeue();
                }
            }
            return false;
        }

        void IEnumerator.Reset()
        {
            // Rebuilds the queue from the document's current pages and clears the token and
            // alternates, so the walk starts over.
            fQueue.Clear();
						lock ( fDocument )
                fQueue.Enqueue( fDocument.Pages.GetEnumerator() );
            fToken = string.Empty;
						fAlternates = null;
        }

        #endregion
    }
}
