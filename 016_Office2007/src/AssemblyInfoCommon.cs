using System.Reflection;
using System.Resources;

#region Assembly Attributes

[assembly: AssemblyProduct( "Xceed Wpf ListBox" )]
[assembly: AssemblyCompany( "Xceed Software Inc." )]
[assembly: AssemblyCopyright( "Copyright © Xceed Software Inc. 2017" )]
[assembly: AssemblyTrademark( "Xceed Pivot Grid" )]

[assembly: AssemblyVersion( "4.6.*" )]
[assembly: AssemblyFileVersion( "4.6" )]
[assembly: AssemblyInformationalVersion("4.6.*")]
#endregion
