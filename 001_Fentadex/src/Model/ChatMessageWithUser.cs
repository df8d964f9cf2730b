/*
 * Bindable pairing of a chat message with minimal user info, raising change notifications through
 * Prism's SetProperty.
 */
using Prism.Mvvm;
using System;
using System.Collections.Generic;

namespace Fentadex.Model
{
    public class ChatMessageWithUser : BindableBase 
    {
        public ChatMessageWithUser()
        {
        }

        public class Comparer : IComparer<ChatMessageWithUser>
        {
            public Comparer()
            {
            }

            /// <summary>
            /// Orders ascending by Message.Timestamp; throws if either item or its Message is null,
            /// so sort only fully populated pairs.
            /// </summary>
            public int Compare(ChatMessageWithUser x, ChatMessageWithUser y)
            {
                return x.Message.Timestamp.CompareTo(y.Message.Timestamp);
            }
        }

        private ChatMessage message;

        public ChatMessage Message
        {
            get { return message; }
            set
            {
                // SetProperty raises PropertyChanged only when the new value differs from the
                // stored one.
                this.SetProperty(ref message, value);
            }
        }

        private MinimumUserInfo user;

        public MinimumUserInfo User
        {
            get { return user; }
            set
            {
                this.SetProperty(ref user, value);
            }
        }
    }
}
