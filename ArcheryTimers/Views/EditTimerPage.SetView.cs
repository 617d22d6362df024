/*
 * Builds a horizontal row of two entries that edit a set's name and count through two-way
 * bindings.
 */
using ArcheryTimers.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ArcheryTimers.Views {
    public partial class EditTimerPage : ContentPage {
        private static object CreateSetView() {
            var setNameEntry = new Entry();
            // No source is given, so these bindings resolve against whatever BindingContext the
            // returned layout inherits from its parent.
            setNameEntry.SetBinding(Entry.TextProperty, new Binding(nameof(MyTimerGroup.SetName), BindingMode.TwoWay));

            var setCountEntry = new Entry { Keyboard = Keyboard.Numeric };
            setCountEntry.SetBinding(Entry.TextProperty, new Binding(nameof(MyTimerGroup.SetCount), BindingMode.TwoWay));

            return new StackLayout {
                Orientation = StackOrientation.Horizontal,
                Children = { setNameEntry, setCountEntry }
            };
        }
    }
}
