/*
 * Shared theme dictionary whose base URI is computed from its own assembly on first use and cached
 * in a static field for all instances.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Xaml;
using Xceed.Wpf.DataGrid.Markup;

namespace Xceed.Wpf.DataGrid.Themes.Markup
{
  [Browsable( false )]
  [EditorBrowsable( EditorBrowsableState.Never )]
  public sealed class FluentDesignThemeResourceDictionary : SharedThemeResourceDictionary
  {
    #region Protected Methods

    protected override Uri GetBaseUri()
    {
      Uri baseUri = s_baseUri;

      if( baseUri == null )
      {
        Uri asmUri = this.CreateBaseUri( this.GetType().Assembly );
        // Concurrent first calls may each build a URI, but CompareExchange stores only the first
        // one, and every caller returns that stored value.
        Interlocked.CompareExchange( ref s_baseUri, asmUri, null );
      }

      return s_baseUri;
    }

    #endregion

    public FluentDesignThemeResourceDictionary()
    {
    }

    #region Private Fields

    private static Uri s_baseUri;

    #endregion
  }
}
