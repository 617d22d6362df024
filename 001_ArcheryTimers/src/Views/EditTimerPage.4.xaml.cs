using ArcheryTimers.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ArcheryTimers.Views {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditTimerPage : ContentPage {
        public EditTimerPage() {
            InitializeComponent();

            // Each item in the set list is built by CreateSetView, so every row gets its own pair
            // of entries bound to that row's set.
            TimerGroupEntrySetList.ItemTemplate = new DataTemplate(CreateSetView);
        }

        private static object CreateSetView() {
            var setNameEntry = new Entry();
            setNameEntry.SetBinding(Entry.TextProperty, new Binding(nameof(MyTimerGroup.SetName), BindingMode.TwoWay));

            // The numeric keyboard only limits input, and the text is still written back to
            // SetCount through the binding.
            var setCountEntry = new Entry { Keyboard = Keyboard.Numeric };
            setCountEntry.SetBinding(Entry.TextProperty, new Binding(nameof(MyTimerGroup.SetCount), BindingMode.TwoWay));

            return new StackLayout {
                Orientation = StackOrientation.Horizontal,
                Children = { setNameEntry, setCountEntry }
            };
        }
    }
}
