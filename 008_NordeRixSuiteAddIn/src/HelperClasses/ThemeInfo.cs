/*
 * Holds a theme's title, description and path, which are set only through the constructor and
 * cannot change after that. s_defaultTheme gives a shared default theme path pointing at a XAML
 * resource.
 */
namespace NordeRixSuiteAddIn.HelperClasses
{
  public class ThemeInfo
  {
    private string m_title;
    private string m_description;
    private string m_themePath;

    public ThemeInfo(string title, string description, string themePath)
    {
      m_title = title;
      m_description = description;
      m_themePath = themePath;
    }

    public string Title
    {
      get { return m_title; }
    }

    public string Description
    {
      get { return m_description; }
    }

    public string ThemePath
    {
      get { return m_themePath; }
    }

    public static readonly string s_defaultTheme = "/themes/7HabitsBlue.xaml";
  }
}
