/*
 * Carries the result of an SMS code check: whether the code was accepted.
 */
namespace Fentadex.Model
{
    public class VerifySmsCodeResult
    {
        public bool IsValid { get; set; }
    }
}
