using System.Net;

namespace Sellaza.Core.Models;

/// <summary>
/// One network adapter of this machine, keyed by Id.
/// </summary>
public class NetworkInfo
{
    public string Id { get; set; } = "";
    public string Name { get; set; } = "";
    public IPAddress? IpAddress { get; set; }
    public bool IsConnected { get; set; }
}
