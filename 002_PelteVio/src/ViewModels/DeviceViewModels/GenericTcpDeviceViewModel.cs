/*
 * Wraps one TCP device as a bindable view model for a single page, copying its fields from a
 * DeviceBase and placing it at the position stored for that page. A 10-second timer pings the
 * device through the injected function and pushes the result onto the UI dispatcher as IsOnline.
 * Reactive pipelines turn IsOnline into Status text, IconPath into a bounded Icon image, and
 * DeviceType, IsOnline and IconPath into DeviceImageType. UpdatePosition writes the new point into
 * the shared PageNames dictionary and reports it through a callback. Dispose ends the pipelines
 * and the timer.
 */
using Sellaza.Core;
using Sellaza.Log;
using PelteVio.Converters;
using PelteVio.Models;
using PelteVio.Services;
using PelteVio.Validators;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Net;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Observable = System.Reactive.Linq.Observable;

namespace PelteVio.ViewModels.DeviceViewModels
{
    public class GenericTcpDeviceViewModel : ReactiveObject, IDeviceViewModel, IDisposable
    {
        private static readonly ILog Log = LogManager.GetLog(typeof(GenericTcpDeviceViewModel));
        private readonly IPageViewModel _page;
        private readonly Action<Guid, Guid, Point, bool> _updateDevicePosition;
        private readonly Action _deviceSelectionChangeCallback;
        private readonly Func<IPAddress, bool> _pingOk;
        private readonly CompositeDisposable _disposable = new CompositeDisposable();

        public ReactiveCommand<Unit, Unit> VncConnectCommand { get; }
        private string _alias, _machineName;
        private Dictionary<Guid, Point> _pageNames;
        private string _status;
        private IPAddress _address;
        private bool _isOnline;
        private string _subnetMask, _gateway, _macAddress;
        private DeviceTypes _deviceType;
        private double _yPosition;
        private double _xPosition;
        private bool _isSelected;
        private string _iconPath;
        private readonly Timer _tcpStatusCheckTimer;
        private ImageSource _icon;

        /// <summary>
        /// Starting value for DeviceImageType; the combining pipeline in the constructor replaces
        /// it as soon as it subscribes.
        /// </summary>
        private KeyValuePair<DeviceTypes, (bool, string)> _deviceImageType =
          new KeyValuePair<DeviceTypes, (bool, string)>(DeviceTypes.GenericTCP, (false, ""));
        private bool _isTcpDevice=true;

