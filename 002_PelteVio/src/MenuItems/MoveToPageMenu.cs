/*
 * Builds the "Move to page" submenu, with one entry for each editable page other than the current
 * one, sorted by name. A DynamicData subscription on the page cache, observed on the dispatcher,
 * replaces SubItems with a new collection on every change. Each entry calls the supplied callback
 * with its page's Id and true. Unlike the add menu, it has no create page entry and its IsEnable
 * is never changed from true. Dispose ends the subscription.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using Sellaza.Core;
using DynamicData;
using PelteVio.Models;
using PelteVio.ViewModels;

namespace PelteVio.MenuItems
{
    public class MoveToPageMenu : IParentMenuItem, IDisposable
    {
        private readonly CompositeDisposable _disposable = new();
        private readonly Action<Guid, bool> _addToPage;
        private string _name;
        private string _shortcut;
        private bool _isEnable = true;
        private ObservableCollection<IMainMenuItem> _subItems;

        public MoveToPageMenu(string name, IObservableCache<Page, Guid> pageCache, Action<Guid, bool> addToPage, IPageViewModel currentPage)
        {
            _addToPage = addToPage;
            Name = name;
            // Starts empty so SubItems is not null before the first cache notification arrives.
            SubItems = new ObservableCollection<IMainMenuItem>();
            // The filter captures currentPage, so the page being shown is never offered as a move
            // target.
            pageCache.Connect(x => x.IsEditable && x.Id != currentPage.Id)
                .ObserveOnDispatcher()
                .Transform(page => new ActionMenuItem(page.Name, page.Id, MoveToPage))
                .ToSortedCollection(a => a.Name)
                .Subscribe(items => SubItems = new ObservableCollection<IMainMenuItem>(items))
                .DisposeWith(_disposable);
        }

        private void MoveToPage(Guid pageId)
        {
            // true marks the call as a move; the add menu passes false to the same kind of
            // callback.
            _addToPage.Invoke(pageId, true);
        }

        public ObservableCollection<IMainMenuItem> SubItems
        {
            get => _subItems;
            set
            {
                _subItems = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The interface getter returns the same collection as the public property.
        /// </summary>
        IEnumerable<IMainMenuItem> IParentMenuItem.SubItems => SubItems;

        public string Name
        {
            get => _name;
            set
            {
                _name = value;
                OnPropertyChanged();
            }
        }

        public string Shortcut
        {
            get => _shortcut;
            set
            {
                _shortcut = value;
                OnPropertyChanged();
            }
        }

        public bool IsEnable
        {
            get => _isEnable;
            set
            {
                _isEnable = value;
                OnPropertyChanged();
            }
        }

        public void Dispose()
        {
            // Stops the subscription; until then, every page change rebuilds SubItems.
            _disposable.Dispose();
        }

        #region INotifyPropertyChanged implementation

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
