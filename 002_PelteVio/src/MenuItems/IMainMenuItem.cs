/*
 * The shape every menu entry shares: a name, a shortcut and an enable flag, all with change
 * notification.
 */
using System.ComponentModel;

namespace PelteVio.MenuItems
{
    public interface IMainMenuItem : INotifyPropertyChanged
    {
        string Name { get; }
        string Shortcut { get; }
        bool IsEnable { get; set; }
    }
}
