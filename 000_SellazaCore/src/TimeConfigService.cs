/*
 * Time zones are listed from .NET, while changes go out through the tzutil tool and the kernel32
 * SetLocalTime call. The time zone cache is cleared after each zone change and before each read,
 * so TimeZoneInfo.Local follows the system.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace Sellaza.Core;

/// <summary>
/// Reads and sets this Windows machine's time zone and clock; setting either needs the rights to
/// change system settings.
/// </summary>
public static class TimeConfigService
{
    public static TimeZoneInfo[] TimeZones => [.. TimeZoneInfo.GetSystemTimeZones()];

    public static TimeZoneInfo CurrentTimeZone
    {
        get
        {
            // Without this, Local would keep the zone cached at first use and miss a change made
            // by tzutil or another process.
            TimeZoneInfo.ClearCachedData();
            return TimeZoneInfo.Local;
        }
    }

    public static void SetTimeZone(TimeZoneInfo timeZone)
    {
        // The Id is quoted because ids such as Pacific Standard Time contain spaces; a null from
        // Process.Start becomes an exception.
        using var tzutil = Process.Start(new ProcessStartInfo("tzutil", $"/s \"{timeZone.Id}\"") { CreateNoWindow = true })
                           ?? throw new InvalidOperationException("tzutil did not start");
        tzutil.WaitForExit();
        if (tzutil.ExitCode != 0)
        {
            throw new InvalidOperationException($"tzutil exited with {tzutil.ExitCode}");
        }

        TimeZoneInfo.ClearCachedData();
    }

    public static void SetTime(DateTime localTime)
    {
        var time = new SystemTime
        {
            Year = (ushort)localTime.Year,
            Month = (ushort)localTime.Month,
            DayOfWeek = (ushort)localTime.DayOfWeek,
            Day = (ushort)localTime.Day,
            Hour = (ushort)localTime.Hour,
            Minute = (ushort)localTime.Minute,
            Second = (ushort)localTime.Second,
            Milliseconds = (ushort)localTime.Millisecond
        };
        // SetLocalTime takes local wall time; on a false return, SetLastError makes the Win32
        // error code readable.
        if (!SetLocalTime(ref time))
        {
            throw new InvalidOperationException($"SetLocalTime failed with error {Marshal.GetLastPInvokeError()}");
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct SystemTime
    {
        public ushort Year;
        public ushort Month;
        public ushort DayOfWeek;
        public ushort Day;
        public ushort Hour;
        public ushort Minute;
        public ushort Second;
        public ushort Milliseconds;
    }

    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern bool SetLocalTime(ref SystemTime time);
}
