/*
 * Window that shows a device properties view model as its DataContext and closes itself when that
 * view model's save command runs.
 */
using System;
using System.Windows;
using PelteVio.ViewModels;

namespace PelteVio.Views
{
    public partial class DevicePropertiesWindow : Window
    {
        public DevicePropertiesWindow()
        {
            InitializeComponent();
        }

        public DevicePropertiesViewModel ViewModel
        {
            get => (DevicePropertiesViewModel)DataContext;
            set
            {
                DataContext = value;
                // Close runs on each result the save command emits, so every completed save closes
                // the window.
                value.SaveCommand.Subscribe(_ => Close());
            }
        }
    }
}
