namespace DropDownMenu {
    /// <summary>
    /// This class holds the menu commands.
    /// </summary>
    public static class MenuCommands {
        /// <summary>
        /// Related command for open
        /// </summary>
        public static System.Windows.Controls.MenuCommand OpenCommand = new System.Windows.Controls.MenuCommand("Open", "_Open");
    }
}
