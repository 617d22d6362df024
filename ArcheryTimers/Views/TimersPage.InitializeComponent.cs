/*
 * Builds the timers page's view tree in code: the top row of a two-row grid layers the timer list,
 * a floating add button and a busy spinner over a gradient, and the second row holds a promotional
 * banner. Bindings expect the binding context to supply Title, MyTimers and IsBusy.
 */
using ArcheryTimers.Models;
using ArcheryTimers.Services;
using ArcheryTimers.ViewModels;
using Shiny;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using iOSSpecific = Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace ArcheryTimers.Views
{
    public partial class TimersPage : ContentPage
    {
        // The named views the page builds in InitializeComponent.
        private TimersPage BrowseRoutinesPageName;
        /// <summary>
        /// Auto-height second row, sized by the banner layout.
        /// </summary>
        private RowDefinition AdRowDefinition;
        private CollectionView ItemsListView;
        private Button NewTimerPopupButton;
        private StackLayout AdMobStackLayout;
        /// <summary>
        /// Starts hidden, so the banner content stays invisible inside its black 120-high strip
        /// until this is made visible.
        /// </summary>
        private StackLayout NotAdMobTop;

        /// <summary>
        /// Loads one timer row from the page's item template.
        /// </summary>
        private sealed class TimerItemTemplate
        {
            /// <summary>
            /// Holds the template itself first, then the list's ancestors up to the page.
            /// </summary>
            internal object[] parentValues;
            internal TimersPage root;

            internal object LoadDataTemplate() => root.LoadTimerItemTemplate();
        }

        private void InitializeComponent()
        {
            BrowseRoutinesPageName = this;

            this.SetBinding(TitleProperty, "Title");
            SetValue(iOSSpecific.NavigationPage.StatusBarTextColorModeProperty, iOSSpecific.StatusBarTextColorMode.MatchNavigationBarTextLuminosity);
            SetValue(iOSSpecific.Page.UseSafeAreaProperty, true);
            BackgroundColor = Color.FromHex("#005A00");
            Shell.SetPresentationMode(this, PresentationMode.NotAnimated);

            var titleArcherySpan = new Span { Text = "Archery" };
            titleArcherySpan.SetDynamicResource(Span.TextColorProperty, "TextPrimaryColor");
            var titleTimersSpan = new Span { Text = "Timers" };
            titleTimersSpan.SetDynamicResource(Span.TextColorProperty, "AccentColor");
            var titleText = new FormattedString();
            titleText.Spans.Add(titleArcherySpan);
            titleText.Spans.Add(titleTimersSpan);
            var titleLabel = new Label
            {
                FontSize = 18,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                FormattedText = titleText
            };
            var titleView = new StackLayout();
            titleView.Children.Add(titleLabel);
            Shell.SetTitleView(this, titleView);

            var rootGrid = new Grid
            {
                RowSpacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            rootGrid.SetDynamicResource(View.MarginProperty, "SafeAreaInsets");
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            AdRowDefinition = new RowDefinition { Height = GridLength.Auto };
            rootGrid.RowDefinitions.Add(AdRowDefinition);

            var backgroundGradient = new LinearGradientBrush
            {
                StartPoint = new Point(0, 0.2),
                EndPoint = new Point(0, 1)
            };
            backgroundGradient.GradientStops.Add(new GradientStop(Color.Black, 0f));
            backgroundGradient.GradientStops.Add(new GradientStop(Color.White, 1f));
            var backgroundLayout = new AbsoluteLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Background = backgroundGradient
            };
            Grid.SetRow(backgroundLayout, 0);

            var timersGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            timersGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            timersGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            var hintLabel = new Label
            {
                Margin = new Thickness(0),
                Padding = new Thickness(0, 5, 0, 0),
                FontSize = 12,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                Text = "Swipe left for more. Tap to run ",
                TextColor = Color.White,
                VerticalTextAlignment = TextAlignment.End
            };
            Grid.SetRow(hintLabel, 0);
            timersGrid.Children.Add(hintLabel);

            ItemsListView = new CollectionView
            {
                Margin = new Thickness(10, 0, 10, 0),
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(ItemsListView, 1);
            ItemsListView.SetBinding(ItemsView.ItemsSourceProperty, "MyTimers");
            ItemsListView.SelectionChanged += ItemsListView_OnSelectionChanged;
            ItemsListView.SelectionMode = SelectionMode.Single;
            ItemsListView.VerticalOptions = LayoutOptions.FillAndExpand;
            ItemsListView.ItemsLayout = new GridItemsLayout(ItemsLayoutOrientation.Vertical) { VerticalItemSpacing = 10 };
            var templateParents = new object[] { null, ItemsListView, timersGrid, backgroundLayout, rootGrid, this };
            var timerTemplateLoader = new TimerItemTemplate { parentValues = templateParents, root = this };
            var timerTemplate = new DataTemplate(timerTemplateLoader.LoadDataTemplate);
            templateParents[0] = timerTemplate;
            ItemsListView.ItemTemplate = timerTemplate;
            timersGrid.Children.Add(ItemsListView);
            backgroundLayout.Children.Add(timersGrid);

            NewTimerPopupButton = new Button
            {
                BackgroundColor = Color.FromHex("#B0FFFFFF"),
                CornerRadius = 40,
                FontFamily = "FontAwesomeSolidFontFamily",
                FontSize = 35,
                HeightRequest = 20
            };
            AbsoluteLayout.SetLayoutBounds(NewTimerPopupButton, new Rectangle(0.98, 0.98, 80, 80));
            AbsoluteLayout.SetLayoutFlags(NewTimerPopupButton, AbsoluteLayoutFlags.PositionProportional);
            NewTimerPopupButton.Clicked += NewTimerPopupButton_OnClicked;
            NewTimerPopupButton.Text = (string)Application.Current.Resources["PlusCircle"];
            NewTimerPopupButton.SetDynamicResource(Button.TextColorProperty, "Primary");
            NewTimerPopupButton.WidthRequest = 20;
            backgroundLayout.Children.Add(NewTimerPopupButton);

            var busyIndicator = new ActivityIndicator
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Color = Color.OrangeRed,
                Scale = Device.RuntimePlatform == Device.iOS ? 2d : Device.RuntimePlatform == Device.Android ? 1d : 0d
            };
            Grid.SetRow(busyIndicator, 1);
            AbsoluteLayout.SetLayoutBounds(busyIndicator, new Rectangle(0.5, 0.5, 100, 100));
            AbsoluteLayout.SetLayoutFlags(busyIndicator, AbsoluteLayoutFlags.PositionProportional);
            busyIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsBusy");
            backgroundLayout.Children.Add(busyIndicator);
            rootGrid.Children.Add(backgroundLayout);

            AdMobStackLayout = new StackLayout
            {
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                BackgroundColor = Color.Black,
                HeightRequest = 120,
                Spacing = 0,
                VerticalOptions = LayoutOptions.StartAndExpand
            };
            Grid.SetRow(AdMobStackLayout, 1);

            NotAdMobTop = new StackLayout
            {
                IsVisible = false,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            var adFrame = new Frame
            {
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                CornerRadius = 15,
                HasShadow = false,
                IsClippedToBounds = true
            };
            var adTapGesture = new TapGestureRecognizer();
            adTapGesture.SetBinding(TapGestureRecognizer.CommandProperty,
                new Binding("AdTapped", source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(TimersViewModel))));
            adTapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
            adTapGesture.NumberOfTapsRequired = 1;
            adFrame.GestureRecognizers.Add(adTapGesture);

            var adContent = new StackLayout { VerticalOptions = LayoutOptions.FillAndExpand };

            var adGrid = new Grid
            {
                Background = new SolidColorBrush(Color.FromHex("#FF005a00")),
                ColumnSpacing = 0,
                HeightRequest = 100,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            adGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            adGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            adGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            var adImage = new Image
            {
                Margin = new Thickness(0, 10, 0, 10),
                Aspect = Aspect.AspectFit,
                HeightRequest = 90,
                Source = ImageSource.FromResource("ArcheryTimers.Images.ic_launcher_round.png", typeof(TimersPage).Assembly),
                WidthRequest = 90
            };
            Grid.SetColumn(adImage, 0);
            adGrid.Children.Add(adImage);

            var adGradient = new LinearGradientBrush
            {
                StartPoint = new Point(0, 0),
                EndPoint = new Point(1, 0)
            };
            adGradient.GradientStops.Add(new GradientStop(Color.FromHex("#005A00"), 0.6f));
            adGradient.GradientStops.Add(new GradientStop(Color.Gold, 1f));
            var adTextLayout = new StackLayout
            {
                Margin = new Thickness(0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Background = adGradient
            };
            Grid.SetColumn(adTextLayout, 1);

            var adTextGrid = new Grid { HeightRequest = 100 };
            adTextGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            adTextGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var adArcherySpan = new Span { Text = "Archery" };
            adArcherySpan.SetDynamicResource(Span.TextColorProperty, "TextPrimaryColor");
            var adSuccessSpan = new Span { Text = "Success" };
            adSuccessSpan.SetDynamicResource(Span.TextColorProperty, "AccentColor");
            var adText = new FormattedString();
            adText.Spans.Add(adArcherySpan);
            adText.Spans.Add(adSuccessSpan);
            adText.Spans.Add(new Span { Text = Environment.NewLine });
            adText.Spans.Add(new Span { FontSize = 12, Text = "Score, Plot and Analyse" });
            adText.Spans.Add(new Span { Text = Environment.NewLine });
            adText.Spans.Add(new Span { FontSize = 12, Text = "your rounds" });
            var adTitleLabel = new Label
            {
                Padding = new Thickness(5, 10, 0, 10),
                FontSize = 16,
                HorizontalTextAlignment = TextAlignment.Start,
                IsEnabled = false,
                TextColor = Color.White,
                VerticalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                FormattedText = adText
            };
            Grid.SetColumnSpan(adTitleLabel, 2);
            adTextGrid.Children.Add(adTitleLabel);

            var moreLayout = new StackLayout
            {
                Margin = new Thickness(0, 10, 5, 0),
                VerticalOptions = LayoutOptions.Start
            };
            Grid.SetColumn(moreLayout, 1);
            var moreFrame = new Frame
            {
                Margin = new Thickness(0),
                Padding = new Thickness(10, 5, 10, 5),
                Background = new SolidColorBrush(Color.FromHex("#FF005a00")),
                CornerRadius = 10,
                HasShadow = false
            };
            Grid.SetColumn(moreFrame, 1);
            var moreLabel = new Label
            {
                Margin = new Thickness(0),
                FontSize = 10,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                Text = "More",
                TextColor = Color.White,
                VerticalOptions = LayoutOptions.Start,
                VerticalTextAlignment = TextAlignment.Start
            };
            Grid.SetColumn(moreLabel, 1);
            moreFrame.Content = moreLabel;
            moreLayout.Children.Add(moreFrame);
            adTextGrid.Children.Add(moreLayout);

            var adBadgeLayout = new StackLayout
            {
                Margin = new Thickness(5, 10, 5, 10),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.End
            };
            Grid.SetColumn(adBadgeLayout, 1);
            var adBadgeFrame = new Frame
            {
                Margin = new Thickness(0),
                Padding = new Thickness(3, 0, 3, 0),
                BackgroundColor = Color.LightGoldenrodYellow,
                CornerRadius = 5,
                HasShadow = false
            };
            var adBadgeText = new FormattedString();
            adBadgeText.Spans.Add(new Span { Text = "Ad" });
            var adBadgeLabel = new Label
            {
                Margin = new Thickness(0),
                Padding = new Thickness(5, 0, 5, 0),
                FontSize = 8,
                HorizontalTextAlignment = TextAlignment.Center,
                IsEnabled = false,
                TextColor = Color.Gray,
                VerticalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                FormattedText = adBadgeText
            };
            adBadgeFrame.Content = adBadgeLabel;
            adBadgeLayout.Children.Add(adBadgeFrame);
            adTextGrid.Children.Add(adBadgeLayout);

            adTextLayout.Children.Add(adTextGrid);
            adGrid.Children.Add(adTextLayout);
            adContent.Children.Add(adGrid);
            adFrame.Content = adContent;
            NotAdMobTop.Children.Add(adFrame);
            AdMobStackLayout.Children.Add(NotAdMobTop);
            rootGrid.Children.Add(AdMobStackLayout);

            Content = rootGrid;
        }
    }
}
