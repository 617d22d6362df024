/*
 * Holds a Xamarin.Forms behavior with three bindable properties (an integer location, an untyped
 * entity and a CarouselView) and, for the display-timer page, a method that scrolls the page's
 * timer list to a given item. The behavior only stores values through its bindable properties and
 * declares no attach or detach handling.
 */
using System;
using ArcheryTimers.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ArcheryTimers.Models;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ReactiveUI;
using System.Timers;

namespace ArcheryTimers.Views
{
    public class JumpToLocationBehavior : Behavior<VisualElement>
    {
        /// <summary>
        /// The property is registered under the name "LocationIndex" with a default of 0, and
        /// LocationIndex below reads and writes through this field.
        /// </summary>
        public static readonly BindableProperty LocationProperty = BindableProperty.Create(
            "LocationIndex", typeof(int), typeof(JumpToLocationBehavior), 0);

        public static readonly BindableProperty EntityProperty = BindableProperty.Create(
            "Entity", typeof(object), typeof(JumpToLocationBehavior), default(object));

        public static readonly BindableProperty CarouselProperty = BindableProperty.Create(
            "Carousel", typeof(CarouselView), typeof(JumpToLocationBehavior), default(CarouselView));

        public int LocationIndex
        {
            get { return (int)GetValue(LocationProperty); }
            set { SetValue(LocationProperty, value); }
        }

        public object Entity
        {
            get { return GetValue(EntityProperty); }
            set { SetValue(EntityProperty, value); }
        }

        public CarouselView Carousel
        {
            get { return (CarouselView)GetValue(CarouselProperty); }
            set { SetValue(CarouselProperty, value); }
        }
    }


    public partial class DisplayTimerPage : ContentPage
    {
        /// <summary>
        /// Scrolls with animation until x sits at the start of the visible area, passing no group.
        /// Any exception is written to the console and not passed on to the caller.
        /// </summary>
        private async void JumpToLocationAsync(MyTimerDisplay x)
        {
            try
            {
                // When the view is null, no scroll happens.
                if (DisplayTimersCollectionView != null)
                {
                    DisplayTimersCollectionView.ScrollTo(x, null, ScrollToPosition.Start, true);
                }
            }
            catch (Exception e)
            {
                System.Console.WriteLine(e);
            }
        }
    }
}
