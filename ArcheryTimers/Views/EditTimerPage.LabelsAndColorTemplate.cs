/*
 * Collapses each settings row whose first child is hidden, and builds a template that fills a
 * 400-unit-high block with the bound timer's colour.
 */
using ArcheryTimers.ViewModels;
using Xamarin.Forms;

namespace ArcheryTimers.Views
{
    public partial class EditTimerPage : ContentPage
    {
        void CheckLabels()
        {
            //In order to hide labels with width changed on EditTimerViewModel cs
            foreach (View child in TimerSettingsView.Children)//cycle through all labels inside
            {
                // Only Grid children are treated as label rows; any other view is left as it is.
                if (child is Grid)
                {
                    Grid g = child as Grid;
                    // The row's first child decides its state, so every Grid here must hold at
                    // least one child.
                    if (g.Children[0].IsVisible == false)
                    {
                        g.Margin = new Thickness(0, 0, 0, 0);
                        // Zero height collapses the row while the Grid stays visible; the -1 below
                        // restores automatic sizing.
                        g.HeightRequest = 0;
                    }
                    else
                    {
                        g.Margin = new Thickness(0, 0, 0, 20);
                        g.HeightRequest = -1;
                    }
                }
            }
        }

        static DataTemplate CreateTimerColorTemplate()
        {
            return new DataTemplate(() =>
            {
                StackLayout colorBlock = new StackLayout
                {
                    HeightRequest = 400,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                // The path is resolved against each item's BindingContext, so bound items need a
                // MyTimer.TimerColor property.
                colorBlock.SetBinding(VisualElement.BackgroundColorProperty, "MyTimer.TimerColor");
                return colorBlock;
            });
        }
    }
}
