/*
 * Carries one settable user identifier string; nothing else is stored.
 */
namespace Fentadex.Model
{
    public class AgreeToTermsOfServiceViewModel
    {
        public AgreeToTermsOfServiceViewModel()
        {
        }

        public string UserId { get; set; }

    }
}
