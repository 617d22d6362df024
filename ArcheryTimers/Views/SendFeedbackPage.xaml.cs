/*
 * Builds a plain-text feedback email from the subject and message entries and hands it to the
 * platform mail composer. Sending starts off the UI thread, then composes on the main thread. If
 * mail isn't supported, a support web page opens instead; other errors go to crash tracking and
 * aren't shown. The page also stores the iOS bottom safe-area inset in an app-wide resource and
 * colours the status bar when it appears.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ArcheryTimers.Code;
using Microsoft.AppCenter.Crashes;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.Xaml;

namespace ArcheryTimers.Views
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class SendFeedbackPage : ContentPage
  {
    public SendFeedbackPage()
    {
      InitializeComponent();

      this.PropertyChanged += ContentPageBase_PropertyChanged;
    }

    private void ContentPageBase_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
      if (e.PropertyName == "SafeAreaInsets")
      {
        var insets = Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SafeAreaInsets(this.On<iOS>());
        // The bottom inset is stored negated in a shared application resource, so an inset of 34
        // becomes Thickness(0,0,0,-34) for anything that reads it.
        Application.Current.Resources["SafeAreaInsets"] = new Thickness(0d, 0d, 0d, -1 * insets.Bottom);
      }
    }

    protected override void OnAppearing()
    {
      base.OnAppearing();
      
      DependencyService.Get<IStatusBarStyleManager>()
        .SetColoredStatusBar("#FF005a00",false);

      // Runs on every appearance, so any subject the user typed before leaving the page is
      // overwritten.
      SubjectEntry.Text = "ArcheryTimers Feedback";
    }

    private void EnvelopeButton_OnClicked(object sender, EventArgs e)
    {
      var attach = new List<EmailAttachment>();

      // The task isn't awaited, so the click returns at once and failures are handled only by
      // SendEmail's own catch blocks; the attachment list stays empty.
      Task.Run( async () =>
        {
          var addy = "feedback@contact.example";

          var recipients = new List<string>()
          {
            addy
          };

          await SendEmail(SubjectEntry.Text, MessageEntry.Text, recipients, attach).ConfigureAwait(false);
        }
        );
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

        if (emailAttachments != null)
        {
          foreach (var file in emailAttachments)
          {
            message.Attachments.Add(file);
          }
        }

        // The composer is opened on the main thread; because this lambda runs later, its
        // exceptions are caught inside it rather than by the outer try.
        Device.BeginInvokeOnMainThread(async () =>
        {
          try
          {
            await Email.ComposeAsync(message).ConfigureAwait(false);
          }
          catch (FeatureNotSupportedException)
          {
            var homeUri = new Uri("https://support.example/contact-us");
            if (await Launcher.CanOpenAsync(homeUri))
              await Launcher.OpenAsync(homeUri);
          }
          catch (Exception fEx)
          {
            Crashes.TrackError(fEx);
          }
        }
        );
      }
      catch (Exception ex)
      {
        // Just silently fail
        Crashes.TrackError(ex);
      }
    }

    private async void BackButton_OnClicked(object sender, EventArgs e)
    {
     // ".." goes back one level in the Shell navigation stack.
     await Shell.Current.GoToAsync("..");
    }
  }
}
