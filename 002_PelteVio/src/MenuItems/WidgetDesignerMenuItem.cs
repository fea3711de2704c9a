/*
 * Builds a submenu that starts or closes the widget designer on each given address, sending one
 * message per address through SendToEach.
 */
using System.Collections.Generic;
using System.Net;
using Sellaza.Net.Util;

namespace PelteVio.MenuItems
{
    public class WidgetDesignerMenuItem : ParentMenuItem
    {
        public WidgetDesignerMenuItem(string name, IEnumerable<IPAddress> addresses, PbRemoteUtil pbRemoteUtil,
            PbRemoteMessageUtil messageUtil) : base(name)
        {
            // The address sequence is held as given and enumerated on each click, so a lazy query
            // runs again every time.
            SubItems = new List<IMainMenuItem>
            {
                new ActionMenuItem("Start WD",
                    () => SendToEach(pbRemoteUtil, addresses, messageUtil.GetStartWidgetDesignerMessage)),
                new ActionMenuItem("Close WD",
                    () => SendToEach(pbRemoteUtil, addresses, messageUtil.GetCloseWidgetDesignerMessage))
            };
        }
    }
}
