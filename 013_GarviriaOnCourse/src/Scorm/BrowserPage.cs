/*
 * The browser page the course player shows its content in: the application's browser page, with
 * no navigation host of its own, so links inside a course load in place.
 */
namespace Garviria.OnCourse.Scorm
{
    public class BrowserPage : Garviria.OnCourse.BrowserPage
    {
    }
}
