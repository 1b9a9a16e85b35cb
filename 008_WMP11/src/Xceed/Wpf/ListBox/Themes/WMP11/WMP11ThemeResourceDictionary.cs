/*
 * Loads one of two XAML style files from the assembly into this theme dictionary, choosing
 * implicit or explicit styles by the style usage mode, both on construction and on each resource
 * refresh.
 */
using System;
using System.Windows;

namespace Xceed.Wpf.ListBox.Themes.WMP11
{
	public class WMP11ThemeResourceDictionary : ThemeResourceDictionary
	{
		public WMP11ThemeResourceDictionary()
		{
			AssignSource();
		}

		protected override void UpdateResources()
		{
			AssignSource();
		}

		private void AssignSource()
		{
			string assemblyName = "Xceed.Wpf.ListBox.Themes.WMP11";
			assemblyName += ".NET5";

			// Any mode other than Implicit selects the explicit styles file.
			if( this.StyleUsageMode == StyleUsageMode.Implicit )
				this.Source = new Uri( "/" + assemblyName + ";component/WMP11Theme/WMP11ThemeImplicitStyles.xaml", UriKind.Relative );
			else
				this.Source = new Uri( "/" + assemblyName + ";component/WMP11Theme/WMP11ThemeExplicitStyles.xaml", UriKind.Relative );
		}
	}
}
