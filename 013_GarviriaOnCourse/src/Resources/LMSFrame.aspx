<%@ Page Language="C#" %>
<!-- The frame a SCORM 1.2 course plays in: the content (the url argument) is its only frame, so the
     content finds the run-time API that the player sets on this page (window.API) in its parent. -->
<html>
<head><title>Course</title></head>
<frameset rows="100%,*" border="0">
<frame name="content" src="<%= Request.QueryString["url"].Replace("&", "&amp;").Replace("\"", "&quot;") %>">
</frameset>
</html>
