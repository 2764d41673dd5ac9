/*
 * Hides the app and macro hotkey panels when the window is built. Once a data context is set, it
 * closes the dialog with the view model's ChangesMade value each time that property is reported
 * changed.
 */
namespace Cef.MyRecorder.View
{
    using MahApps.Metro.Controls;
    using System.Windows;
    using ViewModel;

    /// <summary>
    /// Interaction logic for ApplicationConfigurationWindow.xaml
    /// </summary>
    public partial class ApplicationConfigurationWindow : MetroWindow
    {
        public ApplicationConfigurationWindow()
        {
            this.InitializeComponent();
            DataContextChanged += ApplicationConfigurationWindow_DataContextChanged;

            appHotkeys.Visibility = System.Windows.Visibility.Collapsed;
            macroHotkeys.Visibility = System.Windows.Visibility.Collapsed;
        }

        private void ApplicationConfigurationWindow_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The handler unsubscribes on its first run, so only the first data context is wired
            // up and a later replacement view model is never watched.
            DataContextChanged -= ApplicationConfigurationWindow_DataContextChanged;

            var vm = DataContext as ApplicationConfigurationViewModel;
            if (vm != null)
            {
                vm.PropertyChanged += (s, a) =>
                    {
                        // Setting DialogResult on a window shown with ShowDialog closes it and
                        // hands this value back to the caller.
                        if (a.PropertyName == "ChangesMade")
                            this.DialogResult = vm.ChangesMade;
                    };
            }
        }
    }
}
