/*
 * The part of a page that menus need: the page id, its editable flag and its devices.
 */
using System;
using System.Collections.Generic;
using PelteVio.ViewModels.DeviceViewModels;

namespace PelteVio.ViewModels
{
    public interface IPageViewModel
    {
        Guid Id { get; }
        bool IsEditable { get; }
        IEnumerable<IDeviceViewModel> Devices { get; }
    }
}
