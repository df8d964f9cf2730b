
/*
 * Holds a survey and a response together as settable properties.
 */
namespace Fentadex.Model
{
    public class SurveyWithResponse
    {
        public SurveyWithResponse()
        {
        }

        public Survey Survey { get; set; }
        public SurveyResponse Response { get; set; }
    }
}
