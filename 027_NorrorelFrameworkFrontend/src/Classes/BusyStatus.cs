/*
 * Tracks nested busy requests for one owner as a stack of flags and exposes the result as bindable
 * IsBusy, IsNotBusy and a translated display text. SetBusy pushes and SetIdle pops, so the calls
 * must pair up, and the busy state is recomputed from the stack after each change.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Frontend.Interfaces.Other;

namespace Norrorel.Framework.Frontend.Classes {
    public class BusyStatus : IHasDisplayValue, INotifyPropertyChanged {
        private bool _isBusy;
        private readonly ICanBeBusy _parent;

        public BusyStatus(ICanBeBusy parent) {
            _parent = parent;
            DisplayToken = null;
            StatusStack = new Stack<bool>();
        }

        private Stack<bool> StatusStack { get; }

        /// <summary>
        /// Writing IsBusy directly bypasses the stack, and the next SetBusy or SetIdle overwrites
        /// it. IsNotBusy is raised too because it derives from this value.
        /// </summary>
        public bool IsBusy {
            get => _isBusy;
            set {
                if (_isBusy == value) {
                    return;
                }

                _isBusy = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsNotBusy)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsBusy)));
            }
        }

        public bool IsNotBusy => !IsBusy;

        private NorrorelTranslateToken _displayToken;

        public NorrorelTranslateToken DisplayToken {
            get => _displayToken;
            set {
                if (Equals(_displayToken, value)) return;
                _displayToken = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(DisplayValue)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(DisplayToken)));
            }
        }

        public string DisplayValue => DisplayToken?.TokenTranslatedValue;

        /// <summary>
        /// Only true is ever pushed, so IsBusy just means the stack is non-empty. The token is
        /// replaced on every call and is not restored by SetIdle.
        /// </summary>
        public void SetBusy(NorrorelTranslateToken displayValue = null) {
            StatusStack.Push(true);
            DisplayToken = displayValue;
            IsBusy = StatusStack.Count > 0 && StatusStack.Peek();
        }

        /// <summary>
        /// Example: two SetBusy calls and then one SetIdle leave one entry, so the owner stays
        /// busy. A second SetIdle empties the stack and clears IsBusy. Further calls on an empty
        /// stack are ignored.
        /// </summary>
        public void SetIdle() {
            if (StatusStack.Count > 0) {
                StatusStack.Pop();
            }

            IsBusy = StatusStack.Count > 0 && StatusStack.Peek();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs) {
            PropertyChanged?.Invoke(this, eventArgs);
        }
    }
}
