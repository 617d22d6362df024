// Stand-in for Syncfusion's circular gauge (not served here): a plain view holding its scales, each
// with a start and end value and range pointers whose Value shows the progress.
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace Syncfusion.SfGauge.XForms
{
    [ContentProperty(nameof(Pointers))]
    public class Scale : BindableObject
    {
        public static readonly BindableProperty StartValueProperty = BindableProperty.Create(nameof(StartValue), typeof(double), typeof(Scale), 0d);

        public static readonly BindableProperty EndValueProperty = BindableProperty.Create(nameof(EndValue), typeof(double), typeof(Scale), 100d);

        public double StartValue
        {
            get => (double)GetValue(StartValueProperty);
            set => SetValue(StartValueProperty, value);
        }

        public double EndValue
        {
            get => (double)GetValue(EndValueProperty);
            set => SetValue(EndValueProperty, value);
        }

        /// <summary>
        /// Holds only RangePointer here; Syncfusion's Pointers also takes needle and marker
        /// pointers.
        /// </summary>
        public ObservableCollection<RangePointer> Pointers { get; } = new ObservableCollection<RangePointer>();

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            foreach (var pointer in Pointers)
            {
                SetInheritedBindingContext(pointer, BindingContext);
            }
        }
    }

    /// <summary>
    /// Only Value exists here, so XAML that sets another property of Syncfusion's RangePointer,
    /// such as Color, fails to load.
    /// </summary>
    public class RangePointer : BindableObject
    {
        public static readonly BindableProperty ValueProperty = BindableProperty.Create(nameof(Value), typeof(double), typeof(RangePointer), 0d);

        public double Value
        {
            get => (double)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }
    }

    [ContentProperty(nameof(Scales))]
    public class SfCircularGauge : View
    {
        public ObservableCollection<Scale> Scales { get; } = new ObservableCollection<Scale>();

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            foreach (var scale in Scales)
            {
                SetInheritedBindingContext(scale, BindingContext);
            }
        }
    }
}
