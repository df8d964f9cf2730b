// Stands in for Prism (Prism.Forms 6): Prism.Services, and the namespaces Prism.Forms and Prism.Common,
// which this app imports without using anything from them. Written from this app's calls.
using System.Threading.Tasks;

namespace Prism.Services
{
	public interface IPageDialogService
	{
		Task DisplayAlertAsync(string title, string message, string cancelButton);
	}
}

namespace Prism.Forms
{
	static class NamespacePlaceholder { }
}

namespace Prism.Common
{
	static class NamespacePlaceholder { }
}
