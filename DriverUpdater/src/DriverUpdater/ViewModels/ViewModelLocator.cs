namespace DriverUpdater.ViewModels
{
    /// <summary>
    /// MainWindow's DataContext. Each view model is created on first access, which comes after
    /// MainWindow has created its SyreFenAssembly.
    /// </summary>
    public class ViewModelLocator
    {
        private MainViewModel mainViewModel;
        private MainWindowViewModel mainWindowViewModel;

        public MainViewModel MainViewModel
        {
            get { return mainViewModel ?? (mainViewModel = new MainViewModel()); }
        }

        public MainWindowViewModel MainWindowViewModel
        {
            get { return mainWindowViewModel ?? (mainWindowViewModel = new MainWindowViewModel()); }
        }
    }
}
