// Stands in for ModernHttpClient's NativeMessageHandler (the platform's native HTTP stack); here the .NET one,
// and for the SupportsPreAuthenticate extension of Microsoft.Net.Http (System.Net.Http.Extensions), which
// .NET Standard lacks.
using System.Net.Http;

namespace ModernHttpClient
{
	public class NativeMessageHandler : HttpClientHandler
	{
	}
}

namespace System.Net.Http
{
	public static class HttpClientHandlerExtensions
	{
		// HttpClientHandler.PreAuthenticate works on every .NET this runs on.
		public static bool SupportsPreAuthenticate(this HttpClientHandler handler) => true;
	}
}
