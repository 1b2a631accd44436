/*
 * Hosts the main window: a MainViewModel becomes the DataContext, its commands are bound to
 * keyboard shortcuts, and every close request goes through the model's exit command, which decides
 * whether the application shuts down.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using ProfileEditorDLL.ViewModels;

namespace ProfileEditorDLL
{
    /// <summary>
    /// Interaction logic for MainView.xaml
    /// </summary>
    public partial class MainView : Window
    {
        /// <summary>
        /// Initializes a new instance of the MainView class.
        /// </summary>
        public MainView()
        {
            // This must run before InitInputBindings, which reads the commands by casting
            // DataContext; without it that cast yields null and the bindings throw.
            this.DataContext = new MainViewModel();

            InitInputBindings();

            InitializeComponent();
        }

        private void InitInputBindings()
        {
            MainViewModel mainViewModel = this.DataContext as MainViewModel;

            this.InputBindings.Add(new KeyBinding(mainViewModel.ExitApplicationCommand, new KeyGesture(Key.F4, ModifierKeys.Alt)));
            this.InputBindings.Add(new KeyBinding(mainViewModel.SaveCommand, new KeyGesture(Key.S, ModifierKeys.Control)));
            this.InputBindings.Add(new KeyBinding(mainViewModel.SaveAsCommand, new KeyGesture(Key.S, ModifierKeys.Control | ModifierKeys.Shift)));
            this.InputBindings.Add(new KeyBinding(mainViewModel.ShowEditorHelpCommand, new KeyGesture(Key.F1)));
            this.InputBindings.Add(new KeyBinding(mainViewModel.OpenExistingFileCommand, new KeyGesture(Key.O, ModifierKeys.Control)));
        }

        /// <inheritdoc />
        protected override void OnClosing(CancelEventArgs e)
        {
            // Closing is always cancelled here; the exit command shuts down through the dispatcher
            // only when no plugin is selected or its save prompt was neither cancelled nor failed.
            e.Cancel = true;
            (this.DataContext as MainViewModel).ExitApplicationCommand.Execute(null);
        }

        /// <inheritdoc />
        protected override void OnClosed(System.EventArgs e)
        {
            base.OnClosed(e);
            this.RemoveLogicalChild(this.Content);
        }

    }
}
