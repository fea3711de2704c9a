/*
 * Backs a date, time and time-zone picker. Six integer properties, each starting at the matching
 * part of the current local time, feed two derived properties. Days lists the valid days for the
 * selected year and month, and SelectedTime is the composed DateTime. ApplyCommand passes the
 * selected zone and then the composed time to the two callbacks given to the constructor, pausing
 * between them.
 */
using Sellaza.Core;
using Sellaza.Log;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;

namespace PelteVio.ViewModels
{
    public class DateTimeSettingsViewModel : ReactiveObject
    {
        private static readonly ILog _log = LogManager.GetLog(typeof(DateTimeSettingsViewModel));

        private TimeZoneInfo _currentTimeZone;
        private TimeZoneInfo _selectedTimeZone;

        private readonly ObservableAsPropertyHelper<IEnumerable<int>> _days;
        private readonly ObservableAsPropertyHelper<DateTime> _selectedTime;
        private readonly CompositeDisposable _disposable = new CompositeDisposable();

        #region Properties

        public DateTimeSettingsViewModel(Action<TimeZoneInfo> setTimeZone, Action<DateTime> setTime)
        {
            TimeZones = TimeConfigService.TimeZones;
            // Both start at the service's current zone, so CurrentTimeZone keeps the zone in
            // effect at construction while SelectedTimeZone follows the user's choice.
            CurrentTimeZone = SelectedTimeZone = TimeConfigService.CurrentTimeZone;

            // February offers 29 days in leap years; the selected day itself is not clamped here.
            _days = this.WhenAnyValue(p => p.SelectedYear, p => p.SelectedMonth).Select(v =>
            {
                // Item1 is the year and Item2 the month; for example, year 2024 with month 2 gives
                // 1..29, and year 2023 with month 2 gives 1..28.
                switch (v.Item2)
                {
                    case 2:
                        return Enumerable.Range(1, DateTime.IsLeapYear(v.Item1) ? 29 : 28);
                    case 4:
                    case 6:
                    case 9:
                    case 11:
                        return Enumerable.Range(1, 30);
                    default:
                        return Enumerable.Range(1, 31);
                }
            }).ToProperty(this, p => p.Days);

            // Recomputed whenever any of the six components changes; the day is clamped to the
            // month's length, so day 31 with month 4 builds 30 April rather than throwing.
            _selectedTime = this.WhenAnyValue(p => p.SelectedYear, p => p.SelectedMonth, p => p.SelectedDay,
                p => p.SelectedHour, p => p.SelectedMinute, p => p.SelectedSecond).Select(
                    t => new DateTime(t.Item1, t.Item2, Math.Min(t.Item3, DateTime.DaysInMonth(t.Item1, t.Item2)), t.Item4, t.Item5, t.Item6)).ToProperty(this, p => p.SelectedTime);

            // The zone is applied first and the time second, with the thread running the command
            // blocked for 500 ms between the two calls.
            ApplyCommand = ReactiveCommand.Create(() =>
            {
                setTimeZone(SelectedTimeZone);
                Thread.Sleep(500);
                // Uses the clamped SelectedTime rather than the raw day field.
                setTime(SelectedTime);
            });
        }

        public ReactiveCommand<Unit, Unit> ApplyCommand { get; }

        void ApplyTimeZone()
        {
            try
            {
                TimeConfigService.SetTimeZone(SelectedTimeZone);
            }
            catch (Exception e)
            {
                _log.Error("Setting the timezone failed. Error: " + e.Message);
                Debugger.Break();
            }
        }

        void ApplyTime()
        {
            try
            {
                TimeConfigService.SetTime(new DateTime(SelectedYear, SelectedMonth, SelectedDay, SelectedHour, SelectedMinute, SelectedSecond));
            }
            catch (Exception e)
            {
                _log.Error("Setting the time failed. Error: " + e.Message);
                Debugger.Break();
            }
        }

        #region Picker Lists
        /// <summary>
        /// Enumerable.Range takes a start and a count, so this yields 2000 years, 1900 through
        /// 3899.
        /// </summary>
        public IEnumerable<int> Years => Enumerable.Range(1900, 2000);
        public IEnumerable<int> Months => Enumerable.Range(1, 12);
        /// <summary>
        /// Comes from the derived helper and is refreshed whenever the year or month changes.
        /// </summary>
        public IEnumerable<int> Days => _days.Value;
        public IEnumerable<int> Hours => Enumerable.Range(0, 24);
        public IEnumerable<int> Minutes => Enumerable.Range(0, 60);
        public IEnumerable<int> Seconds => Enumerable.Range(0, 60);

        #endregion
        public TimeZoneInfo[] TimeZones { get; }
        public TimeZoneInfo CurrentTimeZone
        {
            get { return _currentTimeZone; }
            set { this.RaiseAndSetIfChanged(ref _currentTimeZone, value); }
        }

        public TimeZoneInfo SelectedTimeZone
        {
            get { return _selectedTimeZone; }
            set { this.RaiseAndSetIfChanged(ref _selectedTimeZone, value); }
        }

        /// <summary>
        /// Each component field is initialised from its own DateTime.Now read, so the six starting
        /// values come from separate clock reads.
        /// </summary>
        int _selectedYear = DateTime.Now.Year;
        public int SelectedYear
        {
            get { return _selectedYear; }
            set { this.RaiseAndSetIfChanged(ref _selectedYear, value); }
        }

        public DateTime SelectedTime => _selectedTime.Value;

        int _selectedMonth = DateTime.Now.Month;
        public int SelectedMonth
        {
            get { return _selectedMonth; }
            set { this.RaiseAndSetIfChanged(ref _selectedMonth, value); }
        }

        int _selectedDay = DateTime.Now.Day;
        public int SelectedDay
        {
            get { return _selectedDay; }
            set { this.RaiseAndSetIfChanged(ref _selectedDay, value); }
        }

        int _selectedHour = DateTime.Now.Hour;
        public int SelectedHour
        {
            get { return _selectedHour; }
            set { this.RaiseAndSetIfChanged(ref _selectedHour, value); }
        }

        int _selectedMinute = DateTime.Now.Minute;
        public int SelectedMinute
        {
            get { return _selectedMinute; }
            set { this.RaiseAndSetIfChanged(ref _selectedMinute, value); }
        }

        int _selectedSecond = DateTime.Now.Second;
        public int SelectedSecond
        {
            get { return _selectedSecond; }
            set { this.RaiseAndSetIfChanged(ref _selectedSecond, value); }
        }

        #endregion

        /// <summary>
        /// Releases whatever subscriptions have been added to _disposable.
        /// </summary>
        public void Dispose()
        {
            _disposable.Dispose();
        }
    }
}
