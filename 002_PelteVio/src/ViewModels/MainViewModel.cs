/*
 * Builds and wires the main window's state: in-memory page and device caches, the menus, the
 * network adapter list, the disk list and PB status polling. Each page in the page cache becomes a
 * sorted PageViewModel, fed by the whole device cache, which builds a view model per device
 * through CreateDeviceViewModel. A dispatcher timer sends a status request every interval.
 * Replies, also observed on the dispatcher, create or refresh devices and are kept per device id
 * until a round passes without one. Edits from dialogs and context menus come back through
 * callbacks that update the device cache, whose changes reach every page.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using DynamicData;
using DynamicData.Binding;
using DynamicData.Kernel;
using PelteVio.MenuItems;
using PelteVio.Models;
using PelteVio.Services;
using PelteVio.Utils;
using PelteVio.ViewModels.DeviceViewModels;
using ReactiveUI;
using Sellaza.Core;
using Sellaza.Core.Models;
using Sellaza.Log;
using Sellaza.Net.Util;

namespace PelteVio.ViewModels
{
    /// <summary>
    /// Creates the program's parts and joins them: the PB servers' status replies become devices,
    /// the devices live in memory on pages, and the menus send their commands through one
    /// PbRemoteUtil.
    /// </summary>
    public class MainViewModel : ReactiveObject
    {
        /// <summary>
        /// The port that the PB servers' agents connect to.
        /// </summary>
        private const int PbRemotePort = 51100;
        /// <summary>
        /// The first request goes out at once. A device that replied before one tick but not
        /// between that tick and the next is dropped at the next one, which is between one and two
        /// intervals after its last reply.
        /// </summary>
        private static readonly TimeSpan StatusRequestInterval = TimeSpan.FromSeconds(10);
        private static readonly ILog Log = LogManager.GetLog(typeof(MainViewModel));

        /// <summary>
        /// A single instance shared by every menu, tool, context menu and the polling, so all
        /// commands leave through it.
        /// </summary>
        private readonly PbRemoteUtil _pbRemoteUtil = new PbRemoteUtil(PbRemotePort);
        private readonly PbRemoteMessageUtil _messageUtil = new PbRemoteMessageUtil();
        private readonly VncUtil _vncUtil = new VncUtil();
        private readonly ToolsUtil _toolsUtil;
        private readonly PageUtil _pageUtil;
        private readonly DeviceUtil _deviceUtil;
        /// <summary>
        /// Both caches are keyed by Id, so AddOrUpdate with a known Id replaces the existing entry.
        /// </summary>
        private readonly SourceCache<Page, Guid> _pageCache = new SourceCache<Page, Guid>(page => page.Id);
        private readonly SourceCache<DeviceBase, Guid> _deviceCache = new SourceCache<DeviceBase, Guid>(device => device.Id);
        /// <summary>
        /// Holds the latest reply per device id; a device without an entry gets a null reply when
        /// its view model is built.
        /// </summary>
        private readonly Dictionary<Guid, PbStatusReplyMessage> _statusReplies = new Dictionary<Guid, PbStatusReplyMessage>();
        /// <summary>
        /// Ids heard from since the last request; the set is cleared at each tick.
        /// </summary>
        private readonly HashSet<Guid> _repliedThisRound = new HashSet<Guid>();
        /// <summary>
        /// Every non-empty MAC address seen in any reply, in first-seen order and without
        /// duplicates. Entries are never removed, so MAC addresses of deleted devices remain.
        /// </summary>
        private readonly List<string> _macListHistory = new List<string>();
        /// <summary>
        /// Because it is not editable, this page sorts first; every device gets a position on it.
        /// </summary>
        private readonly Page _allDevicesPage = new Page { Id = Guid.NewGuid(), Name = "All Devices", IsEditable = false };
        private readonly ReadOnlyObservableCollection<PageViewModel> _pages;
        private readonly CompositeDisposable _disposable = new CompositeDisposable();
        private PageViewModel _selectedPage;
        private PbSystemDeviceViewModel _selectedDevice;

        public MainViewModel(Func<Window> getOwnerWindow)
        {
            _toolsUtil = new ToolsUtil(_pbRemoteUtil, _messageUtil, getOwnerWindow);
            _pageUtil = new PageUtil(_pageCache, getOwnerWindow);
            _deviceUtil = new DeviceUtil(Enum.GetNames<DeviceTypes>(), AddNewDevice, GetPageName);

            // Each page becomes a PageViewModel, and DisposeMany disposes that view model when its
            // page is removed or replaced. Sorting by IsEditable ascending puts false first, so
            // the All Devices page heads the list, followed by the other pages by name; for
            // example, pages "B" and "A" follow it as A, B.
            _pageCache.Connect()
                .Transform(page => new PageViewModel(page, _deviceCache.Connect(), CreateDeviceViewModel))
                .DisposeMany()
                .Sort(SortExpressionComparer<PageViewModel>.Ascending(page => page.IsEditable).ThenByAscending(page => page.Name))
                .Bind(out _pages)
                .Subscribe()
                .DisposeWith(_disposable);
            // The page is added after the pipeline is subscribed, so _pages already holds its view
            // model on the next line. First would throw on an empty list.
            _pageCache.AddOrUpdate(_allDevicesPage);
            SelectedPage = _pages.First();
            // WhenAnyValue emits the current page at once, so UpdateSelection runs now and again
            // on every page change.
            this.WhenAnyValue(p => p.SelectedPage).Subscribe(_ => UpdateSelection()).DisposeWith(_disposable);

            // The lambdas are evaluated when they are called, so they give the page selected and
            // the VNC address connected at that time, not at construction.
            MainMenu = new List<IMainMenuItem>
            {
                new ActionMenuItem("Add Device...", AddDeviceToCurrentPage),
                new CommandsMenuItem("Commands", () => SelectedPage, () => _vncUtil.ConnectedAddress, _pbRemoteUtil,
                    _messageUtil, _vncUtil, _macListHistory, getOwnerWindow)
            };

            // Loopback adapters are left out. Each remaining adapter takes its first IPv4 unicast
            // address, or null when it has none, and counts as connected only when its status is
            // Up. The list is read once, here.
            var adapters = new SourceCache<NetworkInfo, string>(adapter => adapter.Id);
            adapters.AddOrUpdate(NetworkInterface.GetAllNetworkInterfaces()
                .Where(adapter => adapter.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .Select(adapter => new NetworkInfo
                {
                    Id = adapter.Id,
                    Name = adapter.Name,
                    IpAddress = adapter.GetIPProperties().UnicastAddresses.Select(u => u.Address)
                        .FirstOrDefault(address => address.AddressFamily == AddressFamily.InterNetwork),
                    IsConnected = adapter.OperationalStatus == OperationalStatus.Up
                }));
            // ListenOn is handed over as the callback for listening on an adapter.
            AdapterControl = new AdapterControlViewModel(adapters, null, ListenOn);

            // Only ready drives are listed, and the index is taken after that filter, so index 0
            // is the first ready drive. Sizes are read once, at construction.
            Disks = DriveInfo.GetDrives().Where(drive => drive.IsReady).Select((drive, index) => new DiskInfoViewModel(
                new DriveSizeInfo
                {
                    Index = index,
                    DriveName = drive.Name,
                    DriveTotalSpace = drive.TotalSize,
                    DriveAvailableSpace = drive.AvailableFreeSpace,
                    DisplayName = $"{drive.VolumeLabel} ({drive.Name})"
                })).ToList();

            // Replies and timer ticks both run on the dispatcher, so the reply collections and
            // caches are touched from one thread and a round never interleaves with a reply.
            _pbRemoteUtil.StatusReplies.ObserveOnDispatcher().Subscribe(OnStatusReply).DisposeWith(_disposable);
            Observable.Timer(TimeSpan.Zero, StatusRequestInterval).ObserveOnDispatcher()
                .Subscribe(_ => StartStatusRound()).DisposeWith(_disposable);
        }

        public ReadOnlyObservableCollection<PageViewModel> Pages => _pages;
        public IEnumerable<IMainMenuItem> MainMenu { get; }
        public AdapterControlViewModel AdapterControl { get; }
        public IEnumerable<DiskInfoViewModel> Disks { get; }

        public PageViewModel SelectedPage
        {
            get => _selectedPage;
            set => this.RaiseAndSetIfChanged(ref _selectedPage, value);
        }

        /// <summary>
        /// The first selected PB device on the current page, whose details are shown.
        /// </summary>
        public PbSystemDeviceViewModel SelectedDevice
        {
            get => _selectedDevice;
            set => this.RaiseAndSetIfChanged(ref _selectedDevice, value);
        }

        /// <summary>
        /// The context menu for the clicked device, followed by the other devices selected on the
        /// current page.
        /// </summary>
        public DeviceContextMenu CreateContextMenu(IDeviceViewModel device)
        {
            // The clicked device comes first even when it is not selected. It is excluded from the
            // selected devices so it is not listed twice.
            var devices = device.ToSingleItemEnumerable()
                .Concat(SelectedPage.Devices.Where(dev => dev.IsSelected && dev != device));
            return new DeviceContextMenu(devices, SelectedPage, _pageCache, _deviceUtil, _vncUtil, _pbRemoteUtil,
                _messageUtil, _pageUtil, _toolsUtil, AddOrMoveToPage, DeleteDevice);
        }

        /// <summary>
        /// An adapter without an IPv4 address is skipped, and a socket failure while listening is
        /// logged rather than thrown.
        /// </summary>
        private void ListenOn(NetworkInfo adapter)
        {
            if (adapter.IpAddress == null)
            {
                return;
            }

            try
            {
                _pbRemoteUtil.Listen(adapter.IpAddress);
            }
            catch (SocketException e)
            {
                Log.Error($"Listening on {adapter.IpAddress} failed. Error: {e.Message}");
            }
        }

        /// <summary>
        /// Devices that did not answer the last request go offline; then the next request goes out.
        /// </summary>
        private void StartStatusRound()
        {
            // ToList copies the ids first, because removing from the dictionary while enumerating
            // its keys would throw. AddOrUpdate with the same object re-emits the device, so its
            // change reaches the pages, which then find no stored reply for it.
            foreach (var id in _statusReplies.Keys.Where(id => !_repliedThisRound.Contains(id)).ToList())
            {
                _statusReplies.Remove(id);
                _deviceCache.Lookup(id).IfHasValue(device => _deviceCache.AddOrUpdate(device));
            }

            _repliedThisRound.Clear();
            // The set is cleared before the request goes out, so only replies received from this
            // point on count for the round.
            _pbRemoteUtil.SendMessage(_messageUtil.GetStatusRequestMessage());
        }

        private void OnStatusReply(PbStatusReplyMessage reply)
        {
            // Empty MAC addresses are skipped, and a repeated one is not added twice.
            if (!string.IsNullOrEmpty(reply.MacAddress) && !_macListHistory.Contains(reply.MacAddress))
            {
                _macListHistory.Add(reply.MacAddress);
            }

            // Devices are matched by IP address, so a known machine whose address has changed
            // shows up as a new device. A device with no address never matches.
            var device = _deviceCache.Items.FirstOrDefault(dev => reply.IpAddress.Equals(dev.IpAddress));
            if (device == null)
            {
                // A new device is named after the machine and typed as a PB server; with
                // IsTcpDevice left false, it gets a PB view model.
                device = new DeviceBase
                {
                    Id = Guid.NewGuid(),
                    Alias = reply.MachineName,
                    MachineName = reply.MachineName,
                    IpAddress = reply.IpAddress,
                    MacAddress = reply.MacAddress,
                    DeviceType = DeviceTypes.PandorasBoxServer4RU
                };
                // Placing happens before AddOrUpdate, so the cache count used for the index does
                // not yet include this device.
                PlaceOnAllDevicesPage(device);
            }

            // The reply is stored before AddOrUpdate, which re-emits known devices too, so
            // anything built from the change sees the latest reply.
            _statusReplies[device.Id] = reply;
            _repliedThisRound.Add(device.Id);
            _deviceCache.AddOrUpdate(device);
        }

        /// <summary>
        /// Gives the device the next free place in the grid of the page that shows every device.
        /// </summary>
        private void PlaceOnAllDevicesPage(DeviceBase device)
        {
            // The grid has eight columns 120 apart and rows 110 apart, starting at (20, 20). For
            // example, with 10 devices cached, index 10 gives column 2 and row 1, which is (260,
            // 130).
            var index = _deviceCache.Count;
            device.PageNames[_allDevicesPage.Id] = new Point(20 + index % 8 * 120, 20 + index / 8 * 110);
        }

        private IDeviceViewModel CreateDeviceViewModel(DeviceBase device, PageViewModel page)
        {
            // IsTcpDevice decides the kind. TCP devices get PingService.PingOk, and PB devices get
            // the latest status reply, or null when none is stored.
            IDeviceViewModel viewModel = device.IsTcpDevice
                ? new GenericTcpDeviceViewModel(device, page, UpdateDevicePosition, UpdateSelection, PingService.PingOk)
                : new PbSystemDeviceViewModel(device, page, _vncUtil, UpdateDevicePosition, UpdateSelection,
                    _statusReplies.GetValueOrDefault(device.Id));
            // Selection is restored from the page's stored ids, so a newly built view model keeps
            // its selection mark.
            viewModel.IsSelected = page.SelectedIds.Contains(device.Id);
            return viewModel;
        }

        /// <summary>
        /// Rebuilds the page's selected ids from its device view models, then picks the first
        /// selected PB device, or null, for the details. It is also passed to each device view
        /// model as a callback.
        /// </summary>
        private void UpdateSelection()
        {
            if (SelectedPage == null)
            {
                return;
            }

            SelectedPage.SelectedIds.Clear();
            SelectedPage.SelectedIds.UnionWith(SelectedPage.Devices.Where(dev => dev.IsSelected).Select(dev => dev.Id));
            SelectedDevice = SelectedPage.Devices.OfType<PbSystemDeviceViewModel>().FirstOrDefault(dev => dev.IsSelected);
        }

        private void AddDeviceToCurrentPage()
        {
            // Hands DeviceUtil a blank generic TCP device with a fresh id, so it is not yet in the
            // cache, placed at (0, 0) on the current page.
            _deviceUtil.AddNewDevice(Guid.NewGuid(), string.Empty, string.Empty, null, string.Empty, DeviceTypes.GenericTCP,
                null, new Dictionary<Guid, Point> { [SelectedPage.Id] = new Point(0, 0) }, true);
        }

        private void AddNewDevice(Guid id, string name, IPAddress address, string macAddress, DeviceTypes deviceType,
            string iconPath, Dictionary<Guid, Point> pageNames, bool isTcpDevice)
        {
            // A known id is edited in place; an unknown id becomes a new device whose MachineName
            // is the given name.
            var device = _deviceCache.Lookup(id).ValueOrDefault() ?? new DeviceBase { Id = id, MachineName = name };
            device.Alias = name;
            device.IpAddress = address;
            device.MacAddress = macAddress;
            device.DeviceType = deviceType;
            device.IconPath = iconPath;
            device.PageNames = pageNames;
            device.IsTcpDevice = isTcpDevice;
            // A new device always gets an All Devices position, and so does a known device that
            // lacks one. The position is written into pageNames itself, which device.PageNames now
            // refers to.
            if (!pageNames.ContainsKey(_allDevicesPage.Id) || !_deviceCache.Lookup(id).HasValue)
            {
                PlaceOnAllDevicesPage(device);
            }

            _deviceCache.AddOrUpdate(device);
        }

        private void AddOrMoveToPage(IDeviceViewModel viewModel, Guid pageId, bool isMove)
        {
            // The device's position on the current page is copied to the target page. A move then
            // drops the current page's entry, and AddOrUpdate re-emits the device with both
            // changes.
            _deviceCache.Lookup(viewModel.Id).IfHasValue(device =>
            {
                device.PageNames[pageId] = new Point(viewModel.XPosition, viewModel.YPosition);
                if (isMove)
                {
                    device.PageNames.Remove(SelectedPage.Id);
                }

                _deviceCache.AddOrUpdate(device);
            });
        }

        private void DeleteDevice(Guid id)
        {
            // The stored reply is dropped as well, so status rounds no longer look up this id.
            _deviceCache.RemoveKey(id);
            _statusReplies.Remove(id);
        }

        private void UpdateDevicePosition(Guid deviceId, Guid pageId, Point position, bool isOnline)
        {
            // The position is changed in the stored dictionary without AddOrUpdate, so no change
            // is emitted; a device missing from the cache is ignored.
            _deviceCache.Lookup(deviceId).IfHasValue(device => device.PageNames[pageId] = position);
        }

        private string GetPageName(Guid pageId)
        {
            // An unknown page id gives an empty name.
            return _pageCache.Lookup(pageId).ValueOrDefault()?.Name ?? string.Empty;
        }
    }
}
