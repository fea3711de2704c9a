/*
 * Drives PbRemoteUtil over loopback, with a TcpClient as the PB server's agent. Commands reach the
 * agent, and status replies are cut out of a byte stream that is split at arbitrary points.
 * Listening again drops the old port, and Wake on LAN packets are caught by a local UDP receiver.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Sellaza.Core.Models;
using Sellaza.Net.Util;

namespace Sellaza.Net.Tests;

public class PbRemoteUtilTests
{
    /// <summary>
    /// The field GPU (R) 1 holds parentheses, so the reply only parses whole if OnData counts
    /// nesting depth.
    /// </summary>
    private const string Reply =
        "(PBRemoting,StatusReply,127.0.0.1,SERVER-1,255.255.255.0,127.0.0.254,01-23-45-67-89-AB,1 Gbit/s," +
        "GPU (R) 1,31.0,Running,8.1,Closed,6.2,120 GB,1920x1080,1920x1080,---,---,True,False,60,PB1,Windows 10,3.4)";

    private readonly PbRemoteUtil _util = new PbRemoteUtil(0);

    private TcpClient ConnectServer()
    {
        _util.Listen(IPAddress.Loopback);
        return Loopback.Connect(_util.LocalEndPoint!);
    }

    [Fact]
    public void SendMessageReachesAConnectedServer_AndAnEmptyTextIsNotSent()
    {
        var server = ConnectServer();
        const string message = "(PBRemoting,StatusRequest)";
        // The listener takes the server in on its own thread, so the first messages may go to no one.
        Loopback.WaitFor(() =>
        {
            _util.SendMessage(message);
            return server.Available > 0;
        });
        // Repeated sends may arrive merged in one read, so removing every copy must leave nothing.
        Assert.Equal("", server.Read().Replace(message, ""));

        _util.SendMessage("");
        Assert.True(server.HasNothingToRead());
    }

    [Fact]
    public void StatusRepliesComeOutWithTheirFields_WhileOtherTextIsIgnored()
    {
        var replies = new ConcurrentQueue<PbStatusReplyMessage>();
        _util.StatusReplies.Subscribe(replies.Enqueue);
        var server = ConnectServer();

        // The first 40 characters end mid-reply, so the tail stays pending until the next write
        // completes it; the PBStart command before it is no status reply and is dropped.
        server.Write("(PBRemoting,127.0.0.1,PBStart)" + Reply.Substring(0, 40));
        Thread.Sleep(200);
        // The copy with no address fails to parse and yields nothing, so exactly two replies come
        // out: SERVER-1 and then SERVER-2.
        server.Write(Reply.Substring(40) + Reply.Replace("127.0.0.1", "no address") + Reply.Replace("SERVER-1", "SERVER-2"));
        Loopback.WaitFor(() => replies.Count == 2);

        var reply = replies.First();
        Assert.Equal(IPAddress.Loopback, reply.IpAddress);
        Assert.Equal("SERVER-1", reply.MachineName);
        Assert.Equal("255.255.255.0", reply.SubnetMask);
        Assert.Equal("01-23-45-67-89-AB", reply.MacAddress);
        Assert.Equal("GPU (R) 1", reply.GpuName);
        Assert.Equal("Running", reply.PbStatus);
        Assert.Equal("1920x1080", reply.OutputResolution2);
        Assert.True(reply.MosaicActivated);
        Assert.False(reply.DPIScalingForced);
        Assert.Equal("3.4", reply.MenuVersion);
        Assert.Equal("SERVER-2", replies.Last().MachineName);
        Assert.True(server.HasNothingToRead() && replies.Count == 2);
    }

    [Fact]
    public void ListenOnAnotherAddressClosesTheOldListener()
    {
        _util.Listen(IPAddress.Loopback);
        var old = _util.LocalEndPoint!;
        _util.Listen(IPAddress.Parse("127.0.0.2"));

        // Listening again cancels the old token, and the old port is expected to refuse
        // connections afterwards.
        Assert.Throws<SocketException>(() => Loopback.Connect(old));
        Loopback.Connect(_util.LocalEndPoint!).Dispose();
    }

    [Fact]
    public void WakeOnLanSendsTheMagicPacket_AndNothingForATextThatIsNoMacAddress()
    {
        using var receiver = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        receiver.Client.ReceiveTimeout = 5000;
        _util.WakeOnLanEndPoint = (IPEndPoint)receiver.Client.LocalEndPoint!;

        // The bad text is sent first; had it sent anything, Receive would get that packet instead
        // of the magic one.
        _util.SendWakeOnLan("---");
        _util.SendWakeOnLan("01-23-45-67-89-AB");

        IPEndPoint? from = null;
        var packet = receiver.Receive(ref from);
        var mac = new byte[] { 0x01, 0x23, 0x45, 0x67, 0x89, 0xAB };
        Assert.Equal(Enumerable.Repeat((byte)0xFF, 6).Concat(Enumerable.Range(0, 16).SelectMany(_ => mac)), packet);
    }
}