        public GenericTcpDeviceViewModel(DeviceBase device, IPageViewModel page, Action<Guid, Guid, Point, bool> updateDevicePosition, Action deviceSelectionChangeCallback,Func<IPAddress,bool> pingOk)
        {
            _page = page;
            _updateDevicePosition = updateDevicePosition;
            _deviceSelectionChangeCallback = deviceSelectionChangeCallback;
            _pingOk = pingOk;
            Id = device.Id;
            Alias = device.Alias;
            MachineName = device.MachineName;
            Address = device.IpAddress;
            PageNames = device.PageNames;
            DeviceType = device.DeviceType;
            IconPath = device.IconPath;
            // A page with no stored entry puts the device at (0, 0) without adding a key for that
            // page.
            var pos = PageNames.ContainsKey(page.Id) ? PageNames[page.Id] : new Point(0, 0);
            XPosition = pos.X;
            YPosition = pos.Y;
           
            _tcpStatusCheckTimer = new Timer(10000);
            _tcpStatusCheckTimer.Elapsed += OnTcpStatusCheckTimer;
            // Pings once before the timer starts, so IsOnline, and from it Status, hold a real
            // value straight away instead of waiting 10 seconds for the first tick.
            IsOnline = _pingOk(Address);
            _tcpStatusCheckTimer.Enabled = true;
 
            
               
            // WhenAnyValue emits the current IconPath on subscription, so the icon loads once from
            // the constructor value and again on every later change. Work runs on the dispatcher
            // because the BitmapImage and Icon belong to the UI thread.
            this.WhenAnyValue(p=>p.IconPath)
                .ObserveOnDispatcher()
                .Do(path => 
                {
                    try
                    {
                        if (path != null)
                        {
                            var bi = new BitmapImage(new Uri(path));
                            // Images already within 100 by 54 are used as they are; larger ones
                            // are scaled to fit that box while keeping their shape.
                            if(bi.Width <= 100 && bi.Height <= 54)
                            {
                                Icon = bi;
                            }
                            else
                            {
                                // For example, a 200 wide by 100 high image has a ratio of 0.5,
                                // below the 0.54 of the box, so height becomes (int)(100 * 0.5) =
                                // 50, giving 100 by 50. A 100 by 200 image has a ratio of 2, so
                                // width becomes (int)(54 * 0.5) = 27, giving 27 by 54. An exact
                                // 0.54 ratio keeps 100 by 54.
                                var ratio = bi.Height / bi.Width;
                                int height = 54, width = 100;
                                var maxRatio = (double)height / width;
                                if (ratio < maxRatio)
                                {
                                    height = (int)(width * ratio);
                                }
                                if (ratio > maxRatio)
                                {
                                    double newRatio = bi.Width / bi.Height;
                                    width = (int)(height * newRatio);
                                }
                                Icon = bi.ResizedImage(width, height);
                            }
                           
                        }
                        else
                        {
                            Icon = null;
                        }
                    }
                    catch (Exception e)
                    {
                        // A malformed path or an image that fails to load only logs and clears the
                        // icon, so the pipeline keeps running for later paths.
                        Log.Info("Invalid Icon path. Error: " + e.Message);
                        Icon = null;
                    }
                })
                .Subscribe().DisposeWith(_disposable);
            this.WhenAnyValue(p => p.IsOnline)
                .ObserveOnDispatcher()
                .Do(v => { Status = v ? "Online" : "Offline"; })
                .Subscribe().DisposeWith(_disposable);

            // Any change to the type, the online state or the icon path emits a new tuple, which
            // is packed into one value for bindings that choose the device image.
            this.WhenAnyValue(p => p.DeviceType, p => p.IsOnline, p => p.IconPath)
                .ObserveOnDispatcher()
                .Do(t =>
                {
                    DeviceImageType = new KeyValuePair<DeviceTypes, (bool, string)>(t.Item1, (t.Item2, t.Item3));
                })
                .Subscribe().DisposeWith(_disposable);
            VncConnectCommand = ReactiveCommand.Create(() =>
            {


            });

        }


        private void OnTcpStatusCheckTimer(object sender, ElapsedEventArgs e)
        {
            var online = _pingOk(Address);
            // Elapsed fires on a thread-pool thread, so the ping runs there and only the
            // assignment is marshalled to the UI thread. Invoke blocks the timer thread until the
            // dispatcher has applied it.
            Application.Current.Dispatcher.Invoke(() => IsOnline = online);
        }


        /// <summary>
        /// Moves the device on the current page and passes the device id, page id, new point and
        /// current online state to the owner's position callback.
        /// </summary>
        public void UpdatePosition(double x, double y)
        {
            XPosition = x;
            YPosition = y;
            if (PageNames.ContainsKey(_page.Id))
            {
                // PageNames is the same dictionary object that came from the device, so this write
                // is visible through it too. A page that is not already a key is not added here;
                // only the callback hears about it.
                PageNames[_page.Id] = new Point(x, y);
            }
            _updateDevicePosition(Id, _page.Id, new Point(x, y), IsOnline);
        }


        public KeyValuePair<DeviceTypes, (bool, string)> DeviceImageType
        {
            get => _deviceImageType;
            set => this.RaiseAndSetIfChanged(ref _deviceImageType, value);
        }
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

        public Guid Id { get; }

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
        public bool IsTcpDevice
        {
            get => _isTcpDevice;
            set => this.RaiseAndSetIfChanged(ref _isTcpDevice, value);
        }

       

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                // The selection callback runs on every set, including one that leaves the value
                // unchanged and so raises no property notification.
                this.RaiseAndSetIfChanged(ref _isSelected, value);
                _deviceSelectionChangeCallback();
            }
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

        public string Status
        {
            get => _status;
            set => this.RaiseAndSetIfChanged(ref _status, value);
        }

        public IPAddress Address
        {
            get => _address;
            set => this.RaiseAndSetIfChanged(ref _address, value);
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

        /// <summary>
        /// Disposing stops the timer from scheduling further ticks; a ping that is already running
        /// can still finish and set IsOnline.
        /// </summary>
        public void Dispose()
        {
            // This disposes the reactive subscriptions created in the constructor and stops the
            // status check timer.
            _disposable.Dispose();
            _tcpStatusCheckTimer.Dispose();
        }
    }
}
