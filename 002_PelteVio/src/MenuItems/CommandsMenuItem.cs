/*
 * Builds a fixed command menu with three submenus: systemwide, current page and connected device
 * commands. The current page and connected device entries are mutually exclusive. Their IsEnable
 * flags follow VncUtil.IsVncConnected: they are set once here, then kept in step by a
 * PropertyChanged handler on the VncUtil instance. That handler finds the two children by display
 * name, so their names must keep matching these constants.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Windows;
using Sellaza.Net.Util;
using PelteVio.Utils;
using PelteVio.ViewModels;

namespace PelteVio.MenuItems
{
    public class CommandsMenuItem : IParentMenuItem
    {
        /// <summary>
        /// These strings are both the shown names and the lookup keys the VNC handler searches for,
        /// so changing one changes both.
        /// </summary>
        private const string SystemWideMenuString = "Systemwide";
        private const string CurrentPageMenuString = "Current Page";
        private const string ConnectedDeviceMenuString = "Connected Device";

        private string _name;
        private string _shortcut;
        private bool _isEnable = true;

        /// <summary>
        /// Connected Device starts enabled only while VNC is connected, Current Page only while it
        /// is not.
        /// </summary>
        public CommandsMenuItem(string name, Func<IPageViewModel> getCurrentPage, Func<IPAddress> getConnectedDeviceIp,
            PbRemoteUtil pbRemoteUtil, PbRemoteMessageUtil messageUtil, VncUtil vncUtil, List<string> macListHistory, Func<Window> getOwnerWindow)
        {
            Name = name;

            // SubItems is a get-only property assigned once, so the handler below always searches
            // this same list.
            SubItems = new List<IMainMenuItem>
            {
                new SystemWideCommandMenuItem(SystemWideMenuString, pbRemoteUtil, messageUtil, macListHistory, getOwnerWindow),
                new CurrentPageCommandMenuItem(CurrentPageMenuString, getCurrentPage, pbRemoteUtil, messageUtil)
                {
                    IsEnable = !vncUtil.IsVncConnected
                },
                new ConnectedDeviceCommandMenuItem(ConnectedDeviceMenuString, getConnectedDeviceIp, pbRemoteUtil, messageUtil)
                {
                    IsEnable = vncUtil.IsVncConnected
                }
            };

            vncUtil.PropertyChanged += (s, e) =>
            {
                // Changes to any other VncUtil property leave both flags as they are.
                if (!e.PropertyName.Equals(nameof(VncUtil.IsVncConnected)))
                {
                    return;
                }

                // The null check lets the search skip null entries, which other menus in this
                // folder place between groups; if no entry matches, that child is left as it is.
                var currentPageItem = SubItems.FirstOrDefault(m => m != null && m.Name.Equals(CurrentPageMenuString));
                if (currentPageItem != null)
                {
                    // Enabled only while no VNC session is connected; the connected device item
                    // gets the opposite value.
                    currentPageItem.IsEnable = !vncUtil.IsVncConnected;
                }

                var connectedDeviceItem = SubItems.FirstOrDefault(m => m != null && m.Name.Equals(ConnectedDeviceMenuString));
                if (connectedDeviceItem != null)
                {
                    connectedDeviceItem.IsEnable = vncUtil.IsVncConnected;
                }
            };

        }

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

        #region INotifyPropertyChanged implementation

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
