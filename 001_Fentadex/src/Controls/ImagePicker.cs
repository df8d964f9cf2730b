/*
 * Empty view type with no properties or behaviour of its own.
 */
using Xamarin.Forms;


namespace Fentadex.Controls
{
  public class ImagePicker : View
  {
    public ImagePicker ()
    {
	}
  }
}
