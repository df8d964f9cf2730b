/*
 * Wraps a news Post for data binding and computes display values such as like text, scheduled
 * state and image URL from the wrapped post on every read. None of these getters is backed by a
 * field. AddLike and RemoveLike change the post's like list in place and then raise change
 * notifications so bound views re-read the like-derived values. Setting Post raises the same
 * notifications, but only when the reference actually changes. Screen width is measured once
 * through the service locator and shared by all instances.
 */
using System;
using System.Linq;
using Prism.Mvvm;
using Fentadex.Model.News;
using Fentadex.Services;
using Fentadex.Services.Application;
using Fentadex.Services.UserImages;
using CommonServiceLocator;
using System.Globalization;
using Xamarin.Forms;

namespace Fentadex.Model
{
    public class BindableNewsPost : BindableBase
    {
        private Post post;

        public BindableNewsPost()
        {
        }

        public int ScreenWidth
        {
            get
            {
                return ScreenWidthFactory.Value;
            }
        }

        /// <summary>
        /// True from 10 likes upward, so a post with exactly 10 likes counts; LikeList still names
        /// all likers at that count.
        /// </summary>
        public bool HasMoreThan10Likes
        {
            get
            {
                return this.Post.Likes.Count >= 10;
            }
        }

        public bool IsScheduled
        {
            get
            {
                // DateTimeOffset comparison uses the UTC instant, so the local offset of Now does
                // not affect the result.
                return this.Post.DoNotSendBefore > DateTimeOffset.Now;
            }
        }

        /// <summary>
        /// Null or empty likes give a placeholder, 1 like gives one name, 2 to 10 give a name list,
        /// and more than 10 give a count; for likers A, B and C the result is "A, B and C".
        /// </summary>
        public string LikeList
        {
            get
            {
                if (this.Post.Likes == null || this.Post.Likes.Count == 0)
                {
                    return "No likes yet";
                }
                if (this.Post.Likes.Count == 1)
                {
                    return this.Post.Likes[0].Liker.GetFullNameOrYou();
                }
                if (this.Post.Likes.Count <= 10)
                {
                    // The last name is taken off so it can be joined with " and " while the rest
                    // use commas; with two likes this gives "A and B".
                    var list = this.Post.Likes.Select(x => x.Liker.GetFullNameOrYou()).ToList();
                    int index = list.Count - 1;
                    string last = list[index];
                    list.RemoveAt(index);
                    return string.Join(", ", list) + " and " + last;
                }
                // Uses the post's NumberOfLikes rather than the length of the loaded Likes list.
                return string.Format(CultureInfo.CurrentUICulture, "{0} Likes", this.Post.NumberOfLikes);
            }
        }

        public Post Post
        {
            get
            {
                return this.post;
            }
            set
            {
                // SetProperty returns false when the new reference equals the current one, so the
                // dependent notifications fire only on a real change.
                if (base.SetProperty(ref this.post, value))
                {
                    base.OnPropertyChanged("HasUserLiked");
                    base.OnPropertyChanged("LikeList");
                    base.OnPropertyChanged("HasMoreThan10Likes");
                }
            }
        }

        public bool HasUserLiked
        {
            get
            {
                // Checks the likes against the user held by the app-wide current user provider,
                // not a user passed in.
                return this.Post.Likes.HasUserLiked(FentadexApp.CurrentUserProvider.CurrentUser.Id);
            }
        }

        public string ImageUrl
        {
            get
            {
                // A missing post or image list gives null instead of throwing, and only the first
                // image name is used.
                var imageName = this.Post?.ImageFileNames?.FirstOrDefault();
                if (imageName != null)
                {
                    // The URL request is sized to the device's screen width in whole units.
                    return UserImagesApi.GetUrlForImageRequest(imageName, ScreenWidth);
                }
                return null;
            }
        }

        public bool AddComment(PostComment comment)
        {
            if (comment == null)
            {
                throw new ArgumentNullException(nameof(comment));
            }
            // The comment is appended and the list is then re-sorted, so a comment with an older
            // timestamp still lands in order; the method always returns true and raises no
            // notifications.
            Post.Comments.Add(comment);
            Post.Comments.SortByTimestamp();
            return true;
        }

        public void RemoveLike(MinimumUserInfo user)
        {
            if (user == null)
            {
                throw new ArgumentNullException(nameof(user));
            }
            // Removes every like with this user id, so duplicate likes from one user are all
            // cleared.
            Post.Likes.RemoveAll(x => x.LikerUserId == user.Id);
            OnPropertyChanged("LikeList");
            OnPropertyChanged("HasUserLiked");
            OnPropertyChanged("HasMoreThan10Likes");
        }

        public void AddLike(MinimumUserInfo user)
        {
            // Appends without looking for an existing like, so a second call for the same user
            // adds a second entry, which RemoveLike would clear along with the first.
            Post.Likes.Add(new PostLike
            {
                LikerUserId = user.Id,
                Timestamp = DateTimeOffset.Now,
                Liker = user
            });
            OnPropertyChanged("HasUserLiked");
            OnPropertyChanged("LikeList");
            OnPropertyChanged("HasMoreThan10Likes");
        }

        /// <summary>
        /// Evaluated once, on the first ScreenWidth read; a width of 411.43 becomes 411.
        /// </summary>
        public static readonly Lazy<int> ScreenWidthFactory = new Lazy<int>(() =>
        {
            var screenMeasurer = ServiceLocator.Current.GetInstance<IScreenMeasurer>();
            var resolution = screenMeasurer.GetSize();
            return Convert.ToInt32(Math.Round(resolution.Width, 0));
        });
    }
}
