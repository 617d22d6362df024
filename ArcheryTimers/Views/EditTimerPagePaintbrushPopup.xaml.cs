/*
 * Lets the user pick a background and text colour pair for either a timer or one of its steps. The
 * chosen constructor stores the target and seeds the view model with the target's current hex
 * colours. Each colour button tap writes that button's colours to the target as hex and to the
 * view model. OK and tapping outside both dismiss with a null result, so colours are saved on each
 * tap rather than on confirm.
 */
using System;
using ArcheryTimers.Models;
using ArcheryTimers.Views.ArcheryTimers.ViewModels;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;

namespace ArcheryTimers.Views
{
    public partial class EditTimerPagePaintbrushPopup : Popup
    {
        /// <summary>
        /// Also the binding context, so changing its colours on a tap updates whatever the popup
        /// binds to them.
        /// </summary>
        private EditTimerPagePaintbrushPopupViewModel _editTimerPagePaintbrushPopupViewModel;
        private MyTimer _myTimer;
        private MyTimerStep _myTimerStep;
        
        public EditTimerPagePaintbrushPopup()
        {
            InitializeComponent();
        }

        public EditTimerPagePaintbrushPopup(ref MyTimerStep myTimerStep) 
        {
            InitializeComponent();
            _myTimerStep = myTimerStep;
            BindingContext = _editTimerPagePaintbrushPopupViewModel = new EditTimerPagePaintbrushPopupViewModel(Color.FromHex(myTimerStep.StepColor), Color.FromHex(myTimerStep.StepTextColor));

        }

        public EditTimerPagePaintbrushPopup(ref MyTimer myTimer)
        {
            InitializeComponent();
            _myTimer = myTimer;
            BindingContext = _editTimerPagePaintbrushPopupViewModel = new EditTimerPagePaintbrushPopupViewModel(Color.FromHex(myTimer.TimerColor), Color.FromHex(myTimer.TimerTextColor));
        }


        /// <summary>
        /// Tapping outside gives the same null as OK, so colours already written by taps are not
        /// reverted.
        /// </summary>
        protected override object GetLightDismissResult()
        {
            return null;
        }


        private void OKButton_OnClicked(object sender, EventArgs e)
        {
            Dismiss(null);
        }

        private void Button_OnClicked(object sender, EventArgs e)
        {
            if (sender is Button button)
            {
                // The timer is checked first, and each constructor sets at most one of the two
                // targets.
                if (_myTimer != null)
                {
                    _myTimer.TimerColor = button.BackgroundColor.ToHex();
                    _myTimer.TimerTextColor = button.TextColor.ToHex();
                }
                else if (_myTimerStep != null)
                {
                    _myTimerStep.StepColor = button.BackgroundColor.ToHex();
                    _myTimerStep.StepTextColor = button.TextColor.ToHex();
                }
                
                
                _editTimerPagePaintbrushPopupViewModel.BackgroundColor = button.BackgroundColor;
                _editTimerPagePaintbrushPopupViewModel.TextColor = button.TextColor;
            }
            
        }
    }
}
