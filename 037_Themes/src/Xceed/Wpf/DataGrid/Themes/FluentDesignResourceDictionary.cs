/*
 * Theme resource dictionary that points itself at the implicit or explicit FluentDesign DataGrid
 * styles XAML according to StyleUsageMode, and keeps the Toolkit and FluentDesign license keys in
 * step.
 */
using System;
using Xceed.Wpf.Themes;

namespace Xceed.Wpf.DataGrid.Themes
{
  public class FluentDesignResourceDictionary : ThemeResourceDictionary
  {
    public FluentDesignResourceDictionary()
    {
      // The Toolkit key is copied only when the FluentDesign key is empty, so a FluentDesign key
      // that is already set is kept.
      if( string.IsNullOrEmpty( Xceed.Wpf.Themes.FluentDesign.Licenser.LicenseKey ) && !string.IsNullOrEmpty( Xceed.Wpf.Toolkit.Licenser.LicenseKey ) )
      {
        Xceed.Wpf.Themes.FluentDesign.Licenser.LicenseKey = Xceed.Wpf.Toolkit.Licenser.LicenseKey;
      }

      this.AssignSource();
    }

    public override string LicenseKey
    {
      get
      {
        return Xceed.Wpf.Toolkit.Licenser.LicenseKey;
      }
      // The getter reads only the Toolkit key, so the setter writes both to keep the two licensers
      // equal.
      set
      {
        Xceed.Wpf.Toolkit.Licenser.LicenseKey = value;
        Xceed.Wpf.Themes.FluentDesign.Licenser.LicenseKey = value;
      }
    }

    protected override void UpdateResources()
    {
      this.AssignSource();
    }

    private void AssignSource()
    {
      string assemblyName = "Xceed.Wpf.DataGrid.Themes.FluentDesign";
      assemblyName += ".NET5";

      // Any mode other than Implicit selects ExplicitStyles.xaml.
      if( this.StyleUsageMode == StyleUsageMode.Implicit )
      {
        this.Source = new Uri( "/" + assemblyName + ";component\\themes/FluentDesign/ImplicitStyles.xaml", UriKind.RelativeOrAbsolute );
      }
      else
      {
        this.Source = new Uri( "/" + assemblyName + ";component\\themes/FluentDesign/ExplicitStyles.xaml", UriKind.RelativeOrAbsolute );
      }
    }
  }
}
