/*
 * Holds a filter field name and an optional serialized value. It is the argument type of the edit
 * callbacks that NorrorelFilterDropdownField stores, and each setter raises PropertyChanged only
 * when the new string differs by ordinal comparison.
 */
using Norrorel.Framework.NorrorelEnums;
using Autofac;
using Newtonsoft.Json;
using PropertyChanged;
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Security.Cryptography;

namespace Norrorel.Framework.Frontend.Classes.FilterDropdown
{
    public class FilterArgs:INotifyPropertyChanged
    {
        /// <summary>
        /// serializedValue may be omitted and then stays null; these assignments raise no visible
        /// event because no handler can be attached yet.
        /// </summary>
        public FilterArgs(string filterFieldName, string serializedValue = null)
        {
            FilterFieldName = filterFieldName;
            SerializedValue = serializedValue;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private string filterFieldName;
        public string FilterFieldName
        {
            get => filterFieldName;
            set
            {
                if (string.Equals(filterFieldName, value, StringComparison.Ordinal)) return;
                filterFieldName = value;
                OnPropertyChanged(nameof(FilterFieldName));
            }
        }

        private string serializedValue;
        public string SerializedValue
        {
            get => serializedValue;
            set
            {
                if (string.Equals(serializedValue, value, StringComparison.Ordinal)) return;
                serializedValue = value;
                OnPropertyChanged(nameof(SerializedValue));
            }
        }
    }
}
