using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Prism.Mvvm;
using Fentadex.Services.Application;

namespace Fentadex.Model {
  /// <summary>
  /// Observable wrapper around one conversation: its messages, read state and participants.
  /// </summary>
  public class BindableChatContainer : BindableBase {
    private readonly Dictionary<string, ChatMessageWithUser> messageMap;
    private readonly ObservableSortedList<ChatMessageWithUser> messages;
    private readonly ObservableCollection<MinimumUserInfo> participatingUsers;
    private ChatContainer container;
    private ChatMessageWithUser lastMessage;
    private bool isDeleted;

    public BindableChatContainer() {
      this.messageMap = new Dictionary<string, ChatMessageWithUser>();
      // Messages are kept sorted by the message comparer; messageMap mirrors them by Id to stop
      // duplicates.
      this.messages = new ObservableSortedList<ChatMessageWithUser>(4, new ChatMessageWithUser.Comparer(), true);
      this.participatingUsers = new ObservableCollection<MinimumUserInfo>();
      this.participatingUsers.CollectionChanged += this.ParticipatingUsers_CollectionChanged;
    }

    public bool IsPopulated { get; set; }

    public bool IsNew { get; set; }

    public DateTimeOffset? CurrentBoundary { get; set; }

    public ChatContainer Container {
      get { return this.container; }
      set {
        // IsAnonymous is derived from Container, so it is raised only when the container really
        // changes.
        if (SetProperty(ref this.container, value)) {
          this.OnPropertyChanged("IsAnonymous");
        }
      }
    }

    public bool IsAnonymous {
      get { return null != this.Container && ChatContainerType.Anonymous == this.Container.Type; }
    }

    public ChatMessageWithUser LastMessage {
      get { return this.lastMessage; }
      set { SetProperty(ref this.lastMessage, value); }
    }

    public bool IsDeleted {
      get { return this.isDeleted; }
      set { SetProperty(ref this.isDeleted, value); }
    }

    /// <summary>
    /// True when the current user has no read timestamp on the last message or on any loaded
    /// message; an empty list with no last message gives false.
    /// </summary>
    public bool HasAnyUnreadMessages {
      get {
        if (null != this.LastMessage) {
          if (!this.LastMessage.Message.HasUserRead(FentadexApp.CurrentUserProvider.CurrentUser.Id)) {
            return true;
          }
        }

        return this.Messages.Any(x => {
          var map = x.Message.GetReadTimestamps();
          return !map.ContainsKey(FentadexApp.CurrentUserProvider.CurrentUser.Id);
        });
      }
    }


    public ObservableSortedList<ChatMessageWithUser> Messages {
      get { return this.messages; }
    }

    public ObservableCollection<MinimumUserInfo> ParticipatingUsers {
      get { return this.participatingUsers; }
    }

    public string ParticipantNames {
      get {
       // Any type other than the default is shown as the suggestion box; this throws if Container
       // is null.
       if (default(ChatContainerType) != this.Container.Type) {
          return "Suggestion Box & You";
        }

        // The current user is left out of the list and appended as "You", e.g. two others give
        // "Ann, Bob & You".
        var names = this.ParticipatingUsers
          .Where(x => x.Id != FentadexApp.CurrentUserProvider.CurrentUser.Id)
          .Select(x => x.FullName)
          .ToArray();
        return string.Join(", ", names) + " & You";
      }
    }

    public string ParticipantNamesUpperCase {
      get { return this.ParticipantNames.ToUpper(); }
    }

    public void RaiseParticipantNamesChanged() {
      this.OnPropertyChanged("ParticipantNames");
      this.OnPropertyChanged("ParticipantNamesUpperCase");
    }

    public void RaiseHasAnyUnreadMessagesChanged() {
      this.OnPropertyChanged("HasAnyUnreadMessages");
    }

    /// <summary>
    /// Every message is stamped with the same time; only those whose timestamp was newly set are
    /// returned.
    /// </summary>
    public IList<ChatMessageWithUser> MarkAllUnreadMessagesAsRead() {
      var result = new List<ChatMessageWithUser>(this.Messages.Count);
      var now = DateTimeOffset.UtcNow;
      if (null != this.LastMessage) {
        if (this.LastMessage.Message.SetReadTimestampForUser(FentadexApp.CurrentUserProvider.CurrentUser.Id, now)) {
          result.Add(this.LastMessage);
        }
      }

      foreach (var message in this.Messages) {
        if (message.Message.SetReadTimestampForUser(FentadexApp.CurrentUserProvider.CurrentUser.Id, now)) {
          result.Add(message);
        }
      }

      this.OnPropertyChanged("HasAnyUnreadMessages");
      return result;
    }

    public void AddOrUpdateMessage(ChatMessageWithUser message) {
      ChatMessageWithUser existing;
      // A known Id updates the existing instance in place, so its position in the sorted list is
      // kept and bindings stay on the same object.
      if (this.messageMap.TryGetValue(message.Message.Id, out existing)) {
        existing.Message = message.Message;
        existing.User = message.User;
      } else {
        this.messageMap[message.Message.Id] = message;
        this.messages.Add(message);
      }
    }

    private void ParticipatingUsers_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
      this.RaiseParticipantNamesChanged();
    }

    /// <summary>
    /// Orders newest last message first; a null container sorts before any other.
    /// </summary>
    public class Comparer : IComparer<BindableChatContainer> {
      public int Compare(BindableChatContainer x, BindableChatContainer y) {
        if (ReferenceEquals(x, null) && ReferenceEquals(y, null)) {
          return 0;
        }

        if (ReferenceEquals(x, null)) {
          return -1;
        }
        if (ReferenceEquals(y, null)) {
          return 1;
        }

        // A container with no last message compares equal to every other, so its position depends
        // on the order of insertion.
        if (ReferenceEquals(x.LastMessage, null) || ReferenceEquals(y.LastMessage, null)) {
          return 0;
        }

        var xts = x.LastMessage.Message.Timestamp;
        var yts = y.LastMessage.Message.Timestamp;
        return -xts.CompareTo(yts);
      }
    }
  }
}
