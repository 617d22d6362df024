using Xamarin.Forms;

namespace ArcheryTimers.Views
{
	public partial class EditTimerPage : ContentPage
	{
		private sealed partial class u
		{
			/// <summary>
			/// Builds a fresh header on every call, so the returned StackLayout is never shared
			/// between rows. The grid is 3x3 with 1-unit edge columns and a 1-unit middle row; the
			/// grey frames fill those thin tracks as lines.
			/// </summary>
			internal object LoadDataTemplate()
			{
				var row1 = new RowDefinition { Height = new GridLength(25) };
				var row1e3 = new RowDefinition { Height = new GridLength(1) };
				var row2 = new RowDefinition { Height = new GridLength(25) };
				var col1e4 = new ColumnDefinition { Width = new GridLength(1) };
				var col2 = new ColumnDefinition { Width = GridLength.Star };
				var col1e3 = new ColumnDefinition { Width = new GridLength(1) };

				var headerGrid = new Grid
				{
					Padding = new Thickness(0, 0, 1, 0),
					ColumnSpacing = 0.0,
					RowSpacing = 0.0
				};
				headerGrid.RowDefinitions.Add(row1);
				// This 1-unit row is the horizontal line; it sits between two 25-unit rows, giving
				// a 51-unit header.
				headerGrid.RowDefinitions.Add(row1e3);
				headerGrid.RowDefinitions.Add(row2);
				headerGrid.ColumnDefinitions.Add(col1e4);
				headerGrid.ColumnDefinitions.Add(col2);
				headerGrid.ColumnDefinitions.Add(col1e3);

				bool isIos = Device.RuntimePlatform == Device.iOS;

				var frame1 = new Frame
				{
					BackgroundColor = Color.DimGray,
					HasShadow = false,
					HorizontalOptions = LayoutOptions.FillAndExpand
				};
				Grid.SetRow(frame1, 1);
				Grid.SetColumn(frame1, 0);
				// Spanning all three columns lets the horizontal line reach both vertical lines.
				Grid.SetColumnSpan(frame1, 3);
				headerGrid.Children.Add(frame1);

				var frame1e3 = new Frame
				{
					BackgroundColor = Color.DimGray,
					HasShadow = false,
					HorizontalOptions = LayoutOptions.FillAndExpand,
					TranslationX = isIos ? 3.0 : 0.0,
					TranslationY = isIos ? 3.0 : 0.0
				};
				Grid.SetRow(frame1e3, 0);
				Grid.SetRowSpan(frame1e3, 2);
				Grid.SetColumn(frame1e3, 0);
				headerGrid.Children.Add(frame1e3);

				var frame2 = new Frame
				{
					BackgroundColor = Color.DimGray,
					HasShadow = false,
					HorizontalOptions = LayoutOptions.FillAndExpand,
					TranslationX = isIos ? -3.0 : 0.0,
					TranslationY = isIos ? 3.0 : 0.0
				};
				Grid.SetRow(frame2, 0);
				Grid.SetRowSpan(frame2, 2);
				Grid.SetColumn(frame2, 2);
				headerGrid.Children.Add(frame2);

				var label1 = new Label
				{
					Padding = new Thickness(10, 0, 0, 0),
					FontSize = 12,
					HorizontalOptions = LayoutOptions.CenterAndExpand,
					InputTransparent = true,
					Text = "Set End",
					TextColor = Color.Black,
					VerticalTextAlignment = TextAlignment.Start
				};
				Grid.SetRow(label1, 1);
				// The caption spans the line row and the row below, and is input-transparent so
				// taps pass through it to the frames.
				Grid.SetRowSpan(label1, 2);
				Grid.SetColumn(label1, 1);
				Grid.SetColumnSpan(label1, 2);
				headerGrid.Children.Add(label1);

				var stackLayout = new StackLayout();
				stackLayout.Children.Add(headerGrid);
				return stackLayout;
			}
		}
	}
}
