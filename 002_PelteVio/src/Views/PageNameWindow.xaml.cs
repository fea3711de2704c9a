/*
 * Page name dialog: OK sets DialogResult true, which closes it when shown modally, and PageName
 * returns the typed text.
 */
using System.Windows;

namespace PelteVio.Views
{
    public partial class PageNameWindow : Window
    {
        public PageNameWindow()
        {
            InitializeComponent();
        }

        public string PageName => NameBox.Text;

        private void OkClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
