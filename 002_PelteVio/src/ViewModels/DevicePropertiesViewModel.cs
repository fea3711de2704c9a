/*
 * Holds the editable values of one device as bindable text and flags, seeded from the values
 * passed in. The address is kept as text and checked by IpAddressValidationRule on every change,
 * and that check gates SaveCommand. On save, the text and the type name are parsed back and
 * passed, with the original id and page map, to addNewDevice.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows;
using PelteVio.Models;
using PelteVio.Validators;
using ReactiveUI;

namespace PelteVio.ViewModels
{
    /// <summary>
    /// Edits one device's properties; Save hands them to addNewDevice under the device's id.
    /// </summary>
    public class DevicePropertiesViewModel : ReactiveObject
    {
        private string _name;
        private string _ipAddress;
        private string _macAddress;
        private string _selectedDeviceType;
        private string _iconPath;
        private bool _isTcpDevice;

        public DevicePropertiesViewModel(Guid id, string deviceName, string alias, IPAddress deviceIpAddress,
            string macAddress, DeviceTypes deviceType, string deviceIconPath, Dictionary<Guid, Point> devicePageNames,
            IEnumerable<string> deviceTypes,
            Action<Guid, string, IPAddress, string, DeviceTypes, string, Dictionary<Guid, Point>, bool> addNewDevice,
            Func<Guid, string> getPageName, bool isTcpDevice)
        {
            // The alias is used when it is set; the machine name fills in when the alias is null
            // or empty.
            Name = string.IsNullOrEmpty(alias) ? deviceName : alias;
            // A device without an address starts with empty text, which fails validation, so Save
            // stays disabled until a valid address is typed.
            IpAddress = deviceIpAddress?.ToString() ?? string.Empty;
            MacAddress = macAddress;
            DeviceTypeNames = deviceTypes;
            // Held as the enum name, so the selected value must match a DeviceTypes name for
            // Enum.Parse to succeed on save.
            SelectedDeviceType = deviceType.ToString();
            IconPath = deviceIconPath;
            IsTcpDevice = isTcpDevice;
            // Only names are kept, for display; they come through getPageName, so the caller
            // decides what an unknown page id shows.
            PageNames = devicePageNames.Keys.Select(getPageName).ToList();

            var addressRule = new IpAddressValidationRule();
            // WhenAnyValue emits the current text at once and again on each change.
            // IPAddress.TryParse also accepts short forms, such as "10.1", which it reads as
            // 10.0.0.1.
            var canSave = this.WhenAnyValue(p => p.IpAddress)
                .Select(text => addressRule.Validate(text, CultureInfo.CurrentCulture).IsValid);
            // IPAddress.Parse only runs while canSave is true. devicePageNames is the dictionary
            // passed in, handed on unchanged, since this view model never edits page positions.
            SaveCommand = ReactiveCommand.Create(() => addNewDevice(id, Name, IPAddress.Parse(IpAddress), MacAddress,
                Enum.Parse<DeviceTypes>(SelectedDeviceType), IconPath, devicePageNames, IsTcpDevice), canSave);
        }

        /// <summary>
        /// Runs once the values are handed on; the window closes on it.
        /// </summary>
        public ReactiveCommand<Unit, Unit> SaveCommand { get; }

        public IEnumerable<string> DeviceTypeNames { get; }
        public IEnumerable<string> PageNames { get; }

        public string Name
        {
            get => _name;
            set => this.RaiseAndSetIfChanged(ref _name, value);
        }

        public string IpAddress
        {
            get => _ipAddress;
            set => this.RaiseAndSetIfChanged(ref _ipAddress, value);
        }

        public string MacAddress
        {
            get => _macAddress;
            set => this.RaiseAndSetIfChanged(ref _macAddress, value);
        }

        public string SelectedDeviceType
        {
            get => _selectedDeviceType;
            set => this.RaiseAndSetIfChanged(ref _selectedDeviceType, value);
        }

        public string IconPath
        {
            get => _iconPath;
            set => this.RaiseAndSetIfChanged(ref _iconPath, value);
        }

        public bool IsTcpDevice
        {
            get => _isTcpDevice;
            set => this.RaiseAndSetIfChanged(ref _isTcpDevice, value);
        }
    }
}
