using System.Net;

namespace Sellaza.Net;

public abstract class NetEvent
{
    public IClientWrapper Client { get; }

    protected NetEvent(IClientWrapper client)
    {
        Client = client;
    }
}

/// <summary>
/// One chunk of bytes as read from the client's stream; message boundaries are not kept.
/// </summary>
public class DataClientNetEvent : NetEvent
{
    public EndPoint RemoteEndPoint { get; }
    public byte[] Data { get; }

    public DataClientNetEvent(IClientWrapper client, EndPoint remoteEndPoint, byte[] data) : base(client)
    {
        RemoteEndPoint = remoteEndPoint;
        Data = data;
    }
}

public class StatusClientNetEvent : NetEvent
{
    public StatusClientNetEvent(IClientWrapper client) : base(client)
    {
    }
}
