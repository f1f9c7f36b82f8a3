/*
 * Defines a command that carries a name and a caption, a binding that pairs any ICommand with
 * can-execute and executed handlers, and the event-argument types that hand a MenuCommand to those
 * handlers. These types only hold values. CommandBinding stores its command and its two handlers
 * without calling them. CanExecuteMenuCommandEventArgs also carries a writable CanExecute flag for
 * a handler to fill in.
 */
namespace System.Windows.Controls {
    public class MenuCommand : System.Windows.Input.ICommand {
        public MenuCommand(string name, string caption) {
            Name = name;
            Caption = caption;
        }

        #region ICommand Members
        /// <summary>
        /// Returns false for every parameter.
        /// </summary>
        public bool CanExecute(object parameter) {
            return false;
        }

        public event EventHandler CanExecuteChanged;

        public void Execute(object parameter) { }

        /// <summary>
        /// 名称
        /// </summary>
        private string _name;
        /// <summary>
        /// Identifier given at construction, e.g. "Open" for MenuCommands.OpenCommand.
        /// </summary>
        public string Name { get { return _name; } set { _name = value; } }

        /// <summary>
        /// 标题
        /// </summary>
        private string _caption;
        /// <summary>
        /// Display text given at construction, e.g. "_Open" for MenuCommands.OpenCommand.
        /// </summary>
        public string Caption { get { return _caption; } set { _caption = value; } }
        #endregion ICommand Members
    }

    public class CommandBinding {
        /// <summary>
        /// Stores all three arguments as given and does no null checks, so a binding may hold a
        /// null command or null handlers.
        /// </summary>
        public CommandBinding(System.Windows.Input.ICommand command, CanExecuteMenuCommandEventHandler canExecuteHandler, ExecutedMenuCommandEventHandler executedHandler) {
            Command = command;
            CanExecuteHandler = canExecuteHandler;
            ExecutedHandler = executedHandler;
        }

        /// <summary>
        /// 当前是否可执行指令
        /// </summary>
        private CanExecuteMenuCommandEventHandler _canExecute;
        public CanExecuteMenuCommandEventHandler CanExecuteHandler {
            get {
                return _canExecute;
            }
            set {
                _canExecute = value;
            }
        }

        /// <summary>
        /// 指令被执行
        /// </summary>
        private ExecutedMenuCommandEventHandler _executed;
        public ExecutedMenuCommandEventHandler ExecutedHandler {
            get {
                return _executed;
            }
            set {
                _executed = value;
            }
        }

        /// <summary>
        /// 指令
        /// </summary>
        private System.Windows.Input.ICommand _command;
        public System.Windows.Input.ICommand Command {
            get {
                return _command;
            }
            set {
                _command = value;
            }
        }
    }

    /// <summary>
    /// Command is read-only and fixed by the constructor; CanExecute starts as false until a
    /// handler sets it.
    /// </summary>
    public class CanExecuteMenuCommandEventArgs : EventArgs {
        public CanExecuteMenuCommandEventArgs(MenuCommand command) {
            _command = command;
        }

        private MenuCommand _command;
        public MenuCommand Command {
            get { return _command; }
        }

        private bool _canExecute;

        public bool CanExecute { get { return _canExecute; } set { _canExecute = value; } }
    }

    /// <summary>
    /// Carries only the command, fixed by the constructor.
    /// </summary>
    public class ExecutedMenuCommandEventArgs : EventArgs {
        public ExecutedMenuCommandEventArgs(MenuCommand command) {
            _command = command;
        }

        private MenuCommand _command;
        public MenuCommand Command {
            get { return _command; }
        }
    }
}
