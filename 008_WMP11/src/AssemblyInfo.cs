using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows;
using Xceed.Wpf.ListBox;
using Xceed.Wpf.ListBox.Themes.WMP11;

[assembly: ThemeInfo(
	ResourceDictionaryLocation.None, //where theme specific resource dictionaries are located
	                                 //(used if a resource is not found in the page,
	                                 // or application resource dictionaries)
	ResourceDictionaryLocation.SourceAssembly //where the generic resource dictionary is located
	                                          //(used if a resource is not found in the page,
	                                          // app, or any theme specific resource dictionaries)
)]

[assembly: ComVisible( false )]

[assembly: AssemblyTitle( "Xceed Windows Media Player 11 Theme" )]
