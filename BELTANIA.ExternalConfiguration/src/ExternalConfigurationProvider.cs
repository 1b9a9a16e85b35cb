using System.Configuration;

namespace BELTANIA.ExternalConfiguration {
  /// <summary>
  /// Settings that are kept outside the program's code.
  /// </summary>
  public enum Sources { PropertiesCeTe }

  public static class ExternalConfigurationProvider {
    /// <summary>
    /// Returns the value kept for the source in the application's configuration file (the
    /// appSettings key named as the source, e.g. "PropertiesCeTe"), or null when none is set.
    /// </summary>
    public static string GetProvider(Sources source) {
      return ConfigurationManager.AppSettings[source.ToString()];
    }
  }
}
