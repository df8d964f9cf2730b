/*
 * Plain message object holding a single settable string Id.
 */
using System;

namespace Fentadex.Messages
{
  public class ChatContainerDeleted
  {
    public ChatContainerDeleted ()
    {
    }

    public String Id { get; set; }
  }
}
