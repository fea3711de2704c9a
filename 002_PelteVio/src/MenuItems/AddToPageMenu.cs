/*
 * Builds the "Add to page" submenu: a fixed "Create Page..." entry followed by one entry for each
 * editable page other than the current one, sorted by name. A DynamicData subscription on the page
 * cache, observed on the dispatcher, rebuilds the list on every change. Each rebuild replaces
 * SubItems with a new collection, so bindings get a PropertyChanged for it. Picking a page, or
 * creating a new one, calls the supplied callback with that page's Id and false; the move submenu
 * passes true to the same kind of callback. Dispose ends the subscription.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using Sellaza.Core;
using DynamicData;
using PelteVio.Models;
using PelteVio.Utils;
using PelteVio.ViewModels;

namespace PelteVio.MenuItems
{
    public class AddToPageMenu : IParentMenuItem, IDisposable
    {
        private readonly CompositeDisposable _disposable = new();
        private readonly Action<Guid, bool> _addToPage;
        private readonly IPageViewModel _currentPage;
        private readonly PageUtil _pageUtil;
        private string _name;
        private string _shortcut;
        private bool _isEnable = true;
        private ObservableCollection<IMainMenuItem> _subItems;

        public AddToPageMenu(string name, IObservableCache<Page, Guid> pageCache, PageUtil pageUtil, Action<Guid, bool> addToPage,
            IPageViewModel currentPage)
        {
            _addToPage = addToPage;
            _currentPage = currentPage;
            _pageUtil = pageUtil;
            Name = name;

            // This item is created once and placed first in every rebuilt list, so its command
            // stays the same across updates.
            var createPage = new ActionMenuItem("Create Page...", CreatePageMenuAction);
            SubItems = new ObservableCollection<IMainMenuItem>(createPage.ToSingleItemEnumerable<IMainMenuItem>());

            // The filter leaves out the current page, so a device is never offered the page it is
            // already on.
            pageCache.Connect(x => x.IsEditable && x.Id != _currentPage.Id)
                .ObserveOnDispatcher()
                .Transform(page => new ActionMenuItem(page.Name, page.Id, AddToPage))
                .ToSortedCollection(a => a.Name)
                .Subscribe(items =>
                    SubItems = new ObservableCollection<IMainMenuItem>(createPage.ToSingleItemEnumerable<IMainMenuItem>().Concat(items)))
                .DisposeWith(_disposable);

            // SubItems always holds at least the Create Page entry, so this is true, and later
            // cache updates do not recompute it.
            IsEnable = SubItems.Any();
        }

        private void CreatePageMenuAction()
        {
            var id = _pageUtil.ShowCreateAndAddToNewPageWindow();
            // Guid.Empty from the window means no page was created, so nothing is added.
            if (id.Equals(Guid.Empty))
            {
                return;
            }

            AddToPage(id);
        }

        private void AddToPage(Guid pageId)
        {
            _addToPage.Invoke(pageId, false);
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

        /// <summary>
        /// Stops the page cache subscription; until this runs, the menu keeps rebuilding on every
        /// page change.
        /// </summary>
        public void Dispose()
        {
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
