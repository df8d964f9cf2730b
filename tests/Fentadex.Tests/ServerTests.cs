/*
 * Exercises the app's service classes end to end against the server that AppFixture hosts. A
 * sign-in sets the current account. The services then load start-up data, a page of news posts,
 * chat containers and open surveys. A second test opens a separate SignalR hub connection as
 * another account and checks that a message it sends reaches the app's own hub proxy. Both tests
 * share the fixture through the "app" collection.
 */
using System;
using System.Linq;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Fentadex.Model;
using Fentadex.Model.News;
using Fentadex.Services.Accounts;
using Fentadex.Services.Application;
using Fentadex.Services.Channels;
using Fentadex.Services.ChatContainers;
using Fentadex.Services.Http;
using Fentadex.Services.NewsFeed;
using Fentadex.Services.Surveys;
using Microsoft.AspNet.SignalR.Client;
using Microsoft.AspNet.SignalR.Client.Http;
using Xunit;

namespace Fentadex.Tests
{
    /// <summary>The app's own service classes against the stand-in server.</summary>
    [Collection("app")]
    public class ServerTests
    {
        const string Hugo = "hugo@northwind.example";
        readonly AppFixture app;

        public ServerTests(AppFixture app)
        {
            this.app = app;
        }

        [Fact]
        public async Task TheServicesSignInAndLoadTheStartUpDataAPageOfPostsChatsAndSurveys()
        {
            app.SignIn(Hugo);
            // The wrong password is tried first, so the test shows that a rejected sign-in returns
            // false before the right password returns true.
            Assert.False(await SignInManager.SignInAsync(Hugo, "wrong"));
            Assert.True(await SignInManager.SignInAsync(Hugo, AppFixture.Password));

            var data = await MobileApi.StartupAsync(null);
            Assert.Equal("Hugo Hill", data.Profile.FullName);
            Assert.Contains(data.Users, u => u.Id == "u3");
            Assert.Contains(data.Channels, c => c.Id == "notifications-user-u8");

            // A boundary of DateTimeOffset.MaxValue asks for the newest posts. The assertions
            // require exactly Count posts, newest first, and a non-null NextPostKey for the next
            // page.
            var page = await NewsFeedApi.GetPostsAsync(new GetStreamPostsQuery { Boundary = DateTimeOffset.MaxValue, Count = 5 });
            Assert.Equal(5, page.Posts.Count);
            Assert.Equal(page.Posts.OrderByDescending(p => p.PublishedOn), page.Posts);
            Assert.NotNull(page.NextPostKey);

            Assert.NotNull(await ChatContainersApi.GetContainersAsync());
            Assert.NotEmpty(await SurveyApi.GetIncompleteSurveysForUserAsync());
        }

        [Fact]
        public async Task TheHubDeliversAMessageThatASecondConnectionSent()
        {
            app.SignIn(Hugo);
            await ChannelManager.SubscribeAsync("accounts-hub-test");
            var received = new TaskCompletionSource<ChannelMessage>();
            var proxy = await HubConnectionFactory.GetProxyAsync();
            // The handler ignores messages for any other channel. TrySetResult lets a second
            // matching message arrive without throwing.
            using (proxy.On<ChannelMessage>("OnChannelMessage", m => { if (m.ChannelId == "accounts-hub-test") received.TrySetResult(m); }))
            using (var carla = new HubConnection(app.Server.Url, useDefaultUrl: true))
            {
                var token = await AuthApi.SignInAsync("carla@northwind.example", AppFixture.Password);
                // The second connection uses its own bearer token, and the final assertion expects
                // the delivered message to carry that sender's user id, u3.
                carla.Headers.Add("Authorization", new AuthenticationHeaderValue("Bearer", token.Token).ToString());
                var hub = carla.CreateHubProxy("ChannelsHub");
                await carla.Start(new DefaultHttpClient());
                await hub.Invoke("AddMessage", new ChannelMessage { Id = Guid.NewGuid().ToString(), Discriminator = "test", Content = "hello", Timestamp = DateTimeOffset.UtcNow, ChannelId = "accounts-hub-test" });

                // WaitAsync caps the wait at ten seconds, so a message that never arrives fails
                // the test instead of hanging it.
                var message = await received.Task.WaitAsync(TimeSpan.FromSeconds(10));
                Assert.Equal("hello", message.Content);
                Assert.Equal("u3", message.UserId);
            }
        }
    }
}
