/*
 * Tests TcpWrapper on the accepted side of a loopback pair. Reads surface as data events tagged
 * with the wrapper and the peer's end point, and a throwing subscriber leaves reading alive. Each
 * send form returns Ok, InvalidTarget or MissingData, and NotConnected once the peer closes.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Sellaza.Net.ClientWrapper;

namespace Sellaza.Net.Tests;

public class TcpWrapperTests
{
    [Fact]
    public void BytesReadArriveAsADataEvent_AndASubscriberThatThrowsDoesNotStopTheReading()
    {
        var (accepted, peer) = Loopback.ConnectedPair();
        var wrapper = new TcpWrapper(accepted, 1024);
        var received = new ConcurrentQueue<DataClientNetEvent>();

        wrapper.Handle(CancellationToken.None).Subscribe(e =>
        {
            received.Enqueue((DataClientNetEvent)e);
            throw new InvalidOperationException("subscriber fault");
        });

        peer.Write("first");
        Loopback.WaitFor(() => received.Count == 1);
        var data = received.Single();
        Assert.Equal("first", Encoding.UTF8.GetString(data.Data));
        Assert.Same(wrapper, data.Client);
        // The peer's local end point is the remote end point as seen from the accepted side.
        Assert.Equal(peer.Client.LocalEndPoint, data.RemoteEndPoint);

        // Had the fault ended the read loop, the wrapper would have let its client go at once.
        Thread.Sleep(300);
        Assert.True(wrapper.IsConnected);
        // Closing the peer ends the read loop, after which the wrapper reports disconnected.
        peer.Close();
        Loopback.WaitFor(() => !wrapper.IsConnected);
    }

    [Fact]
    public async Task SendsAnswerOkInvalidTargetMissingDataAndNotConnectedOnceThePeerIsGone()
    {
        var (accepted, peer) = Loopback.ConnectedPair();
        var wrapper = new TcpWrapper(accepted, 1024);
        // A TcpWrapper is bound to one peer, so any explicit target, here port 1, is invalid,
        // while null means that peer.
        var target = new IPEndPoint(IPAddress.Loopback, 1);
        var file = Path.GetTempFileName();
        File.WriteAllText(file, "file");

        Assert.Equal(SendResult.Ok, wrapper.Send(Encoding.UTF8.GetBytes("a"), null));
        Assert.Equal(SendResult.Ok, await wrapper.SendAsync(Encoding.UTF8.GetBytes("b"), null));
        Assert.Equal(SendResult.Ok, wrapper.SendFile(file));
        var text = "";
        while (text.Length < 6) text += peer.Read();
        Assert.Equal("abfile", text);

        Assert.Equal(SendResult.InvalidTarget, wrapper.Send(new byte[1], target));
        Assert.Equal(SendResult.InvalidTarget, await wrapper.SendAsync(new byte[1], target));
        Assert.Equal(SendResult.MissingData, wrapper.Send(null!, null));
        Assert.Equal(SendResult.MissingData, await wrapper.SendAsync(null!, null));
        // A file path that does not exist reports MissingData, like a null buffer.
        Assert.Equal(SendResult.MissingData, wrapper.SendFile(file + ".missing"));

        var completed = new TaskCompletionSource();
        wrapper.Handle(CancellationToken.None).Subscribe(_ => { }, () => completed.SetResult());
        peer.Close();
        // Waiting for completion makes sure the wrapper has seen the close before IsConnected is
        // checked.
        await completed.Task.WaitAsync(TimeSpan.FromSeconds(5));

        Assert.False(wrapper.IsConnected);
        Assert.Equal(SendResult.NotConnected, wrapper.Send(new byte[1], null));
        Assert.Equal(SendResult.NotConnected, await wrapper.SendAsync(new byte[1], null));
        Assert.Equal(SendResult.NotConnected, wrapper.SendFile(file));
        File.Delete(file);
    }
}
