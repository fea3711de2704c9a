/*
 * A menu entry whose click runs a ReactiveCommand that takes and returns no value.
 */
using System.Reactive;
using ReactiveUI;

namespace PelteVio.MenuItems
{
    public interface IActionMenuItem : IMainMenuItem
    {
        ReactiveCommand<Unit, Unit> OnClickAction { get; }
    }
}
