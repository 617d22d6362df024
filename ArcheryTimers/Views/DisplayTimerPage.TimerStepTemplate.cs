/*
 * Builds in code the visual tree for one timer step card, shown inside the page's
 * DisplayTimersCollectionView. TimerStepTemplate keeps a reference to its owning page;
 * LoadDataTemplate uses it twice: to look up the height converter through FindResource, and as the
 * source of the card's height binding. Each call to LoadDataTemplate creates a fresh set of views.
 * All other bindings leave their source unset, so they resolve against the item object the
 * collection view assigns as BindingContext. The one exception is the tap command, which is found
 * on the nearest ancestor whose BindingContext is a DisplayTimerViewModel.
 */
namespace ArcheryTimers.Views {
    using System.ComponentModel;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using Xamarin.Forms.Internals;
    using Xamarin.Forms.Xaml.Internals;
    
    public partial class DisplayTimerPage : ContentPage {
        
        private sealed class TimerStepTemplate {
            
            /// <summary>
            /// The owning page. FindResource tolerates it being null, but LoadDataTemplate reads
            /// page.DisplayTimersCollectionView directly, so a non-null page is required before
            /// building a card.
            /// </summary>
            private readonly DisplayTimerPage page;
            
            internal TimerStepTemplate(DisplayTimerPage page) {
                this.page = page;
            }
            
            /// <summary>
            /// Looks up a resource in two places. It checks the page's own Resources first, then
            /// the application's Resources. The first match wins, so a page-level entry hides an
            /// application-level one with the same key. If neither dictionary exists or holds the
            /// key, it returns null rather than throwing.
            /// </summary>
            private object FindResource(string key) {
                object value;
                if (page != null && page.Resources != null && page.Resources.TryGetValue(key, out value)) {
                    return value;
                }
                if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out value)) {
                    return value;
                }
                return null;
            }
            
            /// <summary>
            /// Returns the root Grid of one card. The tree is cardGrid → stepFrame → stepGrid → six
            /// labels. The order of steps matters only in that stepGrid is filled before it becomes
            /// the frame's content, and the frame is added to cardGrid last.
            /// </summary>
            internal object LoadDataTemplate() {
                var cardGrid = new Grid();
                // A 5-unit left and right padding on the outer grid leaves a gap between the frame
                // and the card edge. Top and bottom padding stay at zero.
                cardGrid.SetValue(global::Xamarin.Forms.Layout.PaddingProperty, new Thickness(5D, 0D, 5D, 0D));
                // The card's requested height follows the collection view's own Height, passed
                // through the "HeightConverter" resource. If that key is missing, or the resource
                // is not an IValueConverter, the `as` cast yields null. In that case the binding
                // runs with no converter and copies the collection view's Height unchanged.
                var heightBinding = new Binding("Height", BindingMode.Default, FindResource("HeightConverter") as IValueConverter, null, null, page.DisplayTimersCollectionView);
                cardGrid.SetBinding(VisualElement.HeightRequestProperty, heightBinding);
                cardGrid.SetValue(View.HorizontalOptionsProperty, LayoutOptions.FillAndExpand);
                cardGrid.SetValue(View.VerticalOptionsProperty, LayoutOptions.FillAndExpand);
                
                var stepFrame = new Xamarin.Forms.Frame();
                // Zero margin and padding on the frame let stepGrid fill the whole rounded area.
                // The 5-unit gap between cards therefore comes only from cardGrid's padding.
                stepFrame.SetValue(View.MarginProperty, new Thickness(0D));
                stepFrame.SetValue(global::Xamarin.Forms.Layout.PaddingProperty, new Thickness(0D));
                // Binds to the item's StepColor, so each step can colour its own card. Border,
                // corner radius and shadow are fixed values.
                stepFrame.SetBinding(VisualElement.BackgroundColorProperty, "StepColor");
                stepFrame.SetValue(Frame.BorderColorProperty, Color.DimGray);
                stepFrame.SetValue(Frame.CornerRadiusProperty, 15F);
                stepFrame.SetValue(Frame.HasShadowProperty, false);
                stepFrame.SetValue(View.HorizontalOptionsProperty, LayoutOptions.FillAndExpand);
                stepFrame.SetValue(View.VerticalOptionsProperty, LayoutOptions.FillAndExpand);
                
