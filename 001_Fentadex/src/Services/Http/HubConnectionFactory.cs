/*
 * Lazily builds one shared SignalR connection to the server base address and a proxy for the
 * ChannelsHub hub. The connection is authorized with the bearer token stored in settings. Creation
 * happens under a lock, while starting happens outside it on every call. Teardown disposes the
 * connection and clears the shared state, so the next call builds a new connection and reads the
 * stored token again.
 */
using System;
using System.Threading.Tasks;
using Fentadex.Services;
using Fentadex.Services.Accounts;
using Microsoft.AspNet.SignalR.Client;
using Microsoft.AspNet.SignalR.Client.Http;
using System.Net.Http;
using System.Net.Http.Headers;

namespace Fentadex.Services.Http
{
    /// <summary>Factory class for SignalR hub connection</summary>
    public static class HubConnectionFactory
    {
        #region Member Fields

        static readonly object sync = new object();
        static bool isInitialized = false;
        static HubConnection connection;
        static IHubProxy channelHubProxy;

        #endregion

        #region Initialization

        public static async Task<IHubProxy> InitializeAsync()
        {
            // The locals copy the shared references inside the lock, so Start and the return use
            // one consistent pair even if Teardown runs concurrently.
            HubConnection connection;
            IHubProxy channelHubProxy;

            lock (sync)
            {
                if (isInitialized == false)
                {
                    HubConnectionFactory.connection = new HubConnection(HttpClientFactory.BaseAddress.ToString(), useDefaultUrl: true);

                    // Need to add header after construction
                    var authToken = SettingsStore.DeserializeFromSettings<AuthToken>(SettingsStoreKeys.AuthToken);
                    // The token is read only at creation; a later token change reaches the
                    // connection only after Teardown.
                    AuthenticationHeaderValue headerValue = new AuthenticationHeaderValue("Bearer", authToken.Token);
                    HubConnectionFactory.connection.Headers.Add("Authorization", headerValue.ToString());

                    HubConnectionFactory.channelHubProxy = HubConnectionFactory.connection.CreateHubProxy("ChannelsHub");
                    isInitialized = true;
                }
                connection = HubConnectionFactory.connection;
                channelHubProxy = HubConnectionFactory.channelHubProxy;
            }

            // This runs outside the lock, so other callers aren't blocked while connecting. It is
            // awaited on every call, including when the connection already existed.
            await connection.Start(new DefaultHttpClient());

            return channelHubProxy;
        }

        #endregion

        #region Public Methods

        public static async Task<IHubProxy> GetProxyAsync()
        {
            return await InitializeAsync();
        }

        public static void Teardown()
        {
            try
            {
                lock (sync)
                {
                    if (isInitialized)
                    {
                        try
                        {
                            // The finally block resets the fields even if Dispose throws. That
                            // exception then reaches the outer catch and is reported rather than
                            // rethrown.
                            connection.Dispose();
                        }
                        finally
                        {
                            channelHubProxy = null;
                            connection = null;

                            isInitialized = false;
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                AnalyticsFacade.ReportException(ex);
            }
        }

        #endregion
    }
}
