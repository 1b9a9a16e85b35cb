/*
 * Points the theme dictionary's Source at one of two XAML style files in the theme assembly,
 * choosing the implicit or explicit styles file by StyleUsageMode; this runs at construction and
 * again whenever the base class calls UpdateResources.
 */
using System;

namespace Xceed.Wpf.ListBox.Themes.LiveExplorer
{
  public class LiveExplorerThemeResourceDictionary : ThemeResourceDictionary
  {
    public LiveExplorerThemeResourceDictionary()
    {
      this.AssignSource();
    }

    #region Base Class Overrides

    protected override void UpdateResources()
    {
      this.AssignSource();
    }

    #endregion

    private void AssignSource()
    {
      string assemblyShortname = "Xceed.Wpf.ListBox.Themes.LiveExplorer";
      // With the suffix, the pack URI resolves to
      // "/Xceed.Wpf.ListBox.Themes.LiveExplorer.NET5;component/...".
      assemblyShortname += ".NET5";

      // Any mode other than Implicit gets the explicit styles file.
      if( this.StyleUsageMode == StyleUsageMode.Implicit )
      {
        this.Source = new Uri( String.Format( "/{0};component/LiveExplorerTheme/LiveExplorerThemeImplicitStyles.xaml", assemblyShortname ), UriKind.Relative );
      }
      else
      {
        this.Source = new Uri( String.Format( "/{0};component/LiveExplorerTheme/LiveExplorerThemeExplicitStyles.xaml", assemblyShortname ), UriKind.Relative );
      }
    }

  }
}
