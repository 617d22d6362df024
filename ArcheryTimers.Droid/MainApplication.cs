/*
 * Starts the Android application by running Shiny's startup and then initialising
 * Xamarin.Essentials, both before the base OnCreate.
 */
using System;
using Android.App;
using Android.Content;
using Android.Runtime;
using Microsoft.AppCenter.Crashes;
using Shiny;
using Xamarin.Essentials;

namespace ArcheryTimers.Droid
{
    [Application]
    public class MainApplication : Application
    {
        /// <summary>
        /// Xamarin.Android needs this handle constructor to create the managed peer for the
        /// Java-side application object.
        /// </summary>
        public MainApplication(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer)
        {
        }

        public override void OnCreate()
        {
            this.ShinyOnCreate(new ShinyStartup());
            Platform.Init(this);
            base.OnCreate();

        }
    }
}
