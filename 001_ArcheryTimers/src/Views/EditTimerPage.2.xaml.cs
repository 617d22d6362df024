using ArcheryTimers.ViewModels;
using ArcheryTimers.Models;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ArcheryTimers.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class EditTimerPage : ContentPage
	{
		/// <summary>
		/// Parameterless constructor; no view model is created or assigned here.
		/// </summary>
		public EditTimerPage()
		{
			// Builds the page from its XAML, which is compiled ahead of time.
			InitializeComponent();
		}
	}
}
