/*
 * Drives an RTF conversion. A text source is loaded from a stream or a string and wrapped in an
 * RtfLex, and then Parse pulls tokens until end of input. Each group start, group end, keyword,
 * control symbol and text token goes to the SARParser supplied at construction, between calls that
 * mark the document's start and end. One of the Load methods must run before Parse, because Parse
 * reads from the lexer they create.
 */
using System.IO;

namespace Garviria.OnCourse.Ink.Converters.RtfParser {
    //-------------------------------------------------------------------------
    //
    //  RtfReader.cs
    //
    //  Summary:
    //      Input stream parser for Microsoft Rich Text Format.
    //
    //-------------------------------------------------------------------------
    internal class RtfReader {
        /// <summary>
        /// Starts with no input; the lexer exists only after LoadRtfFile or LoadRtfText.
        /// </summary>
        public RtfReader(SARParser reader) {
            this.lex = null;
            this.tok = null;
            this.rtf = null;
            this.reader = reader;
        }
        
        //-------------------------------------------------------------------------
        //  Summary:
        //      Opens a reader on an RTF input stream and creates an RtfLex lexical
        //      analyzer that reads from it.
        //  Input:
        //      stream - Stream holding the rtf data.
        //  Return:
        //      0 on success. A negative value on failure.
        //-------------------------------------------------------------------------
        public int LoadRtfFile(Stream stream) {
            // No step here sets a failure code, so the result is always 0.
            int ret = 0;

            // open a reader on the RTF input stream.
            rtf = new System.IO.StreamReader(stream);

            // create the lexical analyzer that reads from the input stream.
            lex = new RtfLex((System.IO.StreamReader)rtf);
       
            return(ret);
        }

        /// <summary>
        /// Same as LoadRtfFile but reads the RTF from a string; it always returns 0.
        /// </summary>
        public int LoadRtfText(string text) {
            int ret = 0;

            rtf = new StringReader(text);

            lex = new RtfLex((StringReader)rtf);
            
            return ret;
        }

        //-------------------------------------------------------------------------
        //  Summary:
        //      Parses an RTF input stream and calls routines in SARParser for each
        //      token's type (keyword, control, text, etc.).
        //  Return:
        //      0 on success. A negative value on failure.
        //-------------------------------------------------------------------------
        public int Parse() {
            // Stays 0 unless a token of an unhandled type appears; the loop still continues after
            // that, and the end of the document is still reported.
            int ret = 0;

            // tell the converter class that we are about to start parsing an RTF
            // input stream.
            reader.StartRtfDocument();

            // loop through all tokens found in the RTF input stream (until EOF).
            for(tok=lex.nextToken(); (tok.type!=TOKEN_TYPE.EOF); tok=lex.nextToken()) {
                // find out which type of token we have, and process it accordingly.
                switch(tok.type) {
                case TOKEN_TYPE.GROUP_START:
                    // tell the converter class that we have entered another
                    // group (via an open brace).
                    reader.StartRtfGroup();
                    break;

                case TOKEN_TYPE.GROUP_END:
                    // tell the converter class that we have exited a group.
                    reader.EndRtfGroup();
                    break;

                case TOKEN_TYPE.KEYWORD:
                    // pass all keywords to the converter class for processing.
                    reader.RtfKeyword( tok.key, tok.hasParam, tok.param );
                    break;

                case TOKEN_TYPE.CONTROL:
                    // pass all control symbols to the converter class.
                    reader.RtfControl( tok.key, tok.hasParam, tok.param );
                    break;

                case TOKEN_TYPE.TEXT:
                    // pass all raw data characters to the converter class for
                    // processing.
                    reader.RtfText( tok.key );
                    break;

                default:
                    // handle errors: should never get here unless there is an
                    // error in the implementation of this reader.
                    ret=-1;
                    break;
                } // switch
            } // for

            // tell the converter class that we are at the end of the document
            // and that we are done parsing.
            reader.EndRtfDocument();

            return(ret);
        }

        //
        // data members
        //
        private TextReader rtf;   // rtf input to be read from by lexer
        private RtfLex lex;       // lexical analyzer for rtf input
        private RtfToken tok;     // current token being processed
        private SARParser reader; // converter class passed in as a parameter
    }
}
