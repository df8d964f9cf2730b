using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Fentadex.Model;
using ProtoBuf;
using ProtoBuf.Meta;

namespace Fentadex.Services.Http
{
    /// <summary>
    /// Posts commands to the news/... routes (relative to the base address). Bodies both ways are
    /// protobuf-net messages of the [DataContract] types, whose Order values are the tags.
    /// </summary>
    public static class NewApiBase
    {
        const string ProtobufMediaType = "application/x-protobuf";

        static NewApiBase()
        {
            ConfigureModel(RuntimeTypeModel.Default);
        }

        public static async Task<TRes> PostAndGetResult<TReq, TRes>(string route, TReq request)
        {
            using (var client = CreateClient())
            using (var response = await client.PostAsync(route, CreateContent(request)))
            {
                response.EnsureSuccessStatusCode();
                using (var stream = await response.Content.ReadAsStreamAsync())
                {
                    return Serializer.Deserialize<TRes>(stream);
                }
            }
        }

        public static async Task PostWithNoResultAsync<TReq>(string route, TReq request)
        {
            using (var client = CreateClient())
            using (var response = await client.PostAsync(route, CreateContent(request)))
            {
                response.EnsureSuccessStatusCode();
            }
        }

        /// <summary>
        /// What the [DataContract] types leave out: DateTimeOffset goes through
        /// DateTimeOffsetSurrogate, and MinimumUserInfo (no contract of its own) gets its tags here.
        /// Both ends of the wire must apply the same setup.
        /// </summary>
        public static void ConfigureModel(RuntimeTypeModel model)
        {
            model.Add(typeof(DateTimeOffset), false).SetSurrogate(typeof(DateTimeOffsetSurrogate));
            model.Add(typeof(MinimumUserInfo), false).Add(1, nameof(MinimumUserInfo.Id))
                .Add(2, nameof(MinimumUserInfo.FullName))
                .Add(3, nameof(MinimumUserInfo.Email))
                .Add(4, nameof(MinimumUserInfo.PictureUrl))
                .Add(5, nameof(MinimumUserInfo.CompanyName))
                .Add(6, nameof(MinimumUserInfo.CompanyId));
        }

        static HttpClient CreateClient()
        {
            var client = ApiBase.CreateClient();
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue(ProtobufMediaType));
            return client;
        }

        static HttpContent CreateContent<TReq>(TReq request)
        {
            var stream = new MemoryStream();
            Serializer.Serialize(stream, request);
            var content = new ByteArrayContent(stream.ToArray());
            content.Headers.ContentType = new MediaTypeHeaderValue(ProtobufMediaType);
            return content;
        }
    }

    /// <summary>
    /// DateTimeOffset on the wire: the UTC ticks and the offset in minutes.
    /// </summary>
    [ProtoContract]
    public class DateTimeOffsetSurrogate
    {
        [ProtoMember(1)]
        public long UtcTicks { get; set; }

        [ProtoMember(2)]
        public int OffsetMinutes { get; set; }

        public static implicit operator DateTimeOffsetSurrogate(DateTimeOffset value)
        {
            return new DateTimeOffsetSurrogate { UtcTicks = value.UtcTicks, OffsetMinutes = (int)value.Offset.TotalMinutes };
        }

        public static implicit operator DateTimeOffset(DateTimeOffsetSurrogate value)
        {
            var offset = TimeSpan.FromMinutes(value.OffsetMinutes);
            return new DateTimeOffset(value.UtcTicks + offset.Ticks, offset);
        }
    }
}
