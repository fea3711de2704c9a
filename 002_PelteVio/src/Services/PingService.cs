using System;
using System.Net;
using System.Net.NetworkInformation;

namespace PelteVio.Services
{
    public static class PingService
    {
        private const int TimeoutMs = 1000;

        /// <summary>
        /// True when the address answers a ping within a second; a missing address or a failed
        /// ping counts as no answer.
        /// </summary>
        public static bool PingOk(IPAddress address)
        {
            try
            {
                using var ping = new Ping();
                return ping.Send(address, TimeoutMs).Status == IPStatus.Success;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
