#pragma warning disable 1591

namespace Fentadex_Android {
	
	
	/// <summary>
	///  This should be the last file in the compile sequence 
	/// </summary>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "$(MYTGVERSION)")]
	public partial class Resource {
		public static void UpdateIdValues() {
		}
	}
}
#pragma warning restore 1591
