namespace ArcheryTimers.Views {
    using System.ComponentModel;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using Xamarin.Forms.Internals;
    using Xamarin.Forms.Xaml.Internals;
    
    public partial class DisplayTimerPage : ContentPage {
        
        /// <summary>
        /// Builds one card of the timer-step list in code; each call returns a new Grid, so every
        /// item gets its own visual tree and its own tap recognizer.
        /// </summary>
        private sealed class TimerStepTemplate {
            
            private readonly DisplayTimerPage page;
            
            internal TimerStepTemplate(DisplayTimerPage page) {
                this.page = page;
            }
            
            /// <summary>
            /// Looks the key up in the page's resources first and then in the application's, so a
            /// page entry overrides an application entry of the same key; returns null when neither
            /// has it.
            /// </summary>
            private object FindResource(string key) {
                object value;
                if (page != null && page.Resources != null && page.Resources.TryGetValue(key, out value)) {
                    return value;
                }
                // Application.Current can be null before the app starts or in isolated hosts, so
                // both it and its resource dictionary are checked before the lookup.
                if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out value)) {
                    return value;
                }
                return null;
            }
            
            /// <summary>
            /// Returns the root as object because a DataTemplate loader yields the view as an
            /// object.
            /// </summary>
            internal object LoadDataTemplate() {
                var __rootElement = new Grid();
                __rootElement.SetValue(global::Xamarin.Forms.Layout.PaddingProperty, new Thickness(5D, 0D, 5D, 0D));
                // The height follows the collection view's own Height, not the item's data, so
                // every card resizes when the list is resized. If no converter named
                // HeightConverter is found, the converter is null and the raw list height is used.
                var heightBinding = new Binding("Height", BindingMode.Default, FindResource("HeightConverter") as IValueConverter, null, null, page.DisplayTimersCollectionView);
                __rootElement.SetBinding(VisualElement.HeightRequestProperty, heightBinding);
                __rootElement.SetValue(View.HorizontalOptionsProperty, LayoutOptions.FillAndExpand);
                __rootElement.SetValue(View.VerticalOptionsProperty, LayoutOptions.FillAndExpand);
                
                // The frame carries the step colour and the rounded border. Zero margin and
                // padding let the colour fill the whole card inside the root's 5-unit side
                // padding.
                var __frame1 = new Xamarin.Forms.Frame();
                __frame1.SetValue(View.MarginProperty, new Thickness(0D));
                __frame1.SetValue(global::Xamarin.Forms.Layout.PaddingProperty, new Thickness(0D));
                // Bound to the item's StepColor, so the background follows the step; the labels
                // bind StepTextColor so the text keeps its contrast against that colour.
                __frame1.SetBinding(VisualElement.BackgroundColorProperty, "StepColor");
                __frame1.SetValue(Frame.BorderColorProperty, Color.DimGray);
                __frame1.SetValue(Frame.CornerRadiusProperty, 15F);
                __frame1.SetValue(Frame.HasShadowProperty, false);
                __frame1.SetValue(View.HorizontalOptionsProperty, LayoutOptions.FillAndExpand);
                __frame1.SetValue(View.VerticalOptionsProperty, LayoutOptions.FillAndExpand);
                
