/*
 * Describes what the rest of the program reads from a device shown on a page: the stored device
 * fields, its position there and a selection flag. IsSelected is the only settable member, and
 * UpdatePosition takes new coordinates.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Windows;
using PelteVio.Models;

namespace PelteVio.ViewModels.DeviceViewModels
{
    /// <summary>
    /// One device as shown on one page.
    /// </summary>
    public interface IDeviceViewModel
    {
        Guid Id { get; }
        string Alias { get; }
        string MachineName { get; }
        IPAddress Address { get; }
        string MacAddress { get; }
        DeviceTypes DeviceType { get; }
        string IconPath { get; }
        Dictionary<Guid, Point> PageNames { get; }
        bool IsTcpDevice { get; }
        bool IsSelected { get; set; }
        double XPosition { get; }
        double YPosition { get; }

        void UpdatePosition(double x, double y);
    }
}
