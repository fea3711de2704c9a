/*
 * Wraps a DriveSizeInfo for display by copying its index and names and turning its total and
 * available sizes into text. Each size is divided by 1024 step by step until it drops below 1024
 * or reaches TB, then printed with two decimals and a unit. DisplayValue joins the two strings as
 * available over total.
 */
using Sellaza.Core.Models;

namespace PelteVio.ViewModels
{
    public class DiskInfoViewModel
    {
        public int Index { get; set; }

        public string DriveName { get; set; }
        public string DriveTotalSpace { get; set; }
        public string DriveAvailableSpace { get; set; }

        public string DisplayName { get; set; }
        public string DisplayValue { get; set; }

        public DiskInfoViewModel(DriveSizeInfo info)
        {
            Index = info.Index;
            DriveName = info.DriveName;
            // Cast to double so the divisions keep their fractions instead of truncating.
            var totalSpace = (double)info.DriveTotalSpace;
            var availableSpace = (double)info.DriveAvailableSpace;
            var totalStr = "";
            // Non-positive sizes skip formatting and leave an empty string. Example:
            // 500,000,000,000 divides to 488,281,250, then 476,837.16, then 465.66, which prints
            // as "465.66 GB".
            if (totalSpace > 0)
            {
                totalSpace = totalSpace / 1024;
                if (totalSpace < 1024)
                {
                    totalStr = totalSpace.ToString("0.00") + " KB";
                }
                else
                {
                    totalSpace = totalSpace / 1024;
                    if (totalSpace < 1024)
                    {
                        totalStr = totalSpace.ToString("0.00") + " MB";
                    }
                    else
                    {
                        totalSpace = totalSpace / 1024;
                        if (totalSpace < 1024)
                        {
                            totalStr = totalSpace.ToString("0.00") + " GB";
                        }
                        else
                        {
                            // Values of 1024 TB and above are not scaled further, so 2048 TB
                            // prints as "2048.00 TB".
                            totalSpace = totalSpace / 1024;
                            totalStr = totalSpace.ToString("0.00") + " TB";
                        }
                    }
                }
            }
            var availStr = "";
            // Runs the same ladder as the total but independently, so the two strings may carry
            // different units.
            if (availableSpace > 0)
            {
                availableSpace = availableSpace / 1024;
                if (availableSpace < 1024)
                {
                    availStr = availableSpace.ToString("0.00") + " KB";
                }
                else
                {
                    availableSpace = availableSpace / 1024;
                    if (availableSpace < 1024)
                    {
                        availStr = availableSpace.ToString("0.00") + " MB";
                    }
                    else
                    {
                        availableSpace = availableSpace / 1024;
                        if (availableSpace < 1024)
                        {
                            availStr = availableSpace.ToString("0.00") + " GB";
                        }
                        else
                        {
                            availableSpace = availableSpace / 1024;
                            availStr = availableSpace.ToString("0.00") + " TB";
                        }
                    }
                }
            }
            DriveTotalSpace = totalStr;
            DriveAvailableSpace = availStr;
            DisplayName = info.DisplayName;
            // Built from the formatted strings, giving for example "120.50 GB / 465.66 GB", or " /
            // " when both sizes are non-positive; ToString("0.00") uses the current culture's
            // decimal separator.
            DisplayValue = DriveAvailableSpace + " / " + DriveTotalSpace;
        }
    }
}
