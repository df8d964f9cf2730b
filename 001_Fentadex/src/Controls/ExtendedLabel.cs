/*
 * Label with a bindable IsUnderlined flag that defaults to false and binds one way, plus a public
 * way to ask for a new measure.
 */
using Xamarin.Forms;

namespace Fentadex.Controls
{
  public class ExtendedLabel : Label
  {
    public ExtendedLabel()
    {
    }

    public bool IsUnderlined
    {
      get { return (bool)GetValue(IsUnderlinedProperty); }
      set { SetValue(IsUnderlinedProperty, value); }
    }

    /// <summary>
    /// Calls InvalidateMeasure, which marks the label's size as stale so its parent lays it out
    /// again; nothing is measured synchronously here.
    /// </summary>
    public void ForceLayout()
    {
      this.InvalidateMeasure();
    }

    public static readonly BindableProperty IsUnderlinedProperty =
      BindableProperty.Create(nameof(IsUnderlined), typeof(bool), typeof(ExtendedLabel), false, BindingMode.OneWay);
  }
}
