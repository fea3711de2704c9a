/*
 * Builds a submenu of PB and power commands whose target addresses come from a callback. Each
 * entry calls getAddresses only when it is clicked, so a subclass can aim the commands at whatever
 * is current at that moment. The resulting addresses and a message builder then go to the
 * inherited SendToEach.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Sellaza.Net.Util;

namespace PelteVio.MenuItems
{
    /// <summary>
    /// PB and power commands for the addresses that getAddresses gives at the time of the click.
    /// </summary>
    public abstract class AddressCommandMenuItem : ParentMenuItem
    {
        protected AddressCommandMenuItem(string name, Func<IEnumerable<IPAddress>> getAddresses,
            PbRemoteUtil pbRemoteUtil, PbRemoteMessageUtil messageUtil) : base(name)
        {
            // Each click reads the addresses again rather than using a set fixed here. The PB
            // start and close entries sit apart from the three power commands.
            SubItems = new List<IMainMenuItem>
            {
                new ActionMenuItem("Start PB", () => SendToEach(pbRemoteUtil, getAddresses(), messageUtil.GetPbStartMessage)),
                new ActionMenuItem("Close PB", () => SendToEach(pbRemoteUtil, getAddresses(), messageUtil.GetPbCloseMessage)),
                null,
                new ActionMenuItem("Shutdown", () => SendToEach(pbRemoteUtil, getAddresses(), messageUtil.GetPbShutDownMessage)),
                new ActionMenuItem("Reboot", () => SendToEach(pbRemoteUtil, getAddresses(), messageUtil.GetPbRebootMessage)),
                new ActionMenuItem("Sleep", () => SendToEach(pbRemoteUtil, getAddresses(), messageUtil.GetPbSleepMessage))
            };
        }
    }
}
