/*
 * Builds the context menu for one or more devices, choosing its entries by the type of the first
 * device in the list. A PbSystemDeviceViewModel gets remote control submenus, tools, add and move
 * to page menus and edit actions. A GenericTcpDeviceViewModel gets only add to page and the edit
 * actions, and any other type gets an empty menu. Page and delete actions apply to every device in
 * the list, while the menu name, the VNC connection and property editing use only the first. Child
 * page menus and the shared page cache are released together by Dispose.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using Sellaza.Net.Util;
using DynamicData;
using PelteVio.Utils;
using PelteVio.ViewModels;
using PelteVio.ViewModels.DeviceViewModels;
using Splat;

namespace PelteVio.MenuItems
{
    public class DeviceContextMenu : IParentMenuItem, IDisposable
    {
        private readonly IEnumerable<IDeviceViewModel> _devices;
        private readonly Action<IDeviceViewModel, Guid, bool> _addOrMoveToPageCallback;
        private readonly Action<Guid> _deleteDeviceCallback;
        private readonly DeviceUtil _deviceUtil;
        private readonly VncUtil _vncUtil;
        private readonly PbRemoteMessageUtil _messageUtil;
        private readonly CompositeDisposable _disposable = new();

        private string _name;
        private string _shortcut;
        private bool _isEnable = true;
        private IEnumerable<IMainMenuItem> _subItems;
        private IDeviceViewModel _device;

        public DeviceContextMenu(IEnumerable<IDeviceViewModel> devices, IPageViewModel page, IObservableCache<Models.Page, Guid> pageCache,
            DeviceUtil deviceUtil, VncUtil vncUtil, PbRemoteUtil pbRemoteUtil, PbRemoteMessageUtil messageUtil,
            PageUtil pageUtil, ToolsUtil toolsUtil, Action<IDeviceViewModel, Guid, bool> addOrMoveToPageCallback,
            Action<Guid> deleteDeviceCallback)
        {
            // ToList fixes the device set at creation, so later enumerations do not rerun the
            // caller's query.
            _devices = devices.ToList();
            _addOrMoveToPageCallback = addOrMoveToPageCallback;
            _deleteDeviceCallback = deleteDeviceCallback;
            _deviceUtil = deviceUtil;
            _vncUtil = vncUtil;
            _messageUtil = messageUtil;

            // First throws on an empty sequence, so at least one device is required; this device
            // decides the menu's branch, name, VNC target and edited properties.
            _device = _devices.First();

            Name = _device.Address.ToString();

            // Holds only editable pages, observed on the dispatcher. The same cache feeds both the
            // Add and Move submenus, and is disposed with them when the menu is.
            var editablePageCache = pageCache
                .Connect(x => x.IsEditable)
                .ObserveOnDispatcher()
                .AsObservableCache()
                .DisposeWith(_disposable);

            var subItems = new List<IMainMenuItem>();

            switch (_device)
            {
                case PbSystemDeviceViewModel _:
                    {
                        // Connect Vnc is offered only when exactly one device is in the menu, and
                        // a null entry follows it.
                        if (_devices.Count() == 1)
                        {
                            subItems.Add(new ActionMenuItem("Connect Vnc", ConnectVnc));
                            subItems.Add(null);
                        }

                        // Only devices that are selected and whose type is exactly
                        // PbSystemDeviceViewModel reach the remote submenus; the GetType
                        // comparison excludes subclasses. Every device in _devices still takes
                        // part in the page and delete actions.
                        var pbSystemDevices = _devices
                            .Where(dev => dev.IsSelected && dev.GetType() == typeof(PbSystemDeviceViewModel))
                            .Cast<PbSystemDeviceViewModel>().ToList();

                        var pbSystemDeviceIps = pbSystemDevices.Select(dev => dev.Address);
                        var pbSystemDevicesIpMac = pbSystemDevices.Select(dev => new Tuple<IPAddress, string>(dev.Address, dev.MacAddress));

                        subItems.Add(new PandorasBoxMenuItem("Pandoras Box", pbSystemDevices, pbRemoteUtil, _messageUtil, toolsUtil));
                        subItems.Add(new WidgetDesignerMenuItem("Widget Designer", pbSystemDeviceIps, pbRemoteUtil, _messageUtil));
                        subItems.Add(new SystemMenuItem("System", pbSystemDevicesIpMac, pbRemoteUtil, _messageUtil));
                        subItems.Add(null);

                        subItems.Add(new ToolsMenuItem("Tools", toolsUtil));
                        subItems.Add(null);

                        // Adding is offered on any page, but moving, deleting and editing need the
                        // current page to be editable. Both page menus share the filtered cache
                        // and are owned by this menu's disposables.
                        subItems.Add(new AddToPageMenu("Add to page", editablePageCache, pageUtil, AddOrMoveToPage, page).DisposeWith(_disposable));
                        if (page.IsEditable)
                        {
                            subItems.Add(new MoveToPageMenu("Move to page", editablePageCache, AddOrMoveToPage, page).DisposeWith(_disposable));
                        }
                        subItems.Add(null);
                        if (page.IsEditable)
                        {
                            subItems.Add(new ActionMenuItem("Delete System", DeleteSystem));
                        }

                        // Editing also needs exactly one device, because EditProperties reads only
                        // _device.
                        if (page.IsEditable && _devices.Count() == 1)
                        {
                            subItems.Add(new ActionMenuItem("Edit Properties", EditProperties));
                        }

                        break;
                    }
                // TCP devices get no remote control submenus and no move to page entry, only
                // adding, deleting and editing.
                case GenericTcpDeviceViewModel _:
                    subItems.Add(new AddToPageMenu("Add to page", editablePageCache, pageUtil, AddOrMoveToPage, page).DisposeWith(_disposable));
                    if (page.IsEditable)
                    {
                        subItems.Add(new ActionMenuItem("Delete System", DeleteSystem));
                    }

                    if (page.IsEditable && _devices.Count() == 1)
                    {
                        subItems.Add(new ActionMenuItem("Edit Properties", EditProperties));
                    }
                    break;
            }

            // Assigned after the switch, so a device of an unhandled type leaves an empty list
            // here.
            SubItems = subItems;
        }

        public IEnumerable<IMainMenuItem> SubItems
        {
            get => _subItems;
            set
            {
                _subItems = value;
                OnPropertyChanged();
            }
        }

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

        /// <summary>
        /// Serves as the callback for both page menus: isMove is false from the add menu and true
        /// from the move menu. The call is forwarded once for each device, in list order.
        /// </summary>
        private void AddOrMoveToPage(Guid pageId, bool isMove)
        {
            foreach (var dev in _devices)
            {
                _addOrMoveToPageCallback.Invoke(dev, pageId, isMove);
            }
        }

        private void ConnectVnc()
        {
            // Connects only to the first device's address.
            _vncUtil.ConnectVnc(_device.Address, 5900);
        }

        private void DeleteSystem()
        {
            // Uses every device in the list, whether or not its IsSelected is set, and deletes
            // each one by Id.
            foreach (var dev in _devices)
            {
                _deleteDeviceCallback.Invoke(dev.Id);
            }
        }

        private void EditProperties()
        {
            // Passes all of the first device's stored values, including its existing Id, to
            // DeviceUtil.AddNewDevice.
            _deviceUtil.AddNewDevice(_device.Id, _device.MachineName, _device.Alias, _device.Address, _device.MacAddress, _device.DeviceType,
                _device.IconPath, _device.PageNames, _device.IsTcpDevice);
        }

        public void Dispose()
        {
            // Disposes the shared editable page cache and the child add and move menus in one
            // call.
            _disposable.Dispose();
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
