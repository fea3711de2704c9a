/*
 * Opens a device properties window for adding or editing a device, keeping one window instance
 * across calls. The first call builds a view model from the given device values, the shared device
 * type list and the two callbacks, then shows the window modally. Later calls activate a visible
 * window, rebuild a window that has been closed, or reshow a hidden one. The add callback and page
 * name lookup are only passed through to the view model, which decides when to use them.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Windows;
using PelteVio.Models;
using PelteVio.ViewModels;
using PelteVio.Views;

namespace PelteVio.Utils
{
    public class DeviceUtil
    {
        private readonly IEnumerable<string> _deviceTypes;
        private readonly Action<Guid, string, IPAddress, string, DeviceTypes, string, Dictionary<Guid, Point>, bool> _addNewDevice;
        private readonly Func<Guid, string> _getPageName;
        /// <summary>
        /// Last window created; a non-null value does not mean it is still open, which is why its
        /// visibility and presentation source are checked.
        /// </summary>
        private DevicePropertiesWindow _devicePropertiesWindow;

        public DeviceUtil(IEnumerable<string> deviceTypes, Action<Guid, string, IPAddress, string, DeviceTypes, string, Dictionary<Guid, Point>, bool> addNewDevice, Func<Guid, string> getPageName)
        {
            _deviceTypes = deviceTypes;
            _addNewDevice = addNewDevice;
            _getPageName = getPageName;
        }

        /// <summary>
        /// The device arguments are used only when a new view model is built. When a hidden window
        /// is reshown, it keeps the view model and values from the call that created it.
        /// </summary>
        public void AddNewDevice(Guid id, string deviceName, string alias, IPAddress deviceIpAddress,
            string macAddress,
            DeviceTypes deviceType, string deviceIconPath, Dictionary<Guid, Point> devicePageNames, bool isTcpDevice)
        {
            if (_devicePropertiesWindow == null)
            {
                var vm = new DevicePropertiesViewModel(id, deviceName, alias, deviceIpAddress, macAddress, deviceType,
                    deviceIconPath, devicePageNames,
                    _deviceTypes, _addNewDevice, _getPageName, isTcpDevice);
                _devicePropertiesWindow = new DevicePropertiesWindow()
                {
                    ViewModel = vm,
                    WindowStartupLocation = WindowStartupLocation.CenterScreen
                };
                // ShowDialog is modal, so this call blocks until the user closes the window.
                _devicePropertiesWindow.ShowDialog();
            }
            else
            {
                if (_devicePropertiesWindow.IsVisible)
                {
                    _devicePropertiesWindow.Activate();
                }
                else
                {
                    // A closed window has no presentation source and cannot be shown again, so it
                    // is rebuilt with a new view model from this call's arguments.
                    if (PresentationSource.FromVisual(_devicePropertiesWindow) == null)
                    {
                        var vm = new DevicePropertiesViewModel(id, deviceName, alias, deviceIpAddress, macAddress,
                            deviceType, deviceIconPath, devicePageNames,
                            _deviceTypes, _addNewDevice, _getPageName, isTcpDevice);
                        _devicePropertiesWindow = new DevicePropertiesWindow()
                        {
                            ViewModel = vm,
                            WindowStartupLocation = WindowStartupLocation.CenterScreen
                        };
                    }
                    else
                    {
                        // A hidden but still live window is reused as is, only re-centred.
                        _devicePropertiesWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    }

                    _devicePropertiesWindow.ShowDialog();
                }
            }
        }
    }
}
