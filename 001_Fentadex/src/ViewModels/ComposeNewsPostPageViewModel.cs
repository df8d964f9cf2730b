/*
 * Backs the compose-post page: it holds the post text, an optional photo and the caret index, and
 * exposes commands to add or remove the photo, submit the post and insert a mention. Each change
 * of CurrentContentIndex runs CheckForMentions, which asks the two Cursores instances for the
 * token around the caret and fills MatchedUsers from a user search. Picking a match runs
 * ExecuteAddMentionCommand, which reuses the cursor and token saved by the last check to rewrite
 * Content and record a UserMention. Setters re-raise CanExecute for the commands that depend on
 * them. Submitting uploads any photo first, then creates the post and navigates back.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Fentadex.Model;
using Fentadex.Model.News;
using Fentadex.Services;
using Fentadex.Services.Application;
using Fentadex.Services.NewsFeed;
using Fentadex.Services.Users;
using Xamarin.Forms;
using Fentadex.Services.Http;
using System.Net.Http.Handlers;

namespace Fentadex.ViewModels
{
    public partial class ComposeNewsPostPageViewModel : BindableBase
    {
        /// <summary>
        /// Finds a capitalised word ending at the caret; with "meet Jo" and the caret at the end,
        /// the token is "Jo". The regex is case-sensitive, and -1 falls back to a 128-character
        /// window.
        /// </summary>
        private static readonly Cursores cursor = new Cursores(@"(?:^|\s)([A-Z][^A-Z\s]*)", null, -1);

        private static readonly Cursores atCursor = Cursores.StartsWith("@");

        private readonly INavigationService navigationService;

        private readonly DelegateCommand takePhotoCommand;

        private readonly DelegateCommand removePhotoCommand;

        private readonly DelegateCommand submitPostCommand;

        private readonly DelegateCommand<Model.MinimumUserInfo> addMentionCommand;

        private readonly ObservableCollection<Model.MinimumUserInfo> matchedUsers = new ObservableCollection<MinimumUserInfo>();

        private readonly ObservableCollection<UserMention> mentions = new ObservableCollection<UserMention>();

        private readonly UserSearchService userSearchService = new UserSearchService();

        private MediaFile photo;

        private string content;

        private int currentContentIndex = 0;

        /// <summary>
        /// The cursor that produced the last non-empty search term, or null when no search is
        /// active. ExecuteAddMentionCommand acts only while it is set.
        /// </summary>
        private Cursores currentCursor = null;

        /// <summary>
        /// The token from that same check. It is not cleared when currentCursor is reset, so
        /// currentCursor is the only reliable sign that it is current.
        /// </summary>
        private CursoresToken currentToken = null;

        private bool isBusy;

        private bool uploadingPhoto;

        public ComposeNewsPostPageViewModel(INavigationService navigationService)
        {
            if (navigationService == null)
            {
                throw new ArgumentNullException(nameof(navigationService));
            }

            this.navigationService = navigationService;

            // The two commands with CanExecute delegates are kept current by
            // RaiseCanExecuteChanged calls in the Photo, Content and IsBusy setters.
            this.takePhotoCommand = DelegateCommand.FromAsyncHandler(this.ExecuteTakePhoto);
            this.removePhotoCommand = DelegateCommand.FromAsyncHandler(this.ExecuteRemovePhoto, this.CanExecuteRemovePhoto);
            this.submitPostCommand = DelegateCommand.FromAsyncHandler(this.ExecuteSubmitPost, this.CanExecuteSubmitPost);
            this.addMentionCommand = new DelegateCommand<Model.MinimumUserInfo>(this.ExecuteAddMentionCommand);
        }

        public DelegateCommand TakePhotoCommand
        {
            get
            {
                return this.takePhotoCommand;
            }
        }

        public DelegateCommand RemovePhotoCommand
        {
            get
            {
                return this.removePhotoCommand;
            }
        }

        public DelegateCommand SubmitPostCommand
        {
            get
            {
                return this.submitPostCommand;
            }
        }

        public DelegateCommand<Model.MinimumUserInfo> AddMentionCommand
        {
            get
            {
                return this.addMentionCommand;
            }
        }

        /// <summary>
        /// Computed from Photo, so the Photo setter raises its change notice by hand.
        /// </summary>
        public bool CanRemovePhoto
        {
            get
            {
                return this.CanExecuteRemovePhoto();
            }
        }

        /// <summary>
        /// The collection does not notify on this property, so every method that changes
        /// matchedUsers raises AreMatchesVisible afterwards.
        /// </summary>
        public bool AreMatchesVisible
        {
            get
            {
                return this.matchedUsers.Count != 0;
            }
        }

        public ObservableCollection<Model.MinimumUserInfo> MatchedUsers
        {
            get
            {
                return this.matchedUsers;
            }
        }

        public ObservableCollection<UserMention> Mentions
        {
            get { return this.mentions; }
        }

        public MediaFile Photo
        {
            get
            {
                return this.photo;
            }

            set
            {
                // The old file is kept so it can be disposed only after the new value has been
                // stored and the change has really happened.
                var previousValue = this.photo;

                if (this.SetProperty(ref this.photo, value))
                {
                    if (previousValue != null)
                    {
                        previousValue.Dispose();
                    }

                    this.OnPropertyChanged(() => this.CanRemovePhoto);
                    this.RemovePhotoCommand.RaiseCanExecuteChanged();
                }
            }
        }

        public string Content
        {
            get
            {
                return this.content;
            }

            set
            {
                if (this.SetProperty(ref this.content, value))
                {
                    this.SubmitPostCommand.RaiseCanExecuteChanged();
                }
            }
        }

        public int CurrentContentIndex
        {
            get
            {
                return this.currentContentIndex;
            }

            set
            {
                var oldValue = this.currentContentIndex;

                // SetProperty returns false for an unchanged value, so typing that leaves the
                // caret index the same does not trigger a new mention search.
                if (this.SetProperty(ref this.currentContentIndex, value))
                {
                    this.UpdateMentionedIndexes(oldValue, value);
                    // The mention search runs synchronously on every caret move, using the Content
                    // value current at that moment.
                    this.CheckForMentions();
                }
            }
        }

        public bool IsBusy
        {
            get
            {
                return this.isBusy;
            }

            set
            {
                if (this.SetProperty(ref this.isBusy, value))
                {
                    this.SubmitPostCommand.RaiseCanExecuteChanged();
                }
            }
        }

        public bool UploadingPhoto
        {
            get
            {
                return this.uploadingPhoto;
            }

            set
            {
                this.SetProperty(ref this.uploadingPhoto, value);
            }
        }

        private async Task ExecuteTakePhoto()
        {
            AnalyticsFacade.Track("Add photo button tapped", new Dictionary<string, string> {
                    {"Area", "Compose news post"}
                });

            // All three capabilities are required, even for picking an existing photo; if any one
            // is missing, both options are blocked.
            if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported || !CrossMedia.Current.IsPickPhotoSupported)
            {
                AnalyticsFacade.Track("Photo functionality not available", new Dictionary<string, string> {
                    {"Area", "Compose news post"}
                });

                await UserDialogs.Instance.AlertAsync("No Camera", "Sorry, we don't have access to your camera.", "OK");

                return;
            }

            if (this.Photo != null)
            {
                var confirmed = await UserDialogs.Instance.ConfirmAsync("Add a photo", "Adding a new photo will remove your existing one. Are you sure?", "Yes", "No");

                if (!confirmed)
                {
                    AnalyticsFacade.Track("Add photo cancelled", new Dictionary<string, string> {
                        {"Area", "Compose news post"}
                    });

                    return;
                }
            }

            // The result is the chosen button label and is compared against these exact strings
            // below, so renaming a button means changing both places. Cancel matches neither
            // branch and leaves Photo unchanged.
            var photoChoice = await UserDialogs.Instance.ActionSheetAsync("Add a photo", "Cancel", null, CancellationToken.None, "Take a photo", "Choose an existing photo");

            if ("Take a photo" == photoChoice)
            {
                AnalyticsFacade.Track("Take a photo option chosen", new Dictionary<string, string> {
                    {"Area", "Compose news post"}
                });

                // Called just before control passes to the camera or gallery.
                App.PreventRefreshOnResume(TargetPlatform.Android);

                // Assigning through the setter disposes the previous file and refreshes the
                // remove-photo state.
                this.Photo = await CrossMedia.Current.TakePhotoAsync(new Plugin.Media.Abstractions.StoreCameraMediaOptions {
                    Directory = "test",
                    Name = "test.jpg"
                });
            }

            if ("Choose an existing photo" == photoChoice)
            {
                AnalyticsFacade.Track("Choose an existing photo option chosen", new Dictionary<string, string> {
                    {"Area", "Compose news post"}
                });

                App.PreventRefreshOnResume(TargetPlatform.Android);

                this.Photo = await CrossMedia.Current.PickPhotoAsync();
            }
        }

        private async Task ExecuteRemovePhoto()
        {
            AnalyticsFacade.Track("Photo removed - Compose news post");
            var confirmed = await UserDialogs.Instance.ConfirmAsync("Remove photo", "Are you sure you want to remove this photo?", "Yes", "No");

            if (confirmed)
            {
                this.Photo = null;
            }
        }

        private bool CanExecuteRemovePhoto()
        {
            return this.Photo != null;
        }

        private async Task ExecuteSubmitPost()
        {
            // Busy until the post is created or has failed, so a second tap submits nothing.
            this.IsBusy = true;

            // A null stream when there is no photo; the using statement accepts null and disposes
            // the stream after both the upload and the post are done.
            using (var photoStream = this.Photo != null ? this.Photo.GetStream() : null)
            {
                UserImage image = null;

                if (photoStream != null)
                {
                    using (var progressDialog = UserDialogs.Instance.Progress("Uploading photo...", null, null, true, MaskType.Black))
                    {
                        progressDialog.Show();

                        var progress = new Action<HttpProgressEventArgs>(e =>
                        {
                            // Progress updates are marshalled to the main thread so that the
                            // dialog is changed on the UI thread.
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                progressDialog.PercentComplete = e.ProgressPercentage;
                            });
                        });

                        try
                        {
                            // The upload name is a new GUID in "N" format (32 hex digits, no
                            // dashes) plus ".jpg", so every upload gets a distinct name.
                            image = await Services.UserImages.UserImagesApi.PostAsync(photoStream, Guid.NewGuid().ToString("N") + ".jpg", progress);
                        }
                        finally
                        {
                            // Hides the dialog whether the upload succeeds or throws.
                            progressDialog.Hide();
                        }
                    }
                }

                var post = new Post {
                    ContentWithMarkup = this.Content
                };

                try
                {
                    using (var loadingDialog = UserDialogs.Instance.Loading("Please Wait...", null, null, true, MaskType.Black))
                    {
                        loadingDialog.Show();

                        // A post without a photo passes a null file name, because image stays
                        // null.
                        await AmbientNewsFeedModel.AddNewsPostAsync(post.ContentWithMarkup, image?.FileName);

                        AnalyticsFacade.Track("Post successfully saved - Compose news post");

                        // Navigates back only after the post was added. Leaving the using block
                        // then disposes the loading dialog.
                        this.navigationService.GoBack();
                    }
                }
                catch (Exception exception)
                {
                    Debug.WriteLine(exception);
                    AnalyticsFacade.Track("Error occurred when saving post - Compose news post", new Dictionary<string, string> {
                        { "Exception", exception.ToString() }
                    });

                    await UserDialogs.Instance.AlertAsync("Sorry, this Post could not be created. Please try again.", "Cannot create Post", "OK");
                }
                finally
                {
                    this.IsBusy = false;
                }
            }
        }

        private bool CanExecuteSubmitPost()
        {
            // Submitting needs non-whitespace text and no submission already running; "   " stays
            // disabled.
            return !this.IsBusy && !string.IsNullOrWhiteSpace(this.Content);
        }

        private void ExecuteAddMentionCommand(MinimumUserInfo user)
        {
            if (currentCursor != null)
            {
                // Rewrites the whole token around the caret. For "hi @jo" with the caret at 6 and
                // "Jane Doe", the result is "hi Jane Doe".
                var replaced = currentCursor.Replace(Content, CurrentContentIndex, user.FullName);
                // Start is the caret minus the token length: 6 - 3 = 3 in that example, where the
                // replacement begins. This holds when the caret is at the token's end.
                this.Mentions.Add(new UserMention
                {
                    User = user,
                    Start = CurrentContentIndex - currentToken.Value.Length,
                    Length = user.FullName.Length
                });
                // The space is added at the end of the whole text, not at the caret. The Content
                // setter then refreshes the submit command.
                this.Content = replaced + " ";
            }
            // The suggestion list is cleared even when no cursor is active, so choosing a user
            // always closes it.
            matchedUsers.Clear();
            OnPropertyChanged(()=>AreMatchesVisible);
        }

        private void UpdateMentionedIndexes(int oldIndex, int newIndex)
        {
            for (var index = Mentions.Count - 1; index >= 0; index--)
            {
            }
        }

        private void CheckForMentions()
        {
            currentCursor = null;

            string term = null;

            // Content must be non-null here, because the Slice calls inside Token read its Length.
            var atToken = atCursor.Token(Content, CurrentContentIndex);

            if (!string.IsNullOrEmpty(atToken.Value))
            {
                currentCursor = atCursor;
                currentToken = atToken;
                // Drops the leading "@", so "@jo" searches for "jo".
                term = Cursores.Slice(atToken.Value, 1);
            }
            else
            {
                // We don't want to look past 128 chars to the left or right
                var cursorToken = cursor.Token(Content, CurrentContentIndex);
                if (!string.IsNullOrEmpty(cursorToken.Value))
                {
                    currentCursor = cursor;
                    currentToken = cursorToken;
                    term = cursorToken.Value;
                }
            }

            // A bare "@" or plain text leaves an empty term, which clears the suggestions.
            if (string.IsNullOrWhiteSpace(term))
            {
                currentCursor = null;
                matchedUsers.Clear();
                OnPropertyChanged(()=>AreMatchesVisible);
                return;
            }

            // Old matches are cleared before the new results are added, so the list holds only
            // results for the current term.
            matchedUsers.Clear();

            // The search is given the signed-in user's Id along with the term.
            var users = userSearchService.GetUsers(term, FentadexApp.CurrentUserProvider.CurrentUser.Id);

            foreach (var user in users)
            {
                matchedUsers.Add(user);
            }

            if (matchedUsers.Count == 0)
            {
                var fakeUsers = Enumerable.Range(0, 10).Select(x => new MinimumUserInfo {  FullName = "Sample User+Dev", Email = "sample.user@company.example" });

                foreach (var user in fakeUsers)
                {
                    matchedUsers.Add(user);
                }
            }

            OnPropertyChanged(()=>AreMatchesVisible);
        }
        }
}
