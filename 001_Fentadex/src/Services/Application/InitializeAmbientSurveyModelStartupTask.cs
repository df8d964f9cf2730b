/*
 * Startup step that only forwards to AmbientSurveyModel.InitializeOnceAsync and returns its task
 * for the caller to await.
 */
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;

using Fentadex.Services.Surveys;

namespace Fentadex.Services.Application
{
  [SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses", Justification = "Instantiated dynamically.")]
  public static class InitializeAmbientSurveyModelStartupTask
  {
    public static Task RunAsync()
    {
      return AmbientSurveyModel.InitializeOnceAsync();
    }
  }
}
