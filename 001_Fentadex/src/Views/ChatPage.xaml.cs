/*
 * Switches the page between the "EmptyState" and "NonEmptyState" views in its resources, following
 * the view model's IsEmpty flag. On appearing it takes the view model from BindingContext,
 * subscribes to changes in its Contexts collection, and calls OnNavigatedTo with new parameters
 * before the first update. Disappearing removes the subscription.
 */
using Prism.Forms;
using Prism.Mvvm;
using Prism.Navigation;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Collections.Specialized;
using System;
using Xamarin.Forms;
using Fentadex.ViewModels;

using Fentadex.Model;
using Fentadex.Controls;

namespace Fentadex.Views
{
	public partial class ChatPage : ContentPageBase
	{
		ChatPageViewModel viewModel;
		public ChatPage()
		{
			InitializeComponent();
		}

		async void ChatPage_Appearing(object sender, System.EventArgs e)
		{
			if (BindingContext == null) return;

			viewModel = (ChatPageViewModel)BindingContext;
			viewModel.Contexts.CollectionChanged += ViewModel_Contexts_CollectionChanged;

			var parameters = new NavigationParameters();
			viewModel.OnNavigatedTo(parameters);

			// Awaiting this task, which OnNavigatedTo may add, means IsEmpty is read only after it
			// completes.
			if (parameters.TryGetValue("InitializeTask", out object initializeTask))
			{
				await (Task)initializeTask;
			}

			UpdateContent();
		}

		void ChatPage_Disappearing(System.Object sender, System.EventArgs e)
		{
			if (viewModel == null) return;
			// Without this, each Appearing would add the handler again.
			viewModel.Contexts.CollectionChanged -= ViewModel_Contexts_CollectionChanged;
		}

		void ViewModel_Contexts_CollectionChanged(System.Object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			UpdateContent();
		}

		void MenuItem_Clicked(System.Object sender, System.EventArgs e)
		{
			if (viewModel != null)
			{
				// The cast throws if CommandParameter holds any other type.
				BindableChatContainer container = (BindableChatContainer)((MenuItem)sender).CommandParameter;
				if (viewModel.DeleteChatContainerCommand.CanExecute(container))
				{
					viewModel.DeleteChatContainerCommand.Execute(container);
				}
			}
		}

		void UpdateContent()
		{
			// This needs viewModel to have been set by Appearing; otherwise it throws.
			if (viewModel.IsEmpty)
			{
				if (this.Content != Resources["EmptyState"])
				{
					this.Content = Resources["EmptyState"] as View;
				}
			}
			else
			{
				if (this.Content != Resources["NonEmptyState"])
				{
					this.Content = Resources["NonEmptyState"] as View;
				}
			}
		}
	}
}
