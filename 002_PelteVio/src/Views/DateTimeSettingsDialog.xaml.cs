/*
 * Dialog window that keeps its date and time settings view model as its DataContext, so the
 * markup's bindings reach it.
 */
using System.Windows;
using PelteVio.ViewModels;

namespace PelteVio.Views
{
    public partial class DateTimeSettingsDialog : Window
    {
        public DateTimeSettingsDialog()
        {
            InitializeComponent();
        }

        public DateTimeSettingsViewModel ViewModel
        {
            get => (DateTimeSettingsViewModel)DataContext;
            set => DataContext = value;
        }
    }
}
