using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Sellaza.Net.Util;

namespace PelteVio.MenuItems
{
    /// <summary>
    /// Power commands for the given devices; Wake On LAN goes to their MAC addresses, since a
    /// sleeping machine's agent cannot take a command.
    /// </summary>
    public class SystemMenuItem : ParentMenuItem
    {
        public SystemMenuItem(string name, IEnumerable<Tuple<IPAddress, string>> devices, PbRemoteUtil pbRemoteUtil,
            PbRemoteMessageUtil messageUtil) : base(name)
        {
            var addresses = devices.Select(dev => dev.Item1);
            SubItems = new List<IMainMenuItem>
            {
                new ActionMenuItem("Shutdown", () => SendToEach(pbRemoteUtil, addresses, messageUtil.GetPbShutDownMessage)),
                new ActionMenuItem("Reboot", () => SendToEach(pbRemoteUtil, addresses, messageUtil.GetPbRebootMessage)),
                new ActionMenuItem("Sleep", () => SendToEach(pbRemoteUtil, addresses, messageUtil.GetPbSleepMessage)),
                null,
                new ActionMenuItem("Wake On LAN", () =>
                {
                    foreach (var dev in devices)
                    {
                        pbRemoteUtil.SendWakeOnLan(dev.Item2);
                    }
                })
            };
        }
    }
}
