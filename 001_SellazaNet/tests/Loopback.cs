using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Sellaza.Net.Tests;

internal static class Loopback
{
    public static TcpListener StartListener()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        return listener;
    }

    public static TcpClient Connect(EndPoint endPoint)
    {
        var client = new TcpClient(AddressFamily.InterNetwork);
        client.Connect((IPEndPoint)endPoint);
        client.GetStream().ReadTimeout = 5000;
        return client;
    }

    public static (TcpClient Accepted, TcpClient Peer) ConnectedPair()
    {
        var listener = StartListener();
        var peer = Connect(listener.LocalEndpoint);
        var accepted = listener.AcceptTcpClient();
        // Stopping the listener leaves the accepted connection open and only refuses new
        // connections.
        listener.Stop();
        return (accepted, peer);
    }

    public static void Write(this TcpClient client, string text)
    {
        var bytes = Encoding.UTF8.GetBytes(text);
        client.GetStream().Write(bytes, 0, bytes.Length);
    }

    public static string Read(this TcpClient client)
    {
        var buffer = new byte[4096];
        // One Read returns whatever has arrived so far, so a message may come split over several
        // calls.
        var length = client.GetStream().Read(buffer, 0, buffer.Length);
        return Encoding.UTF8.GetString(buffer, 0, length);
    }

    public static bool HasNothingToRead(this TcpClient client)
    {
        // Gives data in flight 300 ms to arrive before Available is checked.
        Thread.Sleep(300);
        return client.Available == 0;
    }

    public static void WaitFor(Func<bool> condition)
    {
        Assert.True(SpinWait.SpinUntil(condition, 5000), "timed out");
    }
}
