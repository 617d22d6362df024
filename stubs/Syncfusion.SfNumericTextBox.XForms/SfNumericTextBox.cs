// Stand-in for Syncfusion's SfNumericTextBox (not served here): a plain view whose two-way Value
// is kept between Minimum and Maximum and raises ValueChanged.
using System;
using Xamarin.Forms;

namespace Syncfusion.SfNumericTextBox.XForms
{
    public class ValueEventArgs : EventArgs
    {
        public ValueEventArgs(object value) => Value = value;

        public object Value { get; }
    }

    public class SfNumericTextBox : View
    {
        public static readonly BindableProperty ValueProperty = BindableProperty.Create(nameof(Value), typeof(object), typeof(SfNumericTextBox), 0d,
            BindingMode.TwoWay, coerceValue: (b, v) => ((SfNumericTextBox)b).Clamp(v),
            propertyChanged: (b, o, n) => ((SfNumericTextBox)b).ValueChanged?.Invoke(b, new ValueEventArgs(n)));

        public static readonly BindableProperty MinimumProperty = BindableProperty.Create(nameof(Minimum), typeof(double), typeof(SfNumericTextBox), double.MinValue);

        public static readonly BindableProperty MaximumProperty = BindableProperty.Create(nameof(Maximum), typeof(double), typeof(SfNumericTextBox), double.MaxValue);

        public object Value
        {
            get => GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        public double Minimum
        {
            get => (double)GetValue(MinimumProperty);
            set => SetValue(MinimumProperty, value);
        }

        public double Maximum
        {
            get => (double)GetValue(MaximumProperty);
            set => SetValue(MaximumProperty, value);
        }

        public string FormatString { get; set; }

        /// <summary>
        /// Defaults to 0 here, so Value rounds to whole numbers unless this is set; Syncfusion's
        /// default is 2.
        /// </summary>
        public int MaximumNumberDecimalDigits { get; set; }

        public bool SelectAllOnFocus { get; set; }

        public Color TextColor { get; set; }

        public Color BorderColor { get; set; }

        public double FontSize { get; set; }

        public string Watermark { get; set; }

        public event EventHandler<ValueEventArgs> ValueChanged;

        object Clamp(object value)
        {
            if (value == null)
            {
                return null;
            }

            var number = Convert.ToDouble(value);
            return Math.Round(Math.Max(Minimum, Math.Min(Maximum, number)), MaximumNumberDecimalDigits);
        }
    }
}
