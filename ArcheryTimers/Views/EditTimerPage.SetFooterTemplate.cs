/*
 * Builds the footer shown at the end of a set: a grid drawn as a bracket open at the top, with a
 * "Set End" caption below it, wrapped in a StackLayout and returned as object. One-unit rows and
 * columns act as the line thicknesses. Side lines run down from the top and meet a horizontal line
 * across the full width.
 */
using Xamarin.Forms;

namespace ArcheryTimers.Views
{
	public partial class EditTimerPage : ContentPage
	{
		private sealed partial class SetFooterTemplate
		{
			internal object LoadDataTemplate()
			{
				// The 1-unit line row and the 1-unit outer columns set each line's thickness, and
				// the 25-unit rows give the bracket's height above and the caption's space below.
				var topRow = new RowDefinition { Height = new GridLength(25) };
				var lineRow = new RowDefinition { Height = new GridLength(1) };
				var bottomRow = new RowDefinition { Height = new GridLength(25) };
				var leftLineColumn = new ColumnDefinition { Width = new GridLength(1) };
				var middleColumn = new ColumnDefinition { Width = GridLength.Star };
				var rightLineColumn = new ColumnDefinition { Width = new GridLength(1) };

				var headerGrid = new Grid
				{
					Padding = new Thickness(0, 0, 1, 0),
					ColumnSpacing = 0.0,
					RowSpacing = 0.0
				};
				headerGrid.RowDefinitions.Add(topRow);
				headerGrid.RowDefinitions.Add(lineRow);
				headerGrid.RowDefinitions.Add(bottomRow);
				headerGrid.ColumnDefinitions.Add(leftLineColumn);
				headerGrid.ColumnDefinitions.Add(middleColumn);
				headerGrid.ColumnDefinitions.Add(rightLineColumn);

				// On iOS each side line shifts 3 units inward and 3 down; on other platforms both
				// offsets stay zero.
				bool isIos = Device.RuntimePlatform == Device.iOS;

				var horizontalLine = new Frame
				{
					BackgroundColor = Color.DimGray,
					HasShadow = false,
					HorizontalOptions = LayoutOptions.FillAndExpand
				};
				Grid.SetRow(horizontalLine, 1);
				Grid.SetColumn(horizontalLine, 0);
				// Spanning all three columns lets the horizontal line reach the outer line
				// columns, so its ends touch both side lines.
				Grid.SetColumnSpan(horizontalLine, 3);
				headerGrid.Children.Add(horizontalLine);

				var leftLine = new Frame
				{
					BackgroundColor = Color.DimGray,
					HasShadow = false,
					HorizontalOptions = LayoutOptions.FillAndExpand,
					TranslationX = isIos ? 3.0 : 0.0,
					TranslationY = isIos ? 3.0 : 0.0
				};
				Grid.SetRow(leftLine, 0);
				// Rows 0 and 1 run the side line from the top edge down through the line row,
				// where it meets the horizontal line.
				Grid.SetRowSpan(leftLine, 2);
				Grid.SetColumn(leftLine, 0);
				headerGrid.Children.Add(leftLine);

				var rightLine = new Frame
				{
					BackgroundColor = Color.DimGray,
					HasShadow = false,
					HorizontalOptions = LayoutOptions.FillAndExpand,
					TranslationX = isIos ? -3.0 : 0.0,
					TranslationY = isIos ? 3.0 : 0.0
				};
				Grid.SetRow(rightLine, 0);
				Grid.SetRowSpan(rightLine, 2);
				Grid.SetColumn(rightLine, 2);
				headerGrid.Children.Add(rightLine);

				var setEndLabel = new Label
				{
					Padding = new Thickness(10, 0, 0, 0),
					FontSize = 12,
					HorizontalOptions = LayoutOptions.CenterAndExpand,
					InputTransparent = true,
					Text = "Set End",
					TextColor = Color.Black,
					VerticalTextAlignment = TextAlignment.Start
				};
				Grid.SetRow(setEndLabel, 1);
				// The caption starts in the line row and extends into the bottom row, and it spans
				// the middle and right columns.
				Grid.SetRowSpan(setEndLabel, 2);
				Grid.SetColumn(setEndLabel, 1);
				Grid.SetColumnSpan(setEndLabel, 2);
				headerGrid.Children.Add(setEndLabel);

				var stackLayout = new StackLayout();
				stackLayout.Children.Add(headerGrid);
				return stackLayout;
			}
		}
	}
}
