/*
 * Shrinks the label's font until its text, measured with no width limit, fits the label's width.
 * FitText runs on every change of Text, of either end of the size range, and of the allocated
 * size. It tries sizes downward from MaxFontSize in steps of one.
 */
using Xamarin.Forms;

namespace ArcheryTimers.Code
{
    /// <summary>
    /// A label that takes the largest font size between MinFontSize and MaxFontSize at which its
    /// text fits its width.
    /// </summary>
    public class AutoLabel : Label
    {
        public static readonly BindableProperty MinFontSizeProperty =
            BindableProperty.Create(nameof(MinFontSize), typeof(double), typeof(AutoLabel), 10d, propertyChanged: OnSizeRangeChanged);

        public static readonly BindableProperty MaxFontSizeProperty =
            BindableProperty.Create(nameof(MaxFontSize), typeof(double), typeof(AutoLabel), 200d, propertyChanged: OnSizeRangeChanged);

        public double MinFontSize
        {
            get => (double)GetValue(MinFontSizeProperty);
            set => SetValue(MinFontSizeProperty, value);
        }

        public double MaxFontSize
        {
            get => (double)GetValue(MaxFontSizeProperty);
            set => SetValue(MaxFontSizeProperty, value);
        }

        static void OnSizeRangeChanged(BindableObject bindable, object oldValue, object newValue) => ((AutoLabel)bindable).FitText();

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            // Only Text is checked here, so setting FontSize inside FitText does not re-enter it.
            if (propertyName == TextProperty.PropertyName)
            {
                FitText();
            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            FitText();
        }

        void FitText()
        {
            // Width stays -1 until layout, so nothing is fitted before OnSizeAllocated gives a
            // real width; empty text keeps its current size.
            if (Width <= 0 || string.IsNullOrEmpty(Text))
            {
                return;
            }

            var size = MaxFontSize;
            // With the defaults 200 and 10, at most 190 sizes are measured, from 200 down to 11. A
            // fractional range such as 12.5 to 10 tries 12.5, 11.5 and 10.5. In either case the
            // last step sets MinFontSize without measuring it.
            while (size > MinFontSize)
            {
                FontSize = size;
                if (Measure(double.PositiveInfinity, double.PositiveInfinity).Request.Width <= Width)
                {
                    return;
                }

                size--;
            }

            FontSize = MinFontSize;
        }
    }
}
