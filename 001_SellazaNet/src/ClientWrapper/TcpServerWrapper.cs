/*
 * Runs a TCP listener that accepts clients in a loop and keeps each one's TcpWrapper in _clients
 * under its remote endpoint. Every client's data events are merged into the sequence returned by
 * Handle. ClientObservable receives each wrapper when it is accepted, and again when the polling
 * thread started by the constructor removes it after it stops reporting connected. Cancelling the
 * token passed to Handle closes all clients and the listener, which ends the accept loop. Handle
 * then sets _connected false, which also stops the polling loop on its next pass.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using Sellaza.Core;
using Sellaza.Log;

namespace Sellaza.Net.ClientWrapper;

public class TcpServerWrapper : IClientWrapper
{
    private TcpListener _listener;
    private readonly int _bufferSize;

    /// <summary>
    /// Fed from two places: the accept loop pushes each new wrapper and the polling thread pushes
    /// each removed one.
    /// </summary>
    private readonly Subject<TcpWrapper> _clientObservable = new Subject<TcpWrapper>();
    public IObservable<TcpWrapper> ClientObservable => _clientObservable;

    private readonly ConcurrentDictionary<IPEndPoint, TcpWrapper> _clients =
        new ConcurrentDictionary<IPEndPoint, TcpWrapper>();

    private static readonly ILog Log = LogManager.GetLog(typeof(TcpServerWrapper));
    private bool _connected = true;

    public TcpServerWrapper(TcpListener listener, int bufferSize)
    {
        _listener = listener;
        _bufferSize = bufferSize;
        LocalEndPoint = (IPEndPoint)listener.LocalEndpoint;
        // The polling loop runs on a thread of its own until the server is disconnected.
        Task.Factory.StartNew(CheckClientConnection, TaskCreationOptions.LongRunning);
    }

    /// <summary>
    /// Once a second, collects the endpoints whose wrappers report not connected, then removes
    /// them. A wrapper closed by Close keeps IsConnected true until its own read loop has cleared
    /// its client, so its removal waits for that.
    /// </summary>
    private void CheckClientConnection()
    {
        while (_connected)
        {
            List<IPEndPoint> removeList = new List<IPEndPoint>();
            foreach (KeyValuePair<IPEndPoint, TcpWrapper> pair in _clients)
            {
                try
                {
                    if (!pair.Value.IsConnected)
                    {
                        removeList.Add(pair.Key);
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                }
            }

            foreach (IPEndPoint ipEndPoint in removeList)
            {
                // Loops until the key is gone or this thread has removed it; if TryRemove fails
                // while the key still exists, it tries again.
                while (_clients.ContainsKey(ipEndPoint))
                {
                    if (_clients.TryRemove(ipEndPoint, out var oldTcpWrapper))
                    {
                        ObserverExtensions.OnNextSafe(_clientObservable, oldTcpWrapper).MatchSome(ex =>
                            Log.Warn("Client handler threw an exception", ex));
                        break;
                    }
                }
            }

            Thread.Sleep(1000);
        }
    }

    /// <summary>
    /// Registered on the Handle token. Closing the listener socket makes the pending accept throw,
    /// and the cancellation filter in Handle turns that into the end of the loop. Errors while
    /// closing are swallowed, so the callback does not throw into the token's Cancel call.
    /// </summary>
    private void Terminate()
    {
        try
        {
            foreach (TcpWrapper client in _clients.Values)
            {
                client.Close();
            }

            _listener?.Server.Close();
            _listener = null;
        }
        catch
        {
            // pass
        }
    }

    public IObservable<NetEvent> Handle(CancellationToken ct)
    {
        return Observable.Create<NetEvent>(async observer =>
        {
            ct.Register(Terminate);
            while (!ct.IsCancellationRequested)
            {
                try
                {
                    var tcpClient = await _listener.AcceptTcpClientAsync();
                    var client = new TcpWrapper(tcpClient, _bufferSize);
                    ObserverExtensions.OnNextSafe(_clientObservable, client).MatchSome(ex =>
                        Log.Warn("Client handler threw an exception", ex));
                    var endpoint = (IPEndPoint)tcpClient.Client.RemoteEndPoint;

                    Log.Trace("Connected. Starting to listen to messages");
                    // There is no completion handler here, unlike the single-client server. A
                    // finished client leaves this sequence running, and its entry is left for the
                    // polling thread to remove.
                    client.Handle(ct).Subscribe(ne =>
                    {
                        ObserverExtensions.OnNextSafe(observer, ne).MatchSome(ex =>
                            Log.Warn("DataClientNetEvent handler threw an exception", ex));
                    });                   
                    

                    // Same replace-or-add retry as the single-client server. Only a new endpoint
                    // produces a StatusClientNetEvent; a replaced one just closes the old wrapper.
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
                                ObserverExtensions.OnNextSafe(observer, new StatusClientNetEvent(client));
                                break;
                            }
                        }

                    }
                }
                catch (Exception) when (ct.IsCancellationRequested)
                {
                    // The failure caused by Terminate ends the loop and marks the server
                    // disconnected.
                    break;
                }
                catch (Exception e)
                {
                    // Any other failure loses only the client being accepted.
                    Log.Warn("Accepting a client failed", e);
                }

            }
            _connected = false;
        });
    }

    public bool IsConnected => _connected;
    public bool IsStream => true;
    public IPEndPoint LocalEndPoint { get; set; }

    /// <summary>
    /// A null target broadcasts to every stored client, whereas SendAsync treats null as
    /// MissingTarget.
    /// </summary>
    public SendResult Send(byte[] bytes, IPEndPoint target)
    {
        if (target != null)
        {
            if (_clients.TryGetValue(target, out var client))
            {
                return client.Send(bytes, null);
            }
            else
            {
                return SendResult.InvalidTarget;
            }
        }
        else
        {
            var result = SendResult.Ok;
            try
            {
                foreach (KeyValuePair<IPEndPoint, TcpWrapper> pair in _clients)
                {
                    var clientResult = pair.Value.Send(bytes, null);
                    if (clientResult != SendResult.Ok)
                    {
                        // The last failure wins. With three clients giving Ok, NotConnected and
                        // Ok, the result is NotConnected; NotConnected followed by SocketException
                        // gives SocketException.
                        result = clientResult;
                    }
                }
            }
            catch (Exception)
            {
                // The wrappers catch their own send errors, so this catches failures outside those
                // calls. Such a failure also skips the remaining clients.
                return SendResult.SocketException;
            }

            // Returns Ok with no clients; a client that could not be sent to gives its failure.
            return result;
        }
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
