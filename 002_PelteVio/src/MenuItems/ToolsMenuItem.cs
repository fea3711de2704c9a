/*
 * Builds a submenu with one entry whose click action is the ToolsUtil method that opens the date
 * and time settings dialog.
 */
using System.Collections.Generic;
using PelteVio.Utils;

namespace PelteVio.MenuItems
{
    public class ToolsMenuItem : ParentMenuItem
    {
        public ToolsMenuItem(string name, ToolsUtil toolsUtil) : base(name)
        {
            SubItems = new List<IMainMenuItem>
            {
                new ActionMenuItem("Date and Time Settings...", toolsUtil.ShowDateTimeSettingsDialog)
            };
        }
    }
}
