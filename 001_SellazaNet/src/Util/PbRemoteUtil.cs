using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Text;
using System.Threading;
using Sellaza.Core.Models;
using Sellaza.Log;
using Sellaza.Net.ClientWrapper;

namespace Sellaza.Net.Util;

/// <summary>
/// Serves the agents of the PB servers, which connect to this program: sends them the PBRemoting
/// commands and reads back their status replies.
/// </summary>
public class PbRemoteUtil
{
    private const int BufferSize = 8192;

    private static readonly ILog Log = LogManager.GetLog(typeof(PbRemoteUtil));
    private readonly int _port;
    private readonly Subject<PbStatusReplyMessage> _statusReplies = new Subject<PbStatusReplyMessage>();

    // What each client has sent after its last complete message, since a read may end mid-message.
    private readonly ConcurrentDictionary<EndPoint, string> _pending = new ConcurrentDictionary<EndPoint, string>();
    private TcpServerWrapper? _server;
    private CancellationTokenSource? _cts;

    public PbRemoteUtil(int port)
    {
        _port = port;
    }

    public IObservable<PbStatusReplyMessage> StatusReplies => _statusReplies;
    public IPEndPoint? LocalEndPoint => _server?.LocalEndPoint;

    /// <summary>
    /// Where Wake on LAN packets go: the limited broadcast address, port 9, unless set.
    /// </summary>
    public IPEndPoint WakeOnLanEndPoint { get; set; } = new IPEndPoint(IPAddress.Broadcast, 9);

    /// <summary>
    /// Stops the listener that is running, if any, and listens on the given address instead.
    /// </summary>
    public void Listen(IPAddress address)
    {
        _cts?.Cancel();
        _cts = new CancellationTokenSource();

        var listener = new TcpListener(address, _port);
        listener.Start();
        _server = new TcpServerWrapper(listener, BufferSize);
        _server.Handle(_cts.Token).OfType<DataClientNetEvent>().Subscribe(OnData);
        Log.Info($"Listening on {_server.LocalEndPoint}");
    }

    public void SendMessage(string message)
    {
        if (string.IsNullOrEmpty(message))
        {
            return;
        }

        var result = _server?.Send(Encoding.UTF8.GetBytes(message), null!);
        Log.Debug($"Sent {message}: {result}");
    }

    /// <summary>
    /// Sends the magic packet, six 0xFF bytes and then the MAC address sixteen times, that wakes
    /// the machine with that MAC address. A text that is no MAC address, as a server that could not
    /// read its own reports, sends nothing.
    /// </summary>
    public void SendWakeOnLan(string macAddress)
    {
        if (!PhysicalAddress.TryParse(macAddress?.Trim(), out var physicalAddress) ||
            physicalAddress.GetAddressBytes().Length != 6)
        {
            Log.Warn($"Not a MAC address: {macAddress}");
            return;
        }

        var mac = physicalAddress.GetAddressBytes();
        var packet = Enumerable.Repeat((byte)0xFF, 6).Concat(Enumerable.Repeat(mac, 16).SelectMany(b => b)).ToArray();
        using var udpClient = new UdpClient(WakeOnLanEndPoint.AddressFamily) { EnableBroadcast = true };
        udpClient.Send(packet, packet.Length, WakeOnLanEndPoint);
    }

    /// <summary>
    /// Cuts the text received so far into whole parenthesised messages; parentheses inside a
    /// message, as in a GPU name, are counted so that they do not end it.
    /// </summary>
    private void OnData(DataClientNetEvent netEvent)
    {
        _pending.TryRemove(netEvent.RemoteEndPoint, out var text);
        text += Encoding.UTF8.GetString(netEvent.Data);

        int depth = 0, start = 0;
        for (int i = 0; i < text.Length; i++)
        {
            if (text[i] == '(' && depth++ == 0)
            {
                start = i;
            }
            else if (text[i] == ')' && depth > 0 && --depth == 0)
            {
                var reply = PbStatusReplyMessage.Parse(text.Substring(start, i - start + 1));
                if (reply != null)
                {
                    // Each client reads on its own thread, and a subject must not be called from two at once.
                    lock (_statusReplies)
                    {
                        _statusReplies.OnNext(reply);
                    }
                }

                text = text.Substring(i + 1);
                i = -1;
            }
        }

        if (depth > 0)
        {
            _pending[netEvent.RemoteEndPoint] = text.Substring(start);
        }
    }
}
