using System.Net;

namespace Sellaza.Core.Models;

/// <summary>
/// What one PB server reports of itself in answer to a status request.
/// </summary>
public class PbStatusReplyMessage
{
    private const string Prefix = "(PBRemoting,StatusReply,";
    private const int FieldCount = 25;

    public IPAddress IpAddress { get; set; } = IPAddress.None;
    public string MachineName { get; set; } = "";
    public string SubnetMask { get; set; } = "";
    public string Gateway { get; set; } = "";
    public string MacAddress { get; set; } = "";
    public string NetworkConnectionSpeed { get; set; } = "";
    public string GpuName { get; set; } = "";
    public string GraphicsCardDriverVersion { get; set; } = "";
    public string PbStatus { get; set; } = "";
    public string PbVersion { get; set; } = "";
    public string WdStatus { get; set; } = "";
    public string WdVersion { get; set; } = "";
    public string AvailableDiskSpace { get; set; } = "";
    public string OutputResolution1 { get; set; } = "";
    public string OutputResolution2 { get; set; } = "";
    public string OutputResolution3 { get; set; } = "";
    public string OutputResolution4 { get; set; } = "";
    public bool MosaicActivated { get; set; }
    public bool DPIScalingForced { get; set; }
    public string Fps { get; set; } = "";
    public string Domain { get; set; } = "";
    public string OsVersion { get; set; } = "";
    public string MenuVersion { get; set; } = "";

    /// <summary>
    /// Reads one reply of the form
    /// (PBRemoting,StatusReply,address,machine name,subnet mask,gateway,MAC address,
    /// network connection speed,GPU name,graphics card driver version,PB status,PB version,
    /// WD status,WD version,available disk space,output resolution 1,output resolution 2,
    /// output resolution 3,output resolution 4,mosaic activated,DPI scaling forced,fps,domain,
    /// OS version,menu version)
    /// where the two flags are True or False and every field is comma-free. Anything else,
    /// including a reply with another field count or an address that does not parse, gives null.
    /// </summary>
    public static PbStatusReplyMessage? Parse(string message)
    {
        message = message.Trim();
        if (!message.StartsWith(Prefix) || !message.EndsWith(')'))
        {
            return null;
        }

        var f = message.Substring(1, message.Length - 2).Split(',');
        if (f.Length != FieldCount || !IPAddress.TryParse(f[2], out var address))
        {
            return null;
        }

        return new PbStatusReplyMessage
        {
            IpAddress = address,
            MachineName = f[3],
            SubnetMask = f[4],
            Gateway = f[5],
            MacAddress = f[6],
            NetworkConnectionSpeed = f[7],
            GpuName = f[8],
            GraphicsCardDriverVersion = f[9],
            PbStatus = f[10],
            PbVersion = f[11],
            WdStatus = f[12],
            WdVersion = f[13],
            AvailableDiskSpace = f[14],
            OutputResolution1 = f[15],
            OutputResolution2 = f[16],
            OutputResolution3 = f[17],
            OutputResolution4 = f[18],
            MosaicActivated = bool.TryParse(f[19], out var mosaic) && mosaic,
            DPIScalingForced = bool.TryParse(f[20], out var dpi) && dpi,
            Fps = f[21],
            Domain = f[22],
            OsVersion = f[23],
            MenuVersion = f[24]
        };
    }
}
