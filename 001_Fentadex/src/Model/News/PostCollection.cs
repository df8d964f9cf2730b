using System.Collections.Generic;

namespace Fentadex.Model.News
{
    /// <summary>
    /// A named List&lt;Post&gt; with no members of its own.
    /// </summary>
    public class PostCollection : List<Post>
    {
    }
}
