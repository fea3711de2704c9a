/*
 * Presents one device on a page as a bindable view model, holding its identity, position and icon
 * plus status details read from an optional status reply. The constructor copies the device data,
 * places the item at its stored coordinates for this page, then sets up three reactive pipelines.
 * These pipelines scale the icon to fit a 100 by 54 box, combine type, online state and icon path
 * into the image key, and report selection changes. UpdatePosition moves the item and pushes the
 * new point to the caller's callback. Dispose ends the subscriptions, which otherwise keep running
 * on the dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Sellaza.Core;
using Sellaza.Core.Models;
using Sellaza.Log;
using PelteVio.Models;
using PelteVio.Utils;
using ReactiveUI;

namespace PelteVio.ViewModels.DeviceViewModels
{
    public class PbSystemDeviceViewModel : ReactiveObject, IDeviceViewModel, IDisposable
    {
        /// <summary>
        /// Page this item is shown on; its Id picks which entry of PageNames holds the coordinates.
        /// </summary>
        private readonly IPageViewModel _page;
        public Guid Id { get; }
        
        private string _alias;
        private string _machineName;
        private Dictionary<Guid, Point> _pageNames;
        private IPAddress _address;
        private string _addressText;
        private bool _isOnline;
        private string _subnetMask;
        private string _gateway;
        private string _macAddress;
        private string _networkConnectionSpeed;
        private string _gpuName;
        private string _status;
        private string _pbVersion;
        private string _wdStatus;
        private string _wdVersion;
        private string _availableDiskSpace;
        private string _outputResolution1;
        private string _outputResolution2;
        private string _outputResolution3;
        private string _outputResolution4;
        private string _outputResolution5;
        private string _outputResolution6;
        private string _outputResolution7;
        private string _outputResolution8;
        private string _mosaicActivated;
        private string _dpiScalingForced;
        private string _fps;
        private string _domain;
        private string _osVersion;
        private string _menuVersion;
        /// <summary>
        /// Holds the three constructor subscriptions so that Dispose can end them together.
        /// </summary>
        private readonly CompositeDisposable _disposable = new CompositeDisposable();
        public double YPosition
        {
            get => _yPosition;
            set => this.RaiseAndSetIfChanged(ref _yPosition, value);
        }

        public double XPosition
        {
            get => _xPosition;
            set => this.RaiseAndSetIfChanged(ref _xPosition, value);
        }

        public string Alias
        {
            get => _alias;
            set => this.RaiseAndSetIfChanged(ref _alias, value);
        }

        public string MachineName
        {
            get => _machineName;
            set => this.RaiseAndSetIfChanged(ref _machineName, value);
        } 

        public string IconPath
        {
            get => _iconPath;
            set => this.RaiseAndSetIfChanged(ref _iconPath, value);
        }

        public ImageSource Icon
        {
            get => _icon;
            set => this.RaiseAndSetIfChanged(ref _icon, value);
        }

        public Dictionary<Guid, Point> PageNames
        {
            get => _pageNames;
            set => this.RaiseAndSetIfChanged(ref _pageNames, value);
        }

        public IPAddress Address
        {
            get => _address;
            set => this.RaiseAndSetIfChanged(ref _address, value);
        }

        public string AddressText
        {
            get => _addressText;
            set => this.RaiseAndSetIfChanged(ref _addressText, value);
        }

        public bool IsTcpDevice
        {
            get => _isTcpDevice;
            set => this.RaiseAndSetIfChanged(ref _isTcpDevice, value);
        }

        public bool IsSelected
        {
            get => _isSelected;
            set => this.RaiseAndSetIfChanged(ref _isSelected, value);
        }
        
        public bool IsOnline
        {
            get => _isOnline;
            set => this.RaiseAndSetIfChanged(ref _isOnline, value);
        }
        
        
        public DeviceTypes DeviceType
        {
            get => _deviceType; 
            set => this.RaiseAndSetIfChanged(ref _deviceType, value);
        }

        /// <summary>
        /// Combines device type, online state and icon path into one value that changes whenever
        /// any of the three changes, so a single binding can choose the displayed image.
        /// </summary>
        public KeyValuePair<DeviceTypes, (bool, string)> DeviceImageType
        {
            get => _deviceImageType;
            set => this.RaiseAndSetIfChanged(ref _deviceImageType, value);
        }

        public string SubnetMask
        {
            get => _subnetMask;
            set => this.RaiseAndSetIfChanged(ref _subnetMask, value);
        }

        public string Gateway
        {
            get => _gateway;
            set => this.RaiseAndSetIfChanged(ref _gateway, value);
        }

        public string MacAddress
        {
            get => _macAddress;
            set => this.RaiseAndSetIfChanged(ref _macAddress, value);
        }

        public string NetworkConnectionSpeed
        {
            get => _networkConnectionSpeed;
            set => this.RaiseAndSetIfChanged(ref _networkConnectionSpeed, value);
        }

        public string GpuName
        {
            get => _gpuName;
            set => this.RaiseAndSetIfChanged(ref _gpuName, value);
        }

        public string GraphicsCardDriverVersion
        {
            get => _graphicsCardDriverVersion;
            set => this.RaiseAndSetIfChanged(ref  _graphicsCardDriverVersion, value);
        }
        public string Status
        {
            // Null, empty and the literal "Offline" all read back as an empty string, so the view
            // shows nothing instead of an offline text. The raw value is still stored as set.
            get => string.IsNullOrEmpty(_status) || _status.Equals("Offline") ? string.Empty : _status;
            set => this.RaiseAndSetIfChanged(ref _status, value);
        }

        public string PbVersion
        {
            get => _pbVersion;
            set => this.RaiseAndSetIfChanged(ref _pbVersion, value);
        }

        public string WdStatus
        {
            get => _wdStatus;
            set => this.RaiseAndSetIfChanged(ref _wdStatus, value);
        }

        public string WdVersion
        {
            get => _wdVersion;
            set => this.RaiseAndSetIfChanged(ref _wdVersion, value);
        }

        public string AvailableDiskSpace
        {
            get => _availableDiskSpace;
            set => this.RaiseAndSetIfChanged(ref _availableDiskSpace, value);
        }

        public string OutputResolution1
        {
            get => _outputResolution1;
            set => this.RaiseAndSetIfChanged(ref _outputResolution1, value);
        }

        public string OutputResolution2
        {
            get => _outputResolution2;
            set => this.RaiseAndSetIfChanged(ref _outputResolution2, value);
        }

        public string OutputResolution3
        {
            get => _outputResolution3;
            set => this.RaiseAndSetIfChanged(ref _outputResolution3, value);
        }

        public string OutputResolution4
        {
            get => _outputResolution4;
            set => this.RaiseAndSetIfChanged(ref _outputResolution4, value);
        }

        public string OutputResolution5
        {
            get => _outputResolution5;
            set => this.RaiseAndSetIfChanged(ref _outputResolution5, value);
        }

        public string OutputResolution6
        {
            get => _outputResolution6;
            set => this.RaiseAndSetIfChanged(ref _outputResolution6, value);
        }

        public string OutputResolution7
        {
            get => _outputResolution7;
            set => this.RaiseAndSetIfChanged(ref _outputResolution7, value);
        }

        public string OutputResolution8
        {
            get => _outputResolution8;
            set => this.RaiseAndSetIfChanged(ref _outputResolution8, value);
        }

        public string MosaicActivated
        {
            get => _mosaicActivated;
            set => this.RaiseAndSetIfChanged(ref _mosaicActivated, value);
        }

        public string DpiScalingForced
        {
            get => _dpiScalingForced;
            set => this.RaiseAndSetIfChanged(ref _dpiScalingForced, value);       
        }

        public string Fps
        {
            get => _fps;
            set => this.RaiseAndSetIfChanged(ref _fps, value);
        }

        public string Domain
        {
            get => _domain;
            set => this.RaiseAndSetIfChanged(ref _domain, value);
        }

        public string OsVersion
        {
            get => _osVersion;
            set => this.RaiseAndSetIfChanged(ref _osVersion, value);
        }

        public string MenuVersion
        {
            get => _menuVersion;
            set => this.RaiseAndSetIfChanged(ref _menuVersion, value);
        }
        
        private static readonly ILog Log = LogManager.GetLog(typeof(PbSystemDeviceViewModel));
        private DeviceTypes _deviceType;
        /// <summary>
        /// Starting value, offline with an empty path, used until the pipeline in the constructor
        /// replaces it.
        /// </summary>
        private KeyValuePair<DeviceTypes, (bool, string)> _deviceImageType = new KeyValuePair<DeviceTypes, (bool, string)>(DeviceTypes.PandorasBoxServer4RU, (false, ""));
        private ImageSource _icon;
        public ReactiveCommand<Unit, Unit> VncConnectCommand { get; }
        private string _iconPath;
        private double _xPosition;
        private double _yPosition;
        /// <summary>
        /// Receives device id, page id, new point and online state each time the item is moved.
        /// </summary>
        private readonly Action<Guid, Guid, Point, bool> _updateDevicePosition;

        /// <summary>
        /// Sets the bound coordinates first so the view moves at once, then records and reports the
        /// new point.
        /// </summary>
        public void UpdatePosition(double x, double y)
        {
            XPosition = x;
            YPosition = y;
            // Only an existing entry for this page is overwritten; if the device has no entry for
            // the page, none is added here and only the callback learns the point.
            if (PageNames.ContainsKey(_page.Id))
                PageNames[_page.Id] = new Point(x, y);
            _updateDevicePosition.Invoke(Id, _page.Id, new Point(x, y), IsOnline);
        }

        /// <summary>
        /// When message is null the item is built only from the device record. All status fields
        /// stay null, IsOnline stays false, and Status reads as empty.
        /// </summary>
        public PbSystemDeviceViewModel(DeviceBase device, IPageViewModel page, VncUtil vncUtil,
            Action<Guid, Guid, Point, bool> updateDevicePosition, Action deviceSelectionChangeCallback,
            PbStatusReplyMessage message = null)
        {
            _page = page;
            _updateDevicePosition = updateDevicePosition;
           
            Id = device.Id;
            Alias = device.Alias;
            MachineName = device.MachineName;
            Address = device.IpAddress;
            AddressText = device.IpAddress.ToString();
            PageNames = device.PageNames;
            DeviceType = device.DeviceType;
            IconPath = device.IconPath;
            
            // A device with no stored point for this page is placed at the origin, 0,0.
            var position = PageNames.ContainsKey(page.Id) ? PageNames[page.Id] : new Point(0.0, 0.0);
            XPosition = position.X;
            YPosition = position.Y;

            // WhenAnyValue emits the current IconPath on subscribe and on every change.
            // ObserveOnDispatcher runs the handler on the dispatcher captured at subscription, so
            // Icon is set asynchronously and not yet when the constructor returns.
            this.WhenAnyValue(p => p.IconPath)
                .ObserveOnDispatcher()
                .Do(path =>
                {
                    try
                    {
                        if (string.IsNullOrEmpty(path))
                        {
                            Icon = null;
                            return;
                        }

                        // new Uri throws for a relative or malformed path. The catch below logs
                        // this and leaves Icon null instead of failing the pipeline.
                        var src = new BitmapImage(new Uri(path));

                        // Images that already fit within 100 by 54 are used at their own size.
                        if (src.Width <= 100 && src.Height <= 54)
                        {
                            Icon = src;
                            return;
                        }

                        // Shrinks the larger side so the image fits the 100 by 54 box with its
                        // aspect kept. For 400 by 100, the ratio 0.25 is below 0.54, giving 100 by
                        // 25. For 200 by 200, the ratio 1.0 is above 0.54, giving 54 by 54. An
                        // exact 0.54 ratio keeps 100 by 54.
                        var imgHtByWdtRatio = src.Height / src.Width;
                        var desiredHt = 54;
                        var desiredWdt = 100;
                        var desiredImgHtByWdtRatio = (double) desiredHt / desiredWdt;
                        if (imgHtByWdtRatio < desiredImgHtByWdtRatio)
                        {
                            desiredHt = (int) (desiredWdt * imgHtByWdtRatio);
                        }

                        if (imgHtByWdtRatio > desiredImgHtByWdtRatio)
                        {
                            var imgWdtByHtRatio = src.Width / src.Height;
                            desiredWdt = (int)(desiredHt * imgWdtByHtRatio);
                        }

                        Icon = src.ResizedImage(desiredWdt, desiredHt, 0);
                    }
                    catch (Exception ex)
                    {
                        // A bad icon is logged at Info level only and shown as no icon.
                        Log.Info("Invalid Icon path. Error: " + ex.Message);
                        Icon = null;
                    }
                })
                .Subscribe()
                .DisposeWith(_disposable);
            
            // Emits once on subscribe and again whenever any of the three properties changes, so
            // setting IsOnline at the end of the constructor also refreshes the image key.
            this.WhenAnyValue(p => p.DeviceType, p => p.IsOnline, p => p.IconPath)
                .ObserveOnDispatcher()
                .Do(t =>
                {
                    DeviceImageType = new KeyValuePair<DeviceTypes, (bool, string)>(t.Item1, (t.Item2, t.Item3));
                })
                .Subscribe()
                .DisposeWith(_disposable);
            
            // The callback receives no value and is also invoked once on subscribe, not only on
            // later changes. The owner must tolerate a call while this item is still being built.
            this.WhenAnyValue(p => p.IsSelected)
                .ObserveOnDispatcher()
                .Do(v => deviceSelectionChangeCallback.Invoke())
                .Subscribe()
                .DisposeWith(_disposable);

            // Connects to the device's current Address on port 5900, the standard VNC port.
            VncConnectCommand = ReactiveCommand.Create(() => { vncUtil.ConnectVnc(Address, 5900); });

            // Without a status reply the item is treated as offline and has no details.
            if (message == null)
            {
                return;
            }

            SubnetMask = message.SubnetMask;
            Gateway = message.Gateway;
            MacAddress = message.MacAddress;
            NetworkConnectionSpeed = message.NetworkConnectionSpeed;
            GpuName = message.GpuName;
            GraphicsCardDriverVersion = message.GraphicsCardDriverVersion;
            Status = message.PbStatus;
            PbVersion = message.PbVersion;
            WdStatus = message.WdStatus;
            WdVersion = message.WdVersion;
            AvailableDiskSpace = message.AvailableDiskSpace;
            OutputResolution1 = message.OutputResolution1;
            OutputResolution2 = message.OutputResolution2;
            OutputResolution3 = message.OutputResolution3;
            OutputResolution4 = message.OutputResolution4;
            // Boolean flags are turned into display text, with "---" shown for false.
            MosaicActivated = message.MosaicActivated ? "x" : "---";
            DpiScalingForced = message.DPIScalingForced ? "Activated" : "---";
            Fps = message.Fps;
            Domain = message.Domain;
            OsVersion = message.OsVersion;
            MenuVersion = message.MenuVersion;
            // Set last so the item turns online only after all reply fields are filled.
            IsOnline = true;
        }

        private bool _isTcpDevice;
        private bool _isSelected;
        private string _graphicsCardDriverVersion;
        /// <summary>
        /// Ends the three subscriptions; without this they keep the item alive and keep calling the
        /// selection callback.
        /// </summary>
        public void Dispose()
        {
            _disposable.Dispose();
        }
    }
}
