/*
 * DataGrid theme for TableflowView that takes its resources from a theme resource dictionary,
 * optionally passed in, and builds default style keys from view and element types.
 */
using System;
using Xceed.Wpf.DataGrid.Markup;
using Xceed.Wpf.DataGrid.Views;
using Xceed.Wpf.Themes;

namespace Xceed.Wpf.DataGrid.Themes
{
  [TargetView( typeof( TableflowView ) )]
  public class FluentDesignTheme : DictionaryTheme
  {
    public FluentDesignTheme()
      : base()
    {
    }

    public FluentDesignTheme( ThemeResourceDictionary themeResourceDictionary )
      : base( themeResourceDictionary )
    {
    }

    protected override ThemeKey CreateDefaultStyleKey( Type viewType, Type elementType )
    {
      var themeResourceDictionary = ( ThemeResourceDictionary )this.ThemeResourceDictionary;

      // this.GetType() gives the runtime type, so a subclass's keys carry the subclass type, not
      // FluentDesignTheme.
      return new ThemeKey( viewType, this.GetType(), elementType );
    }
  }
}
