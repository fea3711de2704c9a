/*
 * Accepts one TCP connection for each Handle subscription and passes that connection's events to
 * the subscriber until the connection ends. The accepted TcpWrapper is stored in _clients under
 * its remote endpoint, which is how Send and SendAsync find it. The entry stays there after the
 * connection is gone. Handle's sequence completes when the client's own event stream completes. It
 * fails when anything before that, such as the accept, throws. In both cases IsConnected turns
 * false.
 */
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Sellaza.Core;
using Sellaza.Log;

namespace Sellaza.Net.ClientWrapper;

public class TcpServerSingleClientWrapper : IClientWrapper
{
    private readonly TcpListener _listener;
    private readonly int _bufferSize;

    private readonly ConcurrentDictionary<IPEndPoint, TcpWrapper> _clients =
        new ConcurrentDictionary<IPEndPoint, TcpWrapper>();

    private static readonly ILog Log = LogManager.GetLog(typeof(TcpServerSingleClientWrapper));
    /// <summary>
    /// Starts true before any client has connected and is set false once the accepted client is
    /// gone or the accept attempt failed.
    /// </summary>
    private bool _connected = true;

    public TcpServerSingleClientWrapper(TcpListener listener, int bufferSize)
    {
        _listener = listener;
        _bufferSize = bufferSize;
        LocalEndPoint = (IPEndPoint)listener.LocalEndpoint;
    }

    public IObservable<NetEvent> Handle(CancellationToken ct)
    {
        return Observable.Create<NetEvent>(async observer =>
        {
            try
            {
                // The accept does not watch ct; cancelling reaches only the reading that starts
                // below.
                var tcpClient = await _listener.AcceptTcpClientAsync();
                var client = new TcpWrapper(tcpClient, _bufferSize);
                var endpoint = (IPEndPoint)tcpClient.Client.RemoteEndPoint;

                Log.Trace("Connected. Starting to listen to messages");
                var clientGone = new TaskCompletionSource();
                // The completion callback releases the await on clientGone below, so the sequence
                // lasts as long as the client's reading does.
                client.Handle(ct).Subscribe(ne =>
                {
                    ObserverExtensions.OnNextSafe(observer, ne).MatchSome(ex =>
                        Log.Warn("DataClientNetEvent handler threw an exception", ex));
                }, () => clientGone.TrySetResult());
                

                // Retry loop that replaces or adds the entry. If another caller changes the key
                // between TryGetValue and TryUpdate or TryAdd, that call fails and the loop reads
                // the entry again. A wrapper already stored for the same remote endpoint is
                // swapped out and closed.
                while (true)
                {
                    if (_clients.TryGetValue(endpoint, out var oldClient))
                    {
                        if (_clients.TryUpdate(endpoint, client, oldClient))
                        {
                            oldClient.Close();
                            break;
                        }
                    }
                    else
                    {
                        if (_clients.TryAdd(endpoint, client))
                        {
                            break;
                        }
                    }

                }

                await clientGone.Task;
            }
            catch (Exception)
            {
                // A failed accept ends the sequence in its error, so the subscriber can tell.
                _connected = false;
                throw;
            }

            // Reached once the accepted client is gone; the sequence then completes.
            _connected = false;
        });
    }

    public bool IsConnected => _connected;
    public bool IsStream => true;
    public IPEndPoint LocalEndPoint { get; set; }

    /// <summary>
    /// A null target gives MissingTarget here. The stored wrapper is then called with a null
    /// target, the only target it accepts.
    /// </summary>
    public SendResult Send(byte[] bytes, IPEndPoint target)
    {
        if (target == null)
        {
            return SendResult.MissingTarget;
        }

        if (_clients.TryGetValue(target, out var client))
        {
            return client.Send(bytes, null);
        }

        return SendResult.InvalidTarget;
    }

    public async Task<SendResult> SendAsync(byte[] bytes, IPEndPoint target, CancellationToken ct)
    {
        if (target == null)
        {
            return SendResult.MissingTarget;
        }

        if (!_clients.TryGetValue(target, out var client))
        {
            return SendResult.InvalidTarget;
        }

        return await client.SendAsync(bytes, null, ct);
    }
}
