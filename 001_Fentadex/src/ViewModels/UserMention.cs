/*
 * Records a user mentioned in the post text as a start index and length in Content. Each property
 * raises a change notice, so bound views update when a mention moves or grows.
 */
using System.Runtime.CompilerServices;
using Prism.Mvvm;
using Fentadex.Model;

namespace Fentadex.ViewModels
{
    public class UserMention : BindableBase
    {
        private MinimumUserInfo user;

        private int start;

        private int length;

        public MinimumUserInfo User
        {
            get
            {
                return this.user;
            }
            set
            {
                SetProperty(ref this.user, value);
            }
        }

        public int Start
        {
            get
            {
                return this.start;
            }
            set
            {
                SetProperty(ref this.start, value);
            }
        }

        public int Length
        {
            get
            {
                return this.length;
            }
            set
            {
                SetProperty(ref this.length, value);
            }
        }

        /// <summary>
        /// The index just past the mention. With Start 3 and Length 8, End is 11; it is computed,
        /// so it raises no change notice.
        /// </summary>
        public int End
        {
            get
            {
                return this.Start + this.Length;
            }
        }
    }
}
