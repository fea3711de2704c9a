/*
 * Turns mouse input on device tiles into selection, dragging and context menus. A left press
 * selects a tile (Ctrl toggles it) and, on an editable page, records where the drag started and
 * captures the mouse. Moves then shift the dragged device by the pointer's offset, clamped at
 * zero, until the button is released. A right release selects the tile unless it is already
 * selected, then opens a menu built by the view model and disposes that menu when it closes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PelteVio.ViewModels;
using PelteVio.ViewModels.DeviceViewModels;

namespace PelteVio.Views
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// The device being dragged, or null when no drag is running, in which case TileMouseMove
        /// does nothing.
        /// </summary>
        private IDeviceViewModel _dragged;
        private Point _dragStart;
        /// <summary>
        /// The device's position when the drag began; each move adds the total pointer offset to it
        /// instead of adding up small steps.
        /// </summary>
        private Point _draggedFrom;

        public MainWindow()
        {
            InitializeComponent();
            ViewModel = new MainViewModel(() => this);
        }

        public MainViewModel ViewModel
        {
            get => (MainViewModel)DataContext;
            set => DataContext = value;
        }

        private void Select(IDeviceViewModel device)
        {
            foreach (var dev in ViewModel.SelectedPage.Devices)
            {
                dev.IsSelected = dev == device;
            }
        }

        /// <summary>
        /// Selects the tile, or with Ctrl adds it to the selection or takes it out, and on an
        /// editable page starts dragging it.
        /// </summary>
        private void TileMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var tile = (FrameworkElement)sender;
            var device = (IDeviceViewModel)tile.DataContext;
            if (Keyboard.Modifiers.HasFlag(ModifierKeys.Control))
            {
                device.IsSelected = !device.IsSelected;
            }
            else
            {
                Select(device);
            }

            if (ViewModel.SelectedPage.IsEditable)
            {
                _dragged = device;
                _dragStart = e.GetPosition(this);
                _draggedFrom = new Point(device.XPosition, device.YPosition);
                tile.CaptureMouse();
            }

            e.Handled = true;
        }

        private void TileMouseMove(object sender, MouseEventArgs e)
        {
            if (_dragged == null)
            {
                return;
            }

            var offset = e.GetPosition(this) - _dragStart;
            // A device that started at (10, 20) and is moved by (-30, 5) goes to (0, 25), because
            // Math.Max keeps both coordinates from going negative.
            _dragged.UpdatePosition(Math.Max(0, _draggedFrom.X + offset.X), Math.Max(0, _draggedFrom.Y + offset.Y));
        }

        private void TileMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _dragged = null;
            ((FrameworkElement)sender).ReleaseMouseCapture();
        }

        /// <summary>
        /// The clicked tile is selected first, as the menu's commands go to the selected devices.
        /// </summary>
        private void TileMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            var device = (IDeviceViewModel)((FrameworkElement)sender).DataContext;
            // Right-clicking a tile that is already selected keeps a multi-selection intact, so
            // the menu acts on all selected devices.
            if (!device.IsSelected)
            {
                Select(device);
            }

            var menu = ViewModel.CreateContextMenu(device);
            var contextMenu = new ContextMenu { ItemsSource = menu.SubItems };
            // The menu's commands hold no subscription, so they still run after this.
            contextMenu.Closed += (s, a) => menu.Dispose();
            contextMenu.IsOpen = true;
            e.Handled = true;
        }
    }
}
