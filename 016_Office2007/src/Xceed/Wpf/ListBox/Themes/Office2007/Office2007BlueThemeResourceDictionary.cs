/*
 * Loads the blue Office 2007 styles into a theme resource dictionary by setting Source to a
 * component URI. Both the constructor and the UpdateResources override run AssignSource, so a
 * later StyleUsageMode change reloads the matching XAML.
 */
using System;

namespace Xceed.Wpf.ListBox.Themes.Office2007
{
  public class Office2007BlueThemeResourceDictionary : ThemeResourceDictionary
  {
    public Office2007BlueThemeResourceDictionary()
    {
      this.AssignSource();
    }

    protected override void UpdateResources()
    {
      this.AssignSource();
    }

    private void AssignSource()
    {
      string name = "Xceed.Wpf.ListBox.Themes.Office2007";



name = name + ".NET5";

      // Any mode other than Implicit, including later-added values, yields the explicit styles
      // path.
      if( this.StyleUsageMode == StyleUsageMode.Implicit )
      {
        this.Source = new Uri( "/" + name + ";component/Office2007BlueTheme/Office2007BlueThemeImplicitStyles.xaml", UriKind.Relative );
      }
      else
      {
        this.Source = new Uri( "/" + name + ";component/Office2007BlueTheme/Office2007BlueThemeExplicitStyles.xaml", UriKind.Relative );
      }
    }
  }
}
