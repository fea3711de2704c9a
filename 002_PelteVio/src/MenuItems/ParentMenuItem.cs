/*
 * Base for submenus. It holds the display text, shortcut and enable flag, raising PropertyChanged
 * on every assignment, and leaves SubItems for the subclass constructor to fill. Subclasses send
 * their commands through the shared SendToEach helper.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net;
using System.Runtime.CompilerServices;
using Sellaza.Net.Util;

namespace PelteVio.MenuItems
{
    /// <summary>
    /// Submenu whose entries are fixed when it is built.
    /// </summary>
    public abstract class ParentMenuItem : IParentMenuItem
    {
        private string _name;
        private string _shortcut;
        /// <summary>
        /// Entries start enabled, so a submenu is usable until the flag is cleared.
        /// </summary>
        private bool _isEnable = true;

        protected ParentMenuItem(string name)
        {
            Name = name;
        }

        /// <summary>
        /// The protected setter means only subclasses assign the list; each subclass shown here
        /// assigns it once, in its constructor.
        /// </summary>
        public IEnumerable<IMainMenuItem> SubItems { get; protected set; }

        public string Name
        {
            get => _name;
            set
            {
                _name = value;
                // There is no equality check, so assigning the same name still raises
                // PropertyChanged; CallerMemberName supplies "Name".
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
        /// Sends one message per address; an address the message cannot be built for gives an empty
        /// text, which is not sent.
        /// </summary>
        protected static void SendToEach(PbRemoteUtil pbRemoteUtil, IEnumerable<IPAddress> addresses,
            Func<IPAddress, string> getMessage)
        {
            // The sequence is enumerated anew on every call, so a lazy LINQ query reflects the
            // current devices. An empty sequence sends nothing.
            foreach (var address in addresses)
            {
                pbRemoteUtil.SendMessage(getMessage(address));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // The null-conditional call means that with no subscribers the change simply goes
            // unreported.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
