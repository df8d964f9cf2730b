/*
 * Model for a channel that carries only its string Id.
 */
using Newtonsoft.Json;

namespace Fentadex.Model
{
    public class Channel 
    {    
        public Channel() 
        {
        }     

        public string Id { get; set; }
    }
}
