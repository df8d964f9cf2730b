// Stands in for the Resource.designer.cs that the Android build generates from Resources/.
namespace Fentadex.Droid
{
	public partial class Resource
	{
		public partial class Drawable
		{
			public const int AppIcon = 0x7f020000;
			public const int ic_alerts_24dp = 0x7f020001;
			public const int icon = 0x7f020002;
		}
	}
}
