/*
 * Event data pairing a rectangle's old and new values with a scale; the rectangles are fixed after
 * construction, while Scale stays publicly settable.
 */
using System;

using Xamarin.Forms;

namespace Fentadex.Views
{
  public class RectangleChangedEventArgs : EventArgs
  {
    public RectangleChangedEventArgs(Rectangle oldValue, Rectangle newValue, double scale)
    {
      this.OldValue = oldValue;
      this.NewValue = newValue;
      this.Scale = scale;
    }

    public Rectangle OldValue
    {
      get;
      private set;
    }

    public Rectangle NewValue
    {
      get;
      private set;
    }

    public double Scale { get; set; }
  }
}
