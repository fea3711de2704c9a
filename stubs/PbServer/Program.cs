// Stand-in for the agent that runs on each PB server, which can't be had here. It connects to the
// program at the host and port on its command line, answers each status request with what it can
// read of this machine ("---" for the rest), and prints every other PBRemoting command that is
// addressed to its address or to all. It carries out none of them.
using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reactive.Linq;
using System.Text;
using System.Threading;
using Sellaza.Net;
using Sellaza.Net.ClientWrapper;

if (args.Length != 2)
{
    Console.WriteLine("usage: PbServer HOST PORT");
    return 2;
}

var tcpClient = new TcpClient(AddressFamily.InterNetwork);
tcpClient.Connect(args[0], int.Parse(args[1]));
var wrapper = new TcpWrapper(tcpClient, 8192);
var address = wrapper.LocalEndPoint!.Address;
var mac = NetworkInterface.GetAllNetworkInterfaces()
    .Where(n => n.GetIPProperties().UnicastAddresses.Any(u => u.Address.Equals(address)))
    .Select(n => string.Join("-", n.GetPhysicalAddress().GetAddressBytes().Select(b => b.ToString("X2"))))
    .FirstOrDefault(m => m.Length > 0) ?? "---";
Console.WriteLine($"Connected from {wrapper.LocalEndPoint} to {wrapper.RemoteEndPoint}");

wrapper.Handle(CancellationToken.None).OfType<DataClientNetEvent>().Do(e =>
{
    foreach (var message in Encoding.UTF8.GetString(e.Data).Split(')', StringSplitOptions.RemoveEmptyEntries))
    {
        var fields = message.Trim().TrimStart('(').Split(',');
        if (fields[0] != "PBRemoting")
        {
            continue;
        }

        if (fields.Length == 2 && fields[1] == "StatusRequest")
        {
            var status = new[] { "StatusReply", address.ToString(), Environment.MachineName, "---", "---", mac }
                .Concat(Enumerable.Repeat("---", 12))
                .Concat(new[] { "False", "False", "---", "---", Environment.OSVersion.ToString(), "---" });
            wrapper.Send(Encoding.UTF8.GetBytes($"(PBRemoting,{string.Join(",", status)})"), null);
            continue;
        }

        // A command whose second field is an address is for that server alone.
        if (fields.Length > 1 && IPAddress.TryParse(fields[1], out var target) && !target.Equals(address))
        {
            continue;
        }

        Console.WriteLine($"Command: {message})");
    }
}).LastOrDefaultAsync().Wait();

Console.WriteLine("Connection closed");
return 0;
