using System;
using System.Collections.Generic;
using System.Net;
using System.Windows;

namespace PelteVio.Models
{
    /// <summary>
    /// A device as the program keeps it; PageNames maps each page the device is on to its position
    /// there.
    /// </summary>
    public class DeviceBase
    {
        public Guid Id { get; set; }
        public string Alias { get; set; }
        public string MachineName { get; set; }
        public IPAddress IpAddress { get; set; }
        public string MacAddress { get; set; }
        public Dictionary<Guid, Point> PageNames { get; set; } = new Dictionary<Guid, Point>();
        public DeviceTypes DeviceType { get; set; }
        public string IconPath { get; set; }
        public bool IsTcpDevice { get; set; }
    }
}
