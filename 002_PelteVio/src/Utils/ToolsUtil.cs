using System;
using System.Globalization;
using System.Windows;
using Sellaza.Net.Util;

namespace PelteVio.Utils
{
    /// <summary>
    /// The tools offered for the PB servers: the date and time settings, applied to all of them.
    /// </summary>
    public class ToolsUtil
    {
        private readonly DateTimeUtil _dateTimeUtil;

        public ToolsUtil(PbRemoteUtil pbRemoteUtil, PbRemoteMessageUtil messageUtil, Func<Window> getOwnerWindow)
        {
            // The message is comma separated, so the time is sent in a form that holds no comma.
            _dateTimeUtil = new DateTimeUtil(
                timeZone => pbRemoteUtil.SendMessage(messageUtil.GetPbSetTimeZoneAllMessage(timeZone.Id)),
                time => pbRemoteUtil.SendMessage(
                    messageUtil.GetPbSetTimeAllMessage(time.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture))),
                getOwnerWindow);
        }

        public void ShowDateTimeSettingsDialog()
        {
            _dateTimeUtil.ShowDateTimeSettingsDialog();
        }
    }
}
