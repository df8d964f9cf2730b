/*
 * Holds one settable success flag, which stays false until a caller sets it.
 */
namespace Fentadex.Model
{
    public class CompleteSmsActivationFlowResult
    {
        public CompleteSmsActivationFlowResult()
        {
            
        }

        public bool Succeeded { get; set; }
    }
}
