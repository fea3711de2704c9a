/*
 * Manages a single date and time settings dialog that is created on demand and reused on later
 * requests. Each request either builds a new dialog with a fresh view model wired to the two send
 * callbacks, brings a visible dialog to the front, or reshows a hidden one. A dialog that has
 * already been closed is replaced instead of reshown.
 */
using System;
using System.Windows;
using PelteVio.ViewModels;
using PelteVio.Views;

namespace PelteVio.Utils
{
    internal class DateTimeUtil
    {
        private readonly Action<TimeZoneInfo> _sendSetTimeZone;
        private readonly Action<DateTime> _sendSetTime;
        /// <summary>
        /// Called on every request, but the window it returns becomes the owner only when a new
        /// dialog is built.
        /// </summary>
        private readonly Func<Window> _getOwnerWindow;

        /// <summary>
        /// One dialog instance kept between calls, so repeated requests reuse one window instead of
        /// opening several.
        /// </summary>
        private DateTimeSettingsDialog _dateTimeDialog;

        public DateTimeUtil(Action<TimeZoneInfo> sendSetTimeZone, Action<DateTime> sendSetTime, Func <Window> getOwnerWindow)
        {
            _sendSetTimeZone = sendSetTimeZone;
            _sendSetTime = sendSetTime;
            _getOwnerWindow = getOwnerWindow;
        }

        public void ShowDateTimeSettingsDialog()
        {
            var win = _getOwnerWindow.Invoke();
            if (_dateTimeDialog == null)
            {
                _dateTimeDialog = new DateTimeSettingsDialog
                                      {
                                          ViewModel = new DateTimeSettingsViewModel(_sendSetTimeZone, _sendSetTime),
                                          Owner = win,
                                          WindowStartupLocation = WindowStartupLocation.CenterScreen
                                      };
                // Show is modeless, so the call returns at once and the dialog stays open next to
                // its owner.
                _dateTimeDialog.Show();
            }
            else
            {
                if (_dateTimeDialog.IsVisible)
                {
                    _dateTimeDialog.Activate();
                }
                else
                {
                    // A closed WPF window has lost its presentation source and cannot be shown
                    // again, so a new dialog and view model replace it. A window that is only
                    // hidden keeps its source and its entered state and is simply reshown.
                    if (PresentationSource.FromVisual(_dateTimeDialog) == null)
                    {
                        _dateTimeDialog = new DateTimeSettingsDialog
                                              {
                                                  ViewModel =
                                                      new DateTimeSettingsViewModel(_sendSetTimeZone, _sendSetTime),
                                                  Owner = win,
                                                  WindowStartupLocation = WindowStartupLocation.CenterScreen
                                              };
                    }
                    else
                    {
                        _dateTimeDialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    }

                    _dateTimeDialog.Show();
                }
            }
        }
    }
}
