// Serves PB servers on 127.0.0.1 and the port on the command line, sends the first one that answers
// a status request a few commands, and prints every status reply as it comes.
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Sellaza.Core.Models;
using Sellaza.Net.Util;

var pbRemoteUtil = new PbRemoteUtil(int.Parse(args[0]));
var messageUtil = new PbRemoteMessageUtil();
var firstReply = new TaskCompletionSource<PbStatusReplyMessage>();

pbRemoteUtil.StatusReplies.Subscribe(reply =>
{
    Console.WriteLine($"Status reply: {reply.MachineName} at {reply.IpAddress}, MAC {reply.MacAddress}, OS {reply.OsVersion}");
    firstReply.TrySetResult(reply);
});
pbRemoteUtil.Listen(IPAddress.Loopback);
Console.WriteLine($"Listening on {pbRemoteUtil.LocalEndPoint}, waiting for a server");

// The servers connect when they like, so the request is repeated until one of them answers.
while (!firstReply.Task.Wait(1000))
{
    pbRemoteUtil.SendMessage(messageUtil.GetStatusRequestMessage());
}

var address = firstReply.Task.Result.IpAddress;
foreach (var message in new[]
         {
             messageUtil.GetPbStartMessage(address),
             messageUtil.GetEnterFullScreenMessage(address),
             messageUtil.GetPbCloseMessage(address)
         })
{
    Console.WriteLine($"Sending {message}");
    pbRemoteUtil.SendMessage(message);
    Thread.Sleep(200);
}

pbRemoteUtil.SendMessage(messageUtil.GetStatusRequestMessage());
Thread.Sleep(1000);
