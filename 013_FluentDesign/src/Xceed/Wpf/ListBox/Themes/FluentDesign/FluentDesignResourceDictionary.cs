/*
 * Supplies a Fluent Design theme dictionary for the ListBox by merging one implicit-styles XAML
 * file. The constructor, the UpdateResources override and both property setters all call
 * AssignSource, and each call appends another merged dictionary. Before the first merge, the
 * toolkit licence key is copied into the themes licenser when only the toolkit key is set.
 */
namespace Xceed.Wpf.ListBox.Themes.FluentDesign
{
  public class FluentDesignResourceDictionary : Xceed.Wpf.Themes.FluentDesign.ThemeResourceDictionary
  {
    public bool IsDark
    {
      get => _isDark;

      set
      {
        _isDark = value;
        AssignSource( _isDark, AccentColor );
      }
    }

    /// <summary>
    /// With these defaults, a new instance starts dark with a Blue accent.
    /// </summary>
    private bool _isDark = true;

    public string AccentColor
    {
      get => _accentColor;

      set
      {
        _accentColor = value;
        AssignSource( IsDark, _accentColor );
      }
    }

    private string _accentColor = "Blue";

    public FluentDesignResourceDictionary()
    {
      if( string.IsNullOrEmpty( Xceed.Wpf.Themes.FluentDesign.Licenser.LicenseKey )
        && !string.IsNullOrEmpty( Xceed.Wpf.Toolkit.Licenser.LicenseKey ) )
      {
        Xceed.Wpf.Themes.FluentDesign.Licenser.LicenseKey = Xceed.Wpf.Toolkit.Licenser.LicenseKey;
      }

      AssignSource( IsDark, AccentColor );
    }

    protected override void UpdateResources()
    {
      AssignSource( IsDark, AccentColor );
    }

    private void AssignSource( bool isDark, string accent )
    {
      string source = "Xceed.Wpf.ListBox.Themes.FluentDesign";
      source += ".NET5";

      // The URI points at the XAML as a component of the assembly named by source.
      MergedDictionaries.Add( new System.Windows.ResourceDictionary()
      {
        Source = new System.Uri( "/" + source + ";component\\FluentDesignTheme/FluentDesignThemeImplicitStyles.xaml", System.UriKind.RelativeOrAbsolute )
      } );
    }
  }
}
