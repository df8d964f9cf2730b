/*
 * Message handler that takes its credentials and cookie container from a SignalR client
 * connection, so the requests it sends carry that connection's authentication state.
 */
using System;
using System.Net.Http;

using Microsoft.AspNet.SignalR.Client;

using ModernHttpClient;

namespace Fentadex.Services.Http
{
    public class ExtendedNativeMessageHandler : NativeMessageHandler
    {
        readonly IConnection _connection;

        public ExtendedNativeMessageHandler(IConnection connection)
        {
            if (connection == null)
            {
                throw new ArgumentNullException("connection");
            }
            _connection = connection;
            this.Credentials = _connection.Credentials;
            // The OR means an already-true PreAuthenticate stays on.
            this.PreAuthenticate |= this.SupportsPreAuthenticate();

            // Without a cookie container on the connection, the handler keeps its own.
            if (_connection.CookieContainer != null)
            {
                this.CookieContainer = _connection.CookieContainer;
            }
        }
    }
}
