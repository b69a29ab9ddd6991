/*
 * Holds one reason-for-change text. It raises PropertyChanged with the property's name only when
 * the value actually changes.
 */
using System;
using System.ComponentModel;

namespace Norrorel.Framework.DomainObjects.Dtos
{
    public class AuditTrailReasonForChange : INotifyPropertyChanged
    {
        private string _reasonForChange;

        public string ReasonForChange
        {
            get { return _reasonForChange; }
            set
            {
                // The comparison is ordinal, so a change of letter case alone raises the event,
                // while setting the same value again raises nothing.
                if (string.Equals(_reasonForChange, value, StringComparison.Ordinal)) { return; }

                _reasonForChange = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ReasonForChange)));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChanged?.Invoke(this, eventArgs);
        }
    }
}
