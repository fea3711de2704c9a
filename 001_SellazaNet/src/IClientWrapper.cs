/*
 * Contract for a connection wrapper: Handle yields its data and status events, and each send
 * reports its outcome as a SendResult.
 */
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace Sellaza.Net;

public interface IClientWrapper
{
    bool IsConnected { get; }
    bool IsStream { get; }
    IPEndPoint? LocalEndPoint { get; }

    IObservable<NetEvent> Handle(CancellationToken ct);
    SendResult Send(byte[] bytes, IPEndPoint? target);
    Task<SendResult> SendAsync(byte[] bytes, IPEndPoint? target, CancellationToken ct);
}