                var skipTapGesture = new TapGestureRecognizer();
                // FindAncestorBindingContext walks up the visual tree to the first element whose
                // BindingContext is a DisplayTimerViewModel. The command therefore comes from the
                // page's view model, not from the step item.
                var commandSource = new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(global::ArcheryTimers.ViewModels.DisplayTimerViewModel));
                skipTapGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("MyTimerStepSkipSingleTapped", source: commandSource));
                // The path "." passes the whole bound step item as the command parameter, so the
                // view model learns which card was tapped.
                skipTapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
                skipTapGesture.SetValue(TapGestureRecognizer.NumberOfTapsRequiredProperty, 1);
                stepFrame.GestureRecognizers.Add(skipTapGesture);
                
                var stepGrid = new Grid();
                stepGrid.SetValue(global::Xamarin.Forms.Layout.PaddingProperty, new Thickness(0D, 0D, 0D, 0D));
                stepGrid.SetValue(View.HorizontalOptionsProperty, LayoutOptions.FillAndExpand);
                // Zero row spacing keeps the four rows packed together. Any gaps come from each
                // label's own margin.
                stepGrid.SetValue(Grid.RowSpacingProperty, 0D);
                stepGrid.SetValue(View.VerticalOptionsProperty, LayoutOptions.FillAndExpand);
                var topRow = new RowDefinition();
                // Row heights are Auto, *, Auto, *. The header row and the duration row size to
                // their content. The name row and the description row split the remaining height
                // equally. For example, a 200-unit grid with two 20-unit auto rows gives 80 units
                // each to rows 1 and 3.
                topRow.SetValue(RowDefinition.HeightProperty, new GridLengthTypeConverter().ConvertFromInvariantString("Auto"));
                stepGrid.RowDefinitions.Add(topRow);
                var nameRow = new RowDefinition();
                nameRow.SetValue(RowDefinition.HeightProperty, new GridLengthTypeConverter().ConvertFromInvariantString("*"));
                stepGrid.RowDefinitions.Add(nameRow);
                var durationRow = new RowDefinition();
                durationRow.SetValue(RowDefinition.HeightProperty, new GridLengthTypeConverter().ConvertFromInvariantString("Auto"));
                stepGrid.RowDefinitions.Add(durationRow);
                var descriptionRow = new RowDefinition();
                descriptionRow.SetValue(RowDefinition.HeightProperty, new GridLengthTypeConverter().ConvertFromInvariantString("*"));
                stepGrid.RowDefinitions.Add(descriptionRow);
                var leftColumn = new ColumnDefinition();
                // Column widths are *, 3*, *, which is a 1:3:1 split. With 300 units of width, the
                // columns get 60, 180 and 60, so the centre column holds the set name and the
                // duration.
                leftColumn.SetValue(ColumnDefinition.WidthProperty, new GridLengthTypeConverter().ConvertFromInvariantString("*"));
                stepGrid.ColumnDefinitions.Add(leftColumn);
                var middleColumn = new ColumnDefinition();
                middleColumn.SetValue(ColumnDefinition.WidthProperty, new GridLengthTypeConverter().ConvertFromInvariantString("3*"));
                stepGrid.ColumnDefinitions.Add(middleColumn);
                var rightColumn = new ColumnDefinition();
                rightColumn.SetValue(ColumnDefinition.WidthProperty, new GridLengthTypeConverter().ConvertFromInvariantString("*"));
                stepGrid.ColumnDefinitions.Add(rightColumn);
                
                // The header row holds three small labels: elapsed time on the left, set name in
                // the centre, and set count on the right, aligned to the end.
                var setCountLabel = new Label();
                setCountLabel.SetValue(Grid.RowProperty, 0);
                setCountLabel.SetValue(Grid.ColumnProperty, 2);
                // The 10-unit right margin keeps the right-aligned set count clear of the frame's
                // rounded corner. The elapsed-time label gets the mirror-image 10-unit left
                // margin.
                setCountLabel.SetValue(View.MarginProperty, new Thickness(0D, 5D, 10D, 0D));
                setCountLabel.SetValue(global::Xamarin.Forms.Label.FontSizeProperty, 10D);
                setCountLabel.SetValue(View.HorizontalOptionsProperty, LayoutOptions.FillAndExpand);
                setCountLabel.SetValue(Label.HorizontalTextAlignmentProperty, new global::Xamarin.Forms.TextAlignmentConverter().ConvertFromInvariantString("End"));
                setCountLabel.SetBinding(global::Xamarin.Forms.Label.TextProperty, "SetCount");
                setCountLabel.SetBinding(global::Xamarin.Forms.Label.TextColorProperty, "StepTextColor");
                stepGrid.Children.Add(setCountLabel);
                
                var elapsedTimeLabel = new Label();
                elapsedTimeLabel.SetValue(Grid.RowProperty, 0);
                elapsedTimeLabel.SetValue(Grid.ColumnProperty, 0);
                elapsedTimeLabel.SetValue(View.MarginProperty, new Thickness(10D, 5D, 0D, 0D));
                elapsedTimeLabel.SetValue(global::Xamarin.Forms.Label.FontSizeProperty, 10D);
                elapsedTimeLabel.SetValue(View.HorizontalOptionsProperty, LayoutOptions.FillAndExpand);
                elapsedTimeLabel.SetValue(Label.HorizontalTextAlignmentProperty, new global::Xamarin.Forms.TextAlignmentConverter().ConvertFromInvariantString("Start"));
                elapsedTimeLabel.SetBinding(global::Xamarin.Forms.Label.TextProperty, "ElapsedTime");
                elapsedTimeLabel.SetBinding(global::Xamarin.Forms.Label.TextColorProperty, "StepTextColor");
                stepGrid.Children.Add(elapsedTimeLabel);
                
                var setNameLabel = new Label();
                setNameLabel.SetValue(Grid.RowProperty, 0);
                setNameLabel.SetValue(Grid.ColumnProperty, 1);
                setNameLabel.SetValue(View.MarginProperty, new Thickness(5D, 0D, 5D, 0D));
                setNameLabel.SetValue(global::Xamarin.Forms.Label.FontSizeProperty, 16D);
                setNameLabel.SetValue(View.HorizontalOptionsProperty, LayoutOptions.FillAndExpand);
                setNameLabel.SetValue(Label.HorizontalTextAlignmentProperty, new global::Xamarin.Forms.TextAlignmentConverter().ConvertFromInvariantString("Center"));
                // Tail truncation keeps a long set name on one line inside the centre column, so
                // it cannot push the header row taller.
                setNameLabel.SetValue(Label.LineBreakModeProperty, global::Xamarin.Forms.LineBreakMode.TailTruncation);
                setNameLabel.SetBinding(global::Xamarin.Forms.Label.TextProperty, "SetName");
                setNameLabel.SetBinding(global::Xamarin.Forms.Label.TextColorProperty, "StepTextColor");
                setNameLabel.SetValue(Label.VerticalTextAlignmentProperty, new global::Xamarin.Forms.TextAlignmentConverter().ConvertFromInvariantString("Center"));
                stepGrid.Children.Add(setNameLabel);
                
                // The step name spans all three columns of row 1, which is a star row. It uses
                // AutoLabel with MinFontSize 16 and MaxFontSize 40, and is bold and centred on
                // both axes.
                var nameLabel = new global::ArcheryTimers.Code.AutoLabel();
                nameLabel.SetValue(Grid.RowProperty, 1);
                nameLabel.SetValue(Grid.ColumnProperty, 0);
                nameLabel.SetValue(Grid.ColumnSpanProperty, 3);
                nameLabel.SetValue(View.MarginProperty, new Thickness(5D, 0D, 5D, 0D));
                nameLabel.SetValue(Label.FontAttributesProperty, new global::Xamarin.Forms.FontAttributesConverter().ConvertFromInvariantString("Bold"));
                nameLabel.SetValue(View.HorizontalOptionsProperty, LayoutOptions.FillAndExpand);
                nameLabel.SetValue(Label.HorizontalTextAlignmentProperty, new global::Xamarin.Forms.TextAlignmentConverter().ConvertFromInvariantString("Center"));
                nameLabel.SetValue(Label.LineBreakModeProperty, global::Xamarin.Forms.LineBreakMode.TailTruncation);
                nameLabel.SetValue(global::ArcheryTimers.Code.AutoLabel.MaxFontSizeProperty, 40D);
                nameLabel.SetValue(global::ArcheryTimers.Code.AutoLabel.MinFontSizeProperty, 16D);
                nameLabel.SetBinding(global::Xamarin.Forms.Label.TextProperty, "Name");
                nameLabel.SetBinding(global::Xamarin.Forms.Label.TextColorProperty, "StepTextColor");
                nameLabel.SetValue(Label.VerticalTextAlignmentProperty, new global::Xamarin.Forms.TextAlignmentConverter().ConvertFromInvariantString("Center"));
                stepGrid.Children.Add(nameLabel);
                
                var durationLabel = new Label();
                // The duration sits only in the centre column of row 2. It is an Auto row, so its
                // height comes from this 16-point bold text.
                durationLabel.SetValue(Grid.RowProperty, 2);
                durationLabel.SetValue(Grid.ColumnProperty, 1);
                durationLabel.SetValue(Label.FontAttributesProperty, new global::Xamarin.Forms.FontAttributesConverter().ConvertFromInvariantString("Bold"));
                durationLabel.SetValue(global::Xamarin.Forms.Label.FontSizeProperty, 16D);
                durationLabel.SetValue(View.HorizontalOptionsProperty, LayoutOptions.FillAndExpand);
                durationLabel.SetValue(Label.HorizontalTextAlignmentProperty, new global::Xamarin.Forms.TextAlignmentConverter().ConvertFromInvariantString("Center"));
                durationLabel.SetBinding(global::Xamarin.Forms.Label.TextProperty, "Duration");
                durationLabel.SetBinding(global::Xamarin.Forms.Label.TextColorProperty, "StepTextColor");
                stepGrid.Children.Add(durationLabel);
                
                // The description spans the full width of row 3 and wraps by word. It is aligned
                // to the top so that, in a tall star row, the text starts directly under the
                // duration.
                var descriptionLabel = new Label();
                descriptionLabel.SetValue(Grid.RowProperty, 3);
                descriptionLabel.SetValue(Grid.ColumnProperty, 0);
                descriptionLabel.SetValue(Grid.ColumnSpanProperty, 3);
                // This label sets Padding, not Margin, so its 5-unit side inset sits inside the
                // label's own bounds.
                descriptionLabel.SetValue(Label.PaddingProperty, new Thickness(5D, 0D, 5D, 0D));
                descriptionLabel.SetValue(global::Xamarin.Forms.Label.FontSizeProperty, 14D);
                descriptionLabel.SetValue(View.HorizontalOptionsProperty, LayoutOptions.FillAndExpand);
                descriptionLabel.SetValue(Label.HorizontalTextAlignmentProperty, new global::Xamarin.Forms.TextAlignmentConverter().ConvertFromInvariantString("Center"));
                descriptionLabel.SetValue(Label.LineBreakModeProperty, global::Xamarin.Forms.LineBreakMode.WordWrap);
                descriptionLabel.SetBinding(global::Xamarin.Forms.Label.TextProperty, "Description");
                // All six labels bind TextColor to the item's StepTextColor, so text colour can
                // change per step together with StepColor.
                descriptionLabel.SetBinding(global::Xamarin.Forms.Label.TextColorProperty, "StepTextColor");
                descriptionLabel.SetValue(Label.VerticalTextAlignmentProperty, new global::Xamarin.Forms.TextAlignmentConverter().ConvertFromInvariantString("Start"));
                stepGrid.Children.Add(descriptionLabel);
                
                // The grid becomes the frame's single content only after all its children are
                // added. Then the frame is placed in the outer grid, and that outer grid is
                // returned as the card's root.
                stepFrame.SetValue(ContentView.ContentProperty, stepGrid);
                cardGrid.Children.Add(stepFrame);
                return cardGrid;
            }
        }
    }
}
