/*
 * Turns an HTML string into a stream of nodes that callers pull one at a time with Read, then
 * inspect through NodeType, String, Char, Attributes and the position properties. Markup, comments
 * and the document type each arrive as one node, while text arrives one character per node, with
 * entities decoded. After a script or style start tag, the reader keeps a text mode that reports
 * each raw character as a Script or Style node until the matching end tag. Line and column
 * tracking happens only in the single-character Advance. Two static helpers use this: GetPlainText
 * drives a reader to build condensed text, and DetectEncoding guesses between code page 1252 and
 * UTF-8 from a header and the raw bytes.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Globalization;

namespace Garviria.OnCourse.Web {

    /// <summary>
    /// HTML-aware pull parser.
    /// </summary>
    public class HtmlReader {

        #region Constructors

        /// <summary>
        /// Instantiates a new HTML reader with the specified HTML source.
        /// </summary>
        /// <param name="source"></param>
        public HtmlReader(string source) {
            // The source must not be null, because Eof reads its Length on every Read.
            fSource = source;

            fIndex = 0;
            fNodeIndex = 0;
            fLineNumber = 0;
            fLineIndex = 0;
            fNodeType = HtmlNodeType.None;
            fString = null;
            fChar = '\0';
            fAttributes = new HtmlAttributes();
            // Text mode is the normal state; only ParseElement moves it to Script or Style, and
            // only the matching end tag in Read moves it back.
            fTextType = HtmlNodeType.Text;
            fEmptyElement = false;
            fLineBreakPending = false;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets whether or not the reader has reached the end of the source HTML.
        /// </summary>
        public bool Eof {
            // Advance(int) can move the index past the end, so this uses >= rather than ==, and
            // Read still stops.
            get { return fIndex >= fSource.Length; }
        }

        /// <summary>
        /// Gets typeof node that the reader is currently on.
        /// </summary>
        public HtmlNodeType NodeType {
            // This holds the previous node's type until Read assigns a new one; Read does not
            // reset it.
            get { return fNodeType; }
        }

        /// <summary>
        /// Gets the current node as a string. Length greater than zero if NodeType is
        /// one of: Element, EndElement, Text, Whitespace, Entity, Comment, Script, or Style.
        /// </summary>
        public string String {
            // Null for plain text characters, because Read clears it before each node and only
            // markup, entity and comment paths set it.
            get { return fString; }
        }

        /// <summary>
        /// Gets the current node as a char. Length of one if NodeType is one of Text,
        /// Whitespace, or Entity. Zero otherwise.
        /// </summary>
        public char Char {
            // Holds '\0' for markup nodes, because Read clears it before each node.
            get { return fChar; }
        }

        /// <summary>
        /// Gets the attributes of the current node, if any. Length greater than zero
        /// if NodeType is one of Element or EndElement.
        /// </summary>
        public HtmlAttributes Attributes {
            // Read builds a new collection for every node, so a list taken from an earlier node is
            // not changed by later reads.
            get { return fAttributes; }
        }

        /// <summary>
        /// Gets a value indicating whether the current node is an empty element, always
        /// false unless NodeType is Element.
        /// </summary>
        public bool IsEmptyElement {
            // Set only when ParseElement finds a '/' where an attribute would start, as in <img
            // src=a />.
            get { return fEmptyElement; }
        }

        /// <summary>
        /// Gets the start index of the current node source content.
        /// </summary>
        public int NodeIndex {
            // Equals the index at the moment Read began this node, so NodeIndex plus NodeLength is
            // where the next node starts.
            get { return fNodeIndex; }
        }

        /// <summary>
        /// Gets the length of the current node source content.
        /// </summary>
        public int NodeLength {
            // Measured after Read returns; for example, reading "&amp;" from index 0 leaves fIndex
            // at 5, so NodeLength is 5.
            get { return fIndex - fNodeIndex; }
        }

        /// <summary>
        /// Gets the current line number.
        /// </summary>
        public int LineNumber {
            // 1-based view of fLineNumber, which counts only line breaks consumed by the
            // single-character Advance.
            get { return fLineNumber + 1; }
        }

        /// <summary>
        /// Gets the current line position.
        /// </summary>
        public int LinePosition {
            // 1-based column of the next unread character; after "a\r\n" the line starts at index
            // 3, so index 3 gives column 1.
            get { return fIndex - fLineIndex + 1; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Reads the next HTML node, returning true if there was a node to read. Updates NodeType
        /// and the other properties based on the current node. 
        /// </summary>
        /// <returns>True if a node is ready to read or false if the end of the source HTML
        /// has been reached.</returns>
        public bool Read() {
            // The start is recorded before anything is consumed, so NodeIndex and NodeLength span
            // exactly the source text of this node.
            fNodeIndex = fIndex;
            fString = null;
            fChar = '\0';
            // Per-node state is cleared here, so properties never carry values left over from the
            // previous node.
            fAttributes = new HtmlAttributes();
            fEmptyElement = false;

            // The only false return; every other path consumes at least one character, so a Read
            // loop always ends.
            if (Eof) {
                return false;
            }

            // Dispatch on the first character: '<' may start markup, '&' may start an entity, and
            // anything else is one character of the current text mode.
            switch (fSource[fIndex]) {
            case '<':
                // "<!--" is treated as a comment even inside script or style, because this test
                // comes before the check of the text mode.
                if (GetChar(1) == '!') {
                    if (GetChar(2) == '-' && GetChar(3) == '-') {
                        ParseComment();
                    }
                    else if (fTextType == HtmlNodeType.Text
                        && string.Compare(
                            fSource,
                            fIndex + 2,
                            "DOCTYPE",
                            0,
                            7,
                            true,
                            System.Globalization.CultureInfo.InvariantCulture
                        ) == 0) {
                        fNodeType = HtmlNodeType.DocumentType;
                        // Skips the two characters "<!" plus the seven matched letters of DOCTYPE.
                        Advance(9);
                        while (!Eof && fSource[fIndex] != '>' && char.IsWhiteSpace(fSource[fIndex])) {
                            Advance();
                        }
                        // Collects everything up to '>' after the leading whitespace, so
                        // "<!DOCTYPE html>" gives String "html".
                        fString = string.Empty;
                        while (!Eof && fSource[fIndex] != '>') {
                            fString += Advance();
                        }
                        // Consumes the closing '>'; at the end of the source the single-character
                        // Advance returns '\0' without moving.
                        Advance();
                    }
                    else {
                        // An unmatched "<!" is reported as a single '<' character; the '!' arrives
                        // on the next Read.
                        fNodeType = fTextType;
                        fChar = Advance();
                    }
                }
                else if (fTextType == HtmlNodeType.Text) {
                    ParseElement();
                }
                else {
                    // The end tag is matched against the enum name, compared case-insensitively,
                    // so Script matches </script> and Style matches </style>.
                    string name = fTextType.ToString();
                    if (GetChar(1) == '/' &&
                        string.Compare(
                            fSource,
                            fIndex + 2,
                            name,
                            0,
                            name.Length,
                            true,
                            System.Globalization.CultureInfo.InvariantCulture
                        ) == 0 &&
                        (GetChar(2 + name.Length) == '>' || char.IsWhiteSpace(GetChar(2 + name.Length))) ) {
                        // The name must be followed by '>' or whitespace, so text such as
                        // "</scripts" stays inside the script text.
                        fNodeType = HtmlNodeType.EndElement;
                        Advance(2);
                        // Takes the name as written in the source, so "</SCRIPT>" gives String
                        // "SCRIPT".
                        fString = fSource.Substring(fIndex, name.Length);
                        Advance(fString.Length);
                        while (!Eof && fSource[fIndex] != '>') {
                            Advance();
                        }
                        Advance();
                        // Leaving script or style mode here is what makes the next '<' parse as
                        // markup again.
                        fTextType = HtmlNodeType.Text;
                    }
                    else {
                        // Any other '<' inside script or style is raw content and is reported as a
                        // one-character Script or Style node.
                        fNodeType = fTextType;
                        fChar = Advance();
                    }
                }
                break;
            case '&':
                if (fTextType == HtmlNodeType.Text) {
                    // GetEntity only looks ahead, so the index is moved below by the length of the
                    // matched source text.
                    Entity entity = GetEntity();
                    // A String longer than one character means a recognized entity; a lone "&"
                    // means no match.
                    if (entity.String.Length > 1) {
                        fNodeType = HtmlNodeType.Entity;
                        // Moves past the whole entity source, for example 6 characters for
                        // "&#x41;", leaving the decoded value in Char.
                        Advance(entity.String.Length);
                        fString = entity.String;
                        fChar = entity.Char;
                    }
                    else {
                        // An unrecognized '&' becomes an ordinary text character, and the
                        // characters after it are read as text on the following calls.
                        fNodeType = HtmlNodeType.Text;
                        Advance(1);
                        fChar = entity.Char;
                    }
                }
                else {
                    // Entities are not decoded inside script or style, so '&' there is raw
                    // content.
                    fNodeType = fTextType;
                    fChar = Advance();
                }
                break;
            default:
                // A plain character becomes one node whose type follows the text mode: Text,
                // Script or Style.
                fNodeType = fTextType;
                fChar = Advance();
                break;
            }

            return true;
        }

        /// <summary>
        /// Detects the encoding of a stream of bytes. Uses the specified content
        /// type header to determine the deafult character encoding and will attempt
        /// to detect the actual encoding if not specified.
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="contentType"></param>
        /// <returns></returns>
        public static Encoding DetectEncoding(System.IO.Stream stream, string contentType) {
            // Needs a seekable stream, because it reads Length and sets Position; the caller's
            // position is restored after the read.
            long restore = stream.Position;
            // The whole stream from the start is copied into memory, whatever position the caller
            // left it at.
            stream.Position = 0;
            byte[] buffer = new byte[stream.Length];
            stream.Read(buffer, 0, buffer.Length);
            stream.Position = restore;
            
            // Analysis runs over the full buffer; the stream overload adds only the buffering.
            return DetectEncoding(buffer, 0, buffer.Length, contentType);
        }

        /// <summary>
        /// Detects the encoding of a stream of bytes. The encoding is determined by
        /// attempting to detect known encodings based on header details and byte frequency
        /// analysis.
        /// </summary>
        /// <param name="data">The data to analyze.</param>
        /// <param name="offset">The offset in the value providing the start of data to analyze.</param>
        /// <param name="length">The length of the data to analyze.</param>
        /// <param name="contentType">The value of the HTTP header Content-Type.</param>
        /// <returns>The detected encoding.</returns>
        public static Encoding DetectEncoding(byte[] data, int offset, int length, string contentType) {
            // default to windows-1252 ...the most popular encoding for western sites
            Encoding encoding = Encoding.GetEncoding(1252);

            // use encoding specified by content type header, if defined
            if (System.Text.RegularExpressions.Regex.Match(
                    contentType,
                    @".*;\s*charset\s*\=\s*utf-8",
                    System.Text.RegularExpressions.RegexOptions.IgnoreCase).Success) {
                // The header is matched only when "charset=utf-8" follows a ';', ignoring case;
                // contentType must not be null for Regex.Match.
                encoding = Encoding.UTF8;
            }
            
            // analyze and compensate for byte-order markers
            int startIndex = offset;
            // Clamps the end to the array, so an offset plus length past the data scans only what
            // exists.
            int lengthIndex = Math.Min(offset + length, data.Length);
            if (lengthIndex - startIndex >= 3 &&
                data[startIndex] == 0xef &&
                data[startIndex + 1] == 0xbb &&
                data[startIndex + 2] == 0xbf) {
                // contains the sequence to specify UTF-8
                encoding = Encoding.UTF8;
                // Skipping the byte-order mark keeps its bytes out of the counts below.
                startIndex += 3;
            }

            // based on each byte, if this is a high bit character ...or if the previous byte
            // was a high bit character, then it's more likely to be utf-8
            int badEncoding = 0;
            // Counts byte pairs that fit UTF-8 multi-byte patterns against pairs that break them.
            int possibleEncoding = 0;
            // Starts one past startIndex so that each step looks at a pair: the previous byte b1
            // and the current byte b2.
            for (int index = startIndex + 1; index < lengthIndex; ++index) {
                byte b1 = data[index - 1];
                byte b2 = data[index];
                // b2 has the form 10xxxxxx, a continuation byte; it counts as fitting after a lead
                // byte 11xxxxxx and as breaking after an ASCII byte 0xxxxxxx.
                if ((b2 & 0xc0) == 0x80) {
                    if ((b1 & 0xc0) == 0xc0) {
                        ++possibleEncoding;
                    }
                    else if ((b1 & 0x80) == 0x00) {
                        ++badEncoding;
                    }
                }
                else if ((b1 & 0xc0) == 0xc0) {
                    // A lead byte 11xxxxxx followed by anything other than a continuation byte
                    // breaks the pattern; for example 0xE9 then 0x20 adds one bad pair.
                    ++badEncoding;
                }
            }

            // generally shifting for utf-8 ...take precedence if this is the case
            if (possibleEncoding >= badEncoding) {
                encoding = Encoding.UTF8;
            }

            return encoding;
        }

        /// <summary>
        /// Given an HTML content, extracts all plain-text content. 
        /// </summary>
        /// <param name="html">The HTML to analyze.</param>
        /// <returns>The plain-text content found in the HTML document with whitespace condensed and carriage returns marking line ends.</returns>
        public static string GetPlainText(string html) {
            // Walks the HTML with its own reader; script, style, comment, end tag and document
            // type nodes are dropped because no case handles them.
            StringBuilder text = new StringBuilder();
            HtmlReader reader = new HtmlReader(html);
            while(reader.Read()) {
                switch(reader.NodeType) {
                // record CRLF for content breaking elements
                case HtmlNodeType.Element:
                    // Element names are compared in lower case, so <BR> and <P> also add a line
                    // break; attributes are ignored.
                    switch(reader.String.ToLower(CultureInfo.InvariantCulture)) {
                    case "br":
                    case "p":
                        text.Append("\r\n");
                        break;
                    }
                    break;
                // raw text data
                case HtmlNodeType.Entity:
                case HtmlNodeType.Text:
                    // Entity nodes are handled like text, so decoded characters from entities are
                    // included.
                    if (char.IsWhiteSpace(reader.Char)) {
                        // Collapses whitespace runs to one space, and adds none right after an
                        // appended CRLF; leading whitespace still yields one space when the text
                        // is empty.
                        if (text.Length == 0 || !char.IsWhiteSpace(text[text.Length - 1])) {
                            text.Append(' ');
                        }
                    } else {
                        text.Append(reader.Char);
                    }
                    break;
                }
            }
            return text.ToString();
        }

        #endregion

        #region Implementation - Instance Variables

        /// <summary>
        /// The source HTML.
        /// </summary>
        string fSource;

        /// <summary>
        /// The current 0-based index into the source HTML.
        /// </summary>
        int fIndex;

        /// <summary>
        /// The 0-based index in the source HTML where the current node begins.
        /// </summary>
        int fNodeIndex;

        /// <summary>
        /// The 0-based line number in the source HTML where the current index is.
        /// </summary>
        int fLineNumber;

        /// <summary>
        /// The 0-based index of the start of the line containing the current index.
        /// </summary>
        int fLineIndex;

        /// <summary>
        /// The current node type.
        /// </summary>
        HtmlNodeType fNodeType;

        /// <summary>
        /// The current node value as a string.
        /// </summary>
        string fString;

        /// <summary>
        /// The current node value as a char.
        /// </summary>
        char fChar;

        /// <summary>
        /// The current node attributes.
        /// </summary>
        HtmlAttributes fAttributes;

        /// <summary>
        /// The current text type for simulating Script and Style child text nodes.
        /// </summary>
        HtmlNodeType fTextType;

        /// <summary>
        /// True if the current node is an empty element.
        /// </summary>
        bool fEmptyElement;

        /// <summary>
        /// True if HTML contained a line break that has not yet been advanced.
        /// </summary>
        bool fLineBreakPending;

        #endregion

        #region Implementation - Methods

        /// <summary>
        /// Gets the character at the current index without advancing it.
        /// </summary>
        /// <returns></returns>
        private char GetChar() {
            // Returns '\0' at or past the end, which callers read as a character that matches none
            // of their tests.
            if (fIndex < fSource.Length) {
                return fSource[fIndex];
            }
            return '\0';
        }

        /// <summary>
        /// Gets the character at the current index plus the specified offset without advancing it.
        /// </summary>
        /// <param name="offset"></param>
        /// <returns></returns>
        private char GetChar(int offset) {
            // Lookahead at any offset is bounds-checked, so tests such as GetChar(3) near the end
            // of the source never throw.
            int index = fIndex + offset;
            if (index >= 0 && index < fSource.Length) {
                return fSource[index];
            }
            return '\0';
        }

        /// <summary>
        /// Gets the current character and advances the index.
        /// </summary>
        /// <returns></returns>
        private char Advance() {
            // this section uses a custom line-tracking algorithm to fix some issues that the parser was
            // having with painfully long lines of HTML. it's still a little experimental ...but it's
            // definitively performing a lot better than doing it this way via string.Split()

            if (!fLineBreakPending) {
                // At the end of the source this returns '\0' and leaves the index unchanged, which
                // makes the trailing Advance calls in the parsers harmless.
                if (fIndex < fSource.Length) {
                    // For "\r\n" the first character only marks a pending break, so the pair
                    // counts as one line when its second character is consumed.
                    if (fSource[fIndex] == '\r') {
                        if (fIndex + 1 < fSource.Length && fSource[fIndex + 1] == '\n') {
                            fLineBreakPending = true;
                        } else {
                            // A lone '\r' ends a line at once; the new line starts at the next
                            // index.
                            ++fLineNumber;
                            fLineIndex = fIndex + 1;
                        }
                    } else if (fSource[fIndex] == '\n') {
                        // "\n\r" is also counted as one line break, using the same pending flag.
                        if (fIndex + 1 < fSource.Length && fSource[fIndex + 1] == '\r') {
                            fLineBreakPending = true;
                        } else {
                            ++fLineNumber;
                            fLineIndex = fIndex + 1;
                        }
                    }
                }
                else {
                    return '\0';
                }
            } else {
                // Second character of a two-character break: the line count rises here and the new
                // line starts right after this character.
                fLineBreakPending = false;
                ++fLineNumber;
                fLineIndex = fIndex + 1;
            }

            // Returns the current character and moves past it; this is the only place line
            // tracking runs.
            return fSource[fIndex++];
        }

        /// <summary>
        /// Advances the index ahead the specied amount.
        /// </summary>
        /// <param name="length"></param>
        private void Advance(int length) {
            // Moves the index without any line tracking; every caller skips only matched markup
            // such as "<!--", "-->" or "</", or entity text, none of which contains a line break.
            fIndex += length;
        }

        /// <summary>
        /// Advances the index, decoding an entity if encountered.
        /// </summary>
        /// <returns></returns>
        private char AdvanceWithEntity() {
            // Used for attribute values, so entities there are decoded in both quoted and unquoted
            // values.
            if (GetChar() == '&') {
                Entity entity = GetEntity();
                // An unrecognized '&' has a String of length 1, so this moves one character and
                // returns '&'; "&&" moves two and returns one '&'.
                Advance(entity.String.Length);
                return entity.Char;
            }
            return Advance();
        }

        /// <summary>
        /// Parses the current comment node, advancing the index.
        /// </summary>
        private void ParseComment() {
            // Called only after Read has seen "<!--"; String receives the text between the
            // markers, without them.
            fNodeType = HtmlNodeType.Comment;
            Advance(4);
            StringBuilder buffer = new StringBuilder();
            // Stops at the first "-->"; an unterminated comment takes the rest of the source.
            while (!Eof && (GetChar(0) != '-' || GetChar(1) != '-' || GetChar(2) != '>')) {
                buffer.Append(Advance());
            }
            fString = buffer.ToString();
            // Skips "-->"; at the end of the source this overshoots harmlessly because Eof uses
            // >=.
            Advance(3);
        }

        /// <summary>
        /// Parses the current element node, advancing the index.
        /// </summary>
        private void ParseElement() {

            // An end tag needs a letter right after "</"; anything else falls through to the
            // start-tag test or is treated as text.
            if (GetChar(1) == '/' && char.ToLower(GetChar(2), System.Globalization.CultureInfo.InvariantCulture) >= 'a' && char.ToLower(GetChar(2), System.Globalization.CultureInfo.InvariantCulture) <= 'z') {
                fNodeType = HtmlNodeType.EndElement;
                Advance(2);
                fString = new string(Advance(), 1);
                // The name runs to whitespace or '>', and the rest of the end tag, including any
                // attributes, is skipped without being stored.
                while (!Eof && fSource[fIndex] != '>' && !char.IsWhiteSpace(fSource[fIndex])) {
                    fString += Advance();
                }
                while (!Eof && fSource[fIndex] != '>') {
                    Advance();
                }
                Advance();
            }
            else if (char.ToLower(GetChar(1), System.Globalization.CultureInfo.InvariantCulture) >= 'a' && char.ToLower(GetChar(1), System.Globalization.CultureInfo.InvariantCulture) <= 'z') {
                fNodeType = HtmlNodeType.Element;
                Advance();
                // The first letter is taken before the loop, so String is never empty for an
                // element.
                fString = new string(Advance(), 1);
                while (!Eof && fSource[fIndex] != '>' && !char.IsWhiteSpace(fSource[fIndex])) {
                    fString += Advance();
                }
                while (!Eof && char.IsWhiteSpace(fSource[fIndex])) {
                    Advance();
                }
                while (!Eof && fSource[fIndex] != '>') {
                    // A '/' where an attribute name would begin marks the element as empty and
                    // skips everything else before '>'.
                    if (fSource[fIndex] == '/') {
                        fEmptyElement = true;
                        Advance();
                        while (!Eof && fSource[fIndex] != '>') {
                            Advance();
                        }
                        break;
                    }
                    else {
                        string name = string.Empty;
                        // An attribute name runs to '=', whitespace or '>', so "checked" alone
                        // yields a name with no value.
                        while (!Eof && fSource[fIndex] != '>' && fSource[fIndex] != '=' && !char.IsWhiteSpace(fSource[fIndex])) {
                            name += Advance();
                        }
                        while (!Eof && char.IsWhiteSpace(fSource[fIndex])) {
                            Advance();
                        }
                        // Value stays null when there is no '=' at all, and becomes an empty
                        // string when '=' is present, so callers can tell bare attributes from
                        // empty ones.
                        string val = null;
                        // QuoteChar stays '\0' for unquoted or missing values.
                        char quoteChar = '\0';
                        if (GetChar() == '=') {
                            Advance();
                            val = string.Empty;
                            while (!Eof && char.IsWhiteSpace(fSource[fIndex])) {
                                Advance();
                            }
                            if (GetChar() == '"' || GetChar() == '\'') {
                                quoteChar = Advance();
                                // A quoted value runs to the matching quote only, so the other
                                // quote character and '>' may appear inside it.
                                while (!Eof && fSource[fIndex] != quoteChar) {
                                    val += AdvanceWithEntity();
                                }
                                // Consumes the closing quote; an unterminated quote takes the rest
                                // of the source.
                                Advance();
                            }
                            else {
                                // An unquoted value ends at whitespace or '>'.
                                while (!Eof && fSource[fIndex] != '>' && !char.IsWhiteSpace(fSource[fIndex])) {
                                    val += AdvanceWithEntity();
                                }
                            }
                            while (!Eof && char.IsWhiteSpace(fSource[fIndex])) {
                                Advance();
                            }
                        }
                        fAttributes.Add(new HtmlAttribute(name, val, quoteChar));
                    }
                }
                // Consumes the '>' of the start tag before the text mode switches, so script
                // content starts with the next character.
                Advance();
                // Entering script or style mode makes Read report the following characters as raw
                // Script or Style nodes until the matching end tag.
                switch(fString.ToLower(CultureInfo.InvariantCulture)) {
                case "script":
                    fTextType = HtmlNodeType.Script;
                    break;
                case "style":
                    fTextType = HtmlNodeType.Style;
                    break;
                }
            }
            else {
                // Fallback for a '<' that starts no tag: it is reported as one Text character.
                fNodeType = HtmlNodeType.Text;
                fChar = Advance();
            }
        }

        /// <summary>
        /// Decodes and returns the current entity, without advancing the index.
        /// </summary>
        /// <returns></returns>
        private Entity GetEntity() {
            // translate entity to char value
            char c;
            // key collects the digits or letters after the prefix and then becomes the full source
            // text of the entity, so its length tells Read how far to advance.
            string key = string.Empty;
            int index;
            // '&' is the default value, used by every no-match return, so callers can emit the
            // ampersand itself.
            char val = '&';
            if (GetChar(1) == '&') {
                // A doubled ampersand becomes one entity two characters long that decodes to a
                // single '&'.
                return new Entity("&&", val);
            }

            // numeric entity
            if (GetChar(1) == '#') {

                // hex
                if (GetChar(2) == 'x' || GetChar(2) == 'X') {
                    // Takes at most 12 hex digits starting after "&#x", stopping at the first
                    // character that is not a digit or a letter A to F in either case.
                    for (index = 3; index < 15; ++index) {
                        c = GetChar(index);
                        if (!(char.IsDigit(c) || (c >= 0x41 && c <= 0x46) || (c >= 0x61 && c <= 0x66))) {
                            break;
                        }
                        key += c;
                    }
                    uint code;
                    if (key.Length > 0 && uint.TryParse(key, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out code)) {
                        // Code values below 256 are decoded as single bytes through code page
                        // 1252; larger values are cast straight to char.
                        if (code < 256) {
                            val = Encoding.GetEncoding(1252).GetString(new byte[] { (byte)code })[0];
                        } else {
                            // char is 16-bit ...strictly 32-bit unicode allowed by HTML 4.0. hopefully a
                            // powered-down subset is okay, because we still handle this as utf-8... ?
                            val = (char)code;
                        }
                        // Rebuilds the consumed text from the three source prefix characters,
                        // keeping the case of the x: "&#x41;" gives "&#x41" and then "&#x41;" once
                        // the ';' is found.
                        key = fSource[fIndex] + "" + fSource[fIndex + 1] + "" + fSource[fIndex + 2] + key;
                        c = GetChar(key.Length);
                        // The trailing ';' is optional; it is included only when present, so
                        // "&#x41 " is still decoded, with length 5.
                        if (c == ';') {
                            key += c;
                        }
                        return new Entity(key, val);
                    }
                }

                // decimal
                else {
                    // Takes at most 12 decimal digits starting after "&#".
                    for (index = 2; index < 14; ++index) {
                        c = GetChar(index);
                        if (!char.IsDigit(c)) {
                            break;
                        }
                        key += c;
                    }
                    uint code;
                    if (key.Length > 0 && uint.TryParse(key, NumberStyles.None, CultureInfo.InvariantCulture, out code)) {
                        if (code < 256) {
                            val = Encoding.GetEncoding(1252).GetString(new byte[] { (byte)code })[0];
                        } else {
                            // like with hex, treat char as unicode
                            val = (char)code;
                        }
                        // Prefixes the two source characters "&#", so "&#169;" gives a key of
                        // length 6.
                        key = fSource[fIndex] + "" + fSource[fIndex + 1] + key;
                        c = GetChar(key.Length);
                        if (c == ';') {
                            key += c;
                        }
                        return new Entity(key, val);
                    }
                }

                // "&#" with no digits is no entity; Read then reports the '&' as text.
                return new Entity("&", val);
            }

            // alphanumeric entity
            for (index = 1; index < 13; ++index) {
                c = GetChar(index);
                if (!char.IsLetterOrDigit(c)) {
                    break;
                }
                key += c;
            }
            // Lookup is case-sensitive, so "Dagger" and "dagger" give different values and "AMP"
            // is not recognized.
            switch(key) {
            case "quot": val = '"'; break;
            case "quote": val = '"'; break;
            case "amp": val = '&'; break;
            case "lt": val = '<'; break;
            case "gt": val = '>'; break;
            case "nbsp": val = Convert.ToChar(160); break;
            case "iexcl": val = '¡'; break;
            case "curren": val = '¤'; break;
            case "cent": val = '¢'; break;
            case "pound": val = '£'; break;
            case "yen": val = '¥'; break;
            case "brvbar": val = '¦'; break;
            case "brkbar": val = '¦'; break;
            case "sect": val = '§'; break;
            case "uml": val = '¨'; break;
            case "copy": val = '©'; break;
            case "ordf": val = 'ª'; break;
            case "laquo": val = '«'; break;
            case "not": val = '¬'; break;
            case "shy": val = '\u00AD'; break;
            case "reg": val = '®'; break;
            case "macr": val = '¯'; break;
            case "hibar": val = '¯'; break;
            case "deg": val = '°'; break;
            case "plusmn": val = '±'; break;
            case "sup2": val = '²'; break;
            case "sup3": val = '³'; break;
            case "acute": val = '´'; break;
            case "micro": val = 'µ'; break;
            case "para": val = '¶'; break;
            case "middot": val = '·'; break;
            case "cedil": val = '¸'; break;
            case "sup1": val = '¹'; break;
            case "ordm": val = 'º'; break;
            case "raquo": val = '»'; break;
            case "frac14": val = '¼'; break;
            case "frac12": val = '½'; break;
            case "frac34": val = '¾'; break;
            case "iquest": val = '¿'; break;
            case "times": val = '×'; break;
            case "divide": val = '÷'; break;
            case "dagger": val = Convert.ToChar(8224); break;
            case "Dagger": val = Convert.ToChar(8225); break;
            case "bull": val = Convert.ToChar(8226); break;
            case "hellip": val = Convert.ToChar(8230); break;
            case "permil": val = Convert.ToChar(8240); break;
            case "lsaquo": val = Convert.ToChar(8249); break;
            case "rsaquo": val = Convert.ToChar(8250); break;
            case "euro": val = Convert.ToChar(8364); break;
            case "trade": val = Convert.ToChar(8482); break;
            case "Agrave": val = 'À'; break;
            case "Aacute": val = 'Á'; break;
            case "Acirc": val = 'Â'; break;
            case "Atilde": val = 'Ã'; break;
            case "Auml": val = 'Ä'; break;
            case "Aring": val = 'Å'; break;
            case "AElig": val = 'Æ'; break;
            case "Ccedil": val = 'Ç'; break;
            case "Egrave": val = 'È'; break;
            case "Eacute": val = 'É'; break;
            case "Ecirc": val = 'Ê'; break;
            case "Euml": val = 'Ë'; break;
            case "Igrave": val = 'Ì'; break;
            case "Iacute": val = 'Í'; break;
            case "Icirc": val = 'Î'; break;
            case "Iuml": val = 'Ï'; break;
            case "ETH": val = 'Ð'; break;
            case "Ntilde": val = 'Ñ'; break;
            case "Ograve": val = 'Ò'; break;
            case "Oacute": val = 'Ó'; break;
            case "Ocirc": val = 'Ô'; break;
            case "Otilde": val = 'Õ'; break;
            case "Ouml": val = 'Ö'; break;
            case "Oslash": val = 'Ø'; break;
            case "Ugrave": val = 'Ù'; break;
            case "Uacute": val = 'Ú'; break;
            case "Ucirc": val = 'Û'; break;
            case "Uuml": val = 'Ü'; break;
            case "Yacute": val = 'Ý'; break;
            case "THORN": val = 'Þ'; break;
            case "szlig": val = 'ß'; break;
            case "agrave": val = 'à'; break;
            case "aacute": val = 'á'; break;
            case "acirc": val = 'â'; break;
            case "atilde": val = 'ã'; break;
            case "auml": val = 'ä'; break;
            case "aring": val = 'å'; break;
            case "aelig": val = 'æ'; break;
            case "ccedil": val = 'ç'; break;
            case "egrave": val = 'è'; break;
            case "eacute": val = 'é'; break;
            case "ecirc": val = 'ê'; break;
            case "euml": val = 'ë'; break;
            case "igrave": val = 'ì'; break;
            case "iacute": val = 'í'; break;
            case "icirc": val = 'î'; break;
            case "iuml": val = 'ï'; break;
            case "eth": val = 'ð'; break;
            case "ntilde": val = 'ñ'; break;
            case "ograve": val = 'ò'; break;
            case "oacute": val = 'ó'; break;
            case "ocirc": val = 'ô'; break;
            case "otilde": val = 'õ'; break;
            case "ouml": val = 'ö'; break;
            case "oslash": val = 'ø'; break;
            case "ugrave": val = 'ù'; break;
            case "uacute": val = 'ú'; break;
            case "ucirc": val = 'û'; break;
            case "uuml": val = 'ü'; break;
            case "yacute": val = 'ý'; break;
            case "thorn": val = 'þ'; break;
            case "yuml": val = 'ÿ'; break;
            case "OElig": val = 'Œ'; break;
            case "oelig": val = 'œ'; break;
            case "Scaron": val = 'Š'; break;
            case "scaron": val = 'š'; break;
            case "Yuml": val = 'Ÿ'; break;
            case "circ": val = 'ˆ'; break;
            case "tilde": val = '˜'; break;
            case "ensp": val = Convert.ToChar(8194); break;
            case "emsp": val = Convert.ToChar(8195); break;
            case "thinsp": val = Convert.ToChar(8201); break;
            case "zwnj": val = Convert.ToChar(8204); break;
            case "zwj": val = Convert.ToChar(8205); break;
            case "lrm": val = Convert.ToChar(8206); break;
            case "rlm": val = Convert.ToChar(8207); break;
            case "ndash": val = Convert.ToChar(8211); break;
            case "mdash": val = Convert.ToChar(8212); break;
            case "lsquo": val = Convert.ToChar(8216); break;
            case "rsquo": val = Convert.ToChar(8217); break;
            case "sbquo": val = Convert.ToChar(8218); break;
            case "ldquo": val = Convert.ToChar(8220); break;
            case "rdquo": val = Convert.ToChar(8221); break;
            case "bdquo": val = Convert.ToChar(8222); break;
            default:
                // Unknown names are not consumed; Read then reports the '&' as plain text.
                return new Entity("&", val);
            }
            // The key becomes the source text "&name", plus ';' when present, so "&amp;" gives
            // length 5 and "&amp" gives length 4.
            key = fSource[fIndex] + key;
            c = GetChar(key.Length);
            if (c == ';') {
                key += c;
            }
            return new Entity(key, val);
        }

        /// <summary>
        /// Represents an HTML entity type.
        /// </summary>
        private struct Entity {
            /// <summary>
            /// String is the exact source text to skip, never empty; Read treats a length above 1
            /// as a recognized entity.
            /// </summary>
            public string String;
            public char Char;
            public Entity(string s, char c) {
                String = s;
                Char = c;
            }
        }

        #endregion
    }

    /// <summary>
    /// Represents an attribute type.
    /// </summary>
    public class HtmlAttribute {
        /// <summary>
        /// Holds one attribute from a start tag as ParseElement found it, with the value already
        /// entity-decoded.
        /// </summary>
        private string fName;
        /// <summary>
        /// Null when the attribute had no '=', and empty when it had '=' with nothing after it.
        /// </summary>
        private string fValue;
        /// <summary>
        /// The quote that wrapped the value, or '\0' when there was none.
        /// </summary>
        private char fQuoteChar;

        /// <summary>
        /// Stores the three values as given; no checks are made, so name and value may be empty or
        /// null.
        /// </summary>
        public HtmlAttribute(string name, string val, char quoteChar) {
            fName = name;
            fValue = val;
            fQuoteChar = quoteChar;
        }

        public string Name {
            get { return fName; }
            set { fName = value; }
        }
        public string Value {
            get { return fValue; }
            set { fValue = value; }
        }
        public char QuoteChar {
            get { return fQuoteChar; }
            set { fQuoteChar = value; }
        }
    }

    /// <summary>
    /// Represents a list of HTML attributes.
    /// </summary>
    public class HtmlAttributes : System.Collections.IList, System.Collections.ICollection, System.Collections.IEnumerable {
        /// <summary>
        /// Stores HtmlAttribute items in source order; duplicate names are kept.
        /// </summary>
        private System.Collections.ArrayList fList;

        /// <summary>
        /// Starts empty; Read creates a new instance for every node.
        /// </summary>
        public HtmlAttributes() {
            fList = new System.Collections.ArrayList();
        }

        public System.Collections.IEnumerator GetEnumerator() {
            // Enumerates in source order, yielding items typed as object.
            return fList.GetEnumerator();
        }

        public int Count {
            get { return fList.Count; }
        }
        bool System.Collections.ICollection.IsSynchronized {
            get { return false; }
        }
        object System.Collections.ICollection.SyncRoot {
            // Synchronization is not supported, so the collection is its own root.
            get { return this; }
        }
        void System.Collections.ICollection.CopyTo(System.Array array, int index) {
            fList.CopyTo(array, index);
        }
        bool System.Collections.IList.IsFixedSize {
            get { return false; }
        }
        bool System.Collections.IList.IsReadOnly {
            get { return false; }
        }
        public HtmlAttribute this[int index] {
            // The 'as' cast returns null for a non-attribute item, which only IList calls could
            // store, but they cast first and throw instead.
            get { return fList[index] as HtmlAttribute; }
            set { fList[index] = value; }
        }
        /// <summary>
        /// Finds the first attribute whose name matches, ignoring case; returns null when there is
        /// none.
        /// </summary>
        public HtmlAttribute this[string name] {
            get {
                foreach (HtmlAttribute attribute in fList) {
                    if (string.Compare(attribute.Name, name, true, System.Globalization.CultureInfo.InvariantCulture) == 0) {
                        return attribute;
                    }
                }
                return null;
            }
        }
        object System.Collections.IList.this[int index] {
            get { return this[index]; }
            // The IList members cast to HtmlAttribute, so passing any other type throws
            // InvalidCastException.
            set { this[index] = (HtmlAttribute)value; }
        }
        public int Add(HtmlAttribute attribute) {
            // Returns the index of the new item, as ArrayList.Add does.
            return fList.Add(attribute);
        }
        int System.Collections.IList.Add(object val) {
            return Add((HtmlAttribute)val);
        }
        public void Clear() {
            fList.Clear();
        }
        public bool Contains(HtmlAttribute attribute) {
            // Matching uses HtmlAttribute equality, which is reference equality, so an attribute
            // with the same name and value is not found unless it is the same object.
            return fList.Contains(attribute);
        }
        bool System.Collections.IList.Contains(object val) {
            return Contains((HtmlAttribute)val);
        }
        public int IndexOf(HtmlAttribute attribute) {
            return fList.IndexOf(attribute);
        }
        int System.Collections.IList.IndexOf(object val) {
            return IndexOf((HtmlAttribute)val);
        }
        public void Insert(int index, HtmlAttribute attribute) {
            fList.Insert(index, attribute);
        }
        void System.Collections.IList.Insert(int index, object val) {
            Insert(index, (HtmlAttribute)val);
        }
        public void Remove(HtmlAttribute attribute) {
            // Removing an item that is not present does nothing, as with ArrayList.Remove.
            fList.Remove(attribute);
        }
        void System.Collections.IList.Remove(object val) {
            Remove((HtmlAttribute)val);
        }
        public void RemoveAt(int index) {
            // Throws for an index outside the list, as ArrayList does.
            fList.RemoveAt(index);
        }
    }
}
