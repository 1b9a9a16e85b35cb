// Stand-in for the base classes of the third-party WPF list-box and data-grid controls that the
// theme parts (008, 012, 013, 016, 037) derive from. Compile-only: WPF does not run on Mono.
using System;
using System.Reflection;
using System.Windows;

namespace Xceed.Wpf.ListBox
{
  public enum StyleUsageMode
  {
    Implicit,
    Explicit
  }

  public class ThemeResourceDictionary : ResourceDictionary
  {
    private StyleUsageMode _styleUsageMode;

    public StyleUsageMode StyleUsageMode
    {
      get => _styleUsageMode;
      set
      {
        _styleUsageMode = value;
        UpdateResources();
      }
    }

    protected virtual void UpdateResources()
    {
    }
  }
}

namespace Xceed.Wpf.Themes
{
  public enum StyleUsageMode
  {
    Implicit,
    Explicit
  }

  public class ThemeResourceDictionary : ResourceDictionary
  {
    private StyleUsageMode _styleUsageMode;

    public StyleUsageMode StyleUsageMode
    {
      get => _styleUsageMode;
      set
      {
        _styleUsageMode = value;
        UpdateResources();
      }
    }

    public virtual string LicenseKey { get; set; }

    protected virtual void UpdateResources()
    {
    }
  }
}

namespace Xceed.Wpf.Themes.FluentDesign
{
  public class ThemeResourceDictionary : ResourceDictionary
  {
    protected virtual void UpdateResources()
    {
    }
  }

  public static class Licenser
  {
    public static string LicenseKey { get; set; }
  }
}

namespace Xceed.Wpf.Toolkit
{
  public static class Licenser
  {
    public static string LicenseKey { get; set; }
  }
}

namespace Xceed.Wpf.DataGrid.Views
{
  public class TableflowView
  {
  }

  [AttributeUsage( AttributeTargets.Class )]
  public sealed class TargetViewAttribute : Attribute
  {
    public TargetViewAttribute( Type viewType )
    {
    }
  }

  public class ThemeKey : ResourceKey
  {
    private readonly Type themeType;

    public ThemeKey( Type viewType, Type themeType, Type elementType )
    {
      this.themeType = themeType;
    }

    public override Assembly Assembly => this.themeType?.Assembly;
  }

  public class DictionaryTheme
  {
    public DictionaryTheme()
    {
    }

    public DictionaryTheme( ResourceDictionary themeResourceDictionary )
    {
      this.ThemeResourceDictionary = themeResourceDictionary;
    }

    public ResourceDictionary ThemeResourceDictionary { get; }

    protected virtual ThemeKey CreateDefaultStyleKey( Type viewType, Type elementType )
    {
      return new ThemeKey( viewType, this.GetType(), elementType );
    }
  }
}

namespace Xceed.Wpf.DataGrid.Markup
{
  public abstract class SharedThemeResourceDictionary : ResourceDictionary
  {
    protected abstract Uri GetBaseUri();

    protected Uri CreateBaseUri( Assembly assembly )
    {
      return new Uri( "/" + assembly.GetName().Name + ";component/", UriKind.Relative );
    }
  }
}
