/*
 * A Xamarin.Forms resource dictionary whose entries are declared in its compiled XAML.
 */
using Xamarin.Forms.Xaml;
using Xamarin.Forms;

namespace ArcheryTimers.Fonts
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AppFonts : ResourceDictionary
    {
        public AppFonts()
        {
            // Loads the XAML-declared entries into this dictionary.
            InitializeComponent();
        }
    }
}
