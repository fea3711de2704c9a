/*
 * Builds the submenu of commands addressed to all PB servers at once, each sent as a single
 * message rather than one per address. The three commands that stop or suspend machines go through
 * a Yes/No prompt owned by the current main window. The rest send straight away.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Sellaza.Net.Util;

namespace PelteVio.MenuItems
{
    /// <summary>
    /// The commands that go to every PB server at once; the ones that stop machines ask first.
    /// </summary>
    public class SystemWideCommandMenuItem : ParentMenuItem
    {
        public SystemWideCommandMenuItem(string name, PbRemoteUtil pbRemoteUtil, PbRemoteMessageUtil messageUtil,
            List<string> macListHistory, Func<Window> getOwnerWindow) : base(name)
        {
            // The owner window is fetched at each prompt, not at construction. Only a Yes answer
            // counts, so No sends nothing.
            Func<string, bool> prompt = question =>
                MessageBox.Show(getOwnerWindow(), question, name, MessageBoxButton.YesNo, MessageBoxImage.Question) ==
                MessageBoxResult.Yes;

            // A local function that returns an action taking the ask function. The message text is
            // built here, once, when the menu is created, and a click sends that same text after
            // ask returns true.
            Action<Func<string, bool>> AskThenSend(string question, string message) => ask =>
            {
                if (ask(question))
                {
                    pbRemoteUtil.SendMessage(message);
                }
            };

            // Wake On LAN All reads macListHistory at click time, so MAC addresses added after the
            // menu was built are included.
            SubItems = new List<IMainMenuItem>
            {
                new ActionMenuItem("Shutdown All", prompt,
                    AskThenSend("Shut down all systems?", messageUtil.GetPbShutDownAllMessage())),
                new ActionMenuItem("Reboot All", prompt,
                    AskThenSend("Reboot all systems?", messageUtil.GetPbRebootAllMessage())),
                new ActionMenuItem("Sleep All", prompt,
                    AskThenSend("Put all systems to sleep?", messageUtil.GetPbSleepAllMessage())),
                new ActionMenuItem("Wake On LAN All", () => macListHistory.ForEach(pbRemoteUtil.SendWakeOnLan)),
                null,
                new ActionMenuItem("Reset Menu All", () => pbRemoteUtil.SendMessage(messageUtil.GetPbResetMenuAllMessage())),
                null,
                new ActionMenuItem("Start Master", () => pbRemoteUtil.SendMessage(messageUtil.GetPbStartMasterAllMessage())),
                new ActionMenuItem("Start Clients", () => pbRemoteUtil.SendMessage(messageUtil.GetPbStartClientAllMessage())),
                new ActionMenuItem("Close All", () => pbRemoteUtil.SendMessage(messageUtil.GetPbCloseAllMessage())),
                new ActionMenuItem("Close Clients", () => pbRemoteUtil.SendMessage(messageUtil.GetPbCloseAllClientsMessage()))
            };
        }
    }
}
