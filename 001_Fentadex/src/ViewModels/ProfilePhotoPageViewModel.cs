/*
 * View model for choosing and uploading a profile photo. Choosing asks the media plugin for a
 * camera shot or a gallery pick and stores the result in Photo, whose setter disposes the replaced
 * file and refreshes CanModifyPhoto, both commands and PhotoSource. Accepting uploads Photo's
 * stream behind a progress dialog that can cancel it, then stores the returned URL on the current
 * user. IsBusy disables the accept command while an upload runs, and PhotoSource falls back to the
 * user's stored picture URL when no photo is chosen.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;

using Acr.UserDialogs;

using Plugin.Media.Abstractions;

using Prism.Commands;
using Prism.Mvvm;

using Fentadex.Model;
using Fentadex.Services;
using Fentadex.Services.Application;

namespace Fentadex.ViewModels
{
  public class ProfilePhotoPageViewModel : BindableBase
  {
    private readonly IAppleMediaService appleMediaService;

    private readonly DelegateCommand chooseNewPhotoCommand;
    private readonly DelegateCommand acceptPhotoCommand;

    /// <summary>
    /// Owned by this view model: the Photo setter disposes the previous file when it is replaced.
    /// </summary>
    private MediaFile photo;
    private bool isAccepted;
    private bool isBusy;

    public ProfilePhotoPageViewModel(IAppleMediaService appleMediaService)
    {
      if (appleMediaService == null)
      {
        throw new ArgumentNullException(nameof(appleMediaService));
      }

      this.appleMediaService = appleMediaService;

      this.chooseNewPhotoCommand = DelegateCommand.FromAsyncHandler(this.ExecuteChooseNewPhoto, this.CanChooseNewPhoto);
      this.acceptPhotoCommand = DelegateCommand.FromAsyncHandler(this.ExecuteAcceptPhoto, this.CanAcceptPhoto);
    }

    [SuppressMessage("Microsoft.Performance", "CA1822", Justification = "Prism DelegateCommand members must be instance members for binding.")]
    public DelegateCommand ChooseNewPhotoCommand => this.chooseNewPhotoCommand;

    [SuppressMessage("Microsoft.Performance", "CA1822", Justification = "Prism DelegateCommand members must be instance members for binding.")]
    public DelegateCommand AcceptPhotoCommand => this.acceptPhotoCommand;

    /// <summary>
    /// Yields the chosen MediaFile, or else the user's picture URL string, the two input kinds
    /// PhotoPageViewModelToImageSourceConverter accepts.
    /// </summary>
    public object PhotoSource => this.Photo ?? (object)FentadexApp.CurrentUserProvider.CurrentUser.PictureUrl;
    public bool IsAccepted
    {
      get { return this.isAccepted; }
      set { this.SetProperty(ref this.isAccepted, value); }
    }

    public bool IsBusy
    {
      get { return this.isBusy; }
      set
      {
        // Only a real change re-queries the accept command, so setting the same value twice raises
        // nothing.
        if (this.SetProperty(ref this.isBusy, value))
        {
          this.AcceptPhotoCommand.RaiseCanExecuteChanged();
        }
      }
    }

    public MinimumUserInfo CurrentUser
    {
      get { return FentadexApp.CurrentUserProvider.CurrentUser; }
      set
      {
        FentadexApp.CurrentUserProvider.CurrentUser = value;
        // PhotoSource reads the user's picture URL, so replacing the user must refresh it.
        OnPropertyChanged(nameof(this.PhotoSource));
      }
    }

    public bool CanModifyPhoto => this.Photo != null;

    public MediaFile Photo
    {
      get { return photo; }
      set
      {
        MediaFile oldPhoto = this.photo;
        // oldPhoto is captured first because SetProperty overwrites the field; disposing only on
        // change keeps a file alive when it is assigned again.
        if (this.SetProperty(ref this.photo, value))
        {
          oldPhoto?.Dispose();

          this.OnPropertyChanged(nameof(this.CanModifyPhoto));

          this.ChooseNewPhotoCommand.RaiseCanExecuteChanged();
          this.AcceptPhotoCommand.RaiseCanExecuteChanged();

          this.OnPropertyChanged(nameof(this.PhotoSource));
        }
      }
    }

    private async Task ExecuteChooseNewPhoto()
    {
      IMedia mediaService = this.appleMediaService.GetMedia();
      // A null media service ends the command with an exception before any analytics or dialog.
      if (mediaService == null)
      {
        throw new InvalidOperationException("The current platform is not supported.");
      }

      Fentadex.Services.AnalyticsFacade.Track(
        "Add photo button tapped",
        new Dictionary<string, string> { { "Area", "Choose Profile Photo" } });

      // All three capabilities are required; a device that can only pick from the gallery still
      // gets the no-camera alert.
      if (mediaService.IsCameraAvailable && mediaService.IsTakePhotoSupported && mediaService.IsPickPhotoSupported)
      {
        // A result that matches neither option, such as Cancel, runs neither branch and leaves
        // Photo unchanged.
        string result = await Acr.UserDialogs.UserDialogs.Instance.ActionSheetAsync("Choose a photo source", "Cancel", null, default(System.Threading.CancellationToken), "Take a photo", "Choose an existing photo");

        if ("Take a photo" == result)
        {
          Fentadex.Services.AnalyticsFacade.Track(
            "Take a photo option chosen",
            new Dictionary<string, string> { { "Area", "Choose Profile Photo" } });

          App.PreventRefreshOnResume(Xamarin.Forms.TargetPlatform.Android);

          // The awaited file goes through the Photo setter, so any different result, null
          // included, disposes the previous file.
          this.Photo = await mediaService.TakePhotoAsync(new StoreCameraMediaOptions
          {
            Directory = "test",
            Name = "test.jpg"
          });
        }

        if ("Choose an existing photo" == result)
        {
          Fentadex.Services.AnalyticsFacade.Track(
            "Choose an existing photo option chosen",
            new Dictionary<string, string> { { "Area", "Choose Profile Photo" } });

          App.PreventRefreshOnResume(Xamarin.Forms.TargetPlatform.Android);

          this.Photo = await mediaService.PickPhotoAsync();
        }
      }
      else
      {
        Fentadex.Services.AnalyticsFacade.Track(
          "Photo functionality not available",
          new Dictionary<string, string> { { "Area", "Choose Profile Photo" } });

        await Acr.UserDialogs.UserDialogs.Instance.AlertAsync("No Camera", "Sorry, we don't have access to your camera.", "OK");
      }
    }

    private bool CanChooseNewPhoto()
    {
      return true;
    }

    private async Task ExecuteAcceptPhoto()
    {
      // Busy until the upload ends, so a second tap starts no second upload.
      this.IsBusy = true;
      using (var progressDialog = UserDialogs.Instance.Progress("Uploading photo...", null, "Cancel"))
      {
        // The dialog update is posted to the main thread, so reports raised on other threads
        // change the dialog only from there.
        var progress = new System.Progress<System.Net.Http.Handlers.HttpProgressEventArgs>((e) => {
              Xamarin.Forms.Device.BeginInvokeOnMainThread(() => {
                progressDialog.PercentComplete = e.ProgressPercentage;
              });
            });

        System.Threading.CancellationTokenSource cancelTokenSource = new System.Threading.CancellationTokenSource();

        progressDialog.CancelText = "Cancel Upload";
        // The dialog's cancel button cancels the token handed to the upload call.
        progressDialog.OnCancel = cancelTokenSource.Cancel;

        // Photo must be non-null here; CanAcceptPhoto requires that before the command can run.
        using (System.IO.Stream imageStream = this.Photo.GetStream())
        {
          try {
            ProfilePhotoResponse profilePhotoResponse = 
            await Services.Accounts.AuthApi.PostProfileImageAsync(imageStream, this.CurrentUser.Email, ((IProgress<System.Net.Http.Handlers.HttpProgressEventArgs>)progress).Report, cancelTokenSource.Token);
            // Sets PictureUrl on the existing user object rather than through the CurrentUser
            // setter.
            this.CurrentUser.PictureUrl = profilePhotoResponse.PhotoUrl;
         }
          // A cancelled upload is the user's own choice; any other failure is reported.
          catch (OperationCanceledException) { }
          catch (Exception exception) { Exceptions.Handle(exception); }
          finally { this.IsBusy = false; }
        }
      }
    }

    private bool CanAcceptPhoto()
    {
      // Accept needs a chosen photo and no upload in progress; both IsBusy and Photo raise
      // CanExecuteChanged when they change.
      return !this.IsBusy && this.CanModifyPhoto;
    }
  }
}
