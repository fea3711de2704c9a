/*
 * Presents a live list of network adapters and tracks the chosen one along with a displayable IP
 * address for it. The constructor binds an observable adapter cache to Adapters on the dispatcher.
 * While nothing is selected, it picks the first connected adapter from incoming changes. Each
 * non-null selection then sets SelectedIpAddress and is passed to the supplied callback.
 */
using Sellaza.Core.Models;
using DynamicData;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace PelteVio.ViewModels
{
    public class AdapterControlViewModel : ReactiveObject
    {
        NetworkInfo _selectedAdapter;
        /// <summary>
        /// Holds both constructor subscriptions so they can be torn down together.
        /// </summary>
        readonly CompositeDisposable _disposable = new CompositeDisposable();

        #region Properties

        public IEnumerable<NetworkInfo> Adapters { get; }
        string _selectedIpAddress;
        public string SelectedIpAddress
        {
            get { return _selectedIpAddress; }
            set { this.RaiseAndSetIfChanged(ref _selectedIpAddress, value); }
        }

        public NetworkInfo SelectedAdapter
        {
            get { return _selectedAdapter; }
            set { this.RaiseAndSetIfChanged(ref _selectedAdapter, value); }
        }

        #endregion

        public AdapterControlViewModel(IObservableCache<NetworkInfo, string> adapters, NetworkInfo selectedAdapter, Action<NetworkInfo> updatePreferredAdapter)
        {
            // Set before subscribing, so a supplied adapter blocks the auto-selection below and is
            // the first value the WhenAnyValue pipeline receives.
            SelectedAdapter = selectedAdapter;

            // Bind fills binder, a read-only collection mirrored from the cache on the dispatcher
            // thread; the subscriber acts only while no adapter is selected, so an existing choice
            // is never replaced.
            adapters.Connect().ObserveOnDispatcher().Bind(out var binder).Subscribe(changes =>
            {
                if (SelectedAdapter != null) return;
                //Select a new value that's connected.
                SelectedAdapter = changes.FirstOrDefault(a => a.Current.IsConnected).Current;
            }).DisposeWith(_disposable);
            Adapters = binder;

            this.WhenAnyValue(p => p.SelectedAdapter).Where(v => v != null).Do(v =>
            {
                if (v.IpAddress == null)
                    SelectedIpAddress = string.Empty;
                else if (v.IpAddress.ToString().Equals(IPAddress.Any.ToString()))
                {
                    foreach (var i in Dns.GetHostAddresses(Environment.MachineName))
                    {
                        if (i.AddressFamily == AddressFamily.InterNetworkV6)
                            continue;
                        SelectedIpAddress = i.ToString();
                        break;
                    }
                }
                else
                    SelectedIpAddress = v.IpAddress.ToString();
                // Runs for each non-null selection, after the IP text is updated.
                updatePreferredAdapter(v);
            }
            ).Subscribe().DisposeWith(_disposable);
        }
    }
}
