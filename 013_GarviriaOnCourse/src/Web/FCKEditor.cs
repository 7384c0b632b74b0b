/*
 * Builds a script block that loads FCKeditor from the local web server and, once the page has
 * loaded, replaces every textarea on the page with an editor.
 */
using System;

namespace Garviria.OnCourse.Web
{
    /// <summary>
    /// FCK editor for in-browser authoring component.
    /// </summary>
    public static class FCKEditor
    {
        /// <summary>
        /// Provide metadata and JScript to modify the editor component.
        /// </summary>
        /// <param name="baseUrl"></param>
        /// <returns></returns>
        public static string InitPage(string baseUrl)
        {
            // Embedded-media URLs pattern: /embedded-media/<relative_path>/<embedded_media_path>
            string script =
                "<script language='javascript' type='text/javascript' src='http://" +
                    WebServer.DefaultWebServer.LocalEndPoint + "/embedded-media/FCKeditor.zip/fckeditor.js'></script>" +
                Environment.NewLine +
                @"<script language='javascript' type='text/javascript'>" + Environment.NewLine +
                @"window.onload = function()" + Environment.NewLine +
                @"{" + Environment.NewLine +
                @"	var allTextAreas = document.getElementsByTagName('textarea');" + Environment.NewLine +
                @"	for (var i=0; i < allTextAreas.length; i++) {" + Environment.NewLine +
                @"		var oFCKeditor = new FCKeditor( allTextAreas[i].name ) ;" + Environment.NewLine +
                @"		if(allTextAreas[i].getAttribute('width') != null)" + Environment.NewLine +
                @"		{" + Environment.NewLine + // Support width="100%" and width="500px" and width="500"
                @"			oFCKeditor.Width = allTextAreas[i].getAttribute('width');" + Environment.NewLine +
                @"		}" + Environment.NewLine +
                @"		else" + Environment.NewLine +
                @"		{" + Environment.NewLine + // Support width="100%" and width="500px"
                @"			oFCKeditor.Width = '100%';" + Environment.NewLine +
                @"		}" + Environment.NewLine +
                @"		if(allTextAreas[i].getAttribute('height') != null)" + Environment.NewLine +
                @"		{" + Environment.NewLine + // Support height="100%" and height="500px" and height="500"
                @"			oFCKeditor.Height = allTextAreas[i].getAttribute('height');" + Environment.NewLine +
                @"		}" + Environment.NewLine +
                @"		else" + Environment.NewLine +
                @"		{" + Environment.NewLine + // Support height="100%" and height="500px"
                @"			oFCKeditor.Height = '100%';" + Environment.NewLine +
                @"		}" + Environment.NewLine +
                @"		oFCKeditor.BasePath = '/embedded-media/FCKeditor.zip/';" + Environment.NewLine +
                @"		oFCKeditor.Config['BaseHref'] = '" + baseUrl + "';" + Environment.NewLine +
                @"		oFCKeditor.ToolbarSet = 'Custom';" + Environment.NewLine +
                @"		oFCKeditor.ReplaceTextarea() ;" + Environment.NewLine +
                @"	}" + Environment.NewLine +
                @"}" + Environment.NewLine +
                @"</script>" + Environment.NewLine;
            // Each editor takes its textarea's name as its instance name, and copies the
            // textarea's width and height when those are set. Otherwise it uses 100%. baseUrl is
            // inserted as-is into the BaseHref setting, so relative links in edited content
            // resolve against it. Assigning window.onload replaces any onload handler the page set
            // earlier, so this script's handler is the one that runs.
            return script;
        }
    }
}