                var tapGestureRecognizer1 = new TapGestureRecognizer();
                // The tap command lives on DisplayTimerViewModel, not on the step, so the binding
                // walks up the tree to the first ancestor whose binding context has that type; if
                // no such ancestor exists the command stays unset and taps do nothing.
                var commandSource = new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(global::ArcheryTimers.ViewModels.DisplayTimerViewModel));
                tapGestureRecognizer1.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("MyTimerStepSkipSingleTapped", source: commandSource));
                // The "." path passes the step item itself as the parameter, so the skip command
                // knows which step was tapped.
                tapGestureRecognizer1.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
                tapGestureRecognizer1.SetValue(TapGestureRecognizer.NumberOfTapsRequiredProperty, 1);
                __frame1.GestureRecognizers.Add(tapGestureRecognizer1);
                
                var __grid2 = new Grid();
                __grid2.SetValue(global::Xamarin.Forms.Layout.PaddingProperty, new Thickness(0D, 0D, 0D, 0D));
                __grid2.SetValue(View.HorizontalOptionsProperty, LayoutOptions.FillAndExpand);
                __grid2.SetValue(Grid.RowSpacingProperty, 0D);
                __grid2.SetValue(View.VerticalOptionsProperty, LayoutOptions.FillAndExpand);
                // Rows 0 and 2 size to their labels, and rows 1 and 3 split the space left over
                // equally. Example: on a 200-unit card with two 20-unit Auto rows, rows 1 and 3
                // get 80 each.
                var __rowdefinition1 = new RowDefinition();
                __rowdefinition1.SetValue(RowDefinition.HeightProperty, new GridLengthTypeConverter().ConvertFromInvariantString("Auto"));
                __grid2.RowDefinitions.Add(__rowdefinition1);
                var __rowdefinition2 = new RowDefinition();
                __rowdefinition2.SetValue(RowDefinition.HeightProperty, new GridLengthTypeConverter().ConvertFromInvariantString("*"));
                __grid2.RowDefinitions.Add(__rowdefinition2);
                var __rowdefinition3 = new RowDefinition();
                __rowdefinition3.SetValue(RowDefinition.HeightProperty, new GridLengthTypeConverter().ConvertFromInvariantString("Auto"));
                __grid2.RowDefinitions.Add(__rowdefinition3);
                var __rowdefinition4 = new RowDefinition();
                __rowdefinition4.SetValue(RowDefinition.HeightProperty, new GridLengthTypeConverter().ConvertFromInvariantString("*"));
                __grid2.RowDefinitions.Add(__rowdefinition4);
                // The middle column is three times as wide as each side column. Example: on a
                // 250-unit grid the columns are 50, 150 and 50.
                var __columndefinition5 = new ColumnDefinition();
                __columndefinition5.SetValue(ColumnDefinition.WidthProperty, new GridLengthTypeConverter().ConvertFromInvariantString("*"));
                __grid2.ColumnDefinitions.Add(__columndefinition5);
                var __columndefinition6 = new ColumnDefinition();
                __columndefinition6.SetValue(ColumnDefinition.WidthProperty, new GridLengthTypeConverter().ConvertFromInvariantString("3*"));
                __grid2.ColumnDefinitions.Add(__columndefinition6);
                var __columndefinition7 = new ColumnDefinition();
                __columndefinition7.SetValue(ColumnDefinition.WidthProperty, new GridLengthTypeConverter().ConvertFromInvariantString("*"));
                __grid2.ColumnDefinitions.Add(__columndefinition7);
                
                // Set count sits in the top-right cell, right-aligned, with a 10-unit right margin
                // to clear the frame's rounded corner.
                var __label8 = new Label();
                __label8.SetValue(Grid.RowProperty, 0);
                __label8.SetValue(Grid.ColumnProperty, 2);
                __label8.SetValue(View.MarginProperty, new Thickness(0D, 5D, 10D, 0D));
                __label8.SetValue(global::Xamarin.Forms.Label.FontSizeProperty, 10D);
                __label8.SetValue(View.HorizontalOptionsProperty, LayoutOptions.FillAndExpand);
                __label8.SetValue(Label.HorizontalTextAlignmentProperty, new global::Xamarin.Forms.TextAlignmentConverter().ConvertFromInvariantString("End"));
                __label8.SetBinding(global::Xamarin.Forms.Label.TextProperty, "SetCount");
                __label8.SetBinding(global::Xamarin.Forms.Label.TextColorProperty, "StepTextColor");
                __grid2.Children.Add(__label8);
                
                // Elapsed time sits in the top-left cell with a 10-unit left margin, for the same
                // corner clearance.
                var __label9 = new Label();
                __label9.SetValue(Grid.RowProperty, 0);
                __label9.SetValue(Grid.ColumnProperty, 0);
                __label9.SetValue(View.MarginProperty, new Thickness(10D, 5D, 0D, 0D));
                __label9.SetValue(global::Xamarin.Forms.Label.FontSizeProperty, 10D);
                __label9.SetValue(View.HorizontalOptionsProperty, LayoutOptions.FillAndExpand);
                __label9.SetValue(Label.HorizontalTextAlignmentProperty, new global::Xamarin.Forms.TextAlignmentConverter().ConvertFromInvariantString("Start"));
                __label9.SetBinding(global::Xamarin.Forms.Label.TextProperty, "ElapsedTime");
                __label9.SetBinding(global::Xamarin.Forms.Label.TextColorProperty, "StepTextColor");
                __grid2.Children.Add(__label9);
                
                // The set name takes the wide middle top cell and truncates at the tail, so a long
                // name cannot push the row taller or overlap the side labels.
                var __label10 = new Label();
                __label10.SetValue(Grid.RowProperty, 0);
                __label10.SetValue(Grid.ColumnProperty, 1);
                __label10.SetValue(View.MarginProperty, new Thickness(5D, 0D, 5D, 0D));
                __label10.SetValue(global::Xamarin.Forms.Label.FontSizeProperty, 16D);
                __label10.SetValue(View.HorizontalOptionsProperty, LayoutOptions.FillAndExpand);
                __label10.SetValue(Label.HorizontalTextAlignmentProperty, new global::Xamarin.Forms.TextAlignmentConverter().ConvertFromInvariantString("Center"));
                __label10.SetValue(Label.LineBreakModeProperty, global::Xamarin.Forms.LineBreakMode.TailTruncation);
                __label10.SetBinding(global::Xamarin.Forms.Label.TextProperty, "SetName");
                __label10.SetBinding(global::Xamarin.Forms.Label.TextColorProperty, "StepTextColor");
                __label10.SetValue(Label.VerticalTextAlignmentProperty, new global::Xamarin.Forms.TextAlignmentConverter().ConvertFromInvariantString("Center"));
                __grid2.Children.Add(__label10);
                
                // The step name spans all three columns of the first star row. AutoLabel is given
                // a font size range of 16 to 40 through its own properties; the tail truncation
                // still applies if the text does not fit.
                var __label11 = new global::ArcheryTimers.Code.AutoLabel();
                __label11.SetValue(Grid.RowProperty, 1);
                __label11.SetValue(Grid.ColumnProperty, 0);
                __label11.SetValue(Grid.ColumnSpanProperty, 3);
                __label11.SetValue(View.MarginProperty, new Thickness(5D, 0D, 5D, 0D));
                __label11.SetValue(Label.FontAttributesProperty, new global::Xamarin.Forms.FontAttributesConverter().ConvertFromInvariantString("Bold"));
                __label11.SetValue(View.HorizontalOptionsProperty, LayoutOptions.FillAndExpand);
                __label11.SetValue(Label.HorizontalTextAlignmentProperty, new global::Xamarin.Forms.TextAlignmentConverter().ConvertFromInvariantString("Center"));
                __label11.SetValue(Label.LineBreakModeProperty, global::Xamarin.Forms.LineBreakMode.TailTruncation);
                __label11.SetValue(global::ArcheryTimers.Code.AutoLabel.MaxFontSizeProperty, 40D);
                __label11.SetValue(global::ArcheryTimers.Code.AutoLabel.MinFontSizeProperty, 16D);
                __label11.SetBinding(global::Xamarin.Forms.Label.TextProperty, "Name");
                __label11.SetBinding(global::Xamarin.Forms.Label.TextColorProperty, "StepTextColor");
                __label11.SetValue(Label.VerticalTextAlignmentProperty, new global::Xamarin.Forms.TextAlignmentConverter().ConvertFromInvariantString("Center"));
                __grid2.Children.Add(__label11);
                
                // Duration sits only in the middle column of the second Auto row, so it keeps its
                // width and stays centred under the step name.
                var __label12 = new Label();
                __label12.SetValue(Grid.RowProperty, 2);
                __label12.SetValue(Grid.ColumnProperty, 1);
                __label12.SetValue(Label.FontAttributesProperty, new global::Xamarin.Forms.FontAttributesConverter().ConvertFromInvariantString("Bold"));
                __label12.SetValue(global::Xamarin.Forms.Label.FontSizeProperty, 16D);
                __label12.SetValue(View.HorizontalOptionsProperty, LayoutOptions.FillAndExpand);
                __label12.SetValue(Label.HorizontalTextAlignmentProperty, new global::Xamarin.Forms.TextAlignmentConverter().ConvertFromInvariantString("Center"));
                __label12.SetBinding(global::Xamarin.Forms.Label.TextProperty, "Duration");
                __label12.SetBinding(global::Xamarin.Forms.Label.TextColorProperty, "StepTextColor");
                __grid2.Children.Add(__label12);
                
                // The description spans the full width of the last star row and wraps by word. Its
                // text starts at the top of that row, so extra height is left as space below it.
                var __label13 = new Label();
                __label13.SetValue(Grid.RowProperty, 3);
                __label13.SetValue(Grid.ColumnProperty, 0);
                __label13.SetValue(Grid.ColumnSpanProperty, 3);
                __label13.SetValue(Label.PaddingProperty, new Thickness(5D, 0D, 5D, 0D));
                __label13.SetValue(global::Xamarin.Forms.Label.FontSizeProperty, 14D);
                __label13.SetValue(View.HorizontalOptionsProperty, LayoutOptions.FillAndExpand);
                __label13.SetValue(Label.HorizontalTextAlignmentProperty, new global::Xamarin.Forms.TextAlignmentConverter().ConvertFromInvariantString("Center"));
                __label13.SetValue(Label.LineBreakModeProperty, global::Xamarin.Forms.LineBreakMode.WordWrap);
                __label13.SetBinding(global::Xamarin.Forms.Label.TextProperty, "Description");
                __label13.SetBinding(global::Xamarin.Forms.Label.TextColorProperty, "StepTextColor");
                __label13.SetValue(Label.VerticalTextAlignmentProperty, new global::Xamarin.Forms.TextAlignmentConverter().ConvertFromInvariantString("Start"));
                __grid2.Children.Add(__label13);
                
                // The frame gets the inner grid as its content before being added to the root, so
                // the tap recognizer on the frame covers every label.
                __frame1.SetValue(ContentView.ContentProperty, __grid2);
                __rootElement.Children.Add(__frame1);
                return __rootElement;
            }
        }
    }
}
