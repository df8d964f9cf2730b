/*
 * Picks OutgoingTemplate for messages whose user Id equals the current user's Id and
 * IncomingTemplate otherwise; the item must be a ChatMessageWithUser or the cast throws.
 */
using Fentadex.Model;
using Fentadex.Services.Application;

using Xamarin.Forms;

namespace Fentadex.Views
{
  public class ChatMessageDataTemplateSelector : DataTemplateSelector
  {
    public ChatMessageDataTemplateSelector()
    {
    }

    public DataTemplate IncomingTemplate { get; set; }

    public DataTemplate OutgoingTemplate { get; set; }

    protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
    {
      var chatMessage = (ChatMessageWithUser)item;

      return chatMessage.User.Id == Fentadex.Services.Application.FentadexApp.CurrentUserProvider.CurrentUser.Id
        ? this.OutgoingTemplate
        : this.IncomingTemplate;
    }
  }
}
