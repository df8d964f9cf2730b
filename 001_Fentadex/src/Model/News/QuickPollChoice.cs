using System.Runtime.Serialization;
using Prism.Mvvm;

namespace Fentadex.Model.News
{
    /// <summary>
    /// One choice of a quick poll; IsSelected is the user's pick on this device and is not sent.
    /// </summary>
    [DataContract]
    public class QuickPollChoice : BindableBase
    {
        bool isSelected;

        [DataMember(Order = 1)]
        public string Id { get; set; }

        [DataMember(Order = 2)]
        public string Text { get; set; }

        public bool IsSelected
        {
            get { return isSelected; }
            set { SetProperty(ref isSelected, value); }
        }
    }
}
