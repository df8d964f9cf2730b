using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Acr.UserDialogs;
using Fentadex.Model;
using Fentadex.Services.Application;
using Fentadex.Services.ChatContainers;

namespace Fentadex.ViewModels {
  /// <summary>
  /// Screen model for the chat list; the list itself is the shared ambient model, so every instance
  /// shows the same conversations.
  /// </summary>
  public class ChatPageViewModel : BindableBase, INavigationAware {
    private readonly INavigationService navigationService;
    private readonly DelegateCommand newChatCommand;
    private readonly DelegateCommand<BindableChatContainer> viewChatContainerCommand;
    private readonly DelegateCommand<BindableChatContainer> deleteChatContainerCommand;
    private BindableChatContainer selectedContainer;

    public ChatPageViewModel(INavigationService navigationService) {
      if (null == navigationService) {
        throw new ArgumentNullException("navigationService");
      }
      this.navigationService = navigationService;
      this.newChatCommand = new DelegateCommand(this.ExecuteNewChat);
      this.viewChatContainerCommand = DelegateCommand<BindableChatContainer>.FromAsyncHandler(this.ExecuteViewChatContainer);
      this.deleteChatContainerCommand = DelegateCommand<BindableChatContainer>.FromAsyncHandler(this.ExecuteDeleteChatContainer);
    }

    public BindableChatContainer SelectedContainer {
      get { return this.selectedContainer; }
      set { SetProperty(ref this.selectedContainer, value); }
    }

    public ObservableSortedList<BindableChatContainer> Contexts {
      get { return AmbientChatModel.AmbientModel; }
    }

    public bool IsEmpty {
      get { return 0 == this.Contexts.Count; }
    }

    public DelegateCommand NewChatCommand {
      get { return this.newChatCommand; }
    }

    public DelegateCommand<BindableChatContainer> ViewChatContainerCommand {
      get { return this.viewChatContainerCommand; }
    }

    public DelegateCommand<BindableChatContainer> DeleteChatContainerCommand {
      get { return this.deleteChatContainerCommand; }
    }

    /// <summary>
    /// Hands the next page an "InitializeTask" that completes once start-up has finished, whether
    /// it succeeded or failed, so waiters are never left hanging.
    /// </summary>
    public async void OnNavigatedTo(NavigationParameters parameters) {
      var tcs = new TaskCompletionSource<int>();
      parameters.Add("InitializeTask", tcs.Task);
      try {
        await FentadexApp.StartUpOnceAsync();
        await AmbientChatModel.InitializeOnceAsync();
      } catch (Exception ex) {
        // Complete the task before handling the error; otherwise anything awaiting InitializeTask
        // would wait forever.
        tcs.SetResult(default(int));
        Exceptions.Handle(ex);
        return;
      }

      // IsEmpty depends on the shared list, which only fills during initialization, so bindings
      // are told to re-read it here.
      this.OnPropertyChanged("IsEmpty");
      tcs.SetResult(default(int));
    }

    public void OnNavigatedFrom(NavigationParameters parameters) {
    }

    private void ExecuteNewChat() {
      // A null context opens the conversation page without an existing chat, which is how a new
      // chat starts.
      this.ViewChatContainerCommand.Execute(null);
    }

    private async Task ExecuteViewChatContainer(BindableChatContainer context) {
      // Clearing the selection lets the same row be tapped again to reopen it.
      this.SelectedContainer = null;

      if (context != null) {
        UserDialogs.Instance.ShowLoading("Loading...");
        try {
          // The loading indicator is hidden here only on failure; on success it stays up through
          // navigation.
          await AmbientChatModel.MarkLastMessageAsRead(context);
        } catch (Exception ex) {
          UserDialogs.Instance.HideLoading();
          Exceptions.Handle(ex);
          return;
        }
      }

      // Reached for both existing chats and a null context, which skips the read-marking above.
      this.navigationService.Navigate("ChatContainerPage", new NavigationParameters {{"Context", context}});
    }

    /// <summary>
    /// Failures are reported through Handle and the list is left as it was.
    /// </summary>
    private async Task ExecuteDeleteChatContainer(BindableChatContainer context) {
      try {
        await AmbientChatModel.DeleteChatContainer(context);
      } catch (Exception ex) {
        Exceptions.Handle(ex);
      }
    }
  }
}
