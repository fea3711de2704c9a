using System;
using System.Windows;
using DynamicData;
using PelteVio.Models;
using PelteVio.Views;

namespace PelteVio.Utils
{
    public class PageUtil
    {
        private readonly ISourceCache<Page, Guid> _pageCache;
        private readonly Func<Window> _getOwnerWindow;

        public PageUtil(ISourceCache<Page, Guid> pageCache, Func<Window> getOwnerWindow)
        {
            _pageCache = pageCache;
            _getOwnerWindow = getOwnerWindow;
        }

        /// <summary>
        /// Asks for a name and adds an editable page of that name; Guid.Empty when the window is
        /// cancelled or the name is empty.
        /// </summary>
        public Guid ShowCreateAndAddToNewPageWindow()
        {
            var window = new PageNameWindow
            {
                Owner = _getOwnerWindow(),
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };
            if (window.ShowDialog() != true || string.IsNullOrWhiteSpace(window.PageName))
            {
                return Guid.Empty;
            }

            var page = new Page { Id = Guid.NewGuid(), Name = window.PageName.Trim(), IsEditable = true };
            _pageCache.AddOrUpdate(page);
            return page.Id;
        }
    }
}
