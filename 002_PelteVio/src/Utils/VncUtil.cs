using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Net;
using System.Windows;
using ReactiveUI;
using Sellaza.Log;

namespace PelteVio.Utils
{
    /// <summary>
    /// Runs one VNC viewer (vncviewer on the PATH) at a time; IsVncConnected is true while it runs.
    /// </summary>
    public class VncUtil : ReactiveObject
    {
        private static readonly ILog Log = LogManager.GetLog(typeof(VncUtil));
        private bool _isVncConnected;
        private IPAddress _connectedAddress;
        private Process _viewer;

        public bool IsVncConnected
        {
            get => _isVncConnected;
            set => this.RaiseAndSetIfChanged(ref _isVncConnected, value);
        }

        public IPAddress ConnectedAddress
        {
            get => _connectedAddress;
            set => this.RaiseAndSetIfChanged(ref _connectedAddress, value);
        }

        /// <summary>
        /// Closes the viewer that runs, if any, and starts one for the address.
        /// </summary>
        public void ConnectVnc(IPAddress address, int port)
        {
            if (_viewer != null && !_viewer.HasExited)
            {
                _viewer.Kill();
            }

            try
            {
                var viewer = new Process
                {
                    StartInfo = new ProcessStartInfo("vncviewer", $"{address}::{port}"),
                    EnableRaisingEvents = true
                };
                // Exited comes on a worker thread; a viewer replaced in the meantime changes nothing.
                viewer.Exited += (s, e) => Application.Current.Dispatcher.Invoke(() =>
                {
                    if (_viewer != viewer) return;
                    IsVncConnected = false;
                    ConnectedAddress = null;
                });
                viewer.Start();
                _viewer = viewer;
                ConnectedAddress = address;
                IsVncConnected = true;
            }
            catch (Win32Exception e)
            {
                Log.Error("The VNC viewer did not start. Error: " + e.Message);
            }
        }
    }
}
