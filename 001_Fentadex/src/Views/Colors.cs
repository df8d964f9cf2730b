/*
 * Holds a fixed palette of Xamarin.Forms colors, each parsed once from a hex string when the class
 * is first used and exposed as a static read-only field. The view classes read these fields for
 * backgrounds, text and divider colors instead of parsing hex strings themselves.
 */
using Xamarin.Forms;

namespace Fentadex.Views
{
	/// <summary>
	/// Static class that holds color pallette definitions as Color objects
	/// </summary>
	public static class Colors
	{
		/// <summary>
		/// Each field's name repeats its hex string, but only the string passed to FromHex sets the
		/// color, so the two must be kept in step by hand when a value changes.
		/// </summary>
		public static readonly Color Color_383838 = Color.FromHex("#383838");
		public static readonly Color Color_A1A1A1 = Color.FromHex("#A1A1A1");
		public static readonly Color Color_E4487B = Color.FromHex("#E4487B");
		public static readonly Color Color_4F4F4F = Color.FromHex("#4F4F4F");
		public static readonly Color Color_B3B3B3 = Color.FromHex("#B3B3B3");
		public static readonly Color Color_EDF065 = Color.FromHex("#EDF065");
		public static readonly Color Color_E2E2E2 = Color.FromHex("#E2E2E2");
		public static readonly Color Color_272727 = Color.FromHex("#272727");
		public static readonly Color Color_FFFFFF = Color.FromHex("#FFFFFF");
		public static readonly Color Color_FAFAFA = Color.FromHex("#FAFAFA");
		public static readonly Color Color_AFB3B3 = Color.FromHex("#AFB3B3");
		public static readonly Color Color_BFBFBF = Color.FromHex("#BFBFBF");
		public static readonly Color Color_CFCFCF = Color.FromHex("#CFCFCF");
		public static readonly Color Color_D7D7D7 = Color.FromHex("#D7D7D7");
		public static readonly Color Color_EAEAEA = Color.FromHex("#EAEAEA");
		public static readonly Color Color_6C6C6C = Color.FromHex("#6C6C6C");
		public static readonly Color Color_B6B6B6 = Color.FromHex("#B6B6B6");
	}
}
