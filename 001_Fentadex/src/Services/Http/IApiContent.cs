using System;
using System.Diagnostics.CodeAnalysis;
using System.Net.Http;

namespace Fentadex.Services.Http
{
    /// <summary>
    /// Api content.
    /// </summary>
    public interface IApiContent : IDisposable
    {
        /// <summary>
        /// Gets the content.
        /// </summary>
        /// <value>The content.</value>
        HttpContent Content { get; }
    }
}
