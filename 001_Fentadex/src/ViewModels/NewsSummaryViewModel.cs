/*
 * Wraps one news post for display and exposes the actions a user can take on it. Tapping like
 * reads the post's current like state and calls either the remove or the add operation on
 * AmbientNewsFeedModel, so one command toggles both ways. Tapping an attachment or a link asks for
 * confirmation first, then opens the URL outside the app. The like, file and link commands are
 * built once in the constructor. CommentCommand is not built here and stays null until a caller
 * assigns it.
 */
using Acr.UserDialogs;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Threading.Tasks;
using Fentadex.Model;
using Fentadex.Model.News;
using Fentadex.Services.NewsFeed;
using Xamarin.Forms;

namespace Fentadex.ViewModels
{
    public class NewsSummaryViewModel : BindableBase
    {
        private readonly DelegateCommand toggleLikeCommand;
        private readonly DelegateCommand<PostAttachment> fileTappedCommand;
        private readonly DelegateCommand<PostLink> linkTappedCommand;
        /// <summary>
        /// Not readonly: it is assigned from outside through the CommentCommand setter.
        /// </summary>
        private DelegateCommand<NewsSummaryViewModel> commentCommand;

        public NewsSummaryViewModel(BindableNewsPost model)
        {
            // Every command handler reads Model without a null check, so the guard here is what
            // keeps those reads from failing.
            if (model == null)
                throw new ArgumentNullException(nameof(model));

            Model = model;

            // FromAsyncHandler lets each command run its awaitable handler when it is executed.
            toggleLikeCommand = DelegateCommand.FromAsyncHandler(ExecuteToggleLike);
            fileTappedCommand = DelegateCommand<PostAttachment>.FromAsyncHandler(ExecuteFileTappedCommand);
            linkTappedCommand = DelegateCommand<PostLink>.FromAsyncHandler(ExecuteLinkTappedCommand);
        }

        public BindableNewsPost Model { get; private set; }

        public DelegateCommand ToggleLikeCommand
        {
            get
            {
                return toggleLikeCommand;
            }
        }

        public DelegateCommand<PostAttachment> FileTappedCommand
        {
            get
            {
                return fileTappedCommand;
            }
        }
        public DelegateCommand<PostLink> LinkTappedCommand
        {
            get
            {
                return linkTappedCommand;
            }
        }

        public DelegateCommand<NewsSummaryViewModel> CommentCommand
        {
            get { return commentCommand; }
            // SetProperty raises change notification only when the new command differs, so a view
            // already bound picks up a command assigned later.
            set { SetProperty(ref commentCommand, value); }
        }

        /// <summary>
        /// Plain auto-property: setting it raises no change notification, so a binding sees only
        /// the value present when it reads it.
        /// </summary>
        public bool IsGapPlaceholder { get; set; }

        private async Task ExecuteToggleLike()
        {
            try
            {
                // The current state picks the call: with HasUserLiked true the like is removed,
                // otherwise a like is added.
                if (Model.HasUserLiked)
                    await AmbientNewsFeedModel.RemoveLikeAsync(Model);
                else
                    await AmbientNewsFeedModel.AddLikeAsync(Model);
            }
            catch (Exception ex)
            {
                // Failures from either call go to Exceptions.Handle and are not rethrown, so the
                // command's task completes normally.
                Exceptions.Handle(ex);
            }
        }

        private async Task ExecuteFileTappedCommand(PostAttachment attachment)
        {
            // ConfirmAsync yields true only when the user accepts; cancelling leaves the app in
            // place and nothing is opened.
            var shouldOpenBrowser = await UserDialogs.Instance.ConfirmAsync("You're about to leave the Fentadex app. Are you sure?", "Open attachment");
            if (shouldOpenBrowser)
            {
                // Runs before Device.OpenUri switches away from the app, passing iOS and Android
                // as the platforms.
                App.PreventRefreshOnResume(TargetPlatform.iOS, TargetPlatform.Android);
                // new Uri throws for a null or relative BlobUrl, and that exception is not caught
                // in this handler.
                Device.OpenUri(new Uri(attachment.BlobUrl));
            }            
        }

        private async Task ExecuteLinkTappedCommand(PostLink link)
        {
            var shouldOpenBrowser = await UserDialogs.Instance.ConfirmAsync("You're about to leave the Fentadex app. Are you sure?", "Open external link");
            if (shouldOpenBrowser)
            {
                App.PreventRefreshOnResume(TargetPlatform.iOS, TargetPlatform.Android);
                // Same as the attachment path, but using the link's Url; a malformed value throws
                // at new Uri.
                Device.OpenUri(new Uri(link.Url));
            }
        }
    }
}
