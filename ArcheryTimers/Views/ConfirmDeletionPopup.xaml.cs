/*
 * Yes/no deletion prompt that can show a name; it returns true only from the Yes button, while No
 * and tapping outside both return false.
 */
using Xamarin.Forms.Xaml;

namespace ArcheryTimers.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ConfirmDeletionPopup
	{
		public ConfirmDeletionPopup()
		{
			InitializeComponent();
		}

		public ConfirmDeletionPopup(string Name)
		{
			InitializeComponent();
			// NameSpan exists only after InitializeComponent runs, so the name is set after it.
			NameSpan.Text = Name;
		}

		void NoButton_Clicked(object sender, System.EventArgs e)
		{
			Dismiss(false);
		}

		void YesButton_Clicked(object sender, System.EventArgs e)
		{
			Dismiss(true);
		}

		protected override object GetLightDismissResult()
		{
			return false;
		}
	}
}
