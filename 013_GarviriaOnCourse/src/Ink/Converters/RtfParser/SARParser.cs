/*
 * The receiving end of an RtfReader: the reader calls it for the document's start and end, each
 * group start and end, each keyword and control symbol with its optional parameter, and each run
 * of text. A converter derives from it and builds its output from these calls.
 */
namespace Garviria.OnCourse.Ink.Converters.RtfParser {
    internal abstract class SARParser {
        public abstract void StartRtfDocument();

        public abstract void EndRtfDocument();

        public abstract void StartRtfGroup();

        public abstract void EndRtfGroup();

        public abstract void RtfKeyword(string key, bool hasParam, int param);

        public abstract void RtfControl(string key, bool hasParam, int param);

        public abstract void RtfText(string text);
    }
}
