/*
 * Exercises the multi-client and single-client TCP servers over loopback. Each connection is
 * published on ClientObservable and as a status event, and data events carry the sender's end
 * point. Sends go to one end point, or to all on a null target, and dropped clients are published
 * again as disconnected. A cancelled server closes and can be collected.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Sellaza.Net.ClientWrapper;

namespace Sellaza.Net.Tests;

public class TcpServerWrapperTests
{
    [Fact]
    public async Task ServesTwoClients_SendingToOneOrToAll_AndPublishesTheOneThatDrops()
    {
        var server = new TcpServerWrapper(Loopback.StartListener(), 1024);
        var events = new ConcurrentQueue<NetEvent>();
        var published = new ConcurrentQueue<TcpWrapper>();
        using var cts = new CancellationTokenSource();
        server.ClientObservable.Subscribe(published.Enqueue);
        // A subscriber that throws must stop neither the accepting nor the polling for drops.
        server.ClientObservable.Subscribe(_ => throw new InvalidOperationException("subscriber fault"));
        server.Handle(cts.Token).Subscribe(events.Enqueue);

        var first = Loopback.Connect(server.LocalEndPoint);
        var second = Loopback.Connect(server.LocalEndPoint);
        var firstEndPoint = (IPEndPoint)first.Client.LocalEndPoint!;
        var secondEndPoint = (IPEndPoint)second.Client.LocalEndPoint!;
        Loopback.WaitFor(() => events.OfType<StatusClientNetEvent>().Count() == 2);
        // The accept order of two connects is not fixed, so both sides are sorted by port before
        // they are compared.
        Assert.Equal(new[] { firstEndPoint, secondEndPoint }.OrderBy(e => e.Port),
            published.Select(c => c.RemoteEndPoint).OrderBy(e => e!.Port));

        first.Write("from first");
        second.Write("from second");
        Loopback.WaitFor(() => events.OfType<DataClientNetEvent>().Count() == 2);
        // The server sees each client's own local end point as its remote one, and data events are
        // keyed by it.
        Assert.Equal(new[] { $"{firstEndPoint} from first", $"{secondEndPoint} from second" },
            events.OfType<DataClientNetEvent>().Select(e => $"{e.RemoteEndPoint} {Encoding.UTF8.GetString(e.Data)}").Order());

        Assert.Equal(SendResult.Ok, server.Send(Encoding.UTF8.GetBytes("one"), secondEndPoint));
        Assert.Equal("one", second.Read());
        Assert.True(first.HasNothingToRead());
        // A null target sends to every connected client.
        Assert.Equal(SendResult.Ok, server.Send(Encoding.UTF8.GetBytes("all"), null!));
        Assert.Equal("all", first.Read());
        Assert.Equal("all", second.Read());

        // Port 1 on loopback belongs to no connected client, so it counts as an invalid target
        // rather than a missing one.
        var unknown = new IPEndPoint(IPAddress.Loopback, 1);
        Assert.Equal(SendResult.InvalidTarget, server.Send(new byte[1], unknown));
        Assert.Equal(SendResult.InvalidTarget, await server.SendAsync(new byte[1], unknown, CancellationToken.None));
        Assert.Equal(SendResult.MissingTarget, await server.SendAsync(new byte[1], null!, CancellationToken.None));

        first.Close();
        // The third publication is the dropped first client, found by the server's polling and now
        // reporting disconnected.
        Loopback.WaitFor(() => published.Count == 3);
        Assert.Equal(firstEndPoint, published.Last().RemoteEndPoint);
        Assert.False(published.Last().IsConnected);
        Assert.Equal(SendResult.InvalidTarget, server.Send(new byte[1], firstEndPoint));
        second.Close();
        Loopback.WaitFor(() => published.Count == 4);

        cts.Cancel();
        // Cancelling the Handle token stops the server, which then reports IsConnected false.
        Loopback.WaitFor(() => !server.IsConnected);
    }

    [Fact]
    public void ACancelledServerStopsPollingItsClients_AndIsLetGo()
    {
        var server = StartAndCancel();
        Loopback.WaitFor(() =>
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
            return !server.IsAlive;
        });
    }

    /// <summary>
    /// NoInlining keeps the server's locals in a frame that is gone on return, so only the
    /// WeakReference remains; if the polling still held the server, it would never be collected.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static WeakReference StartAndCancel()
    {
        var server = new TcpServerWrapper(Loopback.StartListener(), 1024);
        using var cts = new CancellationTokenSource();
        server.Handle(cts.Token).Subscribe();
        cts.Cancel();
        Loopback.WaitFor(() => !server.IsConnected);
        return new WeakReference(server);
    }

    [Fact]
    public void SingleClientServerRelaysItsOneClient_AndSendsOnlyToItsEndPoint()
    {
        var server = new TcpServerSingleClientWrapper(Loopback.StartListener(), 1024);
        var events = new ConcurrentQueue<NetEvent>();
        var completed = false;
        // The single-client server completes its stream when its one client drops, and the test
        // waits on that.
        server.Handle(CancellationToken.None).Subscribe(events.Enqueue, () => completed = true);

        var client = Loopback.Connect(server.LocalEndPoint);
        var clientEndPoint = (IPEndPoint)client.Client.LocalEndPoint!;
        // Sends are retried because the client is accepted on another thread and cannot be reached
        // before then.
        Loopback.WaitFor(() => server.Send(Encoding.UTF8.GetBytes("back"), clientEndPoint) == SendResult.Ok);
        Assert.Equal("back", client.Read());
        // Unlike the multi-client server, a null target here is a missing target, not a send to
        // all.
        Assert.Equal(SendResult.MissingTarget, server.Send(new byte[1], null!));
        Assert.Equal(SendResult.InvalidTarget, server.Send(new byte[1], new IPEndPoint(IPAddress.Loopback, 1)));

        client.Write("hello");
        Loopback.WaitFor(() => !events.IsEmpty);
        Assert.Equal("hello", Encoding.UTF8.GetString(((DataClientNetEvent)events.Single()).Data));
        Assert.True(server.IsConnected);

        client.Close();
        Loopback.WaitFor(() => completed);
        Assert.False(server.IsConnected);
    }
}
