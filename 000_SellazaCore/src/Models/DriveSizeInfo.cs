namespace Sellaza.Core.Models;

/// <summary>
/// One drive of this machine, with its sizes in bytes.
/// </summary>
public class DriveSizeInfo
{
    public int Index { get; set; }
    public string DriveName { get; set; } = "";
    public long DriveTotalSpace { get; set; }
    public long DriveAvailableSpace { get; set; }
    public string DisplayName { get; set; } = "";
}
