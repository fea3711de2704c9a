using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reactive.Disposables;
using DynamicData;
using PelteVio.Models;
using PelteVio.ViewModels.DeviceViewModels;
using ReactiveUI;

namespace PelteVio.ViewModels
{
    /// <summary>
    /// One page with view models of its devices: every device on a page that is not editable, else
    /// the devices whose PageNames hold the page. A device that changes gets a new view model.
    /// </summary>
    public class PageViewModel : ReactiveObject, IPageViewModel, IDisposable
    {
        private readonly ReadOnlyObservableCollection<IDeviceViewModel> _devices;
        private readonly CompositeDisposable _disposable = new CompositeDisposable();

        public PageViewModel(Page page, IObservable<IChangeSet<DeviceBase, Guid>> devices,
            Func<DeviceBase, PageViewModel, IDeviceViewModel> createDeviceViewModel)
        {
            Id = page.Id;
            Name = page.Name;
            IsEditable = page.IsEditable;

            devices
                .Filter(device => !IsEditable || device.PageNames.ContainsKey(Id))
                .Transform(device => createDeviceViewModel(device, this))
                .DisposeMany()
                .Bind(out _devices)
                .Subscribe()
                .DisposeWith(_disposable);
        }

        public Guid Id { get; }
        public string Name { get; }
        public bool IsEditable { get; }
        public ReadOnlyObservableCollection<IDeviceViewModel> Devices => _devices;
        IEnumerable<IDeviceViewModel> IPageViewModel.Devices => _devices;

        /// <summary>
        /// The devices selected on this page, so that a device's new view model keeps its selection.
        /// </summary>
        public HashSet<Guid> SelectedIds { get; } = new HashSet<Guid>();

        public void Dispose()
        {
            _disposable.Dispose();
        }
    }
}
