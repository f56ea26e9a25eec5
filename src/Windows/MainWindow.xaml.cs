using System.Windows;
using System.Windows.Controls;

using Anwesenheitsprüfung.Pages;

namespace Anwesenheitsprüfung
{
    /// <summary>
    /// Interaktionslogik für MainWindow.xaml: shows one page at a time and a loading overlay above
    /// it.
    /// </summary>
    public partial class MainWindow : Window
    {
        public static MainWindow Instance { get; private set; }

        private MainPage mainPage;

        public MainWindow()
        {
            // Set first, because the pages read it while they are built.
            Instance = this;
            InitializeComponent();

            mainPage = new MainPage();
            Navigate(mainPage);
        }

        public void Navigate(Page page)
        {
            frame.Navigate(page);
        }

        public void BackToMainPage()
        {
            Navigate(mainPage);
        }

        public void SetLoading(bool loading, string message = "Lade...")
        {
            loading_label.Content = message;
            loading_grid.Visibility = loading ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
