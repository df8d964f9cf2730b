// Stands in for Prism (Prism.Forms 6): Prism.Commands, written from this app's calls.
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Prism.Commands
{
	public class DelegateCommand : ICommand
	{
		readonly Func<Task> executeMethod;
		readonly Func<bool> canExecuteMethod;

		public DelegateCommand(Action executeMethod) : this(executeMethod, () => true) { }

		public DelegateCommand(Action executeMethod, Func<bool> canExecuteMethod)
			: this(canExecuteMethod, () => { executeMethod(); return Task.CompletedTask; }) { }

		DelegateCommand(Func<bool> canExecuteMethod, Func<Task> executeMethod)
		{
			this.executeMethod = executeMethod ?? throw new ArgumentNullException(nameof(executeMethod));
			this.canExecuteMethod = canExecuteMethod ?? throw new ArgumentNullException(nameof(canExecuteMethod));
		}

		public static DelegateCommand FromAsyncHandler(Func<Task> executeMethod) => FromAsyncHandler(executeMethod, () => true);

		public static DelegateCommand FromAsyncHandler(Func<Task> executeMethod, Func<bool> canExecuteMethod) =>
			new DelegateCommand(canExecuteMethod, executeMethod);

		public event EventHandler CanExecuteChanged;

		/// <summary>Completes when the handler (or the task an async handler returns) does.</summary>
		public Task Execute() => executeMethod();

		public bool CanExecute() => canExecuteMethod();

		public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);

		bool ICommand.CanExecute(object parameter) => CanExecute();

		// Fire and forget, as a bound control cannot await; a fault surfaces as from an async void method.
		async void ICommand.Execute(object parameter) => await Execute();
	}

	public class DelegateCommand<T> : ICommand
	{
		readonly Func<T, Task> executeMethod;
		readonly Func<T, bool> canExecuteMethod;

		public DelegateCommand(Action<T> executeMethod) : this(executeMethod, _ => true) { }

		public DelegateCommand(Action<T> executeMethod, Func<T, bool> canExecuteMethod)
			: this(canExecuteMethod, p => { executeMethod(p); return Task.CompletedTask; }) { }

		/// <summary>
		/// Unlike Prism, which throws InvalidCastException here when T is a value type that is not
		/// Nullable, this stub accepts any T; for such a T, a null ICommand parameter then fails at
		/// the (T) cast instead.
		/// </summary>
		DelegateCommand(Func<T, bool> canExecuteMethod, Func<T, Task> executeMethod)
		{
			this.executeMethod = executeMethod ?? throw new ArgumentNullException(nameof(executeMethod));
			this.canExecuteMethod = canExecuteMethod ?? throw new ArgumentNullException(nameof(canExecuteMethod));
		}

		public static DelegateCommand<T> FromAsyncHandler(Func<T, Task> executeMethod) =>
			new DelegateCommand<T>(_ => true, executeMethod);

		public event EventHandler CanExecuteChanged;

		public Task Execute(T parameter) => executeMethod(parameter);

		public bool CanExecute(T parameter) => canExecuteMethod(parameter);

		public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);

		bool ICommand.CanExecute(object parameter) => CanExecute((T)parameter);

		async void ICommand.Execute(object parameter) => await Execute((T)parameter);
	}
}
