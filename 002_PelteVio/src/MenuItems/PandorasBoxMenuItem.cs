/*
 * Offers start, close, enter fullscreen and leave fullscreen commands for a set of devices. Each
 * action loops over the devices given at construction, asks PbRemoteMessageUtil for the matching
 * message addressed to that device, and sends it through PbRemoteUtil. Devices are handled one at
 * a time in enumeration order. The submenu list is fixed when the item is built, with a null entry
 * between the start and close pair and the fullscreen pair.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Sellaza.Net.Util;
using PelteVio.Utils;
using PelteVio.ViewModels.DeviceViewModels;

namespace PelteVio.MenuItems
{
    public class PandorasBoxMenuItem : IParentMenuItem
    {
        private readonly IEnumerable<IDeviceViewModel> _devices;
        private readonly PbRemoteUtil _pbRemoteUtil;
        private readonly PbRemoteMessageUtil _messageUtil;
        private readonly ToolsUtil _toolsUtil;

        private string _name;
        private string _shortcut;
        private bool _isEnable = true;

        public PandorasBoxMenuItem(string name, IEnumerable<IDeviceViewModel> devices, PbRemoteUtil pbRemoteUtil,
            PbRemoteMessageUtil messageUtil, ToolsUtil toolsUtil)
        {
            // Stored as given and enumerated again on every click; DeviceContextMenu passes a list
            // that it has already filtered to selected devices.
            _devices = devices;
            _pbRemoteUtil = pbRemoteUtil;
            _messageUtil = messageUtil;
            _toolsUtil = toolsUtil;
            Name = name;

            SubItems = new List<IMainMenuItem>
            {
                new ActionMenuItem("Start PB", StartPb),
                new ActionMenuItem("Close PB", ClosePb),
                null,
                new ActionMenuItem("Enter Fullscreen", EnterFullscreen),
                new ActionMenuItem("Leave Fullscreen", LeaveFullscreen)
            };
        }

        /// <summary>
        /// Get-only and assigned once in the constructor, so the entries cannot be replaced later.
        /// </summary>
        public IEnumerable<IMainMenuItem> SubItems { get; }

        public string Name
        {
            get => _name;
            set
            {
                _name = value;
                OnPropertyChanged();
            }
        }

        public string Shortcut
        {
            get => _shortcut;
            set
            {
                _shortcut = value;
                OnPropertyChanged();
            }
        }

        public bool IsEnable
        {
            get => _isEnable;
            set
            {
                _isEnable = value;
                OnPropertyChanged();
            }
        }

        private void StartPb()
        {
            // Sends one message per device; if building or sending a message throws, the devices
            // after it are not reached.
            foreach (var dev in _devices)
            {
                var message = _messageUtil.GetPbStartMessage(dev.Address);
                _pbRemoteUtil.SendMessage(message);
            }
        }

        private void ClosePb()
        {
            // Follows the same per-device pattern as StartPb, using the close message.
            foreach (var dev in _devices)
            {
                var message = _messageUtil.GetPbCloseMessage(dev.Address);
                _pbRemoteUtil.SendMessage(message);
            }
        }

        private void EnterFullscreen()
        {
            // Entering and leaving fullscreen use separate messages, so clicking the same entry
            // twice sends the same request twice.
            foreach (var dev in _devices)
            {
                var message = _messageUtil.GetEnterFullScreenMessage(dev.Address);
                _pbRemoteUtil.SendMessage(message);
            }
        }

        private void LeaveFullscreen()
        {
            // Same loop as EnterFullscreen, using the leave fullscreen message.
            foreach (var dev in _devices)
            {
                var message = _messageUtil.GetLeaveFullScreenMessage(dev.Address);
                _pbRemoteUtil.SendMessage(message);
            }
        }

        #region INotifyPropertyChanged implementation

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
