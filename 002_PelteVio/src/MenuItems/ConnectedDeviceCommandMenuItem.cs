/*
 * Aims the PB and power commands at one address, the one getConnectedDeviceIp returns at click
 * time, wrapped as a one-item sequence.
 */
using System;
using System.Net;
using Sellaza.Core;
using Sellaza.Net.Util;

namespace PelteVio.MenuItems
{
    public class ConnectedDeviceCommandMenuItem : AddressCommandMenuItem
    {
        public ConnectedDeviceCommandMenuItem(string name, Func<IPAddress> getConnectedDeviceIp, PbRemoteUtil pbRemoteUtil,
            PbRemoteMessageUtil messageUtil)
            : base(name, () => getConnectedDeviceIp().ToSingleItemEnumerable(), pbRemoteUtil, messageUtil)
        {
        }
    }
}
