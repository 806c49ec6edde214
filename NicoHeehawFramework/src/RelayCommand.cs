/*
 * Adapts delegates to ICommand. Execute forwards to the required action. CanExecute forwards to
 * the optional predicate and returns true when there is none. CanExecuteChanged handlers are
 * attached to CommandManager.RequerySuggested, so WPF re-queries them on its own.
 */
using System;
using System.Windows.Input;

namespace NicoHeehaw.Framework {
	//このRelayCommandインスタンスを保持していれば、コマンドのようなものをbindingによりXAML側から呼び出し可能。
	public class RelayCommand : ICommand {
		#region 要素
		private readonly Action<object> _execute;
		private readonly Predicate<object> _canExecute;
		#endregion

		#region 関数
		public RelayCommand(Action<object> execute)
			: this(execute, null) {
		}
		public RelayCommand(Action<object> execute, Predicate<object> canExecute) {
			// The action is required, so a null fails here rather than later in Execute.
			if (execute == null) {
				throw new ArgumentNullException("execute");
			}
			_execute = execute;
			_canExecute = canExecute;
		}
		#endregion
		public event EventHandler CanExecuteChanged {
			add { CommandManager.RequerySuggested += value; }
			remove { CommandManager.RequerySuggested -= value; }
		}
		[System.Diagnostics.DebuggerStepThrough]
		public bool CanExecute(object parameter) {
			return _canExecute == null ? true : _canExecute(parameter);
		}

		public void Execute(object parameter) {
			_execute(parameter);
		}
	}
}
