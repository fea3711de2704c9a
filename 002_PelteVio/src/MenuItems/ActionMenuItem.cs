/*
 * Wraps a click callback in a ReactiveUI command and raises PropertyChanged whenever its name,
 * shortcut or enabled flag is set. Each constructor turns a different callback shape into the same
 * parameterless command: a plain action, an action that receives a prompt function, or an action
 * that receives a Guid captured at construction.
 */
using System;
using System.ComponentModel;
using System.Reactive;
using System.Runtime.CompilerServices;
using ReactiveUI;

namespace PelteVio.MenuItems
{
    public class ActionMenuItem : IActionMenuItem
    {
        private string _name;
        private string _shortcut;
        /// <summary>
        /// New items start enabled.
        /// </summary>
        private bool _isEnable = true;

        public ReactiveCommand<Unit, Unit> OnClickAction { get; }

        public ActionMenuItem(string name, Action onClickAction)
        {
            Name = name;
            // ReactiveCommand.Create wraps the action, so a view bound to OnClickAction runs it on
            // click.
            OnClickAction = ReactiveCommand.Create(onClickAction);
        }
        
        public ActionMenuItem(string name, Func<string, bool> prompt, Action<Func<string, bool>> onClickAction)
        {
            Name = name;
            // The prompt is not called here; it is captured and passed to the action each time the
            // command runs.
            OnClickAction = ReactiveCommand.Create(() => onClickAction.Invoke(prompt));
        }

        public ActionMenuItem(string name, Guid id, Action<Guid> onClickAction)
        {
            Name = name;
            // The id is captured once, so every click passes the same Guid.
            OnClickAction = ReactiveCommand.Create(() => onClickAction.Invoke(id));
        }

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

        #region INotifyPropertyChanged implementation

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName supplies the calling property's name, so the setters pass no string.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
