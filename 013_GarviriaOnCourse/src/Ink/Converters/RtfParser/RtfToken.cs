/*
 * Holds one RTF parser token: its kind, keyword text and optional integer parameter, starting as
 * an empty NONE token.
 */
namespace Garviria.OnCourse.Ink.Converters.RtfParser
{
    class RtfToken
    {
        public TOKEN_TYPE type;
        public string key;
        public bool hasParam;
        public int param;

        public RtfToken()
        {
            this.type = TOKEN_TYPE.NONE;
            this.key = "";
            this.hasParam = false;
            this.param = 0;
        }
    }
}
