/*
 * Fills a support email's subject and body with app and device details each time the help page
 * appears, and lets the user open the platform mail composer with that text. The envelope button
 * reads both entries on a thread-pool task, then SendEmail builds a plain-text message and hands
 * composing to the main thread. If composing isn't supported, a contact web page is opened
 * instead, and other errors are reported to crash tracking. The page also keeps the iOS bottom
 * safe-area inset in an app-wide resource.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ArcheryTimers.Code;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using EmailMessage = Xamarin.Essentials.EmailMessage;

namespace ArcheryTimers.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HelpPage 
    {
        public HelpPage()
        {
            InitializeComponent();

            // Without this subscription, safe-area changes on iOS would never reach the shared
            // resource.
            PropertyChanged += ContentPageBase_PropertyChanged;
        }
        
        void ContentPageBase_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SafeAreaInsets))
            {
                var safeAreaInsets = this.On<iOS>().SafeAreaInsets();
                // The inset is stored negated, so a bottom inset of 34 becomes Thickness(0, 0, 0,
                // -34) under the app-wide "SafeAreaInsets" key for any view that looks it up.
                Xamarin.Forms.Application.Current.Resources["SafeAreaInsets"] = new Thickness(0, 0, 0, -safeAreaInsets.Bottom);
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            
            DependencyService.Get<IStatusBarStyleManager>().SetColoredStatusBar(
                "#FF005a00", 
                false);
            
            // Both entries are reset on every appearance, so text typed on an earlier visit is
            // replaced.
            SubjectEntry.Text = "ArcheryTimers Support";
            
            // Lines are separated by "\n\r", and the body ends with a "Country?" prompt for the
            // user to answer.
            MessageEntry.Text = "\n\r" +
                                "Support info: " + "\n\r" +
                                "\n\r" +
                                $"App Version: {AppInfo.Version}\n\r" + 
                                "Device Name: " + DeviceInfo.Model + "\n\r" +
                                $"Device Version: {DeviceInfo.Version}\n\r" +
                                "Device Manufacturer: " + DeviceInfo.Manufacturer + "\n\r" +
                                "\n\r" +
                                "Country? " + "\n\r" + "";
        }

        async void BackButton_OnClicked(object sender, EventArgs e)
        {
            // ".." tells Shell to go back one level.
            await Shell.Current.GoToAsync("..");
        }

        void EnvelopeButton_OnClicked(object sender, EventArgs e)
        {
            var emailAttachments = new List<EmailAttachment>
            {
        
            };

            // The task is not awaited, so the click handler returns at once, and SendEmail has to
            // catch its own errors.
            Task.Run(async () =>
            {
                //Email address where the email is to be sent to
                var to = "support@help-desk.example";
                // Optional subject
                var subject = SubjectEntry.Text;
                // Optional recipients
                var recipients = new List<string> { to };

                // Body/message of the email
                var textBody = MessageEntry.Text;

                await SendEmail(subject, 
                    textBody,
                    recipients, emailAttachments).ConfigureAwait(false);
            });
        }
        
        public async Task SendEmail(string subject, string textBody, List<string> recipients, List<EmailAttachment> emailAttachments)
        {
            try
            {
                var message = new EmailMessage
                {
                    Subject = subject,
                    To = recipients
                };
             
                message.Body = textBody;

             
                message.BodyFormat = EmailBodyFormat.PlainText;

                
                // A null attachment list is allowed and simply adds nothing.
                if (emailAttachments != null)
                    foreach (var a in emailAttachments)
                        message.Attachments.Add(a);

                // The composer is opened on the main thread because the caller runs on a
                // thread-pool thread.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    try
                    {
                        await Email.ComposeAsync(message).ConfigureAwait(false);
                    }
                    catch (FeatureNotSupportedException feature)
                    {
                        // When email composing isn't available, the contact page is opened only if
                        // the launcher reports it can open it.
                        var uri = new Uri($"https://contact-page.example/contact-us");
                        // try to open the contact page
                        if (await Launcher.CanOpenAsync(uri))
                        {
                            await Launcher.OpenAsync(uri);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Some other exception occurred
                        Crashes.TrackError(ex);
                    }
                        
                });
            }
            catch (Exception ex)
            {
                // This catch covers only message building; exceptions inside the dispatched lambda
                // are handled by its own handlers.
                Crashes.TrackError(ex);
            }
        }    }
}
