/*
 * Wraps one connected TcpClient. Handle reads its stream into a fixed-size buffer and emits each
 * chunk as a DataClientNetEvent, and the Send methods write to the same stream. Any failure inside
 * the read loop ends Handle's sequence with completion, not an error, after the client has been
 * cleared. IsConnected turning false therefore marks the end of reading. Sends take no target
 * because the stream is already bound to its peer.
 */
using Sellaza.Core;
using Sellaza.Log;
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Sellaza.Net.ClientWrapper;

public class TcpWrapper : IClientWrapper
{
    private readonly int _bufferSize;

    private TcpClient? _client;

    private static readonly ILog Log = LogManager.GetLog(typeof(TcpWrapper));
    /// <summary>
    /// Built at construction, so ToString still names the endpoints after the socket is closed.
    /// </summary>
    private readonly string _repr;

    public bool IsConnected => _client != null;
    public bool IsStream => true;
    public IPEndPoint? LocalEndPoint { get; set; }
    public IPEndPoint? RemoteEndPoint { get; set; }

    public TcpWrapper(TcpClient client, int bufferSize)
    {
        _repr = $@"TCPClient {client.Client.LocalEndPoint} -> {client.Client.RemoteEndPoint}";
        _client = client;
        _bufferSize = bufferSize;
        LocalEndPoint = (IPEndPoint?)client.Client.LocalEndPoint;
        RemoteEndPoint = (IPEndPoint?)client.Client.RemoteEndPoint;
    }

    private void Terminate()
    {
        try
        {
            _client?.Close();
            _client = null;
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
            byte[] buffer = new byte[_bufferSize];
            try
            {
                using (ct.Register(Terminate))
                {
                    NetworkStream? networkStream;
                    // _client is read again on each pass, so Terminate from the token ends the
                    // loop at the next check. GetStream on a closed client throws and lands in the
                    // catch below.
                    while ((networkStream = _client?.GetStream()) != null)
                    {
                        int length = await networkStream.ReadAsync(buffer, 0, buffer.Length, ct);

                        // A zero-byte read means the peer closed its side.
                        if (length == 0) { break; }
                        // Copied out because the next read overwrites buffer. A 4096-byte buffer
                        // that receives 10 bytes yields a 10-byte array.
                        var data = new byte[length];
                        Array.Copy(buffer, data, length);

                        ObserverExtensions.OnNextSafe(observer, new DataClientNetEvent(this, _client?.Client.RemoteEndPoint!, data))
                            .MatchSome(ex => Log.Warn("DataClientNetEvent handler threw an exception", ex));
                    }
                }
            }
            catch (Exception) when (ct.IsCancellationRequested)
            { } // pass
            catch (Exception e)
            {
                Log.Warn(
                        $"Client RemoteEndPoint {RemoteEndPoint}. Exception closed by error. Error {e.Message}");
                Log.Debug(e.StackTrace ?? "");
            }

            // Runs after both a normal end and an error, so IsConnected is false before
            // subscribers see completion.
            Terminate();
            ObserverExtensions.OnCompletedSafe(observer)
                .MatchSome(e => Log.Warn("Data completion handler threw an exception", e));
        });
    }

    public SendResult SendFile(string filePath)
    {
        if (_client == null || !_client.Connected)
        {
            return SendResult.NotConnected;
        }

        if (!File.Exists(filePath))
        {
            return SendResult.MissingData;
        }

        try
        {
            _client.Client.SendFile(filePath);
            return SendResult.Ok;
        }
        catch (Exception)
        {
            return SendResult.SocketException;
        }
    }

    /// <summary>
    /// Checks run in the order target, data, connection, so a non-null target is refused even when
    /// the client is disconnected.
    /// </summary>
    public SendResult Send(byte[] bytes, IPEndPoint? target)
    {
        if (target != null)
        {
            return SendResult.InvalidTarget;
        }

        if (bytes == null)
        {
            return SendResult.MissingData;
        }

        if(_client == null || !_client.Connected)
        {
            return SendResult.NotConnected;
        }

        try
        {
            _client?.GetStream().Write(bytes, 0, bytes.Length);
            return SendResult.Ok;
        }
        catch (Exception)
        {
            return SendResult.SocketException;
        }
    }

    public async Task<SendResult> SendAsync(byte[] bytes, IPEndPoint? target, CancellationToken ct = default)
    {
        if (target != null)
        {
            return SendResult.InvalidTarget;
        }

        if (bytes == null)
        {
            return SendResult.MissingData;
        }

        if(_client == null || !_client.Connected)
        {
            return SendResult.NotConnected;
        }

        try
        {
            await _client.GetStream().WriteAsync(bytes, 0, bytes.Length, ct);
            return SendResult.Ok;
        }
        catch (Exception)
        {
            return SendResult.SocketException;
        }
    }

    /// <summary>
    /// Only closes the socket and leaves _client set. IsConnected stays true until Handle's read
    /// fails and Terminate clears it.
    /// </summary>
    public void Close()
    {
        try
        {
            _client?.Close();
        }
        catch (Exception)
        {
        }
    }

    public override string ToString()
    {
        return _repr;
    }

    /// <summary>
    /// With SocketShutdown.Send, the peer reads end of stream while this side can still receive.
    /// The call does nothing once _client is null.
    /// </summary>
    public void ShutDown(SocketShutdown option)
    {
        _client?.Client.Shutdown(option);
    }
}
