using System.Collections.Generic;

namespace PelteVio.MenuItems
{
    /// <summary>
    /// A menu entry that opens a submenu; a null entry in SubItems stands for a separator.
    /// </summary>
    public interface IParentMenuItem : IMainMenuItem
    {
        IEnumerable<IMainMenuItem> SubItems { get; }
    }
}
