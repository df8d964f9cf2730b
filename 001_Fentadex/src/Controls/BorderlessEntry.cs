/*
 * An Entry subclass adding a bindable, one-way RightHandImageSource property whose getter and
 * setter read and write the registered BindableProperty, defaulting to null.
 */
using Xamarin.Forms;

namespace Fentadex.Controls
{
	public class BorderlessEntry : Entry
	{
		public static BindableProperty RightHandImageSourceProperty =
			BindableProperty.Create("RightHandImageSource", typeof (ImageSource), typeof (BorderlessEntry), null, BindingMode.OneWay);

		public ImageSource RightHandImageSource
		{
			get { return (ImageSource) GetValue(RightHandImageSourceProperty); }

			set { SetValue(RightHandImageSourceProperty, value); }
		}
	}
}
