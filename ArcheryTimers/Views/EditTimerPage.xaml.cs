using System;
using ArcheryTimers.ViewModels;
using Microsoft.AppCenter.Analytics;
using ReactiveUI;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ArcheryTimers.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditTimerPage : ContentPage
    {
    }
}
