/*
 * Builds, in code, the row view for the timers list: a swipe view whose right-side items offer
 * Info, Edit and Delete, wrapping a rounded frame with a two-row grid that shows a timer's name
 * and description. Every binding resolves against the row's item, except the Edit command, which
 * comes from the list view's own binding context. Icons are fetched by key through
 * FindStaticResource, which checks page resources before application resources.
 */
using System.Collections.Generic;
using ArcheryTimers.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ArcheryTimers.Views {
    public partial class TimersPage : ContentPage {
        /// <summary>
        /// Each call builds a new element tree, so no control is shared between rows.
        /// </summary>
        private object LoadTimerItemTemplate() {
            var itemsSwipeView = new SwipeView { StyleId = "ItemsSwipeView" };

            var infoTimer = new SwipeItem { StyleId = "InfoTimer" };
            infoTimer.BackgroundColor = Color.LightGoldenrodYellow;
            infoTimer.Clicked += InfoTimer_OnClicked;
            // Binding "." makes the row's item itself the command parameter; Delete and Edit do
            // the same.
            infoTimer.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
            // A missing key throws KeyNotFoundException, and a resource that is not an ImageSource
            // fails the cast.
            infoTimer.IconImageSource = (ImageSource) FindStaticResource("InfoSolidmage");
            infoTimer.Text = "Info";
            itemsSwipeView.RightItems.Add(infoTimer);

            var editTimer = new SwipeItem();
            editTimer.BackgroundColor = Color.LightGreen;
            // Edit uses a command rather than a Clicked handler; the row's context is the item, so
            // the command is reached through ItemsListView's BindingContext instead.
            editTimer.SetBinding(MenuItem.CommandProperty,
                new Binding("BindingContext.EditMyTimerCommand", source: ItemsListView));
            editTimer.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
            editTimer.IconImageSource = (ImageSource) FindStaticResource("PencilImage");
            editTimer.Text = "Edit";
            itemsSwipeView.RightItems.Add(editTimer);

            var deleteTimer = new SwipeItem { StyleId = "DeleteTimer" };
            deleteTimer.BackgroundColor = Color.Salmon;
            deleteTimer.Clicked += DeleteTimer_OnClicked;
            deleteTimer.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
            deleteTimer.IconImageSource = (ImageSource) FindStaticResource("TrashAltRegularImage");
            deleteTimer.Text = "Delete";
            itemsSwipeView.RightItems.Add(deleteTimer);

            // Gray behind the frame on Android only; other platforms keep the default.
            var stackLayout = new StackLayout {
                BackgroundColor = Device.RuntimePlatform == Device.Android ? Color.Gray : Color.Default
            };

            var frame = new Frame {
                Padding = new Thickness(5),
                BackgroundColor = Color.Transparent,
                CornerRadius = 15f,
                HasShadow = false
            };

            // The group and state names must be the framework's standard ones for selection to
            // switch states; Normal takes the item's TimerColor and Selected overrides it with
            // orange.
            var commonStates = new VisualStateGroup { Name = "CommonStates" };
            var normalState = new VisualState { Name = "Normal" };
            normalState.Setters.Add(new Setter {
                Property = VisualElement.BackgroundColorProperty,
                Value = new Binding("TimerColor")
            });
            commonStates.States.Add(normalState);
            var selectedState = new VisualState { Name = "Selected" };
            selectedState.Setters.Add(new Setter {
                Property = VisualElement.BackgroundColorProperty,
                Value = Color.Orange
            });
            commonStates.States.Add(selectedState);
            // The states are attached to the frame, so selection recolours the frame, not the grid
            // or stack layout.
            VisualStateManager.GetVisualStateGroups(frame).Add(commonStates);

            var grid = new Grid {
                Padding = new Thickness(5),
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            // Row 0 sizes to the name; row 1 takes the remaining height for the description.
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            var nameLabel = new Label {
                Padding = new Thickness(5, 0, 0, 0),
                FontAttributes = FontAttributes.Bold,
                FontSize = 16,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            Grid.SetRow(nameLabel, 0);
            nameLabel.SetBinding(Label.TextProperty, new Binding("Name"));
            // Both labels bind TimerTextColor, so name and description always share one text
            // colour.
            nameLabel.SetBinding(Label.TextColorProperty, new Binding("TimerTextColor"));
            grid.Children.Add(nameLabel);

            var descriptionLabel = new Label {
                Padding = new Thickness(5, 0, 0, 0),
                FontSize = 14,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            Grid.SetRow(descriptionLabel, 1);
            Grid.SetColumn(descriptionLabel, 0);
            descriptionLabel.SetBinding(Label.TextProperty, new Binding("Description"));
            descriptionLabel.SetBinding(Label.TextColorProperty, new Binding("TimerTextColor"));
            grid.Children.Add(descriptionLabel);

            frame.Content = grid;
            stackLayout.Children.Add(frame);
            // Nesting is swipe view, stack layout, frame, then grid.
            itemsSwipeView.Content = stackLayout;
            return itemsSwipeView;
        }

        /// <summary>
        /// Page resources win over application ones with the same key; a null Application.Current
        /// skips the second lookup and leads straight to the exception.
        /// </summary>
        private object FindStaticResource(string key) {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            throw new KeyNotFoundException($"StaticResource not found for key {key}");
        }
    }
}
