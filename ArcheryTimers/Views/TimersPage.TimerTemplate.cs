/*
 * Builds the per-item template for timer lists: two labels, name above description, bound to the
 * item and tinted by its text color.
 */
using System.Reactive;
using System.Reactive.Linq;
using ArcheryTimers.Models;
using ArcheryTimers.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;



using Color = System.Drawing.Color;
namespace ArcheryTimers.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TimersPage : ContentPage
    {
        private static DataTemplate CreateTimerTemplate()
        {
            // The factory runs for each rendered item, so every item gets its own labels.
            return new DataTemplate(() =>
            {
                var nameLabel = new Label();
                // nameof gives only the path string, which resolves against each item's binding
                // context.
                nameLabel.SetBinding(Label.TextProperty, nameof(MyTimer.Name));
                nameLabel.SetBinding(Label.TextColorProperty, nameof(MyTimer.TimerTextColor));

                var descriptionLabel = new Label();
                descriptionLabel.SetBinding(Label.TextProperty, nameof(MyTimer.Description));
                descriptionLabel.SetBinding(Label.TextColorProperty, nameof(MyTimer.TimerTextColor));

                // StackLayout's default vertical orientation keeps the name above the description.
                return new StackLayout
                {
                    Children = { nameLabel, descriptionLabel }
                };
            });
        }
    }
}
