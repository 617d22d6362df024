// Stand-in for Syncfusion's SfRadioGroup and SfRadioButton (not served here): plain views; checking
// a button unchecks the others of its group, which raises CheckedChanged.
using System;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.XForms.Buttons
{
    public class CheckedChangedEventArgs : EventArgs
    {
        public CheckedChangedEventArgs(bool? isChecked) => IsChecked = isChecked;

        public bool? IsChecked { get; }
    }

    public class SfRadioGroup : StackLayout
    {
        public event EventHandler<CheckedChangedEventArgs> CheckedChanged;

        internal void OnButtonChecked(SfRadioButton button)
        {
            foreach (var other in Children.OfType<SfRadioButton>().Where(b => b != button))
            {
                other.IsChecked = false;
            }

            CheckedChanged?.Invoke(button, new CheckedChangedEventArgs(button.IsChecked));
        }
    }

    public class SfRadioButton : View
    {
        public static readonly BindableProperty IsCheckedProperty = BindableProperty.Create(nameof(IsChecked), typeof(bool?), typeof(SfRadioButton), false,
            BindingMode.TwoWay, propertyChanged: (b, o, n) =>
            {
                if (n as bool? == true)
                {
                    (((Element)b).Parent as SfRadioGroup)?.OnButtonChecked((SfRadioButton)b);
                }
            });

        public bool? IsChecked
        {
            get => (bool?)GetValue(IsCheckedProperty);
            set => SetValue(IsCheckedProperty, value);
        }

        /// <summary>
        /// A plain property here, so a XAML binding on Text fails to load; Syncfusion's Text is
        /// bindable.
        /// </summary>
        public string Text { get; set; }
    }
}
