/*
 * Code-behind for a resource dictionary whose XAML is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ArcheryTimers.Styles {
	[global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
	public partial class AppDarkTheme : global::Xamarin.Forms.ResourceDictionary {
		
		public AppDarkTheme() {
			// Loads the XAML-declared resources; without this call the dictionary stays empty.
			this.InitializeComponent();
		}
	}
}
