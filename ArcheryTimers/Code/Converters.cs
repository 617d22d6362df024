/*
 * Value converters for the timer XAML: time text for a seconds count, a group's place in its list,
 * and visibility tests on a step's type. The time converter formats through
 * DisplayTimerViewModel.TimeSpanToShortForm and parses back by splitting on colons.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using ArcheryTimers.Models;
using ArcheryTimers.ViewModels;
using Xamarin.Forms;

namespace ArcheryTimers.Code
{
    /// <summary>
    /// Seconds to "mm:ss" (or "h:mm:ss") and back.
    /// </summary>
    public class SecondsToTimeFormatString : IValueConverter
    {
        /// <summary>
        /// Any value that is not an int, null included, shows as empty text.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => value is int seconds ? DisplayTimerViewModel.TimeSpanToShortForm(TimeSpan.FromSeconds(seconds)) : "";

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Each field multiplies the total so far by 60, so "1:02:03" gives (1*60+2)*60+3 =
            // 3723 and a bare "90" gives 90. A field that fails to parse, such as the empty one in
            // "" or "5:", leaves the source unchanged.
            var parts = (value as string ?? "").Split(':');
            var seconds = 0;
            foreach (var part in parts)
            {
                if (!int.TryParse(part, NumberStyles.Integer, culture, out var number))
                {
                    return Binding.DoNothing;
                }

                seconds = seconds * 60 + number;
            }

            return seconds;
        }
    }

    /// <summary>
    /// The group's place in the list shown by the CollectionView given as parameter, counted
    /// from 1.
    /// </summary>
    public class ExerciseNumber : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var groups = (parameter as ItemsView)?.ItemsSource as IEnumerable;
            // The source is copied and searched with Equals on each conversion; the third group
            // gives index 2 and shows "3". A missing parameter, a missing ItemsSource or a value
            // not in the list shows empty text.
            var index = groups?.Cast<object>().ToList().IndexOf(value) ?? -1;
            return index < 0 ? "" : (index + 1).ToString(culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>
    /// Where a step row stands against its set's reps: Ready steps run before the reps start, Rest
    /// steps after they end, and every other step inside them.
    /// </summary>
    public abstract class RepBoundaryConverter : IValueConverter
    {
        protected abstract bool IsVisible(int stepType);

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => value is MyTimerStep step ? IsVisible(step.StepType) : value is int stepType && IsVisible(stepType);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>
    /// The two RepStart converters are exact complements, as are the two RepEnd ones, so each pair
    /// shows one of two alternatives for any step; a plain step (0) counts as after rep start and
    /// before rep end.
    /// </summary>
    public class IsVisibleBeforeRepStart : RepBoundaryConverter
    {
        protected override bool IsVisible(int stepType) => stepType == StepType.Ready;
    }

    public class IsVisibleAfterRepStart : RepBoundaryConverter
    {
        protected override bool IsVisible(int stepType) => stepType != StepType.Ready;
    }

    public class IsVisibleBeforeRepEnd : RepBoundaryConverter
    {
        protected override bool IsVisible(int stepType) => stepType != StepType.Rest;
    }

    public class IsVisibleAfterRepEnd : RepBoundaryConverter
    {
        protected override bool IsVisible(int stepType) => stepType == StepType.Rest;
    }
}
