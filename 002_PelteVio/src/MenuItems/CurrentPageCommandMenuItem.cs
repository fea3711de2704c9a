/*
 * Aims the PB and power commands at the addresses of every device on the page that getCurrentPage
 * returns when an entry is clicked.
 */
using System;
using System.Linq;
using Sellaza.Net.Util;
using PelteVio.ViewModels;

namespace PelteVio.MenuItems
{
    public class CurrentPageCommandMenuItem : AddressCommandMenuItem
    {
        public CurrentPageCommandMenuItem(string name, Func<IPageViewModel> getCurrentPage, PbRemoteUtil pbRemoteUtil,
            PbRemoteMessageUtil messageUtil)
            : base(name, () => getCurrentPage().Devices.Select(dev => dev.Address), pbRemoteUtil, messageUtil)
        {
        }
    }
}
