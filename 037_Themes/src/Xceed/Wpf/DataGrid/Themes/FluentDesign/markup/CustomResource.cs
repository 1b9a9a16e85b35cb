/*
 * Markup extension that turns its Source path into a FluentDesignResourceDictionary loaded from
 * the FluentDesign themes assembly's pack URI; a null or empty Source throws
 * InvalidOperationException.
 */
using System;
using System.Windows;
using System.Windows.Markup;

namespace Xceed.Wpf.DataGrid.Themes.FluentDesign.markup
{
  public class CustomResource : MarkupExtension
  {
    public string Source { get; set; }

    public override object ProvideValue( System.IServiceProvider serviceProvider )
    {
      string assemblyName = "pack://application:,,,/Xceed.Wpf.Themes.FluentDesign";
      assemblyName += ".NET5";

      if( string.IsNullOrEmpty( this.Source ) )
      {
        throw new InvalidOperationException( "Inputs cannot be blank" );
      }

      // The constructor first sets its own Source from StyleUsageMode, then this initializer
      // replaces it; for Source "a.xaml" the URI is the prefix, ".NET5", then ";component/a.xaml".
      ResourceDictionary resourceDictionary = new FluentDesignResourceDictionary()
      {
        Source = new Uri( assemblyName + ";component/" + this.Source ),
      };

      return resourceDictionary;
    }
  }
}
