/*
 * Builds the header section of a timer editing page in code: a stack that holds a six-row,
 * four-column grid with a name entry, notes and equipment editors, and a paint-brush button. Every
 * control binds to paths under MyTimer on the binding context the returned view receives, so
 * backgrounds follow TimerColor and text follows TimerTextColor. Entry.Text and Editor.Text bind
 * two-way by default, so edits are written back to Name, Description and Equipment. The button's
 * click goes to a handler on the owning page, reached through root.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ArcheryTimers.Code;
using ArcheryTimers.ViewModels;
using Microsoft.AppCenter.Crashes;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ReactiveUI;
using Syncfusion.XForms.Buttons;
using ArcheryTimers.Models;

namespace ArcheryTimers.Views
{
    public partial class EditTimerPage : ContentPage
    {
        private sealed partial class TimerHeaderTemplate
        {
            /// <summary>
            /// Each call creates new controls and bindings and returns the outer stack as an
            /// object, so separate instances never share views.
            /// </summary>
            internal object LoadDataTemplate() {
                    StackLayout stack = new StackLayout();
				    // Both the stack and the grid bind their background, so any space the grid
				    // leaves unfilled still shows the timer colour.
				    stack.SetBinding(VisualElement.BackgroundColorProperty, "MyTimer.TimerColor");
                    Grid grid = new Grid {
                        RowSpacing = 0d,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand
                    };
				    grid.SetBinding(VisualElement.BackgroundColorProperty, "MyTimer.TimerColor");
				    // There are six rows, one label and one field each for name (rows 0–1), notes
				    // (rows 2–3) and equipment (rows 4–5). Auto height lets a row grow with its
				    // content.
				    grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
				    grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
				    grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
				    grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
				    grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
				    grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
				    // The four equal columns let the name entry take three quarters of the width
				    // and leave the last quarter for the paint-brush button.
				    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
				    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
				    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
				    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
				    Label nameLabel = new Label { 
					    Padding = new Thickness(5, 0, 0, 0),
					    FontSize = 12,
					    Text = "Name"
				    };
				    nameLabel.SetBinding(Label.TextColorProperty, "MyTimer.TimerTextColor");
				    // The column and row end indexes are exclusive, so 0, 4, 0, 1 spans all four
				    // columns of row 0 only.
				    grid.Children.Add(nameLabel, 0, 4, 0, 1);
				    Entry MyTimerNameEntry = new Entry { 
					    StyleId = "MyTimerNameEntry",
					    Margin = new Thickness(5, 0, 0, 0),
					    FontSize = 16,
					    HorizontalOptions = LayoutOptions.FillAndExpand,
					    Placeholder = "Name",
					    VerticalOptions = LayoutOptions.CenterAndExpand,
					    Visual = (IVisual)new VisualTypeConverter().ConvertFromInvariantString("Default")
				    };
				    MyTimerNameEntry.SetBinding(VisualElement.BackgroundColorProperty, "MyTimer.TimerColor");
				    MyTimerNameEntry.SetBinding(Entry.PlaceholderColorProperty, "MyTimer.TimerTextColor");
				    MyTimerNameEntry.SetBinding(Entry.TextProperty, "MyTimer.Name");
				    RelativeBindingSource source = new RelativeBindingSource(RelativeBindingSourceMode.Self);
				    // A Self relative source binds the typed text colour to this entry's own
				    // PlaceholderColor, so it follows TimerTextColor through that binding.
				    MyTimerNameEntry.SetBinding(Entry.TextColorProperty, new Binding { Source = source, Path = "PlaceholderColor" });
				    // Spans columns 0–2 of row 1, under the name label and beside the button.
				    grid.Children.Add(MyTimerNameEntry, 0, 3, 1, 2);
				    Label notesLabel = new Label { 
					    Padding = new Thickness(5, 10, 0, 0),
					    FontSize = 12,
					    Text = "Notes"
				    };
				    notesLabel.SetBinding(Label.TextColorProperty, "MyTimer.TimerTextColor");
				    grid.Children.Add(notesLabel, 0, 4, 2, 3);
				    // With AutoSize set to TextChanges, the editor measures itself again as text
				    // is typed, and its Auto row grows with it.
				    Editor notesEditor = new Editor { 
					    Margin = new Thickness(5, 0, 0, 0),
					    AutoSize = EditorAutoSizeOption.TextChanges,
					    FlowDirection = FlowDirection.LeftToRight,
					    FontSize = 16,
					    HorizontalOptions = LayoutOptions.FillAndExpand,
					    Placeholder = "Notes",
					    Visual = (IVisual)new VisualTypeConverter().ConvertFromInvariantString("Default")
				    };
				    notesEditor.SetBinding(VisualElement.BackgroundColorProperty, "MyTimer.TimerColor");
				    notesEditor.SetBinding(Editor.TextProperty, "MyTimer.Description");
				    notesEditor.SetBinding(Editor.TextColorProperty, "MyTimer.TimerTextColor");
				    grid.Children.Add(notesEditor, 0, 4, 3, 4);
				    Label equipmentLabel = new Label { 
					    Padding = new Thickness(5, 10, 0, 0),
					    FontSize = 12,
					    Text = "Equipment"
				    };
				    equipmentLabel.SetBinding(Label.TextColorProperty, "MyTimer.TimerTextColor");
				    grid.Children.Add(equipmentLabel, 0, 4, 4, 5);
				    Editor equipmentEditor = new Editor { 
					    Margin = new Thickness(5, 0, 0, 0),
					    AutoSize = EditorAutoSizeOption.TextChanges,
					    FlowDirection = FlowDirection.LeftToRight,
					    FontSize = 16,
					    HorizontalOptions = LayoutOptions.FillAndExpand,
					    Placeholder = "Equipment",
					    Visual = (IVisual)new VisualTypeConverter().ConvertFromInvariantString("Default")
				    };
				    equipmentEditor.SetBinding(VisualElement.BackgroundColorProperty, "MyTimer.TimerColor");
				    equipmentEditor.SetBinding(Editor.TextProperty, "MyTimer.Equipment");
				    equipmentEditor.SetBinding(Editor.TextColorProperty, "MyTimer.TimerTextColor");
				    grid.Children.Add(equipmentEditor, 0, 4, 5, 6);
				    // The glyph text comes from the page's own resources first and falls back to
				    // the application resources. The dictionary indexer throws if the key is in
				    // neither.
				    Button MyTimerPaintBrushButton = new Button { 
					    StyleId = "MyTimerPaintBrushButton",
					    BorderColor = Color.Transparent,
					    BorderWidth = 0d,
					    FontFamily = "FontAwesomeSolidFontFamily",
					    FontSize = 25,
					    HorizontalOptions = LayoutOptions.FillAndExpand,
					    Text = (string)(root.Resources.TryGetValue("PaintBrush", out object paintBrush) ? paintBrush : Application.Current.Resources["PaintBrush"]),
					    VerticalOptions = LayoutOptions.FillAndExpand
				    };
				    MyTimerPaintBrushButton.SetBinding(VisualElement.BackgroundColorProperty, "MyTimer.TimerColor");
				    MyTimerPaintBrushButton.SetBinding(Button.TextColorProperty, "MyTimer.TimerTextColor");
				    // The handler is attached each time the template is built, and each button
				    // holds a reference to the page through it.
				    MyTimerPaintBrushButton.Clicked += root.MyTimerPaintBrushButton_OnClicked;
				    // Covers column 3 across rows 0–1. Because it is added after the name label,
				    // which spans all columns of row 0, it is drawn over that label's last column.
				    grid.Children.Add(MyTimerPaintBrushButton, 3, 4, 0, 2);
				    stack.Children.Add(grid);
				    return stack;
			    }
		    }
	    }
    }
