/*
 * Code-behind for a XAML-compiled resource dictionary whose entries come from its markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace ArcheryTimers.Styles
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AppLightTheme : ResourceDictionary
    {
        public AppLightTheme ()
        {
			// Fills the dictionary from the compiled XAML; without this call it stays empty.
			InitializeComponent();
		}
    }
}
