/*
 * Code-behind for a page that shows a profile photo and keeps it in sync with its view model. When
 * the binding context changes, it unhooks the previous view model, converts the new model's
 * PhotoSource into the Image control's source, subscribes to later PhotoSource changes, and then
 * runs the command to choose a new photo. When the page disappears, it clears the image and
 * detaches its own handler.
 */
using System;
using System.ComponentModel;

using Xamarin.Forms;
using Fentadex.Services;
using Prism.Services;
using Prism.Commands;
using Prism.Navigation;
using Prism.Mvvm;
using Plugin.Media.Abstractions;
using Plugin.Media;
using Fentadex.ViewModels;
using Fentadex.Helpers;
using Fentadex.Converters;


namespace Fentadex.Views
{
    public partial class ProfilePhotoPage : ContentPage
    {
        ProfilePhotoPageViewModel viewModel;

        public ProfilePhotoPage()
        {
            InitializeComponent();
            Disappearing += ProfilePhotoPage_Disappearing;
        }

        bool CanModifyPhoto
        {
            get { return viewModel?.CanModifyPhoto == true; }
        }


        protected override async void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // The previous model is unsubscribed first so its changes no longer reach this page.
            if (viewModel != null)
            {
                viewModel.PropertyChanged -= this.ViewModel_PropertyChanged;
            }            

            if (BindingContext != null)
            {
                viewModel = BindingContext as ProfilePhotoPageViewModel;
                if (viewModel != null)
                {
                    if (Image != null)
                    {                        
                        var converter = new PhotoPageViewModelToImageSourceConverter();
                        Image.Source = (ImageSource)converter.Convert(viewModel.PhotoSource, null, null, null);
                    }

                    viewModel.PropertyChanged += this.ViewModel_PropertyChanged;
                    // Photo selection starts as soon as a matching view model is bound.
                    await viewModel.ChooseNewPhotoCommand.Execute();
                }
            }
        }

        void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ProfilePhotoPageViewModel.PhotoSource))
            {
                if (Image != null)
                {
                    var converter = new PhotoPageViewModelToImageSourceConverter();
                    Image.Source = (ImageSource)converter.Convert(viewModel.PhotoSource, null, null, null);
                }
            }
        }

        void ProfilePhotoPage_Disappearing(object sender, EventArgs e)
        {
            Image.Source = null;
            // Detaching the handler makes this cleanup run only once, even if the page disappears
            // again.
            Disappearing -= ProfilePhotoPage_Disappearing;
        }
    }
}
